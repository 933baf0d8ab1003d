/*
 * Adds custom log4net levels and ILog extension methods that turn scenario, traffic, status and
 * regression calls into logging events. Scenario, Status and Regression store their fields as
 * named event properties, mostly invariant-culture strings, which the pattern-layout converters
 * look up by the same names. Traffic logs a plain message. Scenario also flattens multi-line text
 * so each event stays on one line.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using log4net;
using log4net.Core;

namespace SDKExerciserService.Driver.Logging
{
    public static class Log4NetExtensions
    {
        /// <summary>
        /// The values order the levels from SCENARIO (600) up to REGRESSION (2000); all lie below
        /// log4net's built-in DEBUG (30000), so a threshold at DEBUG or above filters every one of
        /// them out.
        /// </summary>
        public static readonly Level ScenarioLevel = new Level(600, "SCENARIO");
        public static readonly Level TrafficLevel = new Level(700, "TRAFFIC");
        public static readonly Level ScenarioWarningLevel = new Level(800, "SCENARIOWARNING");
        public static readonly Level ScenarioErrorLevel = new Level(900, "SCENARIOERROR");
        public static readonly Level StatusLevel = new Level(1000, "STATUS");
        public static readonly Level RegressionLevel = new Level(2000, "REGRESSION");

        /// <summary>
        /// Logs Scenario Message
        /// </summary>
        public static void Scenario(this ILog log, string virtualUser, string sessionName, string appName, string action, int actionId, string label,
            string details, string message, double responseTime = -1, string objectid = "", string objectType = "",
            long msgLengthRecieved = 0, long msgLengthSent = 0, long ticks = -1, string error = "", string vu = "", Level level = null,
            long requestsSent = 0, string stack = "")
        {
            if (level == null)
                level = ScenarioLevel;

            // Passing this class as the caller boundary makes log4net take location information
            // from the frame that called the extension method.
            var evt = new LoggingEvent(MethodBase.GetCurrentMethod().DeclaringType,
                log.Logger.Repository, log.Logger.Name, level, message, null);

            evt.Properties["VirtualUser"] = virtualUser;
            evt.Properties["SessionName"] = sessionName;
            evt.Properties["AppName"] = appName;
            evt.Properties["Action"] = action;
            // A negative id, such as the -1 default that ScenarioLogger passes, becomes an empty
            // column; 0 prints as "0".
            evt.Properties["ActionId"] = actionId < 0 ? "" : actionId.ToString(CultureInfo.InvariantCulture);
            evt.Properties["Label"] = label;
            // The -0.0001 cutoff treats -1 as no time but keeps 0; 12.7 gives ResponseTime "12",
            // because the cast truncates, and ResponseTimeFrac "12.7".
            evt.Properties["ResponseTime"] = (responseTime > -0.0001 ? ((long)responseTime).ToString(CultureInfo.InvariantCulture) : string.Empty);
            evt.Properties["ResponseTimeFrac"] = (responseTime > -0.0001 ? responseTime.ToString(CultureInfo.InvariantCulture) : string.Empty);
            evt.Properties["Details"] = StringStripLinebreaks(details);
            evt.Properties["ObjectId"] = objectid;
            evt.Properties["ObjectType"] = objectType;
            // Lengths of 0 or less, including the defaults, leave these columns empty.
            evt.Properties["Recieved"] = (msgLengthRecieved > 0 ? msgLengthRecieved.ToString(CultureInfo.InvariantCulture) : string.Empty);
            evt.Properties["Sent"] = (msgLengthSent > 0 ? msgLengthSent.ToString(CultureInfo.InvariantCulture) : string.Empty);
            // Without a caller-supplied value, the stopwatch timestamp is taken here, when the
            // event is built.
            evt.Properties["Ticks"] = (ticks > -1 ? ticks.ToString(CultureInfo.InvariantCulture) : Stopwatch.GetTimestamp().ToString(CultureInfo.InvariantCulture));
            evt.Properties["Error"] = StringStripLinebreaks(error);
            evt.Properties["Stack"] = StringStripLinebreaks(stack);
            evt.Properties["Vu"] = vu;
            evt.Properties["RequestsSent"] = (requestsSent > 0 ? requestsSent.ToString(CultureInfo.InvariantCulture) : string.Empty);

            log.Logger.Log(evt);
        }

        private static string StringStripLinebreaks(string s)
        {
            // Null, empty and whitespace-only input is returned unchanged; the converters print a
            // null property as empty.
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }
            // Line feeds become the two characters \n, tabs become two spaces, and carriage
            // returns are dropped, so a\r\n followed by b, a tab and c ends up as a, \n, b, two
            // spaces, c on one line.
            return s.Replace("\n", @"\n").Replace("\t", "  ").Replace("\r", "");
        }

        public static void Traffic(this ILog log, string message)
        {
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, TrafficLevel, message, null);
        }

        public static void Status(this ILog log, string scheduler, int workers, int errors, int warnings, long requests, long sessions)
        {
            var evt = new LoggingEvent(MethodBase.GetCurrentMethod().DeclaringType,
                log.Logger.Repository, log.Logger.Name, StatusLevel, null, null);

            evt.Properties["Scheduler"] = scheduler;
            evt.Properties["Workers"] = workers.ToString(CultureInfo.InvariantCulture);
            evt.Properties["Errors"] = errors.ToString(CultureInfo.InvariantCulture);
            evt.Properties["Warnings"] = warnings.ToString(CultureInfo.InvariantCulture);
            evt.Properties["Requests"] = requests.ToString(CultureInfo.InvariantCulture);
            evt.Properties["Sessions"] = sessions.ToString(CultureInfo.InvariantCulture);


            log.Logger.Log(evt);

        }

        public static void Regression(this ILog log, string message)
        {
            // The text goes into the "Message" property with a null message object;
            // RegressionPatternLayout's message converter reads that property.
            var evt = new LoggingEvent(MethodBase.GetCurrentMethod().DeclaringType,
                log.Logger.Repository, log.Logger.Name, RegressionLevel, null, null);
            evt.Properties["Message"] = message;

            log.Logger.Log(evt);
        }

    }
}
