/*
 * Disposable scheduler contract: start workers, await them all, start a tick timer, and hand out a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Interfaces
{
    public interface IScheduler : IDisposable
    {
        void Start(params IWorker[] workers);

        Task AsyncWaitAll();

        void StartTickTimer();

        CancellationToken GetCancellationToken();
    }
}
