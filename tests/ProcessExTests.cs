/*
 * Opens a temp file and checks that the current process's handle listing holds its path, with only
 * this process's id, while the stream is open, and no longer holds it once the stream is closed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace InstallerCustomAction.Tests
{
    public class ProcessExTests
    {
        [Fact]
        public void EnumerateFileHandlesListsTheFilesThatTheProcessHoldsOpen()
        {
            var path = Path.GetTempFileName();
            var process = Process.GetCurrentProcess();
            using (File.OpenRead(path))
            {
                var handles = process.EnumerateFileHandles().ToList();
                Assert.Contains(handles, handle => handle.FileName == path);
                Assert.All(handles, handle => Assert.Equal(process.Id, handle.ProcessId));
            }
            // Checked after the using block closes the stream and before the file is deleted.
            Assert.DoesNotContain(process.EnumerateFileHandles(), handle => handle.FileName == path);
            File.Delete(path);
        }
    }
}
