/*
 * Lets a log4net pattern print scenario events column by column. The layout binds keywords such as
 * %virtualuser or %responsetime to converters. Each converter writes the same-named property that
 * the Scenario extension stored on the event, or an empty string when it is absent. The default
 * pattern prints only the message.
 */
using System.IO;
using log4net.Core;
using log4net.Layout;
using log4net.Util;

namespace SDKExerciserService.Driver.Logging
{
    public class ScenarioPatternLayout : PatternLayout
    {
        /// <summary>
        /// With the default pattern none of the registered keywords are used; a configured pattern
        /// must name them.
        /// </summary>
        public ScenarioPatternLayout() : this("%message%newline")
        {
        }

        /// <summary>
        /// Converters must be registered before ActivateOptions parses the pattern, which is why it
        /// runs last in this constructor.
        /// </summary>
        public ScenarioPatternLayout(string pattern)
            : base(pattern)
        {
            this.AddConverter("virtualuser", typeof(VirtualUserConverter));
            this.AddConverter("appname", typeof(AppNameConverter));
            // %responsetime prints the truncated whole number and %responsetimefrac the full
            // value, both empty when no time was given.
            this.AddConverter("responsetime", typeof(ResponseTimeConverter));
            this.AddConverter("responsetimefrac", typeof(ResponseTimeFracConverter));
            this.AddConverter("details", typeof(DetailsConverter));
            this.AddConverter("sessionname", typeof(SessionNameConverter));
            this.AddConverter("action", typeof(ActionConverter));
            this.AddConverter("actionId", typeof(ActionIdConverter));
            this.AddConverter("label", typeof(LabelConverter));
            this.AddConverter("objectId", typeof(ObjectIdConverter));
            this.AddConverter("objectType", typeof(ObjectTypeConverter));
            this.AddConverter("msgLengthRecieved", typeof(RecievedConverter));
            this.AddConverter("msgLengthSent", typeof(SentConverter));
            this.AddConverter("ticks", typeof(TicksConverter));
            this.AddConverter("error", typeof(ErrorConverter));
            this.AddConverter("vu", typeof(VuConverter));
            this.AddConverter("requestssent", typeof(RequestsSentConverter));
            this.AddConverter("stack", typeof(StackConverter));
            this.ActivateOptions();
        }
    }

    /// <summary>
    /// Non-event state writes nothing; a missing property writes an empty string, so a column keeps
    /// its place even when unset.
    /// </summary>
    public class VirtualUserConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("VirtualUser");
            writer.Write(dimensions ?? "");
        }

    }

    /// <summary>
    /// AppName comes from the app argument of LogInfo or the application name given to LogError.
    /// </summary>
    public class AppNameConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("AppName");
            writer.Write(dimensions ?? "");
        }

    }

    /// <summary>
    /// Writes the string Scenario stored, e.g. "12" for a time of 12.7, or an empty string when the
    /// time was negative.
    /// </summary>
    public class ResponseTimeConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("ResponseTime");
            writer.Write(dimensions ?? "");
        }

    }

    /// <summary>
    /// Writes the untruncated time as formatted with the invariant culture, so a dot always
    /// separates the fraction.
    /// </summary>
    public class ResponseTimeFracConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("ResponseTimeFrac");
            writer.Write(dimensions ?? "");
        }

    }

    /// <summary>
    /// Details arrive already on one line, since Scenario replaced line feeds and tabs before
    /// storing them.
    /// </summary>
    public class DetailsConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Details");
            writer.Write(dimensions ?? "");
        }

    }

    /// <summary>
    /// SessionName is empty for LogInfo events, which pass an empty session name.
    /// </summary>
    public class SessionNameConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("SessionName");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// For events from ScenarioLogger.LogInfo this column is empty, since its msgType goes to the
    /// message instead.
    /// </summary>
    public class ActionConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Action");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// Label is always empty for events from LogError and LogInfo, which pass an empty label.
    /// </summary>
    public class LabelConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("Label");
            writer.Write(dimensions ?? "");
        }
    }

    /// <summary>
    /// ObjectId and ObjectType may come from a scenario action exception when LogException fills in
    /// defaults.
    /// </summary>
    public class ObjectIdConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("ObjectId");
            writer.Write(dimensions ?? "");
        }
    }

    public class ObjectTypeConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            var loggingEvent = state as LoggingEvent;
            if (loggingEvent == null)
            {
                return;
            }
            var dimensions = loggingEvent.LookupProperty("ObjectType");
            writer.Write(dimensions ?? "");
        }
    }
}
