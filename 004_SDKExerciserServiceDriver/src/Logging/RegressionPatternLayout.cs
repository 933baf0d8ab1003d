/*
 * Prints regression events by rebinding the %message keyword to a converter that writes the
 * event's "Message" property, where the Regression extension stores its text.
 */
using System.IO;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace SDKExerciserService.Driver.Logging
{
    public class RegressionPatternLayout : PatternLayout
    {
        public RegressionPatternLayout() : this("%message%newline")
        {
        }

        public RegressionPatternLayout(string pattern)
            : base(pattern)
        {
            this.AddConverter("message", typeof(MessageConverter));
            this.ActivateOptions();
        }
    }

    public class MessageConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            var dimensions = loggingEvent?.LookupProperty("Message");
            // Nothing is written for a non-event state or a missing or empty property, leaving
            // only the newline of the default pattern.
            if (!string.IsNullOrEmpty((string)dimensions))
            {
                writer.Write(dimensions);
            }
        }
    }
}
