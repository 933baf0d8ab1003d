/*
 * Starts its task as soon as any awaited task id publishes TaskStartedEvent. Awaited ids that
 * complete as Cancelled are dropped from the list. When every one has been dropped, the trigger
 * cancels itself, since none of them can start it any more.
 */
using System.Collections.Generic;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Triggers
{
    public class OnAnyTaskStartedTrigger : BaseTrigger, IOnTaskStartedTrigger
    {
        #region Fields

        private readonly List<int> _taskAwaitQueue;

        #endregion
        #region Constructor

        public OnAnyTaskStartedTrigger(ITask task, IEnumerable<int> taskAwaitQueue)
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
                // Only the Cancelled status removes ids here; other completion statuses are
                // ignored. Example, awaiting {7, 8}: 7 Cancelled leaves {8}; 8 Cancelled empties
                // the list and cancels this trigger.
                if (e.TaskStatus == TaskStatus.Cancelled)
                {
                    _taskAwaitQueue.RemoveAll(t => t == e.TaskId);
                    if (_taskAwaitQueue.Count == 0)
                        Cancel(e.EventAggregator);
                }
            }
        }

        public void OnTaskStartedEvent(TaskStartedPayload e)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;

                // Checks membership without removing the id, since a single match is enough to
                // start the task.
                if (_taskAwaitQueue.Contains(e.TaskId))
                {
                    IsOn = true;
                    Task.DoTask(e.EventAggregator, Token);
                }
            }
        }
        #endregion
    }
}
