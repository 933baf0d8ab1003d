/*
 * Reloads the open app's data with the chosen error-handling mode and the partial and debug flags.
 * The scenario fails when the engine reports that the reload did not succeed.
 */
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_Reload")]
    public class Reload : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_Reload_Mode")]
        public enum Modes
        {
            /// <summary>
            /// Values follow declaration order, 0 to 2, and that integer is what DoReloadAsync
            /// receives as mode.
            /// </summary>
            DefaultErrorHandling,
            FailOnAllErrors,
            TryRecoverOnAllErrors
        }

        [TranslatableDescription("ScenarioItems_Reload_Mode")]
        public Modes Mode { get; set; }

        [TranslatableDescription("ScenarioItems_Reload_Partial")]
        public bool Partial { get; set; }

        [TranslatableDescription("ScenarioItems_Reload_Debug")]
        public bool Debug { get; set; }

        public Reload()
        {
            Mode = Modes.DefaultErrorHandling;
            Partial = false;
            Debug = false;
        }

        public override string Action { get { return "Reload"; } }
        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);

            if (!await State.Doc.DoReloadAsync(mode: (int)Mode, partial: Partial, debug: Debug).EnqueueTask(State).ConfigureAwait(false))
            {
                // A false result becomes a ScenarioException, so the end notification is not sent.
                throw new ScenarioException("Reload action failed");
            }

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId);
        }
    }
}
