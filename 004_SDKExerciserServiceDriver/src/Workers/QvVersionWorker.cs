/*
 * Runs a load-test loop against the engine's hub. Each iteration opens a hub connection, calls
 * QvVersion, and reports paired Start and End scenario messages with timing and traffic counters.
 * New only starts Execute, which repeats until the iteration count is reached or cancellation is
 * requested. Depending on NewUserForEachIteration, each iteration either sets up a fresh user and
 * session token or keeps the identity from the first iteration. Each iteration catches its own
 * exceptions, so a failure is logged and the loop goes on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Engine.Communication;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.TextWriters;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// A work who sends a QvVersion command to the server.
    /// </summary>
    [TranslatableDescription("Worker_QvVersionWorker")]
    public class QvVersionWorker : IWorker
    {
        /// <summary>
        /// The parameterless form builds a default Config and then points App at the transient app
        /// path.
        /// </summary>
        public QvVersionWorker()
            : this(new Config())
        {
            this.Config.App = "app/?transient=";
        }
        public QvVersionWorker(Config config)
        {
            this.Config = config;
        }
        public Config Config { get; private set; }

        #region IWorker members

        public Task New(CancellationToken cancellationToken)
        {
            return Execute(cancellationToken);
        }

        /// <summary>
        /// Cancellation is checked once before any setup, and again at several points inside each
        /// iteration.
        /// </summary>
        private async Task Execute(CancellationToken cancellationToken)
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                var localThreadId = GlobalValues.NextThreadId;
                var localUserName = string.Empty;
                var localAppSessionName = Guid.NewGuid().ToString();
                // The label is fixed at "QvVersion #0" and does not change with the iteration
                // number.
                var qvVersionAction = string.Format("{0} #{1}", "QvVersion", 0);
                // Stays -1 until the first action id is drawn, so errors logged before that carry
                // -1.
                int localActionId = -1;
                string localVirtualUser = string.Empty;
                var location = Location.FromUri(this.Config.Uri);

                // A negative Iterations runs until cancellation; Iterations = 3 runs iterations 0,
                // 1 and 2.
                for (int iteration = 0; this.Config.Iterations < 0 || iteration < this.Config.Iterations; iteration++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // always use try catch per iteration
                    try
                    {
                        int id;
                        if (this.Config.NewUserForEachIteration)
                        {
                            // Iteration 0 reuses the location built before the loop; later
                            // iterations rebuild it so each new user gets its own location.
                            if (iteration != 0)
                                location = Location.FromUri(this.Config.Uri);
                            id = Connection.Setup(location, this.Config);
                            localUserName = string.Format("{0}_{1}", this.Config.VirtualProxyPrefix, id);
                            localAppSessionName = Guid.NewGuid().ToString();
                        }
                        else
                        {
                            // Connection.Setup runs only on iteration 0, with an empty user name
                            // at that point; later iterations take their id from
                            // GlobalValues.NextSessionId instead.
                            id = iteration == 0 ? Connection.Setup(location, this.Config, localUserName) : GlobalValues.NextSessionId;
                            // The name is built once from the prefix and the first id, for example
                            // "prefix_5", and is then kept for all later iterations.
                            localUserName = !string.IsNullOrWhiteSpace(localUserName) ? localUserName : string.Format("{0}_{1}", this.Config.VirtualProxyPrefix, id);
                            if (string.IsNullOrWhiteSpace(localAppSessionName))
                            {
                                localAppSessionName = Guid.NewGuid().ToString();
                            }
                        }
                        // With id 7 and thread id 3 this gives "7-3".
                        localVirtualUser = string.Format("{0}-{1}", id, localThreadId);

                        var session = Session.Default;
                        session.SessionToken = localAppSessionName;
                        session.ApplicationPath = "?transient=";
                        var hubTask = location.HubAsync(session, true);
                        await hubTask;
                        // Cancellation during the connect leaves the loop without sending any
                        // Start or End message.
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        using (IHub hub = hubTask.Result)
                        {
                            var perf = new PerformanceTextWriter(localUserName, localAppSessionName, "Hub", localVirtualUser);
                            ((QlikConnection)((Hub)hub).Session).PerformanceWriter = perf;
                            // The writer is attached to the session before the reset, so the
                            // counters read later cover only the work after this point.
                            perf.ResetStart();

                            //
                            // define an error delegate and a notification handler, so that communication errors and push messages are logged.
                            //
                            EventHandler<CommunicationErrorEventArgs> errorDelegate = (sender, args) => ScenarioLogger.LogError(string.Format("CommunicationError: {0}", args.Exception), ScenarioLogger.ErrorLevel.ERROR, localUserName, localAppSessionName, "Hub", localVirtualUser, qvVersionAction, localActionId, "", "");
                            hub.CommunicationError += errorDelegate;

                            PushMessageEventHandler pushDelegate = (sender, args) => ScenarioItems.Scenario.Scenario_PushMessage(args, localUserName, localAppSessionName, this.Config.App, localVirtualUser);
                            ((QlikConnection)((Hub)hub).Session).PushMessage += pushDelegate;

                            // A new action id for each iteration is shared by the Start and End
                            // messages so the two can be paired.
                            localActionId = GlobalValues.NextActionId;
                            Notify.ScenarioMessage(localUserName, localAppSessionName, "Hub", qvVersionAction, localActionId, "", "", "Start", -1, "", "", "", "", Stopwatch.GetTimestamp(), "", localVirtualUser, "");

                            string result = await hub.QvVersionAsync();

                            // The resulting OperationCanceledException goes to the catch below.
                            cancellationToken.ThrowIfCancellationRequested();

                            perf.GetCounters(out double elapsedMilliseconds, out int numberOfBytesSent, out int numberOfRequests, out long numberOfBytesReceived);

                            // The End message carries the elapsed milliseconds as its factor
                            // value.
                            double factor = elapsedMilliseconds;
                            string app = string.Format("vu:{0};au:{1};ProxySessionName:{2};EngineSessionName:{3}",
                                            id, localUserName, location.SessionCookie(), localAppSessionName);
                            Notify.ScenarioMessage(localUserName, localAppSessionName, "Hub", qvVersionAction, localActionId, "", app, "End", factor, "", "", numberOfRequests.ToString(CultureInfo.InvariantCulture), numberOfBytesSent.ToString(CultureInfo.InvariantCulture), Stopwatch.GetTimestamp(), "", localVirtualUser, "");

                            //If this is after last iteration, don't pause.
                            if (iteration != this.Config.Iterations - 1)
                                await Task.Delay(1000, cancellationToken);

                            // The handlers are detached only when the iteration reaches this
                            // point. The pause before it is skipped on the last counted iteration,
                            // but a negative Iterations never matches, so that case always pauses.
                            // If an exception is thrown first, the using block still disposes the
                            // hub.
                            hub.CommunicationError -= errorDelegate;
                            ((QlikConnection)((Hub)hub).Session).PushMessage -= pushDelegate;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions judged legal, given the cancellation state, are not logged.
                        // The loop's own cancellation check then decides whether to stop.
                        if (CommonMethods.IsLegalException(ex, cancellationToken.IsCancellationRequested))
                            continue;
                        ScenarioLogger.LogError(ex.ToString(), ScenarioLogger.ErrorLevel.ERROR, localUserName, localAppSessionName, "Hub", localVirtualUser, qvVersionAction, localActionId, "", "");
                    }
                }
            }
        }

        /// <summary>
        /// Only New is supported; this entry point always throws.
        /// </summary>
        public Task NewWithIteration(CancellationToken token, int threadid)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
