/*
 * Task trigger that also receives task-completed payloads through a handler method.
 */
using TestScheduler.Events;

namespace TestScheduler.Interfaces
{
    public interface IOnTaskCompletionTrigger: ITaskTrigger
    {
        void OnTaskCompletedEvent(TaskCompletedPayload e);
    }
}
