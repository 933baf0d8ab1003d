/*
 * Holds one settings object per distribution type, plus DistributionType, which picks the one
 * GenerateDataFile samples from. The constructor creates all six up front, so switching
 * DistributionType keeps each type's edited parameters. GetArrivalDistributionPattern hands back
 * that live object, so a cached random sequence carries on from one call to the next.
 */
namespace generateAPData.ArrivalPattern
{
    public class ArrivalPattern
    {
        public enum DistributionTypeEnum
        {
            Constant = 1,
            Uniform = 2,
            Exponential = 3,
            Poisson = 4,
            Pareto = 5,
            LogNormal = 6
        }

        public DistributionTypeEnum DistributionType { get; set; }

        /// <summary>
        /// Returns the shared settings object of the chosen type, not a copy.
        /// </summary>
        public ArrivalDistributionPattern GetArrivalDistributionPattern()
        {
            switch (DistributionType)
            {
                case DistributionTypeEnum.Constant: return Constant;
                case DistributionTypeEnum.Uniform: return Uniform;
                case DistributionTypeEnum.Exponential: return Exponential;
                case DistributionTypeEnum.Poisson: return Poisson;
                case DistributionTypeEnum.Pareto: return Pareto;
                case DistributionTypeEnum.LogNormal: return LogNormal;
                // An enum value outside 1 to 6, such as 0 from a cast, gives null;
                // GenerateDataFile then fails on the null and returns false.
                default: return null;
            }
        }

        public ArrivalPattern()
        {
            DistributionType = DistributionTypeEnum.Constant;

            Constant = new Constant();
            Uniform = new Uniform();
            Exponential = new Exponential();
            Poisson = new Poisson();
            Pareto = new Pareto();
            LogNormal = new LogNormal();
        }

        public Constant Constant { get; set; }
        public Uniform Uniform { get; set; }
        public Exponential Exponential { get; set; }
        public Poisson Poisson { get; set; }
        public Pareto Pareto { get; set; }
        public LogNormal LogNormal { get; set; }
    }
}
