/*
 * Starts its task once every awaited task id has published TaskStartedEvent. Ids are removed as
 * their start events arrive, and an empty list starts the task during Init. A Cancelled completion
 * of an awaited id that has not yet started cancels this trigger instead.
 */
using System.Collections.Generic;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Triggers
{
    public class OnAllTaskStartedTrigger : BaseTrigger, IOnTaskStartedTrigger
    {
        #region Fields

        private readonly List<int> _taskAwaitQueue;

        #endregion
        #region Constructor

        public OnAllTaskStartedTrigger(ITask task, IEnumerable<int> taskAwaitQueue)
        {
            IsOn = false;
            Task = task;
            _taskAwaitQueue = new List<int>(taskAwaitQueue);
        }

        #endregion
        #region Methods

        public override void Init(IEventAggregator eventAggregator)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;
                if (_taskAwaitQueue.Count == 0)
                {
                    IsOn = true;
                    Task.DoTask(eventAggregator, Token);
                }
            }
        }

        public void OnTaskCompletedEvent(TaskCompletedPayload e)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;
                // An id still in the list has not been seen starting, so a Cancelled completion
                // for it means the list can no longer empty through it. Other completion statuses
                // are ignored.
                if (e.TaskStatus == TaskStatus.Cancelled && _taskAwaitQueue.Contains(e.TaskId))
                    Cancel(e.EventAggregator);
            }
        }

        public void OnTaskStartedEvent(TaskStartedPayload e)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;

                // Example, awaiting {5, 6}: 5 starting leaves {6}; 6 starting empties the list and
                // starts the task.
                _taskAwaitQueue.RemoveAll(t => t == e.TaskId);
                if (_taskAwaitQueue.Count == 0)
                {
                    IsOn = true;
                    Task.DoTask(e.EventAggregator, Token);
                }
            }
        }
        #endregion
    }
}
