/*
 * Samples Pareto waits, each at least Scale seconds, from a MathNet.Numerics distribution kept in
 * _distribution between calls. Any parameter setter clears it, so the next NextSeconds builds a
 * fresh one from the current Scale and Shape and restarts the random sequence.
 */
using System;

namespace generateAPData.ArrivalPattern
{
    /// <summary>
    /// Arrival pattern whose waiting times are Pareto samples, never below Scale, samples at or
    /// above MaxValue rejected.
    /// </summary>
    public class Pareto : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Pareto _distribution;
        private double _scale;
        private double _shape;
        private double _maxValue;
        private int _instanceNumber;

        public double Scale
        {
            get { return _scale; }
            set { _scale = value; _distribution = null; }
        }
        public double Shape
        {
            get { return _shape; }
            set { _shape = value; _distribution = null; }
        }
        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; _distribution = null; }
        }
        public int InstanceNumber
        {
            get { return _instanceNumber; }
            set { _instanceNumber = value; _distribution = null; }
        }
        /// <summary>
        /// Created only when _distribution is null. The nested Random turns InstanceNumber into a
        /// fixed seed, so two instances with the same number and parameters give identical waits.
        /// </summary>
        private MathNet.Numerics.Distributions.Pareto Distribution =>
            _distribution ?? (_distribution = new MathNet.Numerics.Distributions.Pareto(Scale, Shape)
            {
                RandomSource = new Random(new Random(InstanceNumber).Next())
            });

        public Pareto()
        {
            InstanceNumber = 1;
            // With scale 2 and shape 20 the mean is 20*2/19, about 2.1 seconds.
            Scale = 2.0;
            Shape = 20.0;
            // The 300-second cap is far above the 2-second minimum; with shape 20 the chance of a
            // draw above it is (2/300)^20, so rejections practically never occur.
            MaxValue = 300.0;
        }

        public override double NextSeconds()
        {
            // Draws above MaxValue are redrawn by GetSample, which throws
            // InvalidOperationException after its attempt limit; a MaxValue of 0.001 or less
            // disables the cap.
            return GetSample(() => Distribution.Sample(), MaxValue);
        }

        public override string GetDistributionValuesMeta()
        {
            return $"Scale:{Scale},Shape:{Shape},MaxValue:{MaxValue}";
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }
    }
}
