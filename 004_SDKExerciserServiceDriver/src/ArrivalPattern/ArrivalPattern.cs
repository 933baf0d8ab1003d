/*
 * Holds one ready-made instance of each arrival distribution, and DistributionType chooses which
 * one callers get. GetArrivalDistributionPattern returns the stored object itself, stamped with
 * the caller's instance number. So callers that share an ArrivalPattern also share that object and
 * its random stream. The sampling patterns seed from InstanceNumber when they first draw, so the
 * number only counts if it is set before then.
 */
namespace SDKExerciserService.Driver.ArrivalPattern
{
    public class ArrivalPattern
    {
        public enum DistributionTypeEnum
        {
            Undefined = 0,
            Constant = 1,
            Uniform = 2,
            Exponential = 3,
            Poisson = 4,
            Pareto = 5,
            LogNormal = 6
        }

        public DistributionTypeEnum DistributionType { get; set; }

        public ArrivalDistributionPattern GetArrivalDistributionPattern(int instanceNumber)
        {
            ArrivalDistributionPattern distributionPattern;
            switch (this.DistributionType)
            {
                case DistributionTypeEnum.Constant:
                    distributionPattern = this.Constant;
                    break;
                case DistributionTypeEnum.Uniform:
                    distributionPattern = this.Uniform;
                    break;
                case DistributionTypeEnum.Exponential:
                    distributionPattern = this.Exponential;
                    break;
                case DistributionTypeEnum.Poisson:
                    distributionPattern = this.Poisson;
                    break;
                case DistributionTypeEnum.Pareto:
                    distributionPattern = this.Pareto;
                    break;
                case DistributionTypeEnum.LogNormal:
                    distributionPattern = this.LogNormal;
                    break;
                default:
                    // Undefined (the constructor default) and any unlisted value give null, so
                    // callers must check for it.
                    return null;
            }

            // This overwrites the number on the shared instance, so a later call with another
            // number changes it for earlier callers too.
            distributionPattern.InstanceNumber = instanceNumber;
            return distributionPattern;
        }

        /// <summary>
        /// Every distribution is built up front with its own defaults, so switching
        /// DistributionType never finds a null property.
        /// </summary>
        public ArrivalPattern()
        {
            this.DistributionType = DistributionTypeEnum.Undefined;

            this.Constant = new Constant();
            this.Uniform = new Uniform();
            this.Exponential = new Exponential();
            this.Poisson = new Poisson();
            this.Pareto = new Pareto();
            this.LogNormal = new LogNormal();
        }

        public Constant Constant { get; set; }
        public Uniform Uniform { get; set; }
        public Exponential Exponential { get; set; }
        public Poisson Poisson { get; set; }
        public Pareto Pareto { get; set; }
        public LogNormal LogNormal { get; set; }
    }
}
