using System;

namespace Torritix.Asimov.Logger.Layout
{
    public abstract class LayoutBase
    {
        /// <summary>
        /// True when the text leaves the event's exception out, so the appender adds it after.
        /// </summary>
        public bool IgnoresException { get; set; } = true;

        public abstract string Format(LoggingEvent @event);
    }

    public sealed class SimpleLayout : LayoutBase
    {
        public override string Format(LoggingEvent @event)
        {
            return @event.Level + " - " + @event.Message;
        }
    }

    public sealed class PatternLayout : LayoutBase
    {
        private readonly Func<LoggingEvent, string> _Pattern;

        public PatternLayout(Func<LoggingEvent, string> pattern)
        {
            _Pattern = pattern;
        }

        public override string Format(LoggingEvent @event)
        {
            return _Pattern(@event);
        }
    }
}
