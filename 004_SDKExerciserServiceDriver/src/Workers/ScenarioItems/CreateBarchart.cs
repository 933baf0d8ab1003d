/*
 * Describes a bar chart scenario step as settings on top of CreateChart: axes, legend,
 * orientation, labels, grid lines, grouping, reference lines and colour. The class itself only
 * gives these settings their defaults and names the action; the chart-building logic is not in
 * this class.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Common;
    using Qlik.Sense.Client.Visualizations.Components;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [TranslatableDescription("ScenarioItems_CreateBarchart")]
    public class CreateBarchart : CreateChart
    {
        public DimensionAxis DimensionAxis { get; set; }

        public MeasureAxis MeasureAxis { get; set; }

        public Legend Legend { get; set; }

        public Qlik.Sense.Client.Visualizations.Components.Orientation Orientation { get; set; }

        public bool ShowLabels { get; set; }

        public GridLines GridLines { get; set; }

        public BarGrouping BarGrouping { get; set; }

        public IEnumerable<SimplifiedObjects.SimplifiedReferenceLine> RefLines { get; set; }

        public ColorMode Color { get; set; }

        /// <summary>
        /// Initialize CreateBarchart object
        /// </summary>
        public CreateBarchart()
        {
            // Every object-valued setting starts as a new instance, so none of them is null before
            // a scenario overrides it. The bars default to vertical with labels shown.
            DimensionAxis = new DimensionAxis();
            MeasureAxis = new MeasureAxis();
            Legend = new Legend();
            Orientation = Qlik.Sense.Client.Visualizations.Components.Orientation.Vertical;
            ShowLabels = true;
            GridLines = new GridLines();
            // Reference lines default to an empty sequence, so a default bar chart has no
            // reference lines but can still be enumerated safely.
            RefLines = Enumerable.Empty<SimplifiedObjects.SimplifiedReferenceLine>();
            BarGrouping = new BarGrouping();
            Color = new ColorMode();
        }

        /// <summary>
        /// A fixed action name that identifies this step as a bar chart creation.
        /// </summary>
        public override string Action
        {
            get
            {
                return "CreateBarchart";
            }
        }
    }
}
