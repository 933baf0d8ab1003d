/*
 * Editor control for a Poisson arrival pattern. The constructor keeps the supplied pattern and
 * sets it as the DataContext, so the control's bindings change that object.
 */
namespace generateAPDataGUI.DistributionControls
{
    public partial class Poisson : IDistributionControl
    {
        public generateAPData.ArrivalPattern.ArrivalDistributionPattern ArrivalPattern { get; set; }

        public Poisson(generateAPData.ArrivalPattern.Poisson arrivalPattern)
        {
            InitializeComponent();
            ArrivalPattern = arrivalPattern;
            DataContext = ArrivalPattern;
        }
    }
}
