/*
 * Payload with no data of its own beyond the inherited event aggregator.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class TaskPlanCompletedPayload : BasePayload
    {
        public TaskPlanCompletedPayload(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }
    }
}
