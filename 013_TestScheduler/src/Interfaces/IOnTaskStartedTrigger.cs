/*
 * Extends the completion trigger, so implementers handle both started and completed payloads.
 */
using TestScheduler.Events;

namespace TestScheduler.Interfaces
{
    public interface IOnTaskStartedTrigger : IOnTaskCompletionTrigger
    {
        void OnTaskStartedEvent(TaskStartedPayload e);
    }
}
