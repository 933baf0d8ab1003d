/*
 * A log4net pattern converter that writes the event's Stack property, or nothing when the property
 * is absent or the state is not a LoggingEvent.
 */
using System.IO;
using log4net.Core;
using log4net.Util;

namespace SDKExerciserService.Driver.Logging
{
    public class StackConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;

            if (loggingEvent == null)
            {
                return;
            }

            writer.Write(loggingEvent.LookupProperty("Stack") ?? "");
        }
    }
}
