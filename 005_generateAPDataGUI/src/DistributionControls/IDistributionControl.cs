/*
 * Gives every distribution editor control one common property for the arrival pattern it edits.
 */
namespace generateAPDataGUI.DistributionControls
{
    interface IDistributionControl
    {
        generateAPData.ArrivalPattern.ArrivalDistributionPattern ArrivalPattern { get; set; }
    }
}
