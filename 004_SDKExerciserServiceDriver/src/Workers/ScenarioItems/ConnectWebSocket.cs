/*
 * Opens the engine connection for a virtual user. It first prepares the performance writer from
 * the session state and builds a QlikConnection with it. Push-message and communication-error
 * handlers are attached, and their detach actions are handed to the state. It then pings with
 * retries until the ping succeeds and a Hub is stored as the app. Push messages go to the scenario
 * log as single lines. Communication errors become faulted tasks on the state's queue instead of
 * being thrown from the event.
 */
using System;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.TextWriters;
using Qlik.Engine;
using Qlik.Engine.Communication;
using Qlik.Sense.JsonRpc;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_ConnectWebSocket")]
    public class ConnectWebSocket : ScenarioItem
    {
        /// <summary>
        /// The default allows the first attempt plus one retry.
        /// </summary>
        private const int DEFAULT_MAX_ATTEMPTS = 2;

        public override  string Action { get { return "ConnectWebSocket";} }

        public int MaxAttempts { get; set; }

        public ConnectWebSocket()
        {
            MaxAttempts = DEFAULT_MAX_ATTEMPTS;
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            // An existing writer is reused, but its identity fields are refreshed so its output
            // carries the current user, session, app and virtual user.
            if (State.PerformanceTextWriter == null)
                State.PerformanceTextWriter = new PerformanceTextWriter(State.UserName, State.AppSessionName, State.ApplicationName, State.VirtualUserId);
            else {
                State.PerformanceTextWriter.UserName = State.UserName;
                State.PerformanceTextWriter.SessionName = State.AppSessionName;
                State.PerformanceTextWriter.AppName = State.ApplicationName;
                State.PerformanceTextWriter.VirtualUser = State.VirtualUserId;
            }
            State.PerformanceTextWriter.WriteRegression = State.WriteRegression;

            const string objectType = "WebSocket";

            // The default session is used only when the state has none.
            if (State.Session == null)
                State.Session = Session.Default;
            var connection = new QlikConnection(State.Connection, State.Session) { PerformanceWriter = State.PerformanceTextWriter };

            EventHandler<PushMessageEventArgs> pushMsg = (sender, args) => Scenario_PushMessage(State, args);
            connection.PushMessageEvent += pushMsg;
            // The lambda captures the same pushMsg instance, so the registered unsubscribe removes
            // exactly this handler.
            State.RegisterUnsetPushMsgEvent(() => connection.PushMessageEvent -= pushMsg);

            EventHandler<CommunicationErrorEventArgs> communicationError = (sender, args) => OnCommunicationError(State, args);
            connection.CommunicationErrorEvent += communicationError;
            State.SetCommunicationErrorEvent(() => 
                connection.CommunicationErrorEvent -= communicationError);
            
            var actionId = DoNotifyStartAction(itemNumber, "", objectType, "ApplicationName : "+State.ApplicationName);

            int attempts = 0;

            while (true)
            {
                attempts++;
                try
                {
                    // The ping is bounded by TimeoutTask with the state's cancellation token, and
                    // a TimeoutException is rethrown below without retrying.
                    await connection.PingAsync().TimeoutTask(State.CancellationToken);
                    State.App = new Hub(connection);
                    await State.WaitAll();
                    break;
                }
                catch (TimeoutException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // With MaxAttempts 2, the first failure gives attempts=1, which leads to a 5
                    // ms delay and a retry. The second failure gives attempts=2, which throws and
                    // wraps the last exception. A value of 1 or less fails on the first error.
                    if (attempts >= MaxAttempts)
                        throw new CommunicationErrorException($"Connect failed after {attempts} attempts.", e);
                    await Task.Delay(5);
                }
            }

            // This is logged only when at least one retry happened.
            if (attempts > 1)
                ScenarioLogger.LogInfo("MultipleConnectionAttempts", $"{attempts}", State.ApplicationName, State.VirtualUserId);

            DoNotifyEndAction(itemNumber, actionId, "", objectType, "", "");
        }

        private static void Scenario_PushMessage(SessionState state, PushMessageEventArgs e)
        {
            // Line breaks and tabs are replaced so each push message stays on one log line.
            ScenarioLogger.ScenarioMessage(state.UserName, state.AppSessionName, state.ApplicationName, "", -1, "", e.Message.ToString().Replace("\n", "  ").Replace("\r", "").Replace("\t", "  "),
                                            "PushMessage", -1, "", "", 0, 0, -1, "", state.VirtualUserId, 0, Log4NetExtensions.ScenarioLevel);
        }


        private static void OnCommunicationError(SessionState state, CommunicationErrorEventArgs communicationErrorEventArgs)
        {
            // The task is queued before it is faulted with the connection's exception, so the
            // error travels through the state's task queue rather than the event handler.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            state.EnqueueTask(taskCompletionSource.Task);
            taskCompletionSource.SetException(communicationErrorEventArgs.Exception);
        }

    }
}
