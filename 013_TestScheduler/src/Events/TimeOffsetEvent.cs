/*
 * Prism publish/subscribe event whose payload carries a single time offset.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TimeOffsetEvent : PubSubEvent<TimeOffsetPayload>
    {
    }
}
