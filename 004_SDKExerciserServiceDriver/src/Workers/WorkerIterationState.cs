using Qlik.Engine;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// Holds one worker thread's state across iterations. Dispose releases Scenario only.
    /// </summary>
    public class WorkerIterationState : IDisposable
    {
        private bool _disposed;

        public int ThreadId { get; private set; }

        public int Iteration { get; set; }

        public Scenario Scenario { get; set; }

        public ILocation Connection { get; set; }

        public string UserName { get; set; }

        public string AppSessionName { get; set; }

        public string VirtualUser { get; set; }

        public Random SeededRandom { get; set; }

        public string ApplicationName { get; set; }

        public Guid ApplicationGuid { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public WorkerIterationState(CancellationToken cancellationToken)
        {
            ThreadId = GlobalValues.NextThreadId;
            // SetupForIteration treats 1 as the first iteration but never advances it, so the
            // caller must increment it.
            Iteration = 1;
            UserName = string.Empty;
            AppSessionName = string.Empty;
            VirtualUser = string.Empty;
            SeededRandom = null;
            Scenario = null;
            Connection = null;
            ApplicationName = string.Empty;
            ApplicationGuid = Guid.Empty;
            CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Perform setup actions for an iteration.  This includes creating a new connection and setting up security for that
        /// connection when appropriate.
        /// </summary>
        /// <param name="config">An instance of the configuration class that holds the parsed XML configuration.</param>
        public void SetupForIteration(Config config)
        {
            // Create connection object when one doesn't yet exist.
            if (Connection == null)
            {
                Connection = Location.FromUri(config.Uri);
            }

            // If ApplicationName isn't set, then set it.
            if (string.IsNullOrEmpty(ApplicationName))
            {
                ApplicationName = config.App;
            }

            // This holds either an identity from Connection.Setup or, on later iterations when
            // users are reused, a fresh session ID. Either way it drives VirtualUser and the seed.
            int userId;

            // When the configuration indicates that this is a case of new user per iteration...
            if (config.NewUserForEachIteration)
            {
                // We discard the current location on every iteration except the first one. The initial location has been
                // needed to acquire the first identify token.  Thereafter, the web authentication cookies natively
                // provided when connecting from inside the Qlik Sense server environment don't get in the way and cause
                // the connection to fail when the user has been changed.
                if (Iteration != 1)
                {
                    Connection = Location.FromUri(config.Uri);
                }

                // Call the static setup method on the Connection class to acquire an identity token and set up security
                // on the connection.
                userId = SDKExerciserService.Driver.Workers.Connection.Setup(Connection, config, string.Empty);

                // Having done so, update the state machine with a new user name and a new AppSessionName.
                UserName = string.Format("{0}_{1}", config.VirtualProxyPrefix, userId);
                // A new user always gets a new app session, so no session carries over from the
                // previous user.
                AppSessionName = Guid.NewGuid().ToString();
            }
            else
            {
                // Otherwise, for a config not requiring a new user per iteration...

                userId = (Iteration == 1)
                    // First time setup, so set up a connection and a username.
                    ? SDKExerciserService.Driver.Workers.Connection.Setup(Connection, config, UserName)
                    // Otherwise, the UserName set in the first iteration is still valid.  Take the next session ID.
                    : GlobalValues.IncrementSessionCounter();

                // Based upon userId, create a UserName.
                UserName = !string.IsNullOrWhiteSpace(UserName) ? UserName : string.Format("{0}_{1}", config.VirtualProxyPrefix, userId);

                // If the state machine's AppSessionName is empty, set it.
                if (string.IsNullOrWhiteSpace(AppSessionName))
                {
                    AppSessionName = Guid.NewGuid().ToString();
                }
            }

            // For example, userId 42 on thread 3 gives "42-3".
            VirtualUser = string.Format("{0}-{1}", userId, ThreadId);
            // The inner Random only turns the base seed into the real seed. The base seed is
            // userId + InstanceNumber * 10000; for example, userId 7 on instance 2 gives 20007.
            // The same user and instance always replay the same sequence, and instances get
            // distinct seeds only while userId stays below 10000.
            SeededRandom = new Random(new Random(userId + (config.InstanceNumber * 10000)).Next());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (!disposing)
            {
                return;
            }

            if (Scenario != null)
            {
                Scenario.Dispose();
            }

            // The flag is set only after Scenario is disposed, so repeated Dispose calls release
            // it once.
            _disposed = true;
        }
    }
}
