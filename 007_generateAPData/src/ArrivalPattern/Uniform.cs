/*
 * Produces arrival intervals in seconds drawn uniformly between Min and Max, using a random source
 * seeded from the instance number so equal instance numbers repeat the same sequence. Changing any
 * parameter drops the cached distribution, so the next sample rebuilds it and restarts from the
 * seed.
 */
using System;

using MathNet.Numerics.Distributions;

namespace generateAPData.ArrivalPattern
{
    public class Uniform : ArrivalDistributionPattern
    {
        private ContinuousUniform _distribution;

        /// <summary>
        /// Created lazily, so the constructor's setter calls build nothing, and the Min and Max in
        /// effect at the first sample are the ones used.
        /// </summary>
        private ContinuousUniform Distribution
        {
            get
            {
                if (_distribution == null)
                {
                    _distribution = new ContinuousUniform(Min, Max)
                    {
                        RandomSource = new Random(new Random(InstanceNumber).Next())
                    };
                }
                return _distribution;
            }
        }

        private double _min;
        public double Min
        {
            get { return _min; }
            set { _min = value; _distribution = null; }
        }

        private double _max;
        public double Max
        {
            get { return _max; }
            set { _max = value; _distribution = null; }
        }

        private int _instanceNumber;
        public int InstanceNumber
        {
            get { return _instanceNumber; }
            set
            {
                _instanceNumber = value;
                _distribution = null;
            }
        }

        public Uniform()
        {
            InstanceNumber = 1;
            Min = 1.0;
            Max = 10.0;
        }

        /// <summary>
        /// Returned as drawn, so each value lies between Min and Max.
        /// </summary>
        public override double NextSeconds()
        {
            return Distribution.Sample();
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }

        public override string GetDistributionValuesMeta()
        {
            return $"Min:{Min},Max:{Max}";
        }


    }

}
