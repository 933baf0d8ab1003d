/*
 * Holds gauge chart settings on top of those inherited from CreateChart: angle, orientation, gauge
 * type, segments, value mode, measure axis, progress colour and reference lines. The constructor
 * gives the object-valued settings fresh default instances and the enum settings their defaults.
 * Numeric and boolean settings such as Angle, MaxSegments, ProgressColor, UseSegments and
 * DisclaimerClosed keep the language defaults of zero and false. Action names the item
 * "CreateGauge".
 */
using System.Collections.Generic;
using SDKExerciserService.Driver.Common;
using Qlik.Sense.Client.Visualizations;
using Qlik.Sense.Client.Visualizations.Components;
using SDKExerciserService.Driver.SimplifiedObjects;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateGauge")]
    public class CreateGauge : CreateChart
    {

        [TranslatableDescription("ScenarioItems_CreateGauge_Angle")]
        public float Angle { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_AutoOrientation")]
        public bool AutoOrientation { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_DisclaimerClosed")]
        public bool DisclaimerClosed { get; set; }

        /// <summary>
        /// Starts at zero; nothing in this class gives it a positive default.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateGauge_MaxSegments")]
        public int MaxSegments { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_Gaugetype")]
        public GaugePropertiesGaugetype Gaugetype { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_MeasureAxis")]
        public GaugeMeasureAxis MeasureAxis { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_Orientation")]
        public GaugePropertiesOrientation Orientation { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_ProgressColor")]
        public int ProgressColor { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_RefLine")]
        public IEnumerable<SimplifiedReferenceLine> RefLine { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_SegmentInfo")]
        public SimplifiedGaugeSegmentInfo SegmentInfo { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_UseSegments")]
        public bool UseSegments { get; set; }

        [TranslatableDescription("ScenarioItems_CreateGauge_ValueMode")]
        public GaugePropertiesValueMode ValueMode { get; set; }


        public CreateGauge()
        {
            Gaugetype = default(GaugePropertiesGaugetype);
            MeasureAxis = new GaugeMeasureAxis();
            Orientation = default(GaugePropertiesOrientation);
            // RefLine starts with one default reference line, not an empty sequence, so a created
            // gauge carries one entry unless the setting is replaced.
            RefLine = new[] { new SimplifiedReferenceLine() };
            // SegmentInfo starts as a default instance, independent of UseSegments, which stays
            // false.
            SegmentInfo = new SimplifiedGaugeSegmentInfo();
            ValueMode = default(GaugePropertiesValueMode);

        }

        public override string Action
        {
            get
            {
                return "CreateGauge";
            }
        }

    }
}
