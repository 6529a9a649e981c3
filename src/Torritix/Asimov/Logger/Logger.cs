/*
 * LogManager keeps one appender array per assembly, and a logger is a type plus the calls that
 * look that array up. Each Info or Error call builds one LoggingEvent and hands it to every
 * appender configured for the type's assembly. Calls made before Configure, or for an assembly
 * never configured, are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Torritix.Asimov.Logger.Appender;

namespace Torritix.Asimov.Logger
{
    public interface ILog
    {
        void Info(string message);

        void Error(string message);
    }

    public enum LogLevel
    {
        /// <summary>
        /// The declared order, Debug lowest to Fatal highest, is what LevelRangeFilter compares.
        /// </summary>
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public sealed class LoggingEvent
    {
        public DateTime Timestamp { get; internal set; }

        public LogLevel Level { get; internal set; }

        public string LoggerName { get; internal set; }

        public string Message { get; internal set; }

        public string Exception { get; internal set; }
    }

    public static class LogManager
    {
        /// <summary>
        /// A ConcurrentDictionary lets Configure replace an entry while loggers on other threads
        /// read it.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, AppenderBase[]> _Appenders =
            new ConcurrentDictionary<Assembly, AppenderBase[]>();

        /// <summary>
        /// The logger is named after the type and finds its appenders, by the type's assembly, at
        /// each call, so it may be made before Configure runs.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return new Log(type);
        }

        /// <summary>
        /// Hands every event of the loggers of types in the assembly to these appenders.
        /// </summary>
        public static void Configure(Assembly assembly, params AppenderBase[] appenders)
        {
            // Assignment replaces any earlier array for the assembly, so a second Configure drops
            // the first appenders instead of adding to them.
            _Appenders[assembly] = appenders;
        }

        private sealed class Log : ILog
        {
            private readonly Type _Type;

            public Log(Type type)
            {
                _Type = type;
            }

            public void Info(string message)
            {
                Append(LogLevel.Info, message);
            }

            public void Error(string message)
            {
                Append(LogLevel.Error, message);
            }

            private void Append(LogLevel level, string message)
            {
                AppenderBase[] appenders;
                // With no entry for the assembly the message is discarded without an error.
                if (!_Appenders.TryGetValue(_Type.Assembly, out appenders))
                {
                    return;
                }
                // LoggerName is the short type name without its namespace, Timestamp is local
                // time, and Exception stays null, so DoAppend adds no exception text.
                var @event = new LoggingEvent
                {
                    Timestamp = DateTime.Now, Level = level, LoggerName = _Type.Name, Message = message
                };
                // Appenders run in array order; if one throws, the ones after it don't get the
                // event.
                foreach (var appender in appenders)
                {
                    appender.DoAppend(@event);
                }
            }
        }
    }
}
