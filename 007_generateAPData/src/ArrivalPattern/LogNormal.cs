/*
 * Produces log-normal waits from a MathNet.Numerics distribution that is created on first use and
 * kept between calls. Changing Mu, Sigma, MaxValue or InstanceNumber discards it, so the next
 * NextSeconds rebuilds it and the seeded sequence starts over.
 */
using System;

namespace generateAPData.ArrivalPattern
{
    /// <summary>
    /// Arrival pattern whose waiting times are log-normal: Mu and Sigma apply to the log of the
    /// value in seconds; samples at or above MaxValue rejected.
    /// </summary>
    public class LogNormal : ArrivalDistributionPattern
    {
        private MathNet.Numerics.Distributions.LogNormal _distribution;
        private double _mu;
        private double _sigma;
        private double _maxValue;
        private int _instanceNumber;

        public double Mu
        {
            get { return _mu; }
            set { _mu = value; _distribution = null; }
        }
        public double Sigma
        {
            get { return _sigma; }
            set { _sigma = value; _distribution = null; }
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
        /// The seed comes from InstanceNumber, so a rebuilt distribution repeats the same waits for
        /// the same settings.
        /// </summary>
        private MathNet.Numerics.Distributions.LogNormal Distribution =>
            _distribution ?? (_distribution = new MathNet.Numerics.Distributions.LogNormal(Mu, Sigma)
            {
                RandomSource = new Random(new Random(InstanceNumber).Next())
            });

        public LogNormal()
        {
            InstanceNumber = 1;
            // With Mu 0 and Sigma 0.25 the median wait is e^0 = 1 second and the mean e^(0.25²/2),
            // about 1.03 seconds.
            Mu = 0.0;
            Sigma = 0.25;
            MaxValue = 300.0;
        }

        public override double NextSeconds()
        {
            // A MaxValue at or below 0.001, such as 0, turns the cap off. Otherwise GetSample
            // repeats draws until one falls below MaxValue and throws InvalidOperationException
            // after its attempt limit.
            return GetSample(() => Distribution.Sample(), MaxValue);
        }

        public override string GetDistributionValuesMeta()
        {
            return $"Mu:{Mu},Sigma:{Sigma},MaxValue:{MaxValue}";
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }
    }
}
