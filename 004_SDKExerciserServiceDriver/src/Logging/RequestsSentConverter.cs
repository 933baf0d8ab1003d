/*
 * A log4net pattern converter that writes the event's RequestsSent property, or nothing when the
 * property is absent or the state is not a LoggingEvent.
 */
using log4net.Core;
using log4net.Util;
using System.IO;

namespace SDKExerciserService.Driver.Logging
{
    public class RequestsSentConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            LoggingEvent loggingEvent = state as LoggingEvent;

            if (loggingEvent == null)
            {
                return;
            }

            writer.Write(loggingEvent.LookupProperty("RequestsSent") ?? "");
        }
    }
}
