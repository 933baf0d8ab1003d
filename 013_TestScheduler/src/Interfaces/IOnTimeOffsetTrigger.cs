/*
 * Task trigger that also receives time-offset payloads through a handler method.
 */
using TestScheduler.Events;

namespace TestScheduler.Interfaces
{
    public interface IOnTimeOffsetTrigger: ITaskTrigger
    {
        void OnTimeOffsetEvent(TimeOffsetPayload e);
    }
}
