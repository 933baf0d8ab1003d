/*
 * Flattens a gauge's segment info into bare colour ints and copied limit objects for a settable
 * form, and rebuilds a GaugeSegmentInfo from them. Null lists on either side stay null.
 */
using System.Collections.Generic;
using System.Linq;
using Qlik.Sense.Client.Visualizations.Components;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedGaugeSegmentInfo
    {
        public IEnumerable<int> Colors { get; set; }
        public IEnumerable<GaugeSegmentInfoLimits> Limits { get; set; }

        public SimplifiedGaugeSegmentInfo() { }
        
        public SimplifiedGaugeSegmentInfo(IGaugeSegmentInfo gaugeSegmentInfo)
        {
            if (gaugeSegmentInfo.Colors != null)
            {
                // Select is lazy, so Colors reads the source collection when it is enumerated, not
                // when this object is constructed.
                Colors = gaugeSegmentInfo.Colors.Select(c => c.Color);
            }

            if (gaugeSegmentInfo.Limits != null)
            {
                Limits =
                    gaugeSegmentInfo.Limits.Select(
                        l => new GaugeSegmentInfoLimits {Gradient = l.Gradient, Value = l.Value});
            }
        }

        public GaugeSegmentInfo ToGaugeSegmentInfo()
        {
            // A null Colors stays null instead of becoming an empty list.
            var colors = Colors?.Select(color => new GaugeSegmentInfoColors {Color = color});
            return new GaugeSegmentInfo
            {
                Colors = colors,
                Limits = Limits
            };
        }
    }
}
