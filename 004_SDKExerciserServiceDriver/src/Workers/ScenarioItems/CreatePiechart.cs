/*
 * Holds pie chart settings on top of those inherited from CreateChart: automatic mode, dimension
 * title, colour, data-point label mode, donut and legend. The constructor gives colour, donut and
 * legend fresh default objects and leaves label mode at its enum default. DimensionTitle stays
 * false. Action names the item "CreatePiechart".
 */
using SDKExerciserService.Driver.Common;
using Qlik.Sense.Client.Visualizations.Components;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreatePiechart")]
    public class CreatePiechart : CreateChart
    {
        [TranslatableDescription("ScenarioItems_CreatePiechart_Auto")]
        public bool Auto { get; set; }

        [TranslatableDescription("ScenarioItems_CreatePiechart_DimensionTitle")]
        public bool DimensionTitle { get; set; }

        [TranslatableDescription("ScenarioItems_CreatePiechart_Color")]
        public ColorMode Color { get; set; }

        [TranslatableDescription("ScenarioItems_CreatePiechart_LabelMode")]
        public PiechartDataPointLabelMode LabelMode { get; set; }

        [TranslatableDescription("ScenarioItems_CreatePiechart_Donut")]
        public PiechartDonut Donut { get; set; }

        [TranslatableDescription("ScenarioItems_CreatePiechart_Legend")]
        public Legend Legend { get; set; }

        public CreatePiechart()
        {
            Color = new ColorMode();
            // Auto is the only setting here that starts true.
            Auto = true;
            LabelMode = default(PiechartDataPointLabelMode);
            Donut = new PiechartDonut();
            Legend = new Legend();
        }

        public override string Action
        {
            get
            {
                return "CreatePiechart";
            }
        }
    }
}
