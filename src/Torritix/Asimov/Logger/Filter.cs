/*
 * Filters that an appender checks before it writes an event: DoAppend writes only when every
 * filter in FilterList passes, so each added filter narrows what gets through and an empty list
 * passes all.
 */
namespace Torritix.Asimov.Logger.Filter
{
    public interface IFilter
    {
        bool Passes(LoggingEvent @event);
    }

    public sealed class LevelMatchFilter : IFilter
    {
        public LogLevel LogLevelToMatch { get; set; }

        public bool Passes(LoggingEvent @event)
        {
            return @event.Level == LogLevelToMatch;
        }
    }

    /// <summary>
    /// Passes LogLevelMin to LogLevelMax, both included.
    /// </summary>
    public sealed class LevelRangeFilter : IFilter
    {
        public LogLevel LogLevelMin { get; set; }

        public LogLevel LogLevelMax { get; set; }

        public bool Passes(LoggingEvent @event)
        {
            // Compares by the enum's declared order, so a LogLevelMin above LogLevelMax passes
            // nothing.
            return @event.Level >= LogLevelMin && @event.Level <= LogLevelMax;
        }
    }
}
