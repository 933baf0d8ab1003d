/*
 * Payload for the status report event: a text report plus the inherited event aggregator.
 */
using Prism.Events;

namespace TestScheduler.Events
{
    public class StatusReportPayload : BasePayload
    {
        public string StatusReport { get; }

        public StatusReportPayload(string statusReport, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            StatusReport = statusReport;
        }
    }
}
