/*
 * Payload for the time-offset event: a TimeSpan fixed at construction, plus the inherited event
 * aggregator.
 */
using System;
using Prism.Events;

namespace TestScheduler.Events
{
    public class TimeOffsetPayload: BasePayload
    {
        public TimeSpan TimeOffset { get; private set; }

        public TimeOffsetPayload(TimeSpan timeOffset, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            TimeOffset = timeOffset;
        }
    }
}
