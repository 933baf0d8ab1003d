/*
 * Draws waits spread evenly between Min and Max seconds, 1 to 10 by default, for an average of 5.5
 * seconds. This pattern skips the base class cap, so Max alone bounds the wait.
 */
using System;
using MathNet.Numerics.Distributions;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_Uniform")]
    public class Uniform : ArrivalDistributionPattern
    {
        private ContinuousUniform _distribution;

        /// <summary>
        /// Built once on first use and seeded from InstanceNumber. Min and Max are read only at
        /// that point, so later changes have no effect.
        /// </summary>
        private ContinuousUniform Distribution => this._distribution ?? (this._distribution = new ContinuousUniform(this.Min, this.Max) {RandomSource = new Random(new Random(this.InstanceNumber).Next())});

        [TranslatableDescription("ArrivalDistributionPattern_Uniform_Min")]
        public double Min { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_Uniform_Max")]
        public double Max { get; set; }

        public Uniform()
        {
            this.InstanceNumber = 1;
            this.Min = 1;
            this.Max = 10;
        }

        public override TimeSpan NextTimeSpan()
        {
            return TimeSpan.FromSeconds(this.Distribution.Sample());
        }
    }
}
