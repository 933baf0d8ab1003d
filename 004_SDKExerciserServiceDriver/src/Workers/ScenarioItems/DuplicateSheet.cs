/*
 * Clones a sheet by id through the generic clone call and registers the new id in
 * State.ClonedObjects as a sheet, where the all-cloned delete items find it. It then appends the
 * user name to the copy's title. Some calls are awaited one by one; others are enqueued and
 * awaited together with State.WaitAll, which keeps the property read, the unchanged write and the
 * retitled write in order.
 */
using SDKExerciserService.Driver.Extensions;
using System.Threading.Tasks;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_DuplicateSheet")]
    public class DuplicateSheet : ScenarioItem
    {
        public override string Action
        {
            get { return "DuplicateSheet"; }
        }

        [GuiFlag("HasSheetId")]
        [TranslatableDescription("ScenarioItems_DuplicateSheet_Name")]
        public string Name { get; set; }

        public DuplicateSheet()
        {
            Name = string.Empty;
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, objectType: Contracts.ObjectTypeNames.Sheet);
            //Get target sheet
            var origSheet = await State.Doc.GetSheetAsync(Name).EnqueueTask(State).ConfigureAwait(false);

            //Duplicate sheet using clone API
            var cloneId = await State.Doc.CloneGenericObjectAsync(Name).EnqueueTask(State).ConfigureAwait(false);

            var clonedSheet = await State.Doc.GetSheetAsync(cloneId).EnqueueTask(State).ConfigureAwait(false);
            // AddOrUpdate stores the sheet type whether or not the id was already tracked.
            State.ClonedObjects.AddOrUpdate(cloneId, Contracts.ObjectTypeNames.Sheet, (k,v) => { return Contracts.ObjectTypeNames.Sheet; });

            // Child info requests for both sheets run in the background and finish at the next
            // WaitAll.
            State.EnqueueTask(origSheet.GetChildInfosAsync());
            State.EnqueueTask(clonedSheet.GetChildInfosAsync());
            var clonedProperties = await clonedSheet.GetPropertiesAsync().EnqueueTask(State).ConfigureAwait(false);
#pragma warning disable 4014
            // Warning 4014 about unawaited calls is suppressed because State tracks these tasks
            // and WaitAll awaits them. This first write sends the properties back unchanged.
            State.EnqueueTask(clonedSheet.SetPropertiesAsync(clonedProperties));

            await State.WaitAll();
            // The title gains a suffix with the user name, so Sales cloned by DIR\bob becomes
            // Sales (Cloned by DIR\bob).
            clonedProperties.MetaDef.Title = string.Format("{0} (Cloned by {1})", clonedProperties.MetaDef.Title, State.UserName);
            State.EnqueueTask(clonedSheet.SetPropertiesAsync(clonedProperties));
            State.EnqueueTask(clonedSheet.GetPropertiesAsync());
            await State.WaitAll();
#pragma warning restore 4014
            DoNotifyEndAction(itemNumber, actionId, objectType: Contracts.ObjectTypeNames.Sheet);
        }
    }
}
