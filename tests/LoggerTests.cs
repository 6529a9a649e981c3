/*
 * Each test configures LogManager for the test assembly with rolling file appenders in a fresh
 * temp directory, logs through the shared static logger, then checks the files on disk. Because
 * Configure replaces the assembly's appenders, each test sees only its own.
 */
using System.IO;
using System.Linq;
using Torritix.Asimov.Logger;
using Torritix.Asimov.Logger.Appender;
using Torritix.Asimov.Logger.Filter;
using Torritix.Asimov.Logger.Layout;
using Xunit;

namespace InstallerCustomAction.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Created before any Configure call; it works because the appenders are looked up at each
        /// log call.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LoggerTests));

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random directory.
        /// </summary>
        private readonly string _Directory =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private RollingFileAppender NewAppender(string name, long maxFileSize)
        {
            // MaxFileCount 2 keeps the live file and one backup, File.1.
            return new RollingFileAppender
            {
                File = Path.Combine(_Directory, name),
                MaxFileCount = 2,
                MaxFileSize = maxFileSize,
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new SimpleLayout()
            };
        }

        [Fact]
        public void RollsBySizeAndKeepsAtMostMaxFileCountFiles()
        {
            var appender = NewAppender("test.log", 100);
            LogManager.Configure(typeof(LoggerTests).Assembly, appender);
            for (var i = 0; i < 10; i++)
            {
                // Each line is 47 bytes with its new line, so two fit under 100.
                _Logger.Info("message " + i + new string('x', 30));
                Assert.True(new FileInfo(appender.File).Length <= 100);
                Assert.True(Directory.GetFiles(_Directory).Length <= 2);
            }
            // Trace: 94 + 47 > 100, so a roll happens before messages 2, 4, 6 and 8; the live file
            // ends with 8 and 9, and TrimEnd strips the x padding.
            Assert.Equal(new[] { "Info - message 8", "Info - message 9" },
                File.ReadAllLines(appender.File).Select(line => line.TrimEnd('x')));
            // The roll before message 8 deleted the old backup holding 4 and 5 and moved 6 and 7
            // into File.1.
            Assert.StartsWith("Info - message 6", File.ReadAllText(appender.File + ".1"));
            Directory.Delete(_Directory, true);
        }

        [Fact]
        public void EachAppenderWritesOnlyWhatAllItsFiltersPass()
        {
            var errors = NewAppender("errors.log", 1000);
            errors.FilterList.Add(new LevelRangeFilter { LogLevelMin = LogLevel.Error, LogLevelMax = LogLevel.Fatal });
            var infos = NewAppender("infos.log", 1000);
            infos.FilterList.Add(new LevelMatchFilter { LogLevelToMatch = LogLevel.Info });
            // No level equals Info and also lies in Warn to Fatal, so this appender writes
            // nothing.
            infos.FilterList.Add(new LevelRangeFilter { LogLevelMin = LogLevel.Warn, LogLevelMax = LogLevel.Fatal });
            LogManager.Configure(typeof(LoggerTests).Assembly, errors, infos);
            _Logger.Info("info");
            _Logger.Error("error");
            Assert.Equal(new[] { "Error - error" }, File.ReadAllLines(errors.File));
            // The file is never created, because AppendAllText runs only after the filters pass.
            Assert.False(File.Exists(infos.File));
            Directory.Delete(_Directory, true);
        }
    }
}
