using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Qlik.Sense.Client;
using Qlik.Sense.JsonRpc;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using Qlik.Engine;
using ScenarioAssertionException = SDKExerciserService.Driver.Workers.ScenarioItems.AssertionException;


namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// RandomWorker
    ///     A simplistic implementation of a worker that mirrors the functionality of the old stress tool
    /// 
    /// ATTENTION!!! 
    /// Only works on app structures having at least one sheet. At the same time, it is limited to only execute selectable 
    /// objects. Hypercube objects (charts) only works if they are already drawn. Opening/Closing objects and executing 
    /// scripted reloads are not supported at all. If that would have to be done, a full blown Qlik Sense App Structure object needs to be implemented.
    /// This includes both Sheet and Charts structures, Favorites, Workspaces
    /// </summary>
    public class RandomWorker: IWorker
    {
        public Config Config { get; }

        public RandomWorker() : this(new Config{Worker = Config.WorkerEnum.RandomWorker}) { }

        public RandomWorker(Config config)
        {
            Config = config;
        }
        
        public Task New(CancellationToken token)
        {
            return Execute(token, Config.Iterations);
        }

        public Task NewWithIteration(CancellationToken token, int threadid)
        {
            return Execute(token, 1);
        }

        private async Task Execute(CancellationToken cancellationToken, int iterations)
        {
            var scenarioContext = new ScenarioContext(Config, cancellationToken);
            // Shared across iterations so each sheet's object list is fetched only once per
            // worker.
            var sheetObjects = new Dictionary<string, IEnumerable<string>>();

            // A negative Iterations value means run until cancelled; zero runs no iterations at
            // all.
            for (var i = 0; iterations < 0 || i < iterations; i++)
            {
                bool succeeded = false;
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    GlobalValues.IncrementIterationCounter();

                    // Given configuration
                    var waiter = new IterationWaiter(Config.AfterIterationWait, Config.AfterIterationWaitTime);
                    waiter.StartIteration();
                    await scenarioContext.StartIteration();
                    var appIdentifier = await WorkerMethods.GetAppIdentifierAsync(Config,
                        cancellationToken, scenarioContext.State, scenarioContext.ItemNumber);
                    scenarioContext.State.ApplicationGuid = appIdentifier.AppId;

                    succeeded = await CreateAndRunRandomScenario(scenarioContext, sheetObjects);

                    // Don't wait if the last iteration has been executed
                    if (i + 1 >= iterations && iterations >= 0)
                        continue;

                    // A failed iteration asks the waiter for its failure wait; cancellation ends
                    // the delay with an exception that the catch below handles.
                    await Task.Delay(waiter.TimeToWaitAfterIteration(!succeeded), cancellationToken);
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop continues, so one failed iteration does not
                    // stop the worker.
                    ValidateException(e, scenarioContext);
                }
            }
        }

        /// <summary>
        /// Opens an app, sends a command every now and then for a fixed length selection for a random sheet, or a random
        /// Hypercube/ListBox object.
        /// </summary>
        /// <param name="scenarioContext">The <see cref="ScenarioContext"/> for the current iteration.</param>
        /// <param name="sheetObjects">Pass in an empty/non-updated dictionary with keys representing sheets,
        /// and its values objects to fill and reuse for next time. It helps keep the algorithm deterministic</param>
        /// <returns></returns>
        private static async Task<bool> CreateAndRunRandomScenario(ScenarioContext scenarioContext, IDictionary<string, IEnumerable<string>> sheetObjects)
        {
            var succeeded = true;
            var applicationName = scenarioContext.Configuration.App;
            var session = Session.WithApp(new AppIdentifier { AppId = scenarioContext.State.ApplicationGuid });
            session.SessionToken = scenarioContext.State.AppSessionName;
            session.ApplicationPath = scenarioContext.State.ApplicationGuid;
            scenarioContext.State.Session = session;
            await new ConnectWebSocket { State = scenarioContext.State }.ExecuteAction(scenarioContext.ItemNumber);

            // A cancelled run counts as succeeded so the caller does not apply the failure wait.
            if (scenarioContext.CancellationToken.IsCancellationRequested) return true;

            using (scenarioContext.State.App)
            {
                // Run scenario. First open the app and fetch the sheet names
                using (var scenario = new Scenario())
                {
                    try
                    {
                        scenario.Add(new OpenDoc());

                        scenario.Init(scenarioContext.State);
                        await scenario.Execute(scenarioContext.ItemNumber);
                        // The scenario is cleared after each batch so the next Execute runs only
                        // the newly added items.
                        scenario.Clear();

                        var sheetlist = await scenario.State.GetSheetListItemsAsync();
                        var sheets = sheetlist.Select(item => item.Info.Id).ToArray();
                       
                        if (!sheets.Any())
                        {
                            ScenarioLogger.LogError($"No sheets found in the app <{applicationName}>. Aborting.", 
                                ScenarioLogger.ErrorLevel.WARNING);
                            // An app with no sheets is logged as a warning and treated as success,
                            // not as a failed iteration.
                            return true;
                        }

                        // Restart iteration, select a random sheet and random selectable object
                        var sheetToSelectFrom = Enumerable
                            .Range(0, scenarioContext.Configuration.NumberOfRandomSheets)
                            .Select(n => GetRandomEntry(scenarioContext.State.Random, sheets));

                        foreach (var sheetId in sheetToSelectFrom)
                        {
                            var operationsForSheet = new List<ScenarioItem>(InsertAdditionalOperations(
                                scenarioContext.State.Random,
                                scenarioContext.Configuration,
                            new[] { new ChangeSheet(sheetId) }));
                            operationsForSheet.ForEach(scenario.Add);
                            try
                            {
                                // Passing the assertion type lets a sheet change fail on an
                                // assertion and be skipped for this sheet only, instead of failing
                                // the whole iteration.
                                await scenario.Execute(scenarioContext.ItemNumber, typeof(ScenarioAssertionException));
                            }
                            catch (Exception e)
                            {
                                ScenarioLogger.LogException(e, $"Skipping selections in the sheet <{sheetId}>: ");
                                continue;
                            }
                            finally
                            {
                                // Runs even on the skip path, so a failed ChangeSheet never stays
                                // queued for the next sheet.
                                scenario.Clear();
                            }

                            // Only fetch objects for sheet if we haven't already done so previously
                            if (!sheetObjects.ContainsKey(sheetId))
                                sheetObjects.Add(sheetId, await WorkerMethods.GetSheetObjects(scenario.State));

                            // Sheets with no selectable objects are skipped, since picking a
                            // random entry from an empty list would throw.
                            if (!sheetObjects[sheetId].Any())
                            {
                                ScenarioLogger.LogError($"No selectable objects in the sheet <{sheetId}>. Moving on to the next sheet.",
                                    ScenarioLogger.ErrorLevel.WARNING);
                                continue;
                            }

                            // Objects are drawn with replacement, so one object may be selected
                            // several times in a row.
                            var randomObjects = Enumerable
                                .Range(0, scenarioContext.Configuration.NumberOfRandomObjects)
                                .Select(i => GetRandomEntry(scenarioContext.State.Random, sheetObjects[sheetId]))
                                .Select(id => new SelectRandom
                                {
                                    Name = id,
                                    Type = SelectRandom.SelectionType.RandomFromEnabled
                                });

                            operationsForSheet = new List<ScenarioItem>(InsertAdditionalOperations(
                                scenarioContext.State.Random,
                                scenarioContext.Configuration,
                                randomObjects));
                            operationsForSheet.ForEach(scenario.Add);

                            // Unlike the sheet change, a failure here propagates to the outer
                            // catch and ends the iteration as failed.
                            await scenario.Execute(scenarioContext.ItemNumber);
                            scenario.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        ValidateException(e, scenarioContext);
                        succeeded = false;
                    }
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Follows every item with a think time, then with even odds a ClearAll plus another think
        /// time; for two items this yields between four and eight steps.
        /// </summary>
        private static IEnumerable<ScenarioItem> InsertAdditionalOperations(Random seededRandom, Config config, IEnumerable<ScenarioItem> items)
        {
            foreach (var item in items)
            {
                yield return item;
                yield return new TimerDelay
                {
                    Distribution = config.DefaultTimerDelay.Distribution,
                    Label = config.DefaultTimerDelay.Label,
                    Param1 = config.DefaultTimerDelay.Param1,
                    Param2 = config.DefaultTimerDelay.Param2
                };
                // Randomly clears all selections, about half of the time.
                if (seededRandom.Next(2) == 0)
                {
                    yield return new ClearAll();
                    yield return new TimerDelay
                    {
                        Distribution = config.DefaultTimerDelay.Distribution,
                        Label = config.DefaultTimerDelay.Label,
                        Param1 = config.DefaultTimerDelay.Param1,
                        Param2 = config.DefaultTimerDelay.Param2
                    };
                }
            }
        }

        private static T GetRandomEntry<T>(Random seededRandom, IEnumerable<T> items)
        {
            var itemsArray = items.ToArray();
            // Throws on an empty sequence because Next(0) returns 0 and indexing an empty array
            // fails.
            return itemsArray[seededRandom.Next(itemsArray.Length)];
        }

        public static void ValidateException(Exception ex, ScenarioContext scenarioContext)
        {
            // Only exceptions that HandleExceptions returns as non-null are logged; the rest are
            // dropped silently.
            var e = CommonMethods.HandleExceptions(ex);
            if (e != null)
            {
                ScenarioLogger.LogException(ex, userName: scenarioContext.State?.UserName, appSessionName: scenarioContext.State?.AppSessionName,
                    applicationName: scenarioContext.Configuration.App, virtualUserId: scenarioContext.State?.VirtualUserId);
            }
        }
    }
}
