/*
 * Draws Pareto waits in seconds. No wait is ever below Scale, and Shape sets how fast the long
 * tail thins out; the base class redraws any draw of MaxValue or more. With Scale 2 and Shape 20,
 * waits start at 2 seconds and average 20 × 2 / 19 ≈ 2.1 seconds.
 */
using System;
using MathNet.Numerics.Distributions;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_Pareto")]
    public class Pareto : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Pareto _distribution;

        [TranslatableDescription("ArrivalDistributionPattern_Pareto_Scale")]
        public double Scale { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_Pareto_Shape")]
        public double Shape { get; set; }

        [TranslatableDescription("ArrivalDistributionPattern_Pareto_MaxValue")]
        public double MaxValue { get; set; }

        /// <summary>
        /// Created once on first use with a seed taken from InstanceNumber, so later changes to
        /// Scale or Shape are ignored.
        /// </summary>
        private MathNet.Numerics.Distributions.Pareto Distribution => this._distribution ?? (this._distribution = new MathNet.Numerics.Distributions.Pareto(this.Scale, this.Shape) { RandomSource = new Random(new Random(this.InstanceNumber).Next()) });

        public Pareto()
        {
            this.InstanceNumber = 1;
            this.Scale = 2;
            this.Shape = 20;
            this.MaxValue = 300;
        }
        
        public override TimeSpan NextTimeSpan()
        {
            return TimeSpan.FromSeconds(GetSample(()=>this.Distribution.Sample(), this.MaxValue));
        }
    }
}
