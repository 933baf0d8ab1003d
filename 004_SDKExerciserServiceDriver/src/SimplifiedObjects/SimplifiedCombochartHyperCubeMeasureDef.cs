using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    /// <summary>
    /// Editable mirror of a combo chart measure.
    /// </summary>
    public class SimplifiedCombochartHyperCubeMeasureDef : SimplifiedHyperCubeMeasureDef
    {
        public HyperCubeMeasureDef ToCombochartHyperCubeMeasureDef()
        {
            return ToHyperCubeMeasureDef();
        }
    }
}
