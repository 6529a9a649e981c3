using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Asimov.FrameworkCore.Diagnostics
{
    /// <summary>
    /// A file that a process holds open.
    /// </summary>
    public sealed class FileHandle
    {
        public int ProcessId { get; internal set; }

        /// <summary>
        /// The open file's full path.
        /// </summary>
        public string FileName { get; internal set; }
    }

    public static class SystemResources
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Every open file handle in the system, read from the /proc/&lt;pid&gt;/fd links; a
        /// process that ends or can't be read meanwhile is passed over.
        /// </summary>
        public static IEnumerable<FileHandle> EnumerateFileHandles()
        {
            var buffer = new byte[4096];
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                int processId;
                if (!int.TryParse(Path.GetFileName(directory), out processId))
                {
                    continue;
                }
                string[] links;
                try
                {
                    links = Directory.GetFileSystemEntries(directory + "/fd");
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (var link in links)
                {
                    var length = readlink(link, buffer, buffer.Length);
                    if (length > 0 && buffer[0] == '/')
                    {
                        yield return new FileHandle
                        {
                            ProcessId = processId, FileName = Encoding.UTF8.GetString(buffer, 0, length)
                        };
                    }
                }
            }
        }
    }
}
