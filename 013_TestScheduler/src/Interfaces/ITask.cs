/*
 * Runnable unit of work: an ID, a name, and an asynchronous run given an event aggregator and a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;

namespace TestScheduler.Interfaces
{
    public interface ITask
    {
        int TaskId { get; }

        string TaskName { get; }

        Task DoTask(IEventAggregator eventAggregator, CancellationToken cancellationToken);
    }
}
