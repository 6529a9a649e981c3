using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Torritix.Asimov.Logger.Filter;
using Torritix.Asimov.Logger.Layout;

namespace Torritix.Asimov.Logger.Appender
{
    public abstract class AppenderBase
    {
        public LayoutBase Layout { get; set; }

        public List<IFilter> FilterList { get; } = new List<IFilter>();

        /// <summary>
        /// Writes the event's text and a new line when every filter passes it.
        /// </summary>
        internal void DoAppend(LoggingEvent @event)
        {
            if (!FilterList.TrueForAll(filter => filter.Passes(@event)))
            {
                return;
            }
            var text = Layout.Format(@event);
            if (Layout.IgnoresException && !string.IsNullOrEmpty(@event.Exception))
            {
                text += Environment.NewLine + @event.Exception;
            }
            Write(text + Environment.NewLine);
        }

        protected abstract void Write(string text);
    }

    public sealed class DebugAppender : AppenderBase
    {
        protected override void Write(string text)
        {
            System.Diagnostics.Debug.Write(text);
        }
    }

    public class FileAppender : AppenderBase
    {
        public string File { get; set; }

        public InterProcessLock LockingModel { get; set; }

        protected override void Write(string text)
        {
            LockingModel.Run(File, () =>
            {
                BeforeAppend(Encoding.UTF8.GetByteCount(text));
                System.IO.File.AppendAllText(File, text);
            });
        }

        /// <summary>
        /// Runs under the lock before the text is appended to File.
        /// </summary>
        protected virtual void BeforeAppend(long byteCount)
        {
        }

        /// <summary>
        /// Holds a named mutex, made from the file's path, while the file is opened, written and
        /// closed, so several processes can share one file.
        /// </summary>
        public sealed class InterProcessLock
        {
            internal void Run(string file, Action write)
            {
                using (var mutex = new Mutex(false, Path.GetFullPath(file).Replace('\\', '_')))
                {
                    mutex.WaitOne();
                    try
                    {
                        write();
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
    }

    public sealed class RollingFileAppender : FileAppender
    {
        public enum RollingMode
        {
            Size
        }

        public RollingMode RollingStyle { get; set; }

        /// <summary>
        /// How many files stay: the live one and MaxFileCount - 1 backups.
        /// </summary>
        public int MaxFileCount { get; set; }

        public long MaxFileSize { get; set; }

        /// <summary>
        /// Renames File to File.1, File.1 to File.2 and so on when the text would take File past
        /// MaxFileSize.
        /// </summary>
        protected override void BeforeAppend(long byteCount)
        {
            var live = new FileInfo(File);
            if (!live.Exists || live.Length == 0 || live.Length + byteCount <= MaxFileSize)
            {
                return;
            }
            System.IO.File.Delete(MaxFileCount > 1 ? File + "." + (MaxFileCount - 1) : File);
            for (var i = MaxFileCount - 1; i > 0; i--)
            {
                var source = i == 1 ? File : File + "." + (i - 1);
                if (System.IO.File.Exists(source))
                {
                    System.IO.File.Move(source, File + "." + i);
                }
            }
        }
    }
}
