/*
 * Describes a line chart scenario step as settings on top of CreateChart. These cover stacking,
 * line type, legend, axes, null handling, colour, grid lines and reference lines. The class sets
 * defaults and the action name. It does not build the chart.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    using Qlik.Sense.Client.Visualizations;
    using Qlik.Sense.Client.Visualizations.Components;
    using System.Collections.Generic;
    using Common;

    [TranslatableDescription("ScenarioItems_CreateLinechart")]
    public class CreateLinechart : CreateChart
    {
        [TranslatableDescription("ScenarioItems_CreateLinechart_SeparateStacking")]
        public bool SeparateStacking { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_StackedArea")]
        public bool StackedArea { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_Show")]
        public bool Show { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_ShowLabels")]
        public bool ShowLabels { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_LineType")]
        public LinechartPropertiesLineType LineType { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_Legend")]
        public Legend Legend { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_MeasureAxis")]
        public LinechartMeasureAxis MeasureAxis { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_DimensionAxis")]
        public DimensionAxis DimensionAxis { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_NullMode")]
        public NullMode NullMode { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_Color")]
        public ColorMode Color { set; get; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_GridLines")]
        public GridLines GridLines { get; set; }
        [TranslatableDescription("ScenarioItems_CreateLinechart_RefLine")]
        public IEnumerable<SimplifiedObjects.SimplifiedReferenceLine> RefLine { get; set; }

        /// <summary>
        /// The object settings get fresh instances so they are not null. The boolean flags keep
        /// their default of false, so ShowLabels is off here, unlike the bar chart's true. The line
        /// type defaults to Line.
        /// </summary>
        public CreateLinechart()
        {
            LineType = LinechartPropertiesLineType.Line;
            Legend = new Legend();
            MeasureAxis = new LinechartMeasureAxis();
            DimensionAxis = new DimensionAxis();
            // Missing values default to gaps in the line.
            NullMode = NullMode.Gap;
            Color = new ColorMode();
            GridLines = new GridLines();
            // Unlike the bar chart, a line chart starts with one default reference line rather
            // than none.
            RefLine = new[] { new SimplifiedObjects.SimplifiedReferenceLine() };
        }

        /// <summary>
        /// A fixed name that identifies this step as a line chart creation.
        /// </summary>
        public override string Action
        {
            get
            {
                return "CreateLinechart";
            }
        }
    }
}
