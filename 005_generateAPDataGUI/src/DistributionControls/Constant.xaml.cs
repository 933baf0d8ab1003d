/*
 * Editor control for a constant arrival pattern. The constructor stores the given pattern in
 * ArrivalPattern and makes that same object the DataContext, so the control's bindings read and
 * write it.
 */
namespace generateAPDataGUI.DistributionControls
{
    public partial class Constant : IDistributionControl
    {
        public generateAPData.ArrivalPattern.ArrivalDistributionPattern ArrivalPattern { get; set; }

        public Constant(generateAPData.ArrivalPattern.Constant arrivalPattern)
        {
            InitializeComponent();
            ArrivalPattern = arrivalPattern;
            DataContext = ArrivalPattern;
        }
    }
}
