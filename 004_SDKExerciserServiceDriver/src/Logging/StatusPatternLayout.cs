/*
 * Prints status events from Log4NetExtensions.Status, the path that ScenarioLogger.LogStatus uses.
 * Six keywords are bound to converters that each write one property of the event, or an empty
 * string when the property is missing.
 */
using System.IO;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace SDKExerciserService.Driver.Logging
{
    public class StatusPatternLayout : PatternLayout
    {
        public StatusPatternLayout() : this("%message%newline")
        {
        }

        public StatusPatternLayout(string pattern)
            : base(pattern)
        {
            // Two keywords differ from their property names: %requestscount reads Requests and
            // %sessionscount reads Sessions.
            this.AddConverter("scheduler", typeof(SchedulerConverter));
            this.AddConverter("workers", typeof(WorkersConverter));
            this.AddConverter("errors", typeof(ErrorsConverter));
            this.AddConverter("warnings", typeof(WarningsConverter));
            this.AddConverter("requestscount", typeof(RequestsConverter));
            this.AddConverter("sessionscount", typeof(SessionsConverter));
            // Runs after every AddConverter call so the pattern is parsed with these keywords
            // known.
            this.ActivateOptions();
        }
    }

    /// <summary>
    /// From LogStatus the scheduler defaults to an empty string.
    /// </summary>
    public class SchedulerConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Scheduler");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// Status stored the worker count as an invariant-culture string, so this writes it as is,
    /// without formatting.
    /// </summary>
    public class WorkersConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Workers");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// The error and warning counts are whatever the caller passed to LogStatus; nothing here reads
    /// GlobalValues.
    /// </summary>
    public class ErrorsConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Errors");
            writer.Write(dimensions ?? "");
        }
    }

    public class WarningsConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Warnings");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// Requests is a long converted with the invariant culture, so large counts carry no group
    /// separators.
    /// </summary>
    public class RequestsConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Requests");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// Like every converter here, writes nothing for non-event state and an empty string for a
    /// missing property, such as on events not built by Status.
    /// </summary>
    public class SessionsConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Sessions");
            writer.Write(dimensions ?? "");
        }
    }
}
