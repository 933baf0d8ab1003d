/*
 * Creates a filter pane on the current sheet, places it, and can fill it with listboxes, sending
 * start and end notifications around the work. ExecuteAction first fixes the id. If no id was set,
 * it uses a new GUID. It then creates the pane, checks the returned id and sets its grid position.
 * Each listbox is created by CreateListbox as a task queued on State. State.WaitAll then joins
 * these tasks before the pane is fetched again and the end is reported. The same actionId from the
 * start notification is passed to every id check and to the end notification.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Qlik.Engine;
    using Qlik.Sense.Client.Visualizations;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common;
    using Extensions;

    [TranslatableDescription("ScenarioItems_CreateFilterPane")]
    public class CreateFilterPane : ScenarioItem
    {
        /// <summary>
        /// Holds the caller's id or the last generated GUID; _idOverride tells which.
        /// </summary>
        string _id;
        bool _idOverride;

        [TranslatableDescription("ScenarioItems_CreateFilterPane_Id")]
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                // A blank or whitespace id is stored as empty and switches back to generated ids.
                // For example, setting "  " makes the next run use a new GUID.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _id = string.Empty;
                    _idOverride = false;
                }
                else
                {
                    _id = value;
                    _idOverride = true;
                }
            }
        }

        [TranslatableDescription("ScenarioItems_CreateFilterPane_Title")]
        public string Title { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_Footnote")]
        public string Footnote { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_SubTitle")]
        public string SubTitle { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_ShowTitles")]
        public bool ShowTitles { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_ListboxProperties")]
        public IEnumerable<SimplifiedObjects.SimplifiedListboxProperies> ListboxProperties { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_Col")]
        public int Col { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_Row")]
        public int Row { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_Rowspan")]
        public int Rowspan { get; set; }
        [TranslatableDescription("ScenarioItems_CreateFilterPane_Colspan")]
        public int Colspan { get; set; }

        public CreateFilterPane()
        {
            Footnote = string.Empty;
            Title = string.Empty;
            SubTitle = string.Empty;
            ShowTitles = true;
            ListboxProperties = null;
            // A value of -1 for the grid position and spans serves as the default for all four
            // layout values.
            Col = -1;
            Row = -1;
            Rowspan = -1;
            Colspan = -1;
        }

        public override void CreateDocDummy()
        {
            base.CreateDocDummy();
            // The documentation dummy holds one default listbox, so the generated sample shows the
            // listbox settings' shape.
            ListboxProperties = new[]
            {
                new SimplifiedObjects.SimplifiedListboxProperies()
            };
        }

        public override string Action => "CreateFilterPane";

        public override async Task ExecuteAction(int itemNumber)
        {
            // Because _idOverride stays false, each run without an explicit id gets its own new
            // GUID, and that GUID remains readable through Id afterwards.
            if (!_idOverride)
            {
                _id = Guid.NewGuid().ToString();
            }

            // The returned actionId ties the id checks and the end notification to this start.
            var actionId = DoNotifyStartAction(itemNumber, Id, "FilterPane");

            var filterPaneProperties = new FilterpaneProperties
            {
                Title = Title,
                Subtitle = SubTitle,
                Footnote = Footnote,
                Info = new NxInfo { Id = Id },
                ShowTitles = ShowTitles
            };

            var filterpane = await State.CurrentSheet.CreateFilterpaneAsync(Id, filterPaneProperties);
            // The engine's reported id is taken from Id, falling back to Info.Id. It is then
            // compared against the requested one.
            SheetObjects.CheckIdCreated(this, Id, filterpane.Id ?? filterpane.Info.Id, actionId, "FilterPane");
            await SheetObjects.SetObjectPositionAsync(State, filterpane.Id ?? filterpane.Info.Id, Col, Row, Colspan, Rowspan)
                .EnqueueTask(State).ConfigureAwait(false);

            // Null listbox settings leave just the empty pane, and the end notification is sent
            // right away on this path.
            if (ListboxProperties == null)
            {
                DoNotifyEndAction(itemNumber, actionId, Id, "FilterPane");
                return;
            }

            foreach (var listboxProperty in ListboxProperties)
            {
                // Listbox layout maps Rowspan to Height, Colspan to Width, Col to Left and Row to
                // Top.
                var rect = new Rect
                {
                    Height = listboxProperty.Rowspan,
                    Width = listboxProperty.Colspan,
                    Left = listboxProperty.Col,
                    Top = listboxProperty.Row
                };
                var listboxId = string.IsNullOrWhiteSpace(listboxProperty.Id) ? Guid.NewGuid().ToString() : listboxProperty.Id;
                // Listboxes are queued rather than awaited one by one, so they may be created
                // concurrently. Their order of completion is not fixed.
                State.EnqueueTask(CreateListbox(filterpane, listboxId, listboxProperty.ToListboxProperties(), actionId, rect));
            }

            // All listbox tasks must finish before the pane is fetched. Otherwise the fetch could
            // run while listboxes are still being added.
            await State.WaitAll();
            State.EnqueueTask(State.GetObjectAsync(filterpane.Id ?? filterpane.Info.Id));
            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, Id, "FilterPane");
        }

        private async Task CreateListbox(IFilterpane filterpane, string listboxId, ListboxProperties listboxProperies, int actionId, Rect rect)
        {
            // Creates one listbox inside the pane. It then verifies the id the engine gave it
            // against listboxId and positions it with the precomputed rect.
            var listbox = await filterpane.CreateListboxAsync(listboxId, listboxProperies).EnqueueTask(State);
            var id = listbox.Id ?? listbox.Info.Id;
            SheetObjects.CheckIdCreated(this, listboxId, id, actionId, "listbox");
            await SheetObjects.SetObjectPositionAsync(State, id, rect);
        }
    }
}
