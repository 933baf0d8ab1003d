/*
 * Starts its task once the offset carried by TimeOffsetEvent reaches the configured offset. A zero
 * offset starts the task immediately during Init.
 */
using System;
using Prism.Events;
using TestScheduler.Events;
using TestScheduler.Interfaces;

namespace TestScheduler.Triggers
{
    public class OnTimeOffsetTrigger : BaseTrigger, IOnTimeOffsetTrigger
    {
        #region Fields

        private readonly TimeSpan _timeOffset;

        #endregion
        #region Constructor

        public OnTimeOffsetTrigger(ITask task, TimeSpan timeOffset)
        {
            Task = task;
            _timeOffset = timeOffset;
        }

        #endregion
        #region Methods

        public override void Init(IEventAggregator eventAggregator)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;
                IsOn = _timeOffset == TimeSpan.Zero;
                if (IsOn)
                    Task.DoTask(eventAggregator, Token);
            }
        }

        public void OnTimeOffsetEvent(TimeOffsetPayload e)
        {
            lock (SyncLock)
            {
                if (IsOn || IsCancelled)
                    return;
                // Fires on the first event at or past the configured offset, so the event need not
                // match it exactly. Example, offset 30 s: events at 10 s and 20 s are ignored, and
                // an event at 30 s or 35 s starts the task.
                if (_timeOffset <= e.TimeOffset)
                {
                    IsOn = true;
                    Task.DoTask(e.EventAggregator, Token);
                }
            }
        }

        #endregion
    }
}
