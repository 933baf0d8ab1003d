/*
 * Wraps a time offset and builds, for a given task, a new trigger that is handed that offset on
 * each call.
 */
using System;
using Prism.Events;
using TestScheduler.Interfaces;
using TestScheduler.Triggers;

namespace TestScheduler.Conditions
{
    public class TimeCondition
    {
        public TimeSpan TimeOffset { get; }

        public TimeCondition(TimeSpan timeOffset)
        {
            TimeOffset = timeOffset;
        }

        public IOnTimeOffsetTrigger GetTriggerFor(ITask task)
        {
            return new OnTimeOffsetTrigger(task, TimeOffset);
        }
    }
}
