/*
 * Simulates a task that runs for a fixed duration. DoTask starts a thread-pool task that publishes
 * TaskStartedEvent and then blocks on a wait handle until the duration passes or the cancellation
 * token fires. It finishes by publishing TaskCompletedEvent with Success or Cancelled. Triggers on
 * the same aggregator react to these two events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Tasks
{
    public class OffsetTask : ITask
    {
        #region Fields

        private readonly TimeSpan _duration;
        /// <summary>
        /// Auto-reset handle that only the cancellation callback ever sets, so the wait below lasts
        /// the full duration unless cancellation is requested.
        /// </summary>
        private readonly AutoResetEvent _emitter;

        #endregion
        #region Properties

        public int TaskId { get; }

        public string TaskName { get; }

        #endregion
        #region Constructor

        public OffsetTask(int taskId, string taskName, TimeSpan duration)
        {
            TaskId = taskId;
            TaskName = taskName;
            _duration = duration;
            _emitter = new AutoResetEvent(false);
        }

        #endregion
        #region Methods

        public Task DoTask(IEventAggregator eventAggregator, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(o =>
            {
                var ea = (IEventAggregator) o;
                ea.GetEvent<TaskStartedEvent>().Publish(new TaskStartedPayload(TaskId, TaskName, ea));
                // If the token is already cancelled, Register runs the callback at once, so
                // WaitOne returns immediately instead of sleeping.
                cancellationToken.Register(() => _emitter.Set());
                _emitter.WaitOne(_duration);

                // The outcome is judged by the token, not by WaitOne's return value. A cancel that
                // lands just after the duration expires is therefore still reported as Cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    ea.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Cancelled, ea));
                    // ReSharper disable once PossibleNullReferenceException
                    cancellationToken.ThrowIfCancellationRequested();
                    return;
                }
                ea.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(TaskId, TaskName, TestSchedule.DTO.TaskStatus.Success, ea));
            }, eventAggregator);
        }

        #endregion
    }
}
