/*
 * Prism publish/subscribe event announcing that a task finished, with its final status.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TaskCompletedEvent : PubSubEvent<TaskCompletedPayload>
    {

    }
}
