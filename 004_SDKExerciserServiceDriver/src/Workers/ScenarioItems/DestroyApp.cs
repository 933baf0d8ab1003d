/*
 * Deletes an app through State.App, using the Guid property or, when it is empty or whitespace,
 * State.ApplicationGuid. The destroy request is enqueued and awaited with all other queued work
 * before the end notification, which reports the chosen guid as the object id.
 */
using SDKExerciserService.Driver.Common;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_DestroyApp")]
    public class DestroyApp : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_DestroyApp_Guid")]
        public string Guid { get; set; }

        public DestroyApp()
        {
            Guid = string.Empty;
        }

        public override string Action
        {
            get { return "DestroyApp"; }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var guid = string.IsNullOrWhiteSpace(Guid) ? State.ApplicationGuid : Guid;
            var actionId = DoNotifyStartAction(itemNumber, guid, "App");

            State.EnqueueTask(State.App.DestroyAppAsync(guid));
            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, objectId: guid, objectType: "App");
        }
    }
}
