/*
 * Runs SDKExerciserConsole.exe as a hidden child process for one scheduled task and reports the
 * outcome over Prism events. DoTask starts a background run that publishes TaskStartedEvent,
 * builds the command line from the task and global settings, then blocks on a shared
 * ManualResetEvent. Process exit, token cancellation and the output handler reaching the error
 * limit all set that event, and the wait also ends after the maximum duration. The run then works
 * out which case happened and publishes a TaskCompletedEvent with Success, Faulted, Cancelled or
 * TimedOut.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using TestSchedule.DTO.TaskSettings;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using log4net;
using TestSchedule.DTO;

namespace TestScheduler.Tasks
{
    public class SDKExerciserTask : ITask
    {
        /// <summary>
        /// Created fresh on each run and set by the Exited handler, the cancellation callback or
        /// the output handler; whichever fires first releases the wait in RunSDKExerciserTask.
        /// </summary>
        private ManualResetEvent _mre;
        /// <summary>
        /// Copied from the settings; a negative value turns the error-count check off.
        /// </summary>
        private readonly int _maxNumberOfErrors;
        /// <summary>
        /// Latest error count parsed from the process output; volatile because output callbacks
        /// write it outside the run's own thread.
        /// </summary>
        private volatile int _errorCount;

        private readonly ILog _log = LogManager.GetLogger(typeof(SDKExerciserTask));

        public int TaskId { get; }
        public string TaskName { get; }
        /// <summary>
        /// Read when the command line is built at the start of a run, so set it before DoTask for
        /// the log directory to include it.
        /// </summary>
        public string ResultsSubfolder { get; set; }
        public SDKExerciserTaskSettingsDTO Settings { get; }
        public SettingsDTO GlobalSettings { get; }

        public SDKExerciserTask(int taskId, string taskName, SDKExerciserTaskSettingsDTO settings, SettingsDTO globalSettings)
        {
            TaskId = taskId;
            TaskName = taskName;
            Settings = settings;
            GlobalSettings = globalSettings;
            _maxNumberOfErrors = settings.MaxNumberOfErrors;
        }

        public Task DoTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            // Passes the aggregator as the StartNew state object; the token goes only to the run,
            // which catches its own cancellation exception, so cancellation does not fault the
            // returned task.
            return Task.Factory.StartNew(ea => RunSDKExerciserTask((IEventAggregator) ea, cancellationToken), eventAggregator);
        }

        private void RunSDKExerciserTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            // E.g. MaxDurationHours of 2 lets the process run for two hours before the wait gives
            // up and the timeout path kills it.
            var maxDuration = TimeSpan.FromHours(GlobalSettings.MaxDurationHours);
            _mre = new ManualResetEvent(false);

            // Published before the process is launched, so a failed start still shows a started
            // event followed by a Faulted completion.
            eventAggregator.GetEvent<TaskStartedEvent>().Publish(new TaskStartedPayload(TaskId, TaskName, eventAggregator));
            using (var process = new Process())
            {
                // Output is redirected, with shell execution off as redirection requires, so lines
                // can be read asynchronously and checked for error counts.
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = SDKExerciserFileName(),
                    Arguments = SDKExerciserArguments(),
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = GetWorkingDirectory()
                };
                _log.Info($"Invoking SDKExerciserConsole: {process.StartInfo.FileName} {process.StartInfo.Arguments}");
                // Reset per run, since the field outlives a single execution.
                _errorCount = 0;
                // Without this the Exited event is not raised, and only timeout, cancellation or
                // the error limit could end the wait.
                process.EnableRaisingEvents = true;
                process.Exited += (sender, args) => { _mre.Set(); };
                // If the token is already cancelled, the callback runs at once, so the wait
                // returns immediately and the cancellation branch is taken.
                cancellationToken.Register(() => { _mre.Set(); });
                process.OutputDataReceived += (sender, args) => ProcessOnOutputDataReceived(args);

                try
                {
                    if (process.Start())
                    {
                        // Starts asynchronous reading; each line arrives at
                        // ProcessOnOutputDataReceived.
                        process.BeginOutputReadLine();
                        // Branch order sets precedence: a timeout first, then cancellation even if
                        // the process has also exited, then a still-running process, and last the
                        // exit code.
                        if (!_mre.WaitOne(maxDuration))
                        {
                            HandleTimeout(process, eventAggregator);
                        }
                        else if (cancellationToken.IsCancellationRequested)
                        {
                            HandleCancellation(process, eventAggregator, cancellationToken);
                        }
                        else if (!process.HasExited)
                        {
                            // Reached when the output handler released the wait because the
                            // reported error count hit the limit; the process is killed and the
                            // task reported Faulted.
                            HandleSDKExerciserAbort(process, eventAggregator);
                        }
                        else if (process.ExitCode < 0)
                        {
                            // A negative exit code such as -1 is reported as Faulted, while 0 and
                            // positive codes go to the normal handler.
                            HandleSDKExerciserFatal(eventAggregator);
                        }
                        else if (process.ExitCode >= 0)
                        {
                            HandleSDKExerciserNormal(process.ExitCode, eventAggregator);
                        }
                    }
                    else
                    {
                        _log.Error($"Failed to start task \"{TaskId} - {TaskName}\"");
                        eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
                    }
                }
                catch (OperationCanceledException)
                {
                    // HandleCancellation throws this after publishing Cancelled, so it is only
                    // logged here; catching it ahead of the SystemException handler keeps it from
                    // a second, Faulted report.
                    _log.Info($"Task \"{TaskId} - {TaskName}\" has been cancelled.");
                }
                catch (SystemException ex)
                {
                    // Covers start and process errors such as a Win32Exception when the executable
                    // cannot be launched; the task is reported Faulted.
                    _log.Error($"Error while running task \"{TaskId} - {TaskName}\"", ex);
                    eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
                }
                catch (Exception ex)
                {
                    _log.Error($"Unexpected exception while running task \"{TaskId} - {TaskName}\"", ex);
                    eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
                }
            }
        }

        private void HandleSDKExerciserAbort(Process process, IEventAggregator eventAggregator)
        {
            // The process is still running here, so it is killed before Faulted is published.
            TerminateSDKExerciser(process);
            eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
        }

        private void TerminateSDKExerciser(Process process)
        {
            // Skips the kill when the process has already exited; Kill can still throw if it exits
            // meanwhile, so those two exceptions are logged rather than propagated.
            if (process.HasExited)
            {
                return;
            }
            try
            {
                process.Kill();
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                _log.Error($"Error while terminating \"{TaskId} - {TaskName}\"", e);
            }
            catch (InvalidOperationException e)
            {
                _log.Error($"Error while terminating \"{TaskId} - {TaskName}\"", e);
            }
        }

        private void HandleSDKExerciserNormal(int exitCode, IEventAggregator eventAggregator)
        {
            // Exit code 0 means Success; any positive code, e.g. 3, is reported Faulted.
            eventAggregator.GetEvent<TaskCompletedEvent>().Publish(exitCode == 0
                ? new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Success, eventAggregator)
                : new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
        }

        private void HandleSDKExerciserFatal(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
        }

        private void HandleCancellation(Process process, IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            TerminateSDKExerciser(process);
            eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Cancelled, eventAggregator));

            // Throws so the run unwinds into its OperationCanceledException handler once Cancelled
            // has been published.
            cancellationToken.ThrowIfCancellationRequested();
        }

        private void HandleTimeout(Process process, IEventAggregator eventAggregator)
        {
            // Kills the overrunning process before reporting TimedOut.
            TerminateSDKExerciser(process);
            eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.TimedOut, eventAggregator));
        }

        /// <summary>
        /// Logs every non-empty output line. Unless the limit is negative, it takes the error count
        /// from the line and releases the main wait once that count reaches the limit, e.g.
        /// "Errors:12" with a limit of 10.
        /// </summary>
        private void ProcessOnOutputDataReceived(DataReceivedEventArgs dataReceivedEventArgs)
        {
            var msg = dataReceivedEventArgs.Data;
            // A null Data marks the end of the stream, and empty lines carry nothing to log or
            // parse.
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            _log.Info(msg);
            if (_maxNumberOfErrors < 0)
            {
                return;
            }
            // Overwritten, not summed: a line without an "Errors:" field sets it back to 0, so
            // only the count in the latest line matters.
            _errorCount = GetErrorCount(msg);
            if (_errorCount >= _maxNumberOfErrors)
            {
                _mre.Set();
            }
        }

        private string SDKExerciserFileName()
        {
            // Relative paths resolve against the task's BaseDirectory, e.g. base C:\Tools with
            // path Exerciser gives C:\Tools\Exerciser\SDKExerciserConsole.exe; rooted paths are
            // used as given.
            var sdkExerciserPath = Path.IsPathRooted(Settings.SDKExerciserPath)
                ? Settings.SDKExerciserPath
                : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, Settings.SDKExerciserPath));
            return Path.Combine(sdkExerciserPath, "SDKExerciserConsole.exe");
        }

        private string GetWorkingDirectory()
        {
            // Looks for an Executions folder beside the application folder. For base C:\App\bin\,
            // GetDirectoryName drops the trailing separator and GetParent gives C:\App, so
            // C:\App\Executions is used if present, otherwise the application base directory.
            var di = Directory.GetParent(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory))
                .EnumerateDirectories("Executions")
                .FirstOrDefault();

            return di?.FullName ?? AppDomain.CurrentDomain.BaseDirectory;
        }

        private string SDKExerciserArguments()
        {
            // Builds space-separated key=value arguments, each with a trailing space; paths, the
            // config name and the app are quoted, and optional settings are skipped when null or
            // empty.
            var sb = new StringBuilder();
            var scriptFile = Path.IsPathRooted(Settings.ScriptFile)
                ? Settings.ScriptFile
                : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, Settings.ScriptFile));
            sb.Append($"config=\"{scriptFile}\" ");
            // E.g. TaskId 3, name Load and script scripts\run.json give 3-Load-run, with
            // characters invalid in file names removed.
            var configName = CleanFileName($"{TaskId}-{TaskName}-{Path.GetFileNameWithoutExtension(Settings.ScriptFile)}");
            sb.Append($"configname=\"{configName}\" ");
            if (!string.IsNullOrEmpty(Settings.Server))
            {
                sb.Append($"server={Settings.Server} ");
            }
            if (!string.IsNullOrEmpty(Settings.App))
            {
                sb.Append($"app=\"{Settings.App}\" ");
            }
            sb.Append($"ssl={Settings.SSL} ");
            if (!string.IsNullOrEmpty(Settings.Header))
            {
                sb.Append($"headername={Settings.Header} ");
            }
            if (!string.IsNullOrEmpty(Settings.VirtualProxy))
            {
                sb.Append($"virtualproxyprefix={Settings.VirtualProxy} ");
            }
            sb.Append($"iterations={Settings.Iterations} ");
            if (!string.IsNullOrEmpty(Settings.UsernamePrefix))
            {
                sb.Append($"usernameprefix={Settings.UsernamePrefix} ");
            }
            sb.Append($"concurrentusers={Settings.ConcurrentUsers} ");
            // Formatted with two decimals and the invariant culture, so 1.5 becomes 1.50 even
            // where the local decimal separator is a comma.
            sb.Append($"rampupdelay={Settings.RampupSeconds.ToString("0.00", CultureInfo.InvariantCulture)} ");
            sb.Append($"executiontime={Settings.DurationSeconds} ");
            sb.Append($"instancenumber={Settings.InstanceNumber} ");
            if (!string.IsNullOrEmpty(Settings.AppMode))
            {
                sb.Append($"appmode={Settings.AppMode} ");
            }

            sb.Append($"newuserforeachiteration={Settings.NewUserForEachIteration} ");

            // The wait time is sent only together with the wait setting.
            if (!string.IsNullOrEmpty(Settings.AfterIterationWait))
            {
                sb.Append($"afteriterationwait={Settings.AfterIterationWait} ");
                sb.Append($"afteriterationwaittime={Settings.AfterIterationWaitTime} ");
            }

            // The global log folder resolves against the global BaseDirectory, and the results
            // subfolder, when set, is appended beneath it.
            var logFolder = Path.IsPathRooted(GlobalSettings.LogFolder)
                ? GlobalSettings.LogFolder
                : Path.GetFullPath(Path.Combine(GlobalSettings.BaseDirectory, GlobalSettings.LogFolder));
            if (!string.IsNullOrEmpty(ResultsSubfolder))
            {
                logFolder = Path.Combine(logFolder, ResultsSubfolder);
            }
            // The trailing separator is stripped so the closing quote is not preceded by a
            // backslash, which Windows command-line parsing reads as an escaped quote.
            sb.Append($"logDir=\"{RemoveTrailingPathSeparator(logFolder)}\" ");

            return sb.ToString();
        }

        private static string RemoveTrailingPathSeparator(string path)
        {
            // Removes a single trailing separator only: C:\logs\ becomes C:\logs, and a path
            // ending in the alternative separator is left unchanged.
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path.Substring(0, path.Length - 1) : path;
        }

        private static string CleanFileName(string fileName)
        {
            // Removes every character that Path.GetInvalidFileNameChars lists, e.g. A:B becomes AB
            // on Windows.
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Returns the number after the first "Errors:" in the line, or 0 when there is none; e.g.
        /// "Users:5\tErrors:7" gives 7.
        /// </summary>
        public static int GetErrorCount(string msg)
        {
            var errCount = 0;
            var matchErrorCount = Regex.Match(msg, @"Errors:(\d+)\t*");
            if (matchErrorCount.Success)
            {
                errCount = int.Parse(matchErrorCount.Groups[1].Value);
            }
            return errCount;
        }
    }
}
