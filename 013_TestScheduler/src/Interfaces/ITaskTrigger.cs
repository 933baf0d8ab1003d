/*
 * Trigger contract: its task, a write-only cancellation token, on and cancelled flags, and Init
 * and Cancel steps that take the aggregator.
 */
using System.Threading;
using Prism.Events;

namespace TestScheduler.Interfaces
{
    public interface ITaskTrigger
    {
        CancellationToken Token { set; }

        ITask Task { get; }

        bool IsOn { get; }

        void Init(IEventAggregator eventAggregator);

        bool IsCancelled { get; }

        void Cancel(IEventAggregator eventAggregator);
    }
}
