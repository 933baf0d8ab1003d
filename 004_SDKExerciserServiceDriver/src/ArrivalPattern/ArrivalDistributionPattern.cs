/*
 * Base class for arrival patterns: each NextTimeSpan call gives the wait before the next arrival.
 * GetSample calls the given sampler. When maxValue is above 0.001 it redraws until a sample falls
 * below maxValue; the default of -1 turns the cap off. If the cap is hit 501 times in a row (the
 * first draw plus 500 redraws), it throws ScenarioException instead of looping forever.
 */
using System;
using System.ComponentModel;
using SDKExerciserService.Driver.Exceptions;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    public abstract class ArrivalDistributionPattern
    {
        [Browsable(false)]
        public int InstanceNumber;

        public abstract TimeSpan NextTimeSpan();

        protected static double GetSample(Func<double> getSample, double maxValue = -1)
        {
            double sample;
            if (maxValue > 0.001)
            {
                var i = 0;
                while (true)
                {
                    sample = getSample();
                    if (sample < maxValue) { break; }
                    if (i >= MAX_VALUE_ATTEMPT_CEILING)
                    {
                        throw new ScenarioException($"Failed to get sample below maxvalue<{maxValue}> within {MAX_VALUE_ATTEMPT_CEILING} attempts for arrival distribution pattern");
                    }

                    i++;
                }
            }
            else
            {
                sample = getSample();
            }

            return sample;
        }

        private const int MAX_VALUE_ATTEMPT_CEILING = 500;
    }
}
