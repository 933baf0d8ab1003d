/*
 * Starts its task once every awaited task id has reported completion. With successfulOnly, a
 * non-Success completion of any awaited id cancels this trigger instead, which publishes a
 * Cancelled completion for its own task. An empty await list starts the task during Init.
 */
using System.Collections.Generic;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestSchedule.DTO;

namespace TestScheduler.Triggers
{
    public class OnAllTaskCompletionTrigger : BaseTrigger, IOnTaskCompletionTrigger
    {
        #region Fields

        private readonly List<int> _taskAwaitQueue;
        private readonly bool _successfulOnly;

        #endregion
        #region Constructor

        public OnAllTaskCompletionTrigger(ITask task, IEnumerable<int> taskAwaitQueue, bool successfulOnly = true)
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
                    // The returned Task is not kept. The task's progress is observed only through
                    // the events it publishes.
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
                if(_successfulOnly && _taskAwaitQueue.Contains(e.TaskId) && e.TaskStatus != TaskStatus.Success)
                {
                    Cancel(e.EventAggregator);
                    return;
                }

                // RemoveAll drops every copy of the id, so duplicate ids count once. Example,
                // awaiting {1, 2}: 1 Success leaves {2}; 2 Success empties the list and starts the
                // task; an id not in the list changes nothing.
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
