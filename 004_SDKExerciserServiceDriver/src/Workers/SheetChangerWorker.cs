/*
 * Runs one session per call. It creates user state, resolves the app, connects a websocket and
 * opens the document. It then changes to every sheet in the app's sheet list twice, in list order,
 * with a constant one-second think time after each change. Afterwards it clears the state and
 * waits the configured after-iteration time. New and NewWithIteration both run this same single
 * pass, without using Config.Iterations. Exceptions are logged when HandleExceptions returns one,
 * followed by the failure wait.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using Qlik.Sense.JsonRpc;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using Qlik.Engine;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// Opens an app and changes through all of its sheets twice,
    /// with a constant think time after each sheet change.
    /// </summary>
    [TranslatableDescription("Worker_SheetChangerWorker")]
    public class SheetChangerWorker : IWorker
    {
        public Config Config { get; }

        public SheetChangerWorker() : this(new Config { Worker = Config.WorkerEnum.SheetChangerWorker })
        {
            // The sample app name gives the default config concrete content.
            Config.App = "MyApp";
        }

        public SheetChangerWorker(Config cfg)
        {
            Config = cfg;
        }

        private async Task Execute(CancellationToken cancellationToken)
        {
            // A cancelled token makes this throw OperationCanceledException before any state or
            // connection is created.
            cancellationToken.ThrowIfCancellationRequested();

            // Given configuration
            var waiter = new IterationWaiter(Config.AfterIterationWait, Config.AfterIterationWaitTime);
            waiter.StartIteration();

            var itemNumber = new NuclearInteger();
            // The thread id always comes from the global counter, never from the caller.
            var threadId = GlobalValues.NextThreadId;

            try
            {
                var sessionNumber = GlobalValues.IncrementSessionCounter();
                // Only the config, session number, thread id and token are passed, so each call
                // starts with a new state and no user carried over.
                var state = await WorkerMethods.NewStateAsync(config: Config, sessionNumber: sessionNumber,
                    threadId: threadId, cancellationToken: cancellationToken);
                var appIdentifier = await WorkerMethods.GetAppIdentifierAsync(Config,
                    cancellationToken, state, itemNumber);

                // Create a session object
                var session = Session.WithApp(appIdentifier); 
                session.SessionToken = state.AppSessionName;
                // The application path is set from the app id, as in the other workers.
                session.ApplicationPath = appIdentifier.AppId;
                state.Session = session;

                await new ConnectWebSocket { State = state }.ExecuteAction(itemNumber);

                // Returning here skips both sheet passes and the after-iteration delay.
                if (cancellationToken.IsCancellationRequested)
                    return;

                using (state.App)
                {
                    // OpenDoc
                    await new OpenDoc { State = state }.ExecuteAction(itemNumber);

                    // Loop all sheets
                    Console.WriteLine("Getting sheet list");
                    // The list is materialized once so both passes walk the same snapshot; for
                    // example, 3 sheets give 6 sheet changes and 6 one-second delays.
                    var sheetlistItems = (await state.GetSheetListItemsAsync()).ToList();
                    foreach (var item in sheetlistItems)
                    {
                        Console.WriteLine("Found a sheet: " + item.Info.Id);

                        // Select 
                        await new ChangeSheet { State = state, Name = item.Info.Id, Label = "1Pass sheet " + item.Info.Id }.ExecuteAction(itemNumber);

                        // Wait with constant pace
                        await new TimerDelay { Param1 = 1, Distribution = TimerDelay.DistributionType.Constant, State = state, Label = "Thinktime 1sec constant" }.ExecuteAction(itemNumber);
                    }

                    foreach (var item in sheetlistItems)
                    {
                        Console.WriteLine("2Pass, Found a sheet: {0}", item.Info.Id);

                        // Select 
                        await new ChangeSheet { State = state, Name = item.Info.Id, Label = "2Pass sheet " + item.Info.Id }.ExecuteAction(itemNumber);

                        // Wait with constant pace
                        await new TimerDelay { Param1 = 1, Distribution = TimerDelay.DistributionType.Constant, State = state, Label = "Thinktime 1sec constant" }.ExecuteAction(itemNumber);
                    }

                    // The state is cleared inside the using block, before the App is disposed.
                    state.Clear(true);
                }

                // Delay
                await Task.Delay(waiter.TimeToWaitAfterIteration(false), cancellationToken);
            }
            catch (Exception ex)
            {
                var e = CommonMethods.HandleExceptions(ex);
                if (e != null)
                {
                    // Only the exception is logged here, with no user, session or app details.
                    ScenarioLogger.LogException(ex);
                }

                // Delay
                await Task.Delay(waiter.TimeToWaitAfterIteration(true), cancellationToken);
            }
        }

        public Task New(CancellationToken cancellationToken)
        {
            return Execute(cancellationToken);
        }

        public Task NewWithIteration(CancellationToken cancellationToken, int threadid)
        {
            return Execute(cancellationToken);
        }
    }
}
