/*
 * Locates or creates the app that a scenario works on. Unless the mode is NoHub, ExecuteAction
 * queues the app list along with user, desktop-mode, version and stream queries. It then either
 * creates an app named after State.ApplicationName or finds that app in the list, and keeps the
 * result as an identifier that GetAppIdentifier hands out.
 */
using System.Linq;
using System.Threading.Tasks;

using Qlik.Engine;

using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_OpenHub")]
    public class OpenHub : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_OpenHub_ApplicationName")]
        public string ApplicationName { get; set; }

        [TranslatableDescription("ScenarioItems_OpenHub_ApplicationGuid")]
        public string ApplicationGuid { get; set; }

        [TranslatableDescription("ScenarioItems_OpenHub_AppMode")]
        public Config.AppModes AppMode { get; set; }

        public OpenHub()
        {
            AppMode = Config.AppModes.Open;
            _appIdentifier = null;
        }

        private IAppIdentifier _appIdentifier;

        public override string Action { get { return "OpenHub"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            // NoHub returns before any start or end notification and leaves the identifier null.
            if (AppMode == Config.AppModes.NoHub)
            {
                return;
            }

            string logData = "\"vu\":\"" + State.VirtualUserId + "\"";
            var actionId = DoNotifyStartAction(itemNumber, details: logData);
            // The app list is queued first so it can run alongside the other queries. It is
            // awaited directly only in the lookup branch.
            var appListTask = State.App.GetAppListAsync().EnqueueTask(State);
            State.EnqueueTask(State.UpdateAuthenticatedUserAsync());
            State.EnqueueTask(State.App.IsDesktopModeAsync());
            State.EnqueueTask(State.App.QvVersionAsync());
            State.EnqueueTask(State.App.GetStreamListAsync());

            if (AppMode == Config.AppModes.Create)
            {
                // In Create mode, the configured ApplicationName is overwritten by
                // State.ApplicationName before use.
                ApplicationName = State.ApplicationName;
                var createAppResult = await State.App.CreateAppAsync(ApplicationName).EnqueueTask(State).ConfigureAwait(false);
                if (createAppResult.Success)
                {
                    ApplicationGuid = createAppResult.AppId;
                }
                else
                {
                    throw new ScenarioException("Could not create app " + ApplicationName);
                }

                _appIdentifier = new AppIdentifier { AppId = ApplicationGuid, AppName = ApplicationName };
            }
            else
            {
                // Matches State.ApplicationName against either the app id or the app name with a
                // case-sensitive ordinal comparison, and takes the first hit. Example: "Sales"
                // matches an entry named "Sales" but not one named "sales".
                _appIdentifier = (await appListTask)
                    .FirstOrDefault(entry => entry.AppId.Equals(State.ApplicationName) || entry.AppName.Equals(State.ApplicationName));

                if (_appIdentifier == null)
                {
                    throw new ScenarioException("Couldn't find application " + State.ApplicationName + ", aborting!");
                }

                ApplicationGuid = _appIdentifier.AppId;
                ApplicationName = _appIdentifier.AppName;
            }

            await State.WaitAll();
            logData = "\"vu\":\"" + State.VirtualUserId + "\";\"au\":\"" + State.UserName + "\";\"ProxySessionName\":\"\";\"EngineSessionName\":\"" + State.AppSessionName + "\"";
            DoNotifyEndAction(itemNumber, actionId, details: logData);
        }

        /// <summary>
        /// Returns null until ExecuteAction has set the identifier in Create or lookup mode. In
        /// NoHub mode it stays null.
        /// </summary>
        public IAppIdentifier GetAppIdentifier()
        {
            return _appIdentifier;
        }
    }
}
