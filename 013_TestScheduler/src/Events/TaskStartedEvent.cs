using Microsoft.Practices.Prism.PubSubEvents;

namespace TestScheduler.Events
{
    /// <summary>
    /// Published when a task begins, before its process is started.
    /// </summary>
    public class TaskStartedEvent : PubSubEvent<TaskStartedPayload>
    {
    }
}
