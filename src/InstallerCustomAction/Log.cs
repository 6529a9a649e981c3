/*
 * Sets up debug and file logging for the program. SetLogPathName stores the chosen folder in the
 * shared LogPathName field. Configure then builds a unique time-stamped file name, creates the
 * file with an access list, and only after that passes both appenders to LogManager.
 * SetLogPathName must run first: a null or missing folder gives an empty name, the file creation
 * fails, and Configure returns without configuring anything.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Asimov.Logger;
using Torritix.Asimov.Logger.Appender;
using Torritix.Asimov.Logger.Filter;
using Torritix.Asimov.Logger.Layout;

namespace InstallerCustomAction
{
    public static class Log
    {
        private static string LogPathName;

        private static string GetLogFileName(string logPathName)
        {
            if (string.IsNullOrWhiteSpace(logPathName))
            {
                return string.Empty;
            }
            if (!Directory.Exists(logPathName))
            {
                return string.Empty;
            }
            // Path.GetTempFileName creates an empty temp file on disk and throws if the temp
            // folder is full; only its name is kept here as a unique suffix, and the file is deleted.
            var tempFile = Path.GetTempFileName();
            File.Delete(tempFile);
            // Strips every "tmp" from the temp path and keeps the bare file name as the suffix, so
            // a temp file tmpA1B2.tmp yields A1B2 and the log name ends in _A1B2.log.
            var tempFileName = Path.GetFileNameWithoutExtension(tempFile.Replace("tmp", ""));
            var logFileName = Path.Combine(logPathName,
                "InstallerCustomAction_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + tempFileName + ".log");
            // An existing file of that name gives an empty name, which CreateLogFileWithACL turns
            // into false, so Configure skips logging instead of reusing the file.
            if (File.Exists(logFileName))
            {
                return string.Empty;
            }
            return logFileName;
        }

        /// <summary>
        /// Create the Log file with ACL for Administrators, Users
        /// </summary>
        private static bool CreateLogFileWithACL(string logFileName)
        {
            if (string.IsNullOrWhiteSpace(logFileName))
            {
                return false;
            }

            try
            {
                // The access rules are applied when the file is created: Administrators get full
                // control and Users only read and execute.
                var security = new FileSecurity();
                IdentityReference user = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                security.AddAccessRule(new FileSystemAccessRule(user,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));

                user = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                security.AddAccessRule(new FileSystemAccessRule(user,
                    FileSystemRights.ReadAndExecute,
                    AccessControlType.Allow));
                // The empty block only closes the new handle, so the rolling appender can open the
                // file afterwards.
                using (var file = File.Create(logFileName, 4096, FileOptions.None, security))
                {
                }
            }
            catch
            {
                // Any failure while building the rules or creating the file is reported as false,
                // not thrown.
                return false;
            }

            return true;
        }

        public static void SetLogPathName(bool logInWorkingDirectory)
        {
            LogPathName = logInWorkingDirectory ? Directory.GetCurrentDirectory() : Path.GetTempPath();
        }

        public static void Configure<T>()
        {
            var fileName = GetLogFileName(LogPathName);
            if (!CreateLogFileWithACL(fileName))
            {
                return;
            }

            // The debug appender passes Debug events only, while the file receives Info through
            // Fatal and rolls by size at 12 MB with a file count of two.
            LogManager.Configure(typeof(T).Assembly, new DebugAppender
            {
                Layout = new SimpleLayout(),
                FilterList = { new LevelMatchFilter { LogLevelToMatch = LogLevel.Debug } }
            }, new RollingFileAppender
            {
                File = fileName,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxFileCount = 2,
                MaxFileSize = 12 * 1024 * 1024, // 12MB
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new PatternLayout(_ProvidedExceptionsPattern) { IgnoresException = false },
                FilterList =
                {
                    new LevelRangeFilter
                    {
                        LogLevelMax = LogLevel.Fatal, LogLevelMin = LogLevel.Info
                    }
                }
            });
        }

        private static readonly Func<LoggingEvent, string> _ProvidedExceptionsPattern = @event =>
        {
            var timestamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", @event.Timestamp);
            var level = @event.Level;
            var name = @event.LoggerName;
            var message = @event.Message;
            var exceptions = string.IsNullOrEmpty(@event.Exception)
                ? string.Empty
                : System.Environment.NewLine + @event.Exception;
            // Doubled braces print literal braces, so a line reads like [timestamp] {Info @
            // LoggerName} message, with any exception text on the next line.
            return string.Format("[{0}] {{{1} @ {2}}} {3}{4}", timestamp, level, name, message, exceptions);
        };
    }
}
