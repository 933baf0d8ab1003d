/*
 * Parses key=value arguments and takes one of two paths. With pipecmd=2 it serves a single
 * app-structure request over a named pipe. Otherwise it reads a config file, applies command-line
 * overrides, validates any scenario, configures log4net and runs the chosen worker under a
 * scheduler until it finishes or is cancelled. The static _cancelled flag is set by the
 * cancel-pipe task and read by Execute to pick the exit code. Run turns each failure into an
 * ExitCode, and Main ends the process with Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Schedulers;
using SDKExerciserService.Driver.Workers;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using ExitCode = SDKExerciserService.Driver.Logging.GlobalValues.ExitCode;

namespace SDKExerciserConsole
{
    /// <summary>
    /// The start of the driver: SDKExerciserConsole.exe config=&lt;file&gt; [key=value ...], where every
    /// key but config (c), pipecmd and pipename overrides the Config property of that name.
    /// pipecmd=1 serves a cancel pipe on pipename; pipecmd=2 answers one app-structure request on it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Volatile because the cancel-pipe task writes it on a pool thread and Execute reads it on
        /// the main thread after the wait.
        /// </summary>
        private static volatile bool _cancelled;

        public static void Main(string[] args)
        {
            // An exception that escapes any other thread ends the process with the same code that
            // Main's own catch uses.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Environment.Exit((int)ExitCode.UnhandledException);
            ExitCode exitCode;
            try
            {
                exitCode = Run(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                exitCode = ExitCode.UnhandledException;
            }
            // Exit at once: after a run, returning from Main can keep Mono waiting for many seconds.
            Environment.Exit((int)exitCode);
        }

        private static ExitCode Run(string[] args)
        {
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var overrides = new JObject();
            foreach (var arg in args)
            {
                // Splitting at most in two lets a value contain '='; an argument without '=' gives
                // one part and is refused below.
                var split = arg.Split(new[] { '=' }, 2);
                var key = split[0].Trim().ToLowerInvariant();
                key = key == "c" ? "config" : key;
                // IgnoreCase finds the property whatever its spelling; property.Name supplies the
                // declared spelling used as the JSON key below.
                var property = typeof(Config).GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Refused when there is no value, or when the key is neither a Config property nor
                // one of the three reserved keys.
                if (split.Length < 2 || (property == null && key != "config" && key != "pipecmd" && key != "pipename"))
                {
                    Console.Error.WriteLine($"Invalid argument <{arg}>");
                    return ExitCode.InvalidArguments;
                }
                // Surrounding quotes are stripped; a repeated key keeps its last value.
                arguments[key] = split[1].Trim('"');
                // Example: ConcurrentUsers=5 stores the string "5" under "ConcurrentUsers", and
                // PopulateObject later converts it to the property's type.
                if (property != null)
                    overrides[property.Name] = arguments[key];
            }
            arguments.TryGetValue("pipename", out var pipename);
            arguments.TryGetValue("pipecmd", out var pipecmd);
            // The config for this request arrives over the pipe, so no config file is read.
            if (pipecmd == "2")
                return GetAppStructure(pipename);

            // Without a config, the parameter description is printed and the run fails.
            if (!arguments.TryGetValue("config", out var configFile))
            {
                Console.WriteLine(DocumentationCreation.GenerateParametersDescription());
                return ExitCode.InvalidArguments;
            }

            Config config;
            try
            {
                config = Config.ParseConfigFile(new FileInfo(configFile));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Failed to parse config file <{configFile}>: {e.Message}");
                return ExitCode.ConfigParseError;
            }
            try
            {
                // Applied after the file is parsed, so command-line values win; a value that
                // cannot be converted ends the run with InvalidArguments.
                JsonConvert.PopulateObject(overrides.ToString(), config);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Invalid argument: {e.Message}");
                return ExitCode.InvalidArguments;
            }
            // ToList enumerates every item, so an error in any of them surfaces here; the list
            // itself is dropped.
            try
            {
                // A scenario the driver cannot parse is refused before any worker starts.
                if (config.Worker == Config.WorkerEnum.ScenarioWorker && config.Scenario != null)
                    Scenario.DeserializeScenarioItems(config.Scenario).ToList();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return ExitCode.ConfigParseError;
            }

            // These are set before XmlConfigurator.Configure so they are in place when the
            // configuration is loaded; a null LogDir becomes empty.
            GlobalContext.Properties["LogDir"] = config.LogDir ?? "";
            GlobalContext.Properties["ConfigName"] = config.ConfigName;
            XmlConfigurator.Configure();
            Notify.Notifier = new LogNotifier();
            var log = LogManager.GetLogger(typeof(Program));
            try
            {
                // The cancel pipe is served only for pipecmd=1; any other value runs without one.
                return Execute(config, pipecmd == "1" ? pipename : null);
            }
            catch (Exception e)
            {
                ScenarioLogger.LogException(e);
                Console.Error.WriteLine(e.Message);
                return ExitCode.ExecutionError;
            }
            finally
            {
                // ScenarioLogger counts and writes from the thread pool; its last entries land first.
                Thread.Sleep(500);
                // The last status line carries the run's totals.
                log.Status("", GlobalValues.WorkerCount, GlobalValues.ErrorCount, GlobalValues.WarningCount, GlobalValues.RequestCount, GlobalValues.SessionCount);
                // Shutdown flushes and closes the appenders, which has to happen before Main calls
                // Environment.Exit.
                LogManager.Shutdown();
            }
        }

        private static ExitCode Execute(Config config, string cancelPipeName)
        {
            // Any other creation method leaves the user list unset.
            if (config.UserCreationMethod == Config.UsernameCreationEnum.FromFile)
                WorkerMethods.SetUserList(config.UsernameFilePath);
            else if (config.UserCreationMethod == Config.UsernameCreationEnum.FromList)
                WorkerMethods.SetUserList(config.UserList);
            var worker = WorkerMethods.GetWorker(config);
            // Example: 300 gives five minutes; 0 or a negative value is passed to the scheduler as
            // null.
            var executionTime = config.ExecutionTime > 0 ? TimeSpan.FromSeconds(config.ExecutionTime) : (TimeSpan?)null;

            IScheduler scheduler;
            // LinearScheduler receives RampupDelay as a raw number, while SessionScheduler
            // receives it as seconds. The default case covers SessionScheduler and any other
            // value.
            switch (config.Scheduler)
            {
                case Config.SchedulerEnum.LinearScheduler:
                    scheduler = new LinearScheduler(config.RampupDelay, config.ConcurrentUsers, executionTime);
                    break;
                case Config.SchedulerEnum.DistributedScheduler:
                    scheduler = new DistributedScheduler(config.ArrivalPattern, config.ConcurrentUsers, executionTime, config.InstanceNumber);
                    break;
                default:
                    scheduler = new SessionScheduler(TimeSpan.FromSeconds(config.RampupDelay), config.ConcurrentUsers, executionTime);
                    break;
            }
            // Disposal at the end of this block also follows a cancel, so the scheduler can be
            // disposed twice.
            using (scheduler)
            {
                // Published before the pipe and the workers start, so both see the scheduler's
                // token.
                Notify.CancellationToken = scheduler.GetCancellationToken();
                if (cancelPipeName != null)
                    Task.Run(() => ServeCancelPipe(cancelPipeName, scheduler));
                scheduler.StartTickTimer();
                scheduler.Start(worker);
                // Blocks until every session ends or the scheduler is disposed by a cancel.
                scheduler.AsyncWaitAll().Wait();
            }
            return _cancelled ? ExitCode.Cancelled : ExitCode.Success;
        }

        /// <summary>
        /// 008's NamedPipeClient: reads "SDKExerciser:&lt;pid&gt;", then sends commands, one a line.
        /// </summary>
        private static void ServeCancelPipe(string pipename, IScheduler scheduler)
        {
            // When a client disconnects, ReadLine returns null, the pipe is disposed and a new
            // server instance waits for the next client.
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipename, PipeDirection.InOut))
                {
                    pipe.WaitForConnection();
                    var reader = Handshake(pipe);
                    string command;
                    while ((command = reader.ReadLine()) != null)
                    {
                        // Whitespace around the command is ignored; any other line is skipped.
                        if (command.Trim() != "Cancel")
                            continue;
                        _cancelled = true;
                        // Disposing the scheduler is how the run is cancelled; a repeated Cancel
                        // disposes it again.
                        scheduler.Dispose();
                    }
                }
            }
        }

        private static StreamReader Handshake(NamedPipeServerStream pipe)
        {
            // AutoFlush sends the handshake at once, before the server blocks on reading. The
            // writer is never disposed, because disposing it would close the pipe.
            var writer = new StreamWriter(pipe) { AutoFlush = true };
            writer.WriteLine($"SDKExerciser:{Process.GetCurrentProcess().Id}");
            return new StreamReader(pipe);
        }

        /// <summary>
        /// 001's DoGetAppStructure: after the handshake it sends the config as one JSON line and reads
        /// back one line: the AppStructure JSON, or "ERROR:&lt;message&gt;".
        /// </summary>
        private static ExitCode GetAppStructure(string pipename)
        {
            using (var pipe = new NamedPipeServerStream(pipename, PipeDirection.InOut))
            {
                pipe.WaitForConnection();
                var reader = Handshake(pipe);
                string reply;
                var exitCode = ExitCode.Success;
                try
                {
                    // A missing line makes DeserializeObject throw on null, which is answered as
                    // an ERROR reply.
                    var worker = new GetAppStructureWorker(JsonConvert.DeserializeObject<Config>(reader.ReadLine()));
                    worker.New(CancellationToken.None).Wait();
                    // Formatting.None keeps the reply on one line.
                    reply = worker.AppStructure.ToString(Formatting.None);
                }
                catch (Exception e)
                {
                    // Wait wraps failures in an AggregateException; unwrapping one level sends the
                    // worker's own message.
                    reply = "ERROR:" + (e is AggregateException ? e.InnerException : e).Message;
                    exitCode = ExitCode.ExecutionError;
                }
                // The reply has no line ending, and Flush is needed because this writer has no
                // AutoFlush; the using block then closes the pipe.
                var writer = new StreamWriter(pipe);
                writer.Write(reply);
                writer.Flush();
                return exitCode;
            }
        }
    }
}
