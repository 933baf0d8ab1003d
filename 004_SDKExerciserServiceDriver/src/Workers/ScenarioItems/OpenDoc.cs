/*
 * Opens the scenario's app, either directly or as a session app created from it, and stores it as
 * State.Doc. After subscribing to the document's object-change events, it queues user, version,
 * layout, desktop-mode and sheet-list queries unless cancellation was requested. It then waits on
 * State.WaitAll and reports the user, session name and app id in the end notification.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client;

using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_OpenDoc")]
    public class OpenDoc : ScenarioItem
    {
        public override string Action { get { return "OpenApp"; } }

        public bool SessionAppFromTemplate { get; set; }

        public override async Task ExecuteAction(int itemNumber)
        {
            string logData = "\"vu\":\"" + State.VirtualUserId + "\"";
            var actionId = DoNotifyStartAction(itemNumber,details: logData);
            if (SessionAppFromTemplate)
            {
                var sessionApp = await State.App.CreateSessionAppFromAppAsync(State.ApplicationGuid).EnqueueTask(State).ConfigureAwait(false);
                // The session app has its own id, so ApplicationGuid is replaced and the end log
                // reports the session app rather than its source app.
                State.ApplicationGuid = sessionApp.SessionAppId;
                State.Doc = sessionApp.Return;
            }
            else
            {
                State.Doc = await State.App.OpenAppAsync(State.ApplicationGuid, noData: false).EnqueueTask(State).ConfigureAwait(false);
            }

            // Changed objects of the session are fetched anew.
            var state = State;
            State.Doc.ObjectsChanged += (sender, args) => SheetObjects.OnObjectsChanged(state, args);

            if (!State.CancellationToken.IsCancellationRequested)
            {
                State.EnqueueTask(State.UpdateAuthenticatedUserAsync());
                State.EnqueueTask(LogQvVersion());
                State.EnqueueTask(State.Doc.GetAppLayoutAsync());
                State.EnqueueTask(State.App.IsDesktopModeAsync());
                State.EnqueueTask(State.UpdateSheetList());
            }
            await State.WaitAll();
            logData = "\"vu\":\"" + State.VirtualUserId + "\";\"au\":\"" + State.UserName + "\";\"ProxySessionName\":\"\";\"EngineSessionName\":\"" + State.AppSessionName + "\";\"ApplicationGuid\":\"" + State.ApplicationGuid + "\"";
            DoNotifyEndAction(itemNumber, actionId, details: logData);
        }

        private async Task LogQvVersion()
        {
            // Awaits the product version query and logs the result under the application name.
            ScenarioLogger.LogInfo("ProductVersion", await State.App.ProductVersionAsync(), State.ApplicationName);
        }
    }
}
