/*
 * Draws exponential waits through MathNet.Numerics. It builds the distribution lazily and caches
 * it, so successive NextSeconds calls continue one random sequence. Every parameter setter drops
 * the cache, so the next sample rebuilds it from the current values and restarts the sequence from
 * the InstanceNumber seed.
 */
using System;

namespace generateAPData.ArrivalPattern
{
    /// <summary>
    /// Arrival pattern whose waiting times are exponential with rate Lamda per second (mean
    /// 1/Lamda), samples at or above MaxValue rejected.
    /// </summary>
    public class Exponential : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Exponential _distribution;
        private double _lamda;
        private double _maxValue;
        private int _instanceNumber;

        public double Lamda
        {
            get { return _lamda; }
            set { _lamda = value; _distribution = null; }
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
        /// Seeding through new Random(InstanceNumber) makes the output repeatable: the same
        /// InstanceNumber and parameters give the same waits each time the distribution is rebuilt.
        /// </summary>
        private MathNet.Numerics.Distributions.Exponential Distribution =>
            _distribution ?? (_distribution = new MathNet.Numerics.Distributions.Exponential(Lamda)
            {
                RandomSource = new Random(new Random(InstanceNumber).Next())
            });

        public Exponential()
        {
            InstanceNumber = 1;
            // Mean wait 1/0.1 = 10 seconds; a draw reaching the 300-second cap is redrawn.
            Lamda = 0.1;
            MaxValue = 300.0;
        }

        public override double NextSeconds()
        {
            return GetSample(() => Distribution.Sample(), MaxValue);
        }

        public override string GetDistributionValuesMeta()
        {
            return $"Lamda:{Lamda},MaxValue:{MaxValue}";
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }
    }
}
