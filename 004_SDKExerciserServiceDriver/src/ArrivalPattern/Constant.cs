/*
 * Returns the same wait of WaitTime seconds on every call, so arrivals are evenly spaced. The
 * default gives a 10-second gap.
 */
using System;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.ArrivalPattern
{
    [TranslatableDescription("ArrivalDistributionPattern_Constant")]
    public class Constant : ArrivalDistributionPattern
    {
        [TranslatableDescription("ArrivalDistributionPattern_Constant_WaitTime")]
        public double WaitTime { get; set; }

        public Constant()
        {
            this.InstanceNumber = 1;
            this.WaitTime = 10;
        }

        public override TimeSpan NextTimeSpan()
        {
            return TimeSpan.FromSeconds(this.WaitTime);
        }
    }
}
