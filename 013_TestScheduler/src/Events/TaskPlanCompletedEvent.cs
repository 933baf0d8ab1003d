/*
 * Prism publish/subscribe event whose payload holds only the event aggregator.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TaskPlanCompletedEvent : PubSubEvent<TaskPlanCompletedPayload>
    {
    }
}
