/*
 * Describes a scatter plot scenario step as settings on top of CreateChart. These cover bubble
 * sizes, grid lines, labels, legend, reference lines, both axes and colour. The class only
 * supplies defaults and the action name.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Qlik.Sense.Client.Visualizations.Components;
    using SimplifiedObjects;
    using System.Collections.Generic;
    using Common;

    [TranslatableDescription("ScenarioItems_CreateScatterplot")]
    public class CreateScatterplot : CreateChart
    {
        [TranslatableDescription("ScenarioItems_CreateScatterplot_BubbleSizes")]
        public int BubbleSizes { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_RangeBubbleSizes")]
        public IEnumerable<int> RangeBubbleSizes { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_GridLine")]
        public GridLines GridLine { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_Labels")]
        public ScatterplotLabels Labels { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_Legend")]
        public Legend Legend { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_RefLines")]
        public ScatterPlotRefLineContainer RefLines { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_XAxis")]
        public ScatterplotXAxis XAxis { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_YAxis")]
        public ScatterplotYAxis YAxis { get; set; }
        [TranslatableDescription("ScenarioItems_CreateScatterplot_Color")]
        public ColorMode Color { get; set; }

        public CreateScatterplot()
        {
            // The bubble settings are read from a fresh ScatterplotDataPoint instance rather than
            // written here. This keeps them equal to that type's own defaults, and changing those
            // defaults changes these too.
            var scatterPlotDefaults = new ScatterplotDataPoint();

            BubbleSizes = scatterPlotDefaults.BubbleSizes;
            // Whether this range is copied or shared depends on ScatterplotDataPoint. A scenario
            // that replaces it assigns a new sequence.
            RangeBubbleSizes = scatterPlotDefaults.RangeBubbleSizes;
            // Grid lines, labels, legend, reference lines, axes and colour each start as a new
            // default instance, so none is null.
            GridLine = new GridLines();
            Labels = new ScatterplotLabels();
            Legend = new Legend();
            RefLines = new ScatterPlotRefLineContainer();
            XAxis = new ScatterplotXAxis();
            YAxis = new ScatterplotYAxis();
            Color = new ColorMode();
        }

        /// <summary>
        /// A fixed name that identifies this step as a scatter plot creation.
        /// </summary>
        public override string Action
        {
            get
            {
                return "CreateScatterplot";
            }
        }
    }
}
