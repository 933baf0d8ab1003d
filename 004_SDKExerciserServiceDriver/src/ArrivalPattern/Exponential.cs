/*
 * Draws exponential waits in seconds and rejects any draw at or above MaxValue through the base
 * class redraw loop. With Lambda 0.1 as the rate, the mean wait is about 1 / 0.1 = 10 seconds, and
 * any draw of 300 or more is redrawn.
 */
using System;
using MathNet.Numerics.Distributions;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_Exponential")]
    public class Exponential : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Exponential _distribution;

        [TranslatableDescription("ArrivalDistributionPattern_Exponential_Lambda")]
        public double Lambda { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_Exponential_MaxValue")]
        public double MaxValue { get; set; }

        /// <summary>
        /// Built once on first use and seeded by a Random seeded with InstanceNumber, so equal
        /// instance numbers replay the same waits. Later changes to Lambda have no effect.
        /// </summary>
        private MathNet.Numerics.Distributions.Exponential Distribution => this._distribution ?? (this._distribution = new MathNet.Numerics.Distributions.Exponential(this.Lambda) {RandomSource = new Random(new Random(this.InstanceNumber).Next())});

        public Exponential()
        {
            this.InstanceNumber = 1;
            this.Lambda = .1;
            this.MaxValue = 300;
        }
        
        public override TimeSpan NextTimeSpan()
        {
            return TimeSpan.FromSeconds(GetSample(()=>this.Distribution.Sample(), this.MaxValue));
        }
    }
}
