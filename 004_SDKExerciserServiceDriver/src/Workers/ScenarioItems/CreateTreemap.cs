/*
 * Describes a treemap scenario step as colour, label and legend settings on top of CreateChart,
 * plus its action name.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Qlik.Sense.Client.Visualizations.Components;
    using Common;

    [TranslatableDescription("ScenarioItems_CreateTreemap")]
    public class CreateTreemap : CreateChart
    {
        [TranslatableDescription("ScenarioItems_CreateTreemap_Color")]
        public ColorMode Color { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTreemap_Labels")]
        public TreemapLabels Labels { get; set; }
        [TranslatableDescription("ScenarioItems_CreateTreemap_Legend")]
        public Legend Legend { get; set; }

        /// <summary>
        /// Each setting starts as a new default instance so none is null.
        /// </summary>
        public CreateTreemap()
        {
            Color = new ColorMode();
            Labels = new TreemapLabels();
            Legend = new Legend();
        }

        /// <summary>
        /// A fixed name that identifies this step as a treemap creation.
        /// </summary>
        public override string Action
        {
            get
            {
                return "CreateTreemap";
            }
        }
    }
}
