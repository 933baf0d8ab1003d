/*
 * Prism publish/subscribe event whose payload carries a status report text.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class StatusReportEvent : PubSubEvent<StatusReportPayload>
    {
    }
}
