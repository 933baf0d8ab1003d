using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Workers;

namespace SDKExerciserService.Driver.Interfaces
{
    /// <summary>
    /// New starts one unit of work, which is expected to observe the token.
    /// </summary>
    public interface IWorker
    {
        Config Config { get; }

        Task New(CancellationToken token);

        /// <summary>
        /// Runs one iteration as the virtual user of the given thread id; the session scheduler
        /// restarts it for each iteration.
        /// </summary>
        Task NewWithIteration(CancellationToken token, int threadid);
    }
}
