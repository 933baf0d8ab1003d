using System;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Tests.Driver
{
    /// <summary>The driver's tests share its static state (counters, user list, log), so they run one at a time.</summary>
    [CollectionDefinition("Driver", DisableParallelization = true)]
    public class DriverCollection { }

    /// <summary>Keeps what the driver logs through log4net in memory.</summary>
    internal static class DriverLog
    {
        private static readonly MemoryAppender Appender = Configure();

        private static MemoryAppender Configure()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(SDKExerciserService.Driver.Workers.Config).Assembly);
            var appender = new MemoryAppender();
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
            return appender;
        }

        internal static void Clear() => Appender.Clear();

        internal static string Prop(LoggingEvent e, string name) => (e.LookupProperty(name) ?? "").ToString();

        internal static LoggingEvent[] Events => Appender.GetEvents();

        /// <summary>The logged events once the predicate holds (logging runs on the thread pool).</summary>
        internal static LoggingEvent[] WaitFor(Func<LoggingEvent[], bool> done, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            LoggingEvent[] events;
            while (!done(events = Events) && DateTime.UtcNow < until) Thread.Sleep(20);
            return events;
        }

        internal static LoggingEvent[] Ends(LoggingEvent[] events, string action) =>
            events.Where(e => e.RenderedMessage == "End" && Prop(e, "Action").StartsWith(action)).ToArray();

        internal static string Errors(LoggingEvent[] events) =>
            string.Join("\n", events.Where(e => e.Level == SDKExerciserService.Driver.Logging.Log4NetExtensions.ScenarioErrorLevel).Select(e => Prop(e, "Error")));
    }
}
