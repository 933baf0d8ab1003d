/*
 * Base for event payloads: carries the event aggregator given to its constructor on to handlers.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class BasePayload
    {
        public IEventAggregator EventAggregator { get; protected set; }

        public BasePayload(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }
    }
}
