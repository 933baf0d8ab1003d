/*
 * Runs one test schedule file as a console process. Main parses the command line and hands the
 * file path, two optional pipe GUIDs and the subfolder flag to Run. Run loads the plan through
 * TaskPlanParser and opens a sentinel, a command and a notification server around it. The command
 * server's stop and status requests are forwarded to the plan, and the process waits for the plan
 * to finish or for its time limit. Both the parser and the plan get one shared static
 * EventAggregator, so events the plan publishes reach the notification server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using log4net;
using log4net.Config;
using Prism.Events;
using TestScheduler.Events;

namespace TestScheduler
{
    class Program
    {
        private const int WaitSecondsForTaskCompletion = 30;

        private static readonly ILog Log = LogManager.GetLogger(typeof (Program));
        private static readonly IEventAggregator EventAggregator = new EventAggregator();

        static void Main(string[] args)
        {
            // Logging is set up from log4net.config in the executable's base directory rather than
            // the working directory, so launching from elsewhere still finds it.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            var programArguments = new ProgramArguments();
            // On a parse failure, including a missing required --file, the usage text is written and
            // the process exits with code 2.
            var parserResult = new CommandLine.Parser(s => s.HelpWriter = null).ParseArguments<ProgramArguments>(args);
            if(parserResult is Parsed<ProgramArguments> parsed)
            {
                programArguments = parsed.Value;
                string filePath = programArguments.File;
                string notificationPipeName = programArguments.NotificationPipeName;
                string commandPipeName = programArguments.CommandPipeName;
                bool createSubfolder = !programArguments.SkipSubfolder;

                // Run ends the process with Environment.Exit itself, so control returns here only
                // if Run throws.
                Run(filePath, notificationPipeName, commandPipeName, createSubfolder);

                Environment.Exit(0);
            }
            else
            {
                Console.Error.WriteLine(programArguments.GetUsage(parserResult));
                Environment.Exit(2);
            }
        }

        private static void Run(string filePath, string notificationPipeName, string commandPipeName, bool createSubfolder)
        {
            Log.Info(string.Format("Running test schedule at {0}", filePath));

            // A missing or empty path, or one that does not exist, stops the process with exit
            // code 2 before any server is opened.
            if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Log.Error(string.Format("Invalid file name: {0}", filePath));
                Environment.Exit(2);
            }

            // Marking faulted, unwaited tasks as observed keeps their exceptions from escalating;
            // they are only logged.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                args.SetObserved();
                HandleUnobserverExceptions(args.Exception);
            };

            Guid notificationPipeToken;
            // Each pipe token is the given GUID when it parses, otherwise a fresh random GUID.
            // Either way it is logged so a client can find the pipe.
            if(string.IsNullOrEmpty(notificationPipeName) || !Guid.TryParse(notificationPipeName, out notificationPipeToken))
            {
                notificationPipeToken = Guid.NewGuid();
            }
            Log.Info(string.Format("Notification pipe token is {0}", notificationPipeToken));

            Guid commandPipeToken;
            if(string.IsNullOrEmpty(commandPipeName) || !Guid.TryParse(commandPipeName, out commandPipeToken))
            {
                commandPipeToken = Guid.NewGuid();
            }
            Log.Info(string.Format("Command pipe token is {0}", commandPipeToken));

            Log.Info(string.Format("Create subfolder is set to {0}", createSubfolder));

            var taskPlan = TaskPlanParser.ParseTaskPlan(filePath, EventAggregator);
            taskPlan.CreateSubfolder = createSubfolder;

            using(var sentinelServer = new TestSchedulerSentinelServer(Process.GetCurrentProcess().Id, Path.GetFullPath(filePath), notificationPipeToken, commandPipeToken))
            using(var commandServer = new TestSchedulerCommandServer(commandPipeToken))
            using(var notificationServer = new TestSchedulerNotificationServer(notificationPipeToken, EventAggregator))
            {
                // The sentinel server gets this process id, the full schedule path and both
                // tokens.
                sentinelServer.Run();

                // Handlers are attached before Start so that commands arriving as soon as the
                // server listens already reach the plan.
                commandServer.FullStopReceived += (s, e) => taskPlan.Stop();
                commandServer.TaskStopReceived += (s, e) => taskPlan.StopTask(e.Id);
                commandServer.StatusReportRequestReceived += (s, e) => taskPlan.ReportStatus();

                commandServer.Start();
                notificationServer.Start();

                var taskPlanCompletedEvent = taskPlan.Run();
                TimeSpan maxDuration = TimeSpan.FromHours(taskPlan.Settings.MaxDurationHours);
                // Waits on the handle from taskPlan.Run for at most MaxDurationHours. For example,
                // 2 gives a two-hour limit, and 0 only checks whether the plan has already
                // finished. A false result means the limit was reached.
                bool completedNormally = taskPlanCompletedEvent.WaitOne(maxDuration);

                // TaskPlanCompletedEvent is published on both paths, whether the plan finished or
                // timed out.
                EventAggregator.GetEvent<TaskPlanCompletedEvent>().Publish(new TaskPlanCompletedPayload(EventAggregator));

                if(!completedNormally)
                {
                    // After a timeout the plan is told to stop and given a fixed grace period
                    // before the servers close.
                    WrapUp(taskPlan);
                }
                else
                {
                    //give time for command and notification server to respond
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }

                Log.InfoFormat("Shutting down");

                // Servers stop in reverse order of starting, and the sentinel goes last.
                notificationServer.Stop();
                commandServer.Stop();
                sentinelServer.Stop();
            }
            
            Environment.Exit(0);
        }

        private static void HandleUnobserverExceptions(AggregateException aggregateException)
        {
            // Handle calls the lambda for each inner exception. Returning true for every one means
            // Handle never rethrows, and nested AggregateExceptions are unwrapped recursively so
            // only leaf exceptions get logged.
            aggregateException?.Handle(ex =>
            {
                var exception = ex as AggregateException;
                if(exception != null)
                {
                    HandleUnobserverExceptions(exception);
                    return true;
                }
                Log.Error("Unobserved exception: ", ex);
                return true;
            });
        }

        private static void WrapUp(TaskPlan taskPlan)
        {
            // Stop is requested first and the sleep follows. Nothing checks whether tasks actually
            // ended within the 30 seconds.
            taskPlan.Stop();
            Log.InfoFormat(string.Format("Giving it {0} seconds to wrap-up...", WaitSecondsForTaskCompletion));
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(WaitSecondsForTaskCompletion));
        }
    }

    /// <summary>
    /// Command-line options bound by CommandLineParser. Only --file is required, and the two pipe
    /// options are strings that Run tries to read as GUIDs.
    /// </summary>
    public class ProgramArguments
    {
        [Option('F', "file", Required = true, HelpText = "Test schedule file")]
        public string File { get; set; }

        [Option('N', "pipe1", Required = false, HelpText = "Notification pipe ID (GUID)")]
        public string NotificationPipeName { get; set; }

        [Option('C', "pipe2", Required = false, HelpText = "Command pipe ID (GUID)")]
        public string CommandPipeName { get; set; }

        /// <summary>
        /// Run inverts this flag, so a subfolder for results is created unless -S is given.
        /// </summary>
        [Option('S', "skip-subfolder", Required = false, Default = false, HelpText = "Skip creating subfolder for the results")]
        public bool SkipSubfolder { get; set; }

        /// <summary>
        /// Builds help text listing the options for the given parse result. The assignment to a
        /// string uses HelpText's implicit conversion.
        /// </summary>
        public string GetUsage(ParserResult<ProgramArguments> parserResult)
        {
            var usage = new HelpText
            {
                Heading = new HeadingInfo("TestScheduler v1.0.0"),
                AdditionalNewLineAfterOption = true,
                AddDashesToOption = true,
            };
            usage.AddOptions(parserResult);

            string usageText = usage;

            return usageText;
        }
    }
}
