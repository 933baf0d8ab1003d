/*
 * A worker that can take Config overrides and supply its own log4net configuration string.
 */
using SDKExerciserService.Driver.Workers;

namespace SDKExerciserService.Driver.Interfaces
{
    public interface IWorkerWithOverrides : IWorker
    {
        void ApplyOverrides(Config cfg);
        string Log4NetConfig { get; }
    }
}
