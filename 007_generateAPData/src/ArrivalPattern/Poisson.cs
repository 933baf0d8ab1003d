/*
 * Produces arrival intervals in seconds from a Poisson distribution whose random source is seeded
 * from the instance number, so equal instance numbers yield the same sequence. The distribution is
 * built lazily on first sample and dropped whenever Lamda, MaxValue or InstanceNumber changes,
 * which restarts the sequence from its seed.
 */
using MathNet.Numerics.Distributions;
using System;

namespace generateAPData.ArrivalPattern
{
    public class Poisson : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.Poisson _distribution;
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
            set
            {
                _maxValue = value;
                _distribution = null;
            }
        }
        public int InstanceNumber
        {
            get { return _instanceNumber; }
            set
            {
                _instanceNumber = value;
                _distribution = null;
            }
        }
        /// <summary>
        /// Rebuilt on demand after any setter clears the cache; the seed is the first value of a
        /// Random seeded with InstanceNumber, so instance 1 always starts from the same seed.
        /// </summary>
        private MathNet.Numerics.Distributions.Poisson Distribution
        {
            get
            {
                if (_distribution == null)
                {
                    _distribution = new MathNet.Numerics.Distributions.Poisson(Lamda)
                    {
                        RandomSource = new Random(new Random(InstanceNumber).Next())
                    };
                }
                return _distribution;
            }
        }

        public Poisson()
        {
            InstanceNumber = 1;
            Lamda = 4.0;
            MaxValue = 300.0;
        }

        /// <summary>
        /// Hands the sampler d and MaxValue to the inherited GetSample; MaxValue takes no part in
        /// building the distribution itself.
        /// </summary>
        public override double NextSeconds()
        {
            return GetSample(d, MaxValue);
        }

        public override string GetDistributionValuesMeta()
        {
            return $"Lamda:{Lamda},MaxValue:{MaxValue}";
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }

        private double d()
        {
            return Distribution.Sample();
        }

    }
}
