using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers.ScenarioItems;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// One virtual user of a worker that builds its scenario as it goes: the config, the state of
    /// the current iteration and its item numbers.
    /// </summary>
    public class ScenarioContext
    {
        private readonly int _threadId = GlobalValues.NextThreadId;

        public ScenarioContext(Config configuration, CancellationToken cancellationToken)
        {
            Configuration = configuration;
            CancellationToken = cancellationToken;
        }

        public Config Configuration { get; }

        public CancellationToken CancellationToken { get; }

        public SessionState State { get; private set; }

        public NuclearInteger ItemNumber { get; private set; }

        /// <summary>
        /// Starts a new session: a fresh item counter and the state for it.
        /// </summary>
        public async Task StartIteration()
        {
            ItemNumber = new NuclearInteger();
            State = await WorkerMethods.NewStateAsync(Configuration, GlobalValues.IncrementSessionCounter(), _threadId, CancellationToken, State);
        }
    }
}
