using System;
using System.Globalization;
using System.IO;

namespace generateAPData
{
    public static class GenerateData
    {
        /// <summary>
        /// Writes a first line naming the chosen distribution, its instance number and parameters,
        /// then one sample (seconds) per line. Returns false when cancel is set (the file keeps the
        /// lines written so far) or when writing fails.
        /// </summary>
        public static bool GenerateDataFile(ArrivalPattern.ArrivalPattern arrivalPattern, FileInfo outputFile, int samples, ref bool cancel)
        {
            try
            {
                var pattern = arrivalPattern.GetArrivalDistributionPattern();
                using (var writer = new StreamWriter(outputFile.FullName, false))
                {
                    writer.WriteLine($"{arrivalPattern.DistributionType},InstanceNumber:{pattern.GetInstanceNumber()},{pattern.GetDistributionValuesMeta()}");
                    for (var i = 0; i < samples; i++)
                    {
                        if (cancel) return false;
                        writer.WriteLine(pattern.NextSeconds().ToString(CultureInfo.InvariantCulture));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
