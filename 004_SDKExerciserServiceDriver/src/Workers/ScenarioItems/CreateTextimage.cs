/*
 * Creates a text and image object on the current sheet from markdown, titles, background and a
 * hypercube. It then positions the object and reads it back, with start and end notifications
 * around the work. ExecuteAction fixes the id, using a GUID when none is set. It builds the
 * hypercube from Dimensions and Measures, applies Settings to it, creates the object and checks
 * the returned id. It then sets the layout and waits for the final fetch. The actionId from the
 * start notification links the id check to the end notification.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Qlik.Engine;
    using Qlik.Sense.Client.Visualizations;
    using Qlik.Sense.Client.Visualizations.Components;
    using SimplifiedObjects;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common;
    using Extensions;

    [TranslatableDescription("ScenarioItems_CreateTextimage")]
    public class CreateTextimage : ScenarioItem
    {
        /// <summary>
        /// Holds the caller's id or the last generated GUID; _idOverride tells which.
        /// </summary>
        string _id;
        bool _idOverride;

        [TranslatableDescription("ScenarioItems_CreateTextimage_ShowTitles")]
        public bool ShowTitles { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Col")]
        public int Col { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Row")]
        public int Row { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Rowspan")]
        public int Rowspan { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Colspan")]
        public int Colspan { get; set; }

        [TranslatableDescription("ScenarioItems_CreateTextimage_Id")]
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                // A blank or whitespace id is stored as empty and makes the next run generate a
                // GUID.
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

        [TranslatableDescription("ScenarioItems_CreateTextimage_Title")]
        public string Title { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Background")]
        public TextImageBackgroundDef Background { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Footnote")]
        public string Footnote { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_MarkDown")]
        public string MarkDown { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Subtitle")]
        public string Subtitle { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Settings")]
        public SimplifiedHyperCubeSettings Settings { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Dimensions")]
        public IEnumerable<SimplifiedHyperCubeDimensionDef> Dimensions { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTextimage_Measures")]
        public IEnumerable<SimplifiedHyperCubeMeasureDef> Measures { get; set; }

        /// <summary>
        /// Settings, Dimensions and Measures are not set here. They must be supplied before
        /// ExecuteAction, which reads them directly. The -1 values are the layout defaults.
        /// </summary>
        public CreateTextimage()
        {
            Col = -1;
            Row = -1;
            Rowspan = -1;
            Colspan = -1;

            Title = string.Empty;
            Background = new TextImageBackgroundDef();
            Footnote = string.Empty;
            MarkDown = string.Empty;
            Subtitle = string.Empty;
        }

        public override void CreateDocDummy()
        {
            base.CreateDocDummy();

            // The documentation dummy fills the hypercube members with one default dimension, one
            // default measure and settings built from an empty HyperCubeDef.
            Settings = new SimplifiedHyperCubeSettings(new HyperCubeDef());
            Dimensions = new[] { new SimplifiedHyperCubeDimensionDef() };
            Measures = new[] { new SimplifiedHyperCubeMeasureDef() };
        }

        public override string Action => "CreateTextimage";

        public override async Task ExecuteAction(int itemNumber)
        {
            // Each run without an explicit id generates a new GUID, which stays readable through
            // Id afterwards.
            if (!_idOverride)
            {
                _id = System.Guid.NewGuid().ToString();
            }

            var actionId = DoNotifyStartAction(itemNumber, Id, "Textimage");

            // The simplified dimensions and measures are each converted to engine definitions in
            // their given order.
            var hyperCubeDef = new VisualizationHyperCubeDef
            {
                AlwaysFullyExpanded = Settings.AlwaysFullyExpanded,
                Dimensions = Dimensions.ToList().ConvertAll(dimension => dimension.ToHyperCubeDimensionDef()),
                Measures = Measures.ToList().ConvertAll(measure => measure.ToHyperCubeMeasureDef())
            };

            // Settings are applied after the dimensions and measures are in place, on the finished
            // definition.
            Settings.UpdateHyperCubeSettings(hyperCubeDef);

            var item = new TextImageProperties
            {
                Title = this.Title,
                Background = Background,
                Footnote = this.Footnote,
                Markdown = MarkDown,
                ShowTitles = ShowTitles,
                Subtitle = this.Subtitle,
                Info = new NxInfo { Id = this.Id },
                HyperCubeDef = hyperCubeDef
            };

            var textImage = await State.CurrentSheet.CreateTextImageAsync(Id, item)
                .EnqueueTask(State).ConfigureAwait(false);
            // The engine id is preferred, falling back to Info.Id. This value is used for the
            // check, the positioning and the fetch.
            var textImageId = textImage.Id ?? textImage.Info.Id;

            SheetObjects.CheckIdCreated(this, Id, textImageId, actionId, "Textimage");

            await SheetObjects.SetObjectPositionAsync(State, textImageId, Col, Row, Colspan, Rowspan)
                .EnqueueTask(State).ConfigureAwait(false);

            // The object is fetched again after positioning. WaitAll makes the end notification
            // wait until that fetch has completed.
            State.EnqueueTask(State.GetObjectAsync(textImageId));

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId, Id, "Textimage");
        }
    }
}
