using System;

namespace generateAPData.ArrivalPattern
{
    /// <summary>
    /// Base type for arrival wait generators. NextSeconds returns the wait before the next
    /// arrival, in seconds.
    /// </summary>
    public abstract class ArrivalDistributionPattern
    {
        public abstract double NextSeconds();

        public abstract int GetInstanceNumber();

        /// <summary>
        /// The parameters as text, e.g. "Min:1,Max:10".
        /// </summary>
        public abstract string GetDistributionValuesMeta();

        /// <summary>
        /// Resamples until the value is strictly below maxValue. A maxValue of 0.001 or less
        /// disables the cap.
        /// </summary>
        protected static double GetSample(Func<double> getSample, double maxValue)
        {
            if (maxValue <= 0.001) return getSample();
            for (var i = 0; i <= MAX_VALUE_ATTEMPT_CEILING; i++)
            {
                var sample = getSample();
                if (sample < maxValue) return sample;
            }
            throw new InvalidOperationException($"Failed to get sample below maxvalue<{maxValue}> within {MAX_VALUE_ATTEMPT_CEILING} attempts for arrival distribution pattern");
        }

        private const int MAX_VALUE_ATTEMPT_CEILING = 500;
    }
}
