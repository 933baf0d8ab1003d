/*
 * Starts its task as soon as one awaited task id completes. With successfulOnly, only a Success
 * completion counts. Each awaited id that finishes any other way is dropped, and when none remain
 * the trigger cancels itself, publishing a Cancelled completion for its own task.
 */
using System.Collections.Generic;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Triggers
{
    public class OnAnyTaskCompletionTrigger : BaseTrigger, IOnTaskCompletionTrigger
    {
        #region Fields

        private readonly List<int> _taskAwaitQueue;
        private readonly bool _successfulOnly;

        #endregion
        #region Constructor

        public OnAnyTaskCompletionTrigger(ITask task, IEnumerable<int> taskAwaitQueue, bool successfulOnly = true)
        {
            IsOn = false;
            Task = task;
            _taskAwaitQueue = new List<int>(taskAwaitQueue);
            _successfulOnly = successfulOnly;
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
                // Without successfulOnly this branch is skipped, and a completion of an awaited id
                // with any status starts the task.
                if (_successfulOnly && e.TaskStatus != TaskStatus.Success)
                {
                    // Example, awaiting {3, 4}: 3 Faulted leaves {4}. Then 4 Success starts the
                    // task, while 4 Cancelled empties the list and cancels this trigger.
                    _taskAwaitQueue.RemoveAll(t => t == e.TaskId);
                    if (_taskAwaitQueue.Count == 0)
                        Cancel(e.EventAggregator);
                    return;
                }

                // The id is not removed when the task starts; the IsOn latch alone blocks later
                // events.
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
