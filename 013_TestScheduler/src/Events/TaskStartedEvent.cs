/*
 * Prism publish/subscribe event announcing a task start, carrying the task's ID and name.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TaskStartedEvent : PubSubEvent<TaskStartedPayload>
    {
    }
}
