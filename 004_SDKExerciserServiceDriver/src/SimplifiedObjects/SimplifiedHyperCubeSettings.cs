/*
 * Copies two hypercube settings, AlwaysFullyExpanded and Mode, out of a HyperCubeDef and back into
 * one, so they can be edited apart from the dimensions and measures.
 */
using Qlik.Sense.Client.Visualizations;
using Qlik.Sense.Client.Visualizations.Components;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    /// <summary>
    /// Editable mirror of the settings of a hypercube beside its dimensions and measures.
    /// </summary>
    public class SimplifiedHyperCubeSettings
    {
        public bool AlwaysFullyExpanded { get; set; }
        public NxHypercubeMode Mode { get; set; }

        public SimplifiedHyperCubeSettings() { }

        public SimplifiedHyperCubeSettings(HyperCubeDef hyperCubeDef)
        {
            AlwaysFullyExpanded = hyperCubeDef.AlwaysFullyExpanded;
            Mode = hyperCubeDef.Mode;
        }

        /// <summary>
        /// Writes into the given definition in place and leaves its other members as they are.
        /// </summary>
        public void UpdateHyperCubeSettings(HyperCubeDef hyperCubeDef)
        {
            hyperCubeDef.AlwaysFullyExpanded = AlwaysFullyExpanded;
            hyperCubeDef.Mode = Mode;
        }
    }
}
