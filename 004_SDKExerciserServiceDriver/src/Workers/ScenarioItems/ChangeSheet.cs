/*
 * Switches the session to another sheet, treating Name as the sheet's id. It looks the id up in
 * the app's sheet list and throws a ScenarioActionException if nothing matches. It then clears
 * per-sheet state and starts loading the sheet. The current-selection object and, when missing,
 * the locale info are queued alongside that load. After the sheet is stored as the current sheet,
 * every cell on it is fetched, and the queue is awaited before the end notification.
 */
using System.Threading.Tasks;
using SDKExerciserService.Driver.TextWriters;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Common;
using System.Linq;
using Qlik.Engine;
using Qlik.Sense.Client;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_ChangeSheet")]
    [GuiFlag("IsSheetAction")]
    internal class ChangeSheet : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_ChangeSheet_Name")]
        [GuiFlag("HasSheetId")]
        public string Name { get; set; }

        public ChangeSheet() : this(string.Empty) { }
        public ChangeSheet(string name)
        {
            Name = name;
        }

        public override string Action => "ChangeSheet";

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, Name, "sheet", "");

            var sheetListItems = await State.GetSheetListItemsAsync().EnqueueTask(State);
            // The comparison is exact and case-sensitive, and if several sheets share an id, the
            // first one wins.
            var sheet = sheetListItems.FirstOrDefault(sh => sh.Info.Id.Equals(Name));

            if (sheet == null)
                throw new ScenarioActionException("Sheet<" + Name + "> no found in app<" + State.ApplicationName + ">");

            var cells = sheet.Data.Cells;

            var sheetId = sheet.Info.Id;

            // Per-sheet state is cleared before the new sheet's objects are fetched below.
            State.ClearSheetObjects();
            State.AutochartSessionObjects?.Clear();

			// The task is started but not awaited yet, so the selection and locale requests queued
			// next run while the sheet loads.
			var sheetTask = State.Doc.GetSheetAsync(sheetId).EnqueueTask(State).ConfigureAwait(false);

            State.EnqueueTask(SessionObjects.GetOrCreateCurrentSelectionAsync(State));

            // Locale info is loaded only once per state; later sheet changes reuse it.
            if (State.LocaleInfo == null)
                State.EnqueueTask(GetLocaleInfoAsync());

            State.CurrentSheet = await sheetTask;

            // Each cell name is used as an object id, and all of them are queued so they load
            // concurrently until WaitAll.
            foreach (var cell in cells.Select(cell => cell.Name))
                State.EnqueueTask(State.GetObjectAsync(cell));

            await State.WaitAll();
            
            DoNotifyEndAction(itemNumber, actionId, sheetId, "sheet", "", "");
        }

        private async Task GetLocaleInfoAsync()
        {
            State.LocaleInfo = await State.Doc.GetLocaleInfoAsync().EnqueueTask(State).ConfigureAwait(false);
        }
    }
}
