/*
 * Draws log-normal waits in seconds. Mu and Sigma are the mean and standard deviation of the
 * wait's logarithm, and the base class redraws any draw of MaxValue or more. With Mu 0 and Sigma
 * 0.25 the median wait is e^0 = 1 second, and most draws stay close to it.
 */
using System;
using MathNet.Numerics.Distributions;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_LogNormal")]
    public class LogNormal : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.LogNormal _distribution;

        [TranslatableDescription("ArrivalDistributionPattern_LogNormal_Mu")]
        public double Mu { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_LogNormal_Sigma")]
        public double Sigma { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_LogNormal_MaxValue")]
        public double MaxValue { get; set; }

        /// <summary>
        /// Created once on first use with a seed taken from InstanceNumber, so later changes to Mu
        /// or Sigma never reach it. It is protected so subclasses can sample it.
        /// </summary>
        protected MathNet.Numerics.Distributions.LogNormal Distribution => this._distribution ?? (this._distribution = new MathNet.Numerics.Distributions.LogNormal(this.Mu, this.Sigma) { RandomSource = new Random(new Random(this.InstanceNumber).Next()) });

        public LogNormal()
        {
            this.InstanceNumber = 1;
            this.Mu = 0;
            this.Sigma = .25;
            this.MaxValue = 300;
        }
        
        public override TimeSpan NextTimeSpan()
        {
            return TimeSpan.FromSeconds(GetSample(()=>this.Distribution.Sample(), this.MaxValue));
        }
    }
}
