/*
 * Creates a sheet with a title, description and rank, then makes it State's current sheet. The
 * create call's continuation stores the sheet as State.CurrentSheet, empties State's sheet-object
 * list and queues the current-selection session object, so later items work against the new sheet.
 * Locale info is requested only while State holds none.
 */
using System;
using System.Threading.Tasks;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateSheet")]
    [GuiFlag("IsSheetAction")]
    public class CreateSheet : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_CreateSheet_Id")]
        [GuiFlag("HasSheetId")]
        public string Id
        {
            get { return _id; }
            set
            {
                // Follows the same id rule as the other create items: blank input means a fresh
                // GUID per run, and any other value is sent unchanged as the requested sheet id.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _id = string.Empty;
                    _idOverride = false;
                    return;
                }

                _id = value;
                _idOverride = true;
            }
        }

        [TranslatableDescription("ScenarioItems_CreateSheet_Title")]
        public string Title { get; set; }

        [TranslatableDescription("ScenarioItems_CreateSheet_Description")]
        public string Description { get; set; }

        [TranslatableDescription("ScenarioItems_CreateSheet_Rank")]
        public float Rank { get; set; }

        public CreateSheet()
        {
            Title = string.Empty;
            Description = string.Empty;
            Rank = 0;
        }

        private string _id;
        private bool _idOverride;

        public override string Action { get { return "CreateSheet"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            if (!_idOverride)
            {
                _id = Guid.NewGuid().ToString();
            }
            var actionId = DoNotifyStartAction(itemNumber, Id, "sheet");

            SheetProperties sheetProps = new SheetProperties()
                {
                    MetaDef = new MetaAttributesDef()
                    {
                        Title = Title,
                        Description = Description
                    },
                    Rank = Rank
                };

            State.EnqueueTask(
            State.Doc.CreateSheetAsync(Id, sheetProps).ContinueWith(
              sheet =>
              {
                  // Reading sheet.Result rethrows if creation failed, so none of the State updates
                  // below happen for a failed sheet.
                  SheetObjects.CheckIdCreated(
                      this, Id, sheet.Result.Info.Id, actionId, "sheet");
                  State.CurrentSheet = sheet.Result;
                  // Empties the sheet objects held in State, so tracking starts fresh for the new
                  // current sheet.
                  State.ClearSheetObjects();
                  State.EnqueueTask(SessionObjects.GetOrCreateCurrentSelectionAsync(State));
              }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));

            // LocaleInfo persists in State, so the request is queued only while State has none.
            // The continuation stores the result there.
            if (State.LocaleInfo == null)
            {
                State.EnqueueTask(
                    State.Doc.GetLocaleInfoAsync().ContinueWith(
                        task => State.LocaleInfo = task.Result, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));
            }

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, Id, "sheet");
        }
    }
}
