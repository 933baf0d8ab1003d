/*
 * Supplies the same wait, WaitTime seconds (10 by default), on every NextSeconds call. It draws no
 * random numbers, so InstanceNumber is only reported through GetInstanceNumber for the header
 * line.
 */
namespace generateAPData.ArrivalPattern
{
    /// <summary>
    /// Every arrival is separated by the same fixed wait, in seconds.
    /// </summary>
    public class Constant : ArrivalDistributionPattern
    {
        public double WaitTime { get; set; }

        public int InstanceNumber { get; set; }

        public Constant()
        {
            InstanceNumber = 1;
            WaitTime = 10.0;
        }

        public override double NextSeconds()
        {
            return WaitTime;
        }

        public override int GetInstanceNumber()
        {
            return InstanceNumber;
        }

        public override string GetDistributionValuesMeta()
        {
            return $"WaitTime:{WaitTime}";
        }
    }
}
