/*
 * Creates a bookmark of the current selections on the current sheet. Id falls back to a new GUID
 * on each run unless a non-blank Id was set. Before the create call is queued, the selected field
 * names and the current sheet's id are collected, and the title is expanded with session details.
 */
using System;
using System.Threading.Tasks;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using System.Linq;
using SDKExerciserService.Driver.Logging;
using static System.String;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateBookmark")]
    public class CreateBookmark : ScenarioItem
    {

        /// <summary>
        /// This holds either the user-set id or the GUID generated on the last run.
        /// </summary>
        private string _id;
        /// <summary>
        /// This is true only when a non-blank Id was assigned, and blank or null input resets it.
        /// </summary>
        private bool _idOverride;

        [TranslatableDescription("ScenarioItems_CreateBookmark_Id")]
        public string Id { get { return _id; } set { if (IsNullOrWhiteSpace(value)) { _id = Empty; _idOverride = false; } else { _id = value; _idOverride = true; } } }

        [TranslatableDescription("ScenarioItems_CreateBookmark_Title")]
        public string Title { get; set; }

        [TranslatableDescription("ScenarioItems_CreateBookmark_Description")]
        public string Description { get; set; }

        public CreateBookmark()
        {
            Title = Empty;
            Description = Empty;
            // Assigning through the setter leaves _idOverride false, so a GUID is used unless the
            // scenario supplies an id.
            Id = Empty;
        }

        public override string Action { get { return "CreateBookmark"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            if (!_idOverride)
                _id = Guid.NewGuid().ToString();

            var actionId = DoNotifyStartAction(itemNumber, Id, "bookmark", "");

            // The call awaits its own queued task, because the selections are needed before the
            // bookmark properties can be built.
            var currentSelections = await SessionObjects.GetOrCreateCurrentSelectionAsync(State).EnqueueTask(State);
            // The field names are joined with commas, with no comma before the first; selections
            // on Year then Region give "Year,Region".
            var selectionFields = currentSelections.Selections.Aggregate(Empty, (current, currentSelectionItem) => current + ((string.IsNullOrEmpty(current))?"":",") + currentSelectionItem.Field);
            // This requires a current sheet on the state, such as the one set by ChangeSheet;
            // otherwise the dereference throws.
            var sheetId = State.CurrentSheet.Info.Id;

            State.EnqueueTask(State.Doc.CreateBookmarkAsync(Id, new BookmarkProperties
            {
                MetaDef = new MetaAttributesDef
                {
                    Description = Description,
                    Title = WorkerMethods.ReplacePattern(Title, State.SessionNumber, -1, -1, State.UserName, GlobalValues.IterationCount),
                },
                SelectionFields = selectionFields,
                SheetId = sheetId,
                CreationDate = DateTime.Now.ToShortDateString(),
            }));

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId, Id, "bookmark", "", "");
        }
    }
}
