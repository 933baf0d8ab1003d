/*
 * Runs a built set of tasks and tracks each task's status from the started and completed events.
 * Run hooks those events, gives each trigger its task's cancellation token, initializes the
 * triggers and starts the time emitter. Each completion updates the status table and, under the
 * Stop failure mode, may stop the whole plan. Once every status is final, the plan releases its
 * subscriptions and sets the handle Run returned. ReportStatus publishes the table as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Prism.Events;
using TestSchedule.DTO;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestScheduler.Tasks;

namespace TestScheduler
{
    /// <summary>
    /// The tasks of a schedule with their triggers (helper offset tasks included), as TaskPlanBuilder
    /// made them. Run starts the triggers and the time events; the returned handle is set once every
    /// task has completed, whatever its status.
    /// </summary>
    public class TaskPlan
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(TaskPlan));
        private readonly IEventAggregator _eventAggregator;
        private readonly TimeEventEmitter _timeEventEmitter;
        private readonly Dictionary<int, ITask> _tasks;
        private readonly Dictionary<int, ITaskTrigger> _taskTriggers;
        /// <summary>
        /// Subscriptions made by the builder; they are disposed together with the plan's own when
        /// the plan completes.
        /// </summary>
        private readonly Dictionary<int, SubscriptionToken> _subscriptionTokens;
        /// <summary>
        /// One source per task id, created up front so Stop can cancel any task by its id.
        /// </summary>
        private readonly Dictionary<int, CancellationTokenSource> _cancellationTokenSources;
        /// <summary>
        /// Every task starts as NotStarted; this table, locked on itself, decides completion and
        /// feeds ReportStatus.
        /// </summary>
        private readonly Dictionary<int, TaskStatus> _taskStatuses;
        private readonly List<SubscriptionToken> _planSubscriptionTokens = new List<SubscriptionToken>();
        private readonly ManualResetEvent _completed = new ManualResetEvent(false);
        /// <summary>
        /// Holds 0 or 1 and is swapped atomically, so Complete shuts down only once even when
        /// called from several threads.
        /// </summary>
        private int _isCompleted;

        public TaskPlan(string name, IEventAggregator eventAggregator, TimeEventEmitter timeEventEmitter, SettingsDTO settings,
            Dictionary<int, ITask> tasks, Dictionary<int, ITaskTrigger> taskTriggers, Dictionary<int, SubscriptionToken> subscriptionTokens)
        {
            Name = name;
            Settings = settings;
            _eventAggregator = eventAggregator;
            _timeEventEmitter = timeEventEmitter;
            _tasks = tasks;
            _taskTriggers = taskTriggers;
            _subscriptionTokens = subscriptionTokens;
            _cancellationTokenSources = tasks.Keys.ToDictionary(id => id, id => new CancellationTokenSource());
            _taskStatuses = tasks.Keys.ToDictionary(id => id, id => TaskStatus.NotStarted);
        }

        public string Name { get; }

        public SettingsDTO Settings { get; }

        /// <summary>
        /// When set, SDKExerciser tasks write their results into one subfolder of the log folder
        /// for this run.
        /// </summary>
        public bool CreateSubfolder { get; set; }

        public WaitHandle Run()
        {
            if (CreateSubfolder)
            {
                // The plan name plus the local start time to the second, so runs started a second
                // or more apart get different folders.
                var subfolder = $"{Name}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
                foreach (var task in _tasks.Values.OfType<SDKExerciserTask>())
                    task.ResultsSubfolder = subfolder;
            }

            // The status subscriptions are made before the triggers start, so early start or
            // completion events are not missed.
            _planSubscriptionTokens.Add(_eventAggregator.GetEvent<TaskStartedEvent>().Subscribe(OnTaskStarted));
            _planSubscriptionTokens.Add(_eventAggregator.GetEvent<TaskCompletedEvent>().Subscribe(OnTaskCompleted));
            _log.Info($"Running task plan \"{Name}\" with {_tasks.Count} tasks");
            // With no tasks, no completion event will ever come, so the handle is set at once.
            if (_tasks.Count == 0)
                Complete();

            // Each trigger gets the token of the task with the same id before any trigger is
            // initialized.
            foreach (var trigger in _taskTriggers)
                trigger.Value.Token = _cancellationTokenSources[trigger.Key].Token;
            foreach (var trigger in _taskTriggers.Values.ToList())
                trigger.Init(_eventAggregator);
            _timeEventEmitter.Start();
            return _completed;
        }

        private void OnTaskStarted(TaskStartedPayload e)
        {
            _log.Info($"Task {e.TaskId} - {e.TaskName} started");
            lock (_taskStatuses)
            {
                if (_taskStatuses.ContainsKey(e.TaskId))
                    _taskStatuses[e.TaskId] = TaskStatus.Started;
            }
        }

        private void OnTaskCompleted(TaskCompletedPayload e)
        {
            _log.Info($"Task {e.TaskId} - {e.TaskName} completed: {e.TaskStatus}");
            bool allCompleted;
            lock (_taskStatuses)
            {
                // Events for ids outside this plan are ignored, as in OnTaskStarted.
                if (!_taskStatuses.ContainsKey(e.TaskId))
                    return;
                _taskStatuses[e.TaskId] = e.TaskStatus;
                // Computed under the lock; more than one completion may see true, and Complete
                // allows for that.
                allCompleted = _taskStatuses.Values.All(IsFinal);
            }
            // Under FailureHandlingMode.Stop, any final status other than Success or Cancelled
            // stops every task. Because Cancelled is excluded, the Cancelled completions that Stop
            // produces do not call Stop again.
            if (Settings.FailureBehavior == FailureHandlingMode.Stop && e.TaskStatus != TaskStatus.Success && e.TaskStatus != TaskStatus.Cancelled)
            {
                _log.Info($"Task {e.TaskId} did not succeed and the failure behaviour is {Settings.FailureBehavior}: stopping the plan");
                Stop();
            }
            if (allCompleted)
                Complete();
        }

        private static bool IsFinal(TaskStatus status)
        {
            return status != TaskStatus.NotStarted && status != TaskStatus.Started;
        }

        private void Complete()
        {
            // Only the first call goes on; later calls, such as from several final completions,
            // return at once.
            if (Interlocked.Exchange(ref _isCompleted, 1) == 1)
                return;
            _log.Info($"Task plan \"{Name}\" completed");
            // Shuts down the time events and disposes every subscription, both the builder's and
            // the plan's, before waiters are released.
            _timeEventEmitter.Shutdown();
            foreach (var token in _subscriptionTokens.Values.Concat(_planSubscriptionTokens))
                token.Dispose();
            _completed.Set();
        }

        /// <summary>
        /// Stops every task: running ones are cancelled, waiting ones report Cancelled.
        /// </summary>
        public void Stop()
        {
            _log.Info($"Stopping task plan \"{Name}\"");
            // The time events stop first, then every task id, helper tasks included, is cancelled.
            _timeEventEmitter.Shutdown();
            Stop(_tasks.Keys.ToList());
        }

        /// <summary>
        /// Stops one task and the helper task that waits out its time offset.
        /// </summary>
        public void StopTask(int taskId)
        {
            _log.Info($"Stopping task {taskId}");
            // Example: for task 4 the list holds its offset helper's id and 4, and each id is kept
            // only if the plan has it.
            Stop(new[] { TaskPlanBuilder.GetIdForOffsetTask(taskId), taskId }.Where(_tasks.ContainsKey).ToList());
        }

        private void Stop(List<int> taskIds)
        {
            // Tokens first, so a task that a cancellation sets off on its way still starts cancelled.
            taskIds.ForEach(id => _cancellationTokenSources[id].Cancel());
            taskIds.ForEach(id => _taskTriggers[id].Cancel(_eventAggregator));
        }

        /// <summary>
        /// Publishes a StatusReportEvent holding one "id: Status" line per task.
        /// </summary>
        public void ReportStatus()
        {
            string report;
            lock (_taskStatuses)
            {
                // For example, "1: Success" and "2: Started" joined by Environment.NewLine; the
                // notification server parses this format back into one message per task.
                report = string.Join(Environment.NewLine, _taskStatuses.Select(s => $"{s.Key}: {s.Value}"));
            }
            _log.Info($"Status report:{Environment.NewLine}{report}");
            _eventAggregator.GetEvent<StatusReportEvent>().Publish(new StatusReportPayload(report, _eventAggregator));
        }
    }
}
