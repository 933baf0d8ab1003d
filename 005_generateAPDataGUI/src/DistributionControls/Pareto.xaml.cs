/*
 * Editor control for a Pareto arrival pattern. It holds the pattern handed to the constructor and
 * binds the control to it by making it the DataContext.
 */
namespace generateAPDataGUI.DistributionControls
{
    public partial class Pareto : IDistributionControl
    {
        public generateAPData.ArrivalPattern.ArrivalDistributionPattern ArrivalPattern { get; set; }

        public Pareto(generateAPData.ArrivalPattern.Pareto arrivalPattern)
        {
            InitializeComponent();
            ArrivalPattern = arrivalPattern;
            DataContext = ArrivalPattern;
        }
    }
}
