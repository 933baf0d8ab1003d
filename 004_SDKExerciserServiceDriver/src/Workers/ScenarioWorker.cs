using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using Qlik.Engine;
using Qlik.Sense.JsonRpc;

namespace SDKExerciserService.Driver.Workers
{
    [TranslatableDescription("Worker_ScenarioWorker")]
    public class ScenarioWorker : IWorker
    {
        public Config Config { get; }

        // Needed for client lib, when representing the config as JSON (e.g. in Config Creation)
        public ScenarioWorker() : this(new Config { Worker = Config.WorkerEnum.ScenarioWorker })
        {
            Config.App = "MyApp";
            var singleScenario =
                new JArray(
                    JObject.FromObject(new ScenarioItems.ChangeSheet{Name = "Sales"}, JsonHelper.Serializer),
                    JObject.FromObject(new ScenarioItems.TimerDelay(), JsonHelper.Serializer),
                    JObject.FromObject(new ScenarioItems.Select{Name = "Results"}, JsonHelper.Serializer)

                );

            // Strips ItemNumber from each item so the sample JSON shows only user-editable fields.
            singleScenario.ToList().ForEach(jo => ((JObject)jo).Remove("ItemNumber"));
            
            Config.Scenario = singleScenario;
        }

        public ScenarioWorker(Config config)
        {
            Config = config;
        }

        private void ThrowIfInvalidScenario()
        {
            // An empty or null scenario is rejected in New, before any task is started, so the
            // caller gets the exception directly.
            if (Config.Scenario == null || !Config.Scenario.Any())
            {
                throw new ScenarioException($"No load script scenario defined");
            }
        }

        public Task New(CancellationToken cancellationToken)
        {
            ThrowIfInvalidScenario();

            return Execute(cancellationToken, Config.Iterations, GlobalValues.NextThreadId);
        }

        public Task NewWithIteration(CancellationToken cancellationToken, int threadid)
        {
            ThrowIfInvalidScenario();

            return Execute(cancellationToken, 1, threadid);
        }

        private async Task Execute(CancellationToken cancellationToken, int iterations, int threadId)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            var applicationName = Config.App;
            using (var scenario = new Scenario())
            {
                // The scenario is parsed once and reused for every iteration; only its state is
                // rebuilt each time.
                scenario.CreateFromJson(Config.Scenario, Config.SessionAppFromTemplate);

                for (int i = 0; iterations < 0 || i < iterations; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    // Given configuration
                    var waiter = new IterationWaiter(Config.AfterIterationWait, Config.AfterIterationWaitTime);
                    waiter.StartIteration();

                    var itemNumber = new NuclearInteger();
                    GlobalValues.IncrementIterationCounter();
                    var sessionNumber = GlobalValues.IncrementSessionCounter();

                    try
                    {
                        // The previous state is passed in so a new one can be derived from it for
                        // this session.
                        scenario.State = await WorkerMethods.NewStateAsync(config: Config, sessionNumber: sessionNumber,
                            threadId: threadId,
                            cancellationToken: cancellationToken, currentState: scenario.State);

                        var appIdentifier = await WorkerMethods.GetAppIdentifierAsync(Config,
                            cancellationToken, scenario.State, itemNumber);
                        // Kept outside the try so error logging can report the resolved app name.
                        applicationName = appIdentifier.AppName;
                        cancellationToken.ThrowIfCancellationRequested();

                        // Create a session object
                        scenario.State.Session = Session.WithApp(appIdentifier); 
                        scenario.State.Session.SessionToken = scenario.State.AppSessionName;
                        scenario.State.Session.ApplicationPath = appIdentifier.AppId;

                        if (cancellationToken.IsCancellationRequested) return;
                        await new ConnectWebSocket {State = scenario.State}.ExecuteAction(itemNumber);

                        using (scenario.State.App)
                        {
                            scenario.Init(scenario.State);
                            await scenario.Execute(itemNumber);

                            // No need to wait after last iteration
                            if (i + 1 < iterations || iterations < 0)
                                await Task.Delay(waiter.TimeToWaitAfterIteration(false), cancellationToken);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Pending tasks of the failed state are observed so their faults do not
                        // surface later as unobserved exceptions.
                        scenario.State?.ObserveRemainingTasks();
                        var e = CommonMethods.HandleExceptions(ex);
                        if (e != null)
                        {
                            ScenarioLogger.LogException(ex, 
                                userName: scenario.State?.UserName, appSessionName: scenario.State?.AppSessionName,
                                applicationName: applicationName, virtualUserId: scenario.State?.VirtualUserId);
                        }

                        await Task.Delay(waiter.TimeToWaitAfterIteration(true), cancellationToken);
                    }
                    finally
                    {
                        // Runs after success, failure and early return, so the next iteration
                        // always starts from a cleared state.
                        scenario.ClearState(false);
                    }
                }
            }
        }
    }
}
