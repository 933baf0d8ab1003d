/*
 * Simulates a long-running task by polling. DoTask starts a thread-pool task that publishes
 * TaskStartedEvent, then sleeps in one-second steps until the duration elapses, checking the
 * cancellation token on each pass. It ends with TaskCompletedEvent carrying Success, or with
 * Cancelled followed by an OperationCanceledException, and logs each step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Tasks
{
    public class ScheduledTask : ITask
    {
        #region Fields

        private readonly ILog _log = LogManager.GetLogger(typeof(ScheduledTask));
        private readonly TimeSpan _duration;

        #endregion
        #region Properties

        public int TaskId { get; }

        public string TaskName { get; }

        #endregion
        #region Constructor

        public ScheduledTask(int taskId, string taskName, TimeSpan duration)
        {
            TaskId = taskId;
            TaskName = taskName;
            _duration = duration;
        }

        #endregion
        #region Methods

        public Task DoTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(o =>
            {
                var ea = (IEventAggregator) o;
                _log.InfoFormat("Starting task {0}-{1}...", TaskId, TaskName);
                ea.GetEvent<TaskStartedEvent>().Publish(new TaskStartedPayload(TaskId, TaskName, ea));

                // Poll cancellationToken for cancellation.
                var stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                // The duration is effectively rounded up to whole sleeps: 2.5 seconds runs three
                // passes, about 3 seconds. A zero duration skips the loop and reports Success at
                // once. Cancellation is noticed within about one second.
                while (stopwatch.Elapsed < _duration)
                // ReSharper disable once PossibleNullReferenceException
                    if (cancellationToken.IsCancellationRequested)
                    {
                        ea.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName,
                            TestSchedule.DTO.TaskStatus.Cancelled, ea));
                        _log.InfoFormat("Task {0}-{1} cancelled.", TaskId, TaskName);
                        // Throwing ends the loop and the task, so the Success publication below is
                        // never reached after a cancel.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    else // Else simulate that something's happening.
                    {
                        _log.InfoFormat("Running task {0}-{1}...", TaskId, TaskName);
                        Thread.Sleep(1000);
                    }

                ea.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Success, ea));
                _log.InfoFormat("Task {0}-{1} finished.", TaskId, TaskName);
            }, eventAggregator);
        }

        #endregion
    }
}
