/*
 * Shared base for triggers that start one ITask at most once. It holds two one-way flags, IsOn
 * (task started) and IsCancelled, both guarded by SyncLock. Cancel publishes a Cancelled
 * completion for this trigger's task so that triggers waiting on it can react in turn.
 */
using System.Threading;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;

namespace TestScheduler.Triggers
{
    public abstract class BaseTrigger : ITaskTrigger
    {
        #region Fields

        /// <summary>
        /// Every subclass handler takes this lock, and so does Cancel. Monitor locks are reentrant,
        /// so handlers can call Cancel while already holding the lock.
        /// </summary>
        protected object SyncLock = new object();
        private volatile bool _isOn;
        private volatile bool _isCancelled;

        #endregion
        #region Properties

        public ITask Task { get; protected set; }

        public bool IsOn
        {
            get { return _isOn; }
            protected set { _isOn = value; }
        }

        public virtual void Init(IEventAggregator eventAggregator) {}

        /// <summary>
        /// Passed to DoTask when the trigger fires, so it must be set before Init or before the
        /// event that starts the task.
        /// </summary>
        public CancellationToken Token { get; set; } = CancellationToken.None;

        public bool IsCancelled
        {
            get { return _isCancelled; }
            protected set { _isCancelled = value; }
        }

        public virtual void Cancel(IEventAggregator eventAggregator)
        {
            lock (SyncLock)
            {
                // A task that has already started or been cancelled is left alone, so Cancel
                // publishes at most once per trigger.
                if (IsOn || IsCancelled)
                    return;
                IsCancelled = true;
                eventAggregator.GetEvent<TaskCompletedEvent>().Publish(new TaskCompletedPayload(Task.TaskId, Task.TaskName, TestSchedule.DTO.TaskStatus.Cancelled, eventAggregator));
            }
        }

        #endregion
    }
}
