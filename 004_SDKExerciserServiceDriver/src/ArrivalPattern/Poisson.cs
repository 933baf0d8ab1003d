/*
 * Draws Poisson counts and uses them as waits in whole seconds, so every gap is an integer and can
 * be 0. With Lambda 4 the mean wait is 4 seconds, and draws of MaxValue (300) or more are redrawn.
 */
using System;
using MathNet.Numerics.Distributions;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_Poisson")]
    public class Poisson : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Poisson _distribution;

        [TranslatableDescription("ArrivalDistributionPattern_Poisson_Lambda")]
        public double Lambda { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_Poisson_MaxValue")]
        public double MaxValue { get; set; }

        private MathNet.Numerics.Distributions.Poisson Distribution =>
            this._distribution ?? (this._distribution = new MathNet.Numerics.Distributions.Poisson(this.Lambda) {RandomSource = new Random(new Random(this.InstanceNumber).Next())});

        public Poisson()
        {
            this.InstanceNumber = 1;
            this.Lambda = 4;
            this.MaxValue = 300;
        }
        
        public override TimeSpan NextTimeSpan()
        {
            // The private instance GetSample is passed in as the sampler. Because of the second
            // argument, the call binds to the static base GetSample.
            return TimeSpan.FromSeconds(GetSample(this.GetSample, this.MaxValue));
        }

        private double GetSample()
        {
            // The distribution returns an int count, which is widened to double here.
            return this.Distribution.Sample();
        }
    }
}
