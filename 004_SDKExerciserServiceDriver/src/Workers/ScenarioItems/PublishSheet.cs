/*
 * Publishes the sheet currently open in State by queuing its PublishAsync call and awaiting
 * State.WaitAll, between start and end notifications that share one action id.
 */
using System;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using Qlik.Sense.Client;
using System.Threading.Tasks;
using Qlik.Engine;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_PublishSheet")]
    public class PublishSheet : ScenarioItem
    {
        public override string Action => "PublishSheet";

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);

            State.EnqueueTask(State.CurrentSheet.PublishAsync());

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId);
        }
    }
}
