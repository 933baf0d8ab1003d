/*
 * Saves the open app: ExecuteAction queues DoSaveAsync on State, waits for all queued tasks and
 * only then sends the end notification.
 */
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_Save")]
    public class Save : ScenarioItem
    {
        public override string Action { get { return "Save"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);

            State.EnqueueTask(State.Doc.DoSaveAsync());
            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId);
        }
    }
}
