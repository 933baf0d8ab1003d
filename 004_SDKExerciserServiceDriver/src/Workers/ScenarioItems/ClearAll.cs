/*
 * Clears all selections in the app by queuing the document's ClearAllAsync on the session state,
 * then waits for the queue before reporting the action finished.
 */
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_ClearAll")]
    public class ClearAll : ScenarioItem
    {
        public override string Action => "ClearAll";

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, "", "", "");

            State.EnqueueTask(State.Doc.ClearAllAsync());

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId, "", "", "", "");
        }
    }
}
