/*
 * Payload for the task-started event: the task's ID and name. SDKExerciserTask publishes it before
 * launching its process.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TaskStartedPayload: BasePayload
    {
        public int TaskId { get; }
        public string TaskName { get; }

        public TaskStartedPayload(int taskId, string taskName, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            TaskId = taskId;
            TaskName = taskName;
        }
    }
}
