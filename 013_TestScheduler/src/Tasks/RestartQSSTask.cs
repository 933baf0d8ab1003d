/*
 * Restarts a chosen set of Windows services on a target machine as a schedulable task. DoTask
 * hands off to RunRestartTask, which publishes TaskStartedEvent and awaits RestartService for each
 * selected entry in turn. RestartService races DoRestartService against a computed deadline.
 * DoRestartService stops the entry's installed services in order and starts them in reverse,
 * through the blocking StopService and StartService retry loops. Every exception is mapped to a
 * TaskCompletedEvent status, so failures reach listeners as events rather than as a faulted Task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO.TaskSettings;

namespace TestScheduler.Tasks
{
    public class RestartQSSTask : ITask
    {
        #region Fields

        private readonly ILog _log = LogManager.GetLogger(typeof(RestartQSSTask));
        /// <summary>
        /// Maps each accepted restart name to the service names it restarts, listed in stop order;
        /// starts run in reverse. Repository lists every service with its own name last, so it is
        /// stopped last and started first. RestartService rejects any name that is not a key here.
        /// </summary>
        private static readonly Dictionary<string, string[]> RestartMatrix = 
            new Dictionary<string, string[]>
            {
                { "Engine", new[] { "QlikSenseEngineService" }},
                { "Proxy", new[] { "QlikSenseProxyService" }},
                { "Scheduler", new[] { "QlikSenseSchedulerService" }},
                { "Printing", new[] { "QlikSensePrintingService" }},
                { "Dispatcher", new[] { "QlikSenseServiceDispatcher" }},
                { "Repository", new[]
                    {
                        "QlikSenseEngineService",
                        "QlikSenseProxyService",
                        "QlikSenseSchedulerService",
                        "QlikSenseServiceDispatcher",
                        "QlikSensePrintingService",
                        "QlikSenseRepositoryService"
                    }
                }
            };

        private const int WaitIntervalSeconds = 5;   // Time to bring service down (regardless of success state).
        private const int WaitBetweenRetriesSeconds = 120; // Time to wait for the requested service status before retrying.
        #endregion
        #region Properties

        public int TaskId { get; }

        public string TaskName { get; }
        /// <summary>
        /// Supplies the target machine (Server), the per-service flags, and RestartTimeoutSeconds.
        /// RestartTimeoutSeconds bounds each stop or start loop and also sizes the overall deadline
        /// in RestartService.
        /// </summary>
        public RestartQSSTaskSettingsDTO Settings { get; }
        #endregion
        #region Constructor

        public RestartQSSTask(int taskId, string taskName, RestartQSSTaskSettingsDTO settings)
        {
            TaskId = taskId;
            TaskName = taskName;
            Settings = settings;
        }

        #endregion
        #region Methods

        public Task DoTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
#pragma warning disable 4014
            // StartNew returns the outer Task wrapping RunRestartTask; it is unwrapped so
            // awaiting it waits for the restart.
            return Task.Factory.StartNew<Task>(ea => RunRestartTask((IEventAggregator) ea, cancellationToken), eventAggregator).Unwrap();
#pragma warning restore 4014
        }

        /// <summary>
        /// Each path through the try or one of the catches publishes exactly one
        /// TaskCompletedEvent. OperationCanceledException maps to Cancelled,
        /// System.TimeoutException to TimedOut, and every other exception to Faulted. Exceptions
        /// are logged and not rethrown, so the returned Task completes normally.
        /// </summary>
        private async Task RunRestartTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            eventAggregator.GetEvent<TaskStartedEvent>().Publish(new TaskStartedPayload(TaskId, TaskName, eventAggregator));
            _log.Info("Restart Qlik Sense Services task started");

            // The token is consulted only here, before the first restart. Once services begin
            // restarting, cancellation is no longer observed.
            try
            {
                // If this throws it'll get cought by the OperationCanceledException handler.
                // ReSharper disable once PossibleNullReferenceException
                cancellationToken.ThrowIfCancellationRequested();

                // Restart services.
                if (Settings.RestartRepository)
                {
                    // Repository's entry already covers every other service, so this branch
                    // reports success and bypasses the individual flags.
                    await RestartService("Repository").ConfigureAwait(false);
                    eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Success, eventAggregator));
                    return; // Do not restart any other ones since that wouldn't work. 
                }
                // The remaining flags run in a fixed order, and each restart is awaited so only
                // one entry is in progress at a time. No flag here selects the Dispatcher entry on
                // its own.
                if (Settings.RestartEngine)
                    await RestartService("Engine").ConfigureAwait(false);

                if (Settings.RestartProxy)
                    await RestartService("Proxy").ConfigureAwait(false);

                if (Settings.RestartScheduler)
                    await RestartService("Scheduler").ConfigureAwait(false);

                if (Settings.RestartPrinting)
                    await RestartService("Printing").ConfigureAwait(false);
                
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Success, eventAggregator));
            }
            catch (OperationCanceledException)
            {
                _log.Info("Restart Qlik Sense Services task has been cancelled");
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Cancelled, eventAggregator));
            }
            catch (AggregateException ae)
            {
                // Handle logs each inner exception and marks it handled, so none is rethrown.
                ae.Handle(ex =>
                {
                    _log.Error("Restart Qlik Sense Services task failed", ex);
                    return true;
                });
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
            }
            catch (System.TimeoutException ex)
            {
                _log.Error("Restart Qlik Sense Services task timed out", ex);
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.TimedOut, eventAggregator));
            }
            catch(ArgumentException ex)
            {
                _log.Error("Restart Qlik Sense Services task failed", ex);
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
            }
            catch (Exception ex)
            {
                _log.Error("Unexpected exception", ex);
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Faulted, eventAggregator));
            }
        }

        /// <summary>
        /// Validates the name before starting any work, so an unknown name becomes an
        /// ArgumentException that RunRestartTask reports as Faulted.
        /// </summary>
        private async Task RestartService(string svc)
        {
            if (!RestartMatrix.ContainsKey(svc)) throw new ArgumentException($"Invalid service name: {svc}");
            var restartServiceTask = DoRestartService(svc);
            // The deadline is RestartTimeoutSeconds per listed service plus the fixed pauses in
            // DoRestartService: n-1 between stops and n before starts, 2n-1 in all. With
            // RestartTimeoutSeconds 60, Engine (n=1) gets 60 + 1*5 = 65 seconds and Repository
            // (n=6) gets 360 + 11*5 = 415 seconds. Here n counts matrix entries, not the installed
            // subset.
            var timeoutSeconds = (Settings.RestartTimeoutSeconds*RestartMatrix[svc].Length) + (2*RestartMatrix[svc].Length - 1) * WaitIntervalSeconds;
            var wait = await Task.WhenAny(restartServiceTask, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))).ConfigureAwait(false);
            // Awaiting the finished restart task again surfaces any exception it ended with, such
            // as a TimeoutException from StopService, to RunRestartTask.
            if (wait == restartServiceTask)
                await restartServiceTask.ConfigureAwait(false);
            else throw new System.TimeoutException($"Failed to restart {svc} in the alloted time limit of {timeoutSeconds} seconds.");
        }

        /// <summary>
        /// Services not installed on Settings.Server are dropped by the intersection, which keeps
        /// matrix order. If none remain, nothing is stopped or started. Stopping and starting are
        /// synchronous calls, and only the pauses between them are awaited.
        /// </summary>
        private async Task DoRestartService(string svc)
        {
            // For now, restrict to the Windows services that are installed. 
            // Users should be able to update there VMs and not have to bother with the task.
            var allowedServices = ServiceController.GetServices(Settings.Server).Select(s => s.ServiceName);
            var servicesToRestart = RestartMatrix[svc].Intersect(allowedServices).ToArray();
            for (var i = 0; i < servicesToRestart.Length; i++)
            {
                StopService(servicesToRestart[i]);
                if (i != (servicesToRestart.Length - 1))
                    await Task.Delay(TimeSpan.FromSeconds(WaitIntervalSeconds)).ConfigureAwait(false);
            }
            foreach (var service in servicesToRestart.Reverse())
            {
                await Task.Delay(TimeSpan.FromSeconds(WaitIntervalSeconds)).ConfigureAwait(false);
                StartService(service);
            }
        }

        /// <summary>
        /// Returns early if the service is already stopped or refuses stop requests. Otherwise it
        /// sends Stop, skipping this while a stop is already pending, and waits up to
        /// WaitBetweenRetriesSeconds. It repeats until the service reports Stopped or
        /// RestartTimeoutSeconds has elapsed. Elapsed time is checked only between attempts, so a
        /// single attempt can run past the bound.
        /// </summary>
        private void StopService(string serviceName)
        {
            _log.Info($"Stopping service {serviceName}");
            using (var sc = new ServiceController(serviceName, Settings.Server))
            {
                // Service doesn't need to be stopped.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    _log.Info($"Service {serviceName} already has {sc.Status} status");
                    return;
                }

                if (!sc.CanStop)
                {
                    _log.Info($"Service {serviceName} can not be stopped");
                    return;
                }

                var retries = 0;
                bool done = false;
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // With RestartTimeoutSeconds 60, the first wait may take the full 120 seconds,
                // after which the loop exits. With zero or less, the loop never runs and the
                // method throws, reporting 1 retry.
                while (!done && stopWatch.Elapsed < TimeSpan.FromSeconds(Settings.RestartTimeoutSeconds))
                {
                    if (sc.Status != ServiceControllerStatus.StopPending)
                        sc.Stop();
                    try
                    {
                        // This can throw
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(WaitBetweenRetriesSeconds));
                        done = true;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        _log.Warn($"{retries} Failed to stop the service {serviceName}");
                        // Refresh reloads the cached Status, so the check below sees the current
                        // state rather than the value read before the wait.
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            done = true;
                        }
                        else
                            retries++;
                    }
                }
                if (!done)
                    throw new System.TimeoutException($"Failed to stop the {serviceName} service after {retries+1} retries");
            }
            _log.Info($"Service {serviceName} stopped");
        }

        /// <summary>
        /// Same pattern as StopService, targeting Running. It has no capability check, sends Start
        /// unless a start is already pending, and uses the same retry loop and time bound.
        /// </summary>
        private void StartService(string serviceName)
        {
            _log.Info($"Starting service {serviceName}");
            using (var sc = new ServiceController(serviceName, Settings.Server))
            {
                // Service doesn't need to be started.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    _log.Info($"Service {serviceName} already has {sc.Status} status");
                    return;
                }

                var retries = 0;
                bool done = false;
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                while (!done && stopWatch.Elapsed < TimeSpan.FromSeconds(Settings.RestartTimeoutSeconds))
                {
                    if (sc.Status != ServiceControllerStatus.StartPending)
                        sc.Start();
                    try
                    {
                        // This can throw
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(WaitBetweenRetriesSeconds));
                        done = true;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        _log.Warn($"{retries} Failed to stop the service {serviceName}");
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            done = true;
                        }
                        else
                            retries++;
                    }
                }
                if (!done)
                    throw new System.TimeoutException($"Failed to start the {serviceName} service after {retries+1} retries");
            }
            _log.Info($"Service {serviceName} started");
        }

        #endregion
    }
}
