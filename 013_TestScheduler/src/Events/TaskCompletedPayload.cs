/*
 * Payload for the task-completed event: the task's ID, its name and its final status. The status
 * is the enum from the DTO namespace, not System.Threading.Tasks.TaskStatus.
 */
using Prism.Events;
using TestSchedule.DTO;

namespace TestScheduler.Events
{
    public class TaskCompletedPayload: BasePayload
    {
        public int TaskId { get; }
        public string TaskName { get; }
        public TaskStatus TaskStatus { get; private set; }

        public TaskCompletedPayload(int taskId, string taskName, TaskStatus taskStatus, IEventAggregator eventAggregator): base(eventAggregator)
        {
            TaskId = taskId;
            TaskName = taskName;
            TaskStatus = taskStatus;
        }
    }
}
