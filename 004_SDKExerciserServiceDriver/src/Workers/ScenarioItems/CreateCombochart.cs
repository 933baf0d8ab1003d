/*
 * Holds combo chart settings on top of those inherited from CreateChart: bar grouping, colour,
 * axes, legend, null handling, orientation and measures. The constructor gives each object-valued
 * setting a fresh default instance and each enum its default value. Measures is filled only by
 * CreateDocDummy, which adds one default measure after the base dummy has been built. Action names
 * the item "CreateCombochart".
 */
using System.Collections.Generic;
using SDKExerciserService.Driver.Common;
using Qlik.Sense.Client.Visualizations.Components;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.SimplifiedObjects;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateCombochart")]
    public class CreateCombochart : CreateChart
    {
        [TranslatableDescription("ScenarioItems_CreateCombochart_BarGrouping")]
        public BarGrouping BarGrouping { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_Color")]
        public ColorMode Color { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_Show")]
        public bool Show { get; set; }
        
        [TranslatableDescription("ScenarioItems_CreateCombochart_DimensionAxis")]
        public DimensionAxis DimensionAxis { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_MeasureAxes")]
        public IEnumerable<MeasureAxis> MeasureAxes { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_Legend")]
        public Legend Legend { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_NullMode")]
        public NullMode NullMode { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_Orientation")]
        public Orientation Orientation { get; set; }

        [TranslatableDescription("ScenarioItems_CreateCombochart_Measures")]
        public IEnumerable<SimplifiedCombochartHyperCubeMeasureDef> Measures { get; set; }
        

        /// <summary>
        /// This constructor does not set Measures or Show; Show starts false.
        /// </summary>
        public CreateCombochart()
        {
            BarGrouping = new BarGrouping();
            Color = new ColorMode();
            DimensionAxis = new DimensionAxis();
            // MeasureAxes starts with one default axis rather than an empty sequence.
            MeasureAxes = new[] { new MeasureAxis() };
            Legend = new Legend();
            NullMode = default(NullMode);
            Orientation = default(Orientation);
        }

        public override void CreateDocDummy()
        {
            // The base dummy is built first, then Measures is replaced with a single default
            // measure definition.
            base.CreateDocDummy();
            Measures = new[] { new SimplifiedCombochartHyperCubeMeasureDef() };
        }

        public override string Action
        {
            get
            {
                return "CreateCombochart";
            }
        }

    }
}
