/*
 * Checks arrival-pattern file generation end to end: each test fills GenerateSettings, writes a
 * temporary CSV through GenerateData.GenerateDataFile and inspects the lines read back. Those
 * lines are a header naming the distribution and instance number, then one sample per line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using generateAPData;
using generateAPData.ArrivalPattern;
using Xunit;
using Type = generateAPData.ArrivalPattern.ArrivalPattern.DistributionTypeEnum;

namespace Tests.ArrivalPatternData
{
    public class GenerateDataTests
    {
        // Generates through GenerateSettings as the GUI's Generate button does; returns the lines.
        private static string[] Generate(GenerateSettings settings, ref bool cancel, out bool result)
        {
            // A fresh temporary name per call keeps runs apart; the file is read back and then
            // deleted in finally, even when generation throws or returns false.
            settings.OutputFile = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"));
            try
            {
                result = GenerateData.GenerateDataFile(settings.ArrivalPattern, settings.OutputFile, settings.Samples, ref cancel);
                // When no file was written the result is an empty array rather than an exception.
                return File.Exists(settings.OutputFilePath) ? File.ReadAllLines(settings.OutputFilePath) : new string[0];
            }
            finally { File.Delete(settings.OutputFilePath); }
        }

        private static string[] Generate(GenerateSettings settings)
        {
            var cancel = false;
            var lines = Generate(settings, ref cancel, out var result);
            Assert.True(result);
            return lines;
        }

        [Theory]
        [InlineData(Type.Constant, 2.5, 2.5)]
        [InlineData(Type.Uniform, 3, 4)]
        [InlineData(Type.Exponential, 0, 5)]
        [InlineData(Type.Poisson, 0, 3)]
        [InlineData(Type.Pareto, 2, 2.05)]
        [InlineData(Type.LogNormal, 0, 1)]
        public void WritesTheSamplesOfTheChosenDistributionWithinItsParameters(Type type, double min, double max)
        {
            var settings = new GenerateSettings { DistributionType = type, Samples = 300 };
            var ap = settings.ArrivalPattern;
            // Parameters of every type are set so that one setup serves each row; only the chosen
            // DistributionType's values matter, and each row's upper bound equals the value set
            // here.
            ap.Constant.WaitTime = 2.5;
            ap.Uniform.Min = 3; ap.Uniform.Max = 4;
            ap.Exponential.MaxValue = 5;
            ap.Poisson.MaxValue = 3;
            ap.Pareto.MaxValue = 2.05;
            ap.LogNormal.MaxValue = 1;

            var lines = Generate(settings);

            // One header line plus the 300 samples gives 301.
            Assert.Equal(301, lines.Length);
            Assert.StartsWith(type + ",InstanceNumber:1,", lines[0]);
            // Every sample line must parse with the invariant culture and fall within the row's
            // bounds; for example, the Uniform row allows only 3 to 4.
            Assert.All(lines.Skip(1), l => Assert.InRange(double.Parse(l, CultureInfo.InvariantCulture), min, max));
        }

        [Theory]
        [InlineData(Type.Uniform)]
        [InlineData(Type.Exponential)]
        [InlineData(Type.Poisson)]
        [InlineData(Type.Pareto)]
        [InlineData(Type.LogNormal)]
        public void TheSameInstanceNumberGivesTheSameSequence(Type type)
        {
            string[] Run(int instance)
            {
                var settings = new GenerateSettings { DistributionType = type, Samples = 50 };
                var pattern = settings.ArrivalPattern.GetArrivalDistributionPattern();
                // The instance number is set by reflection on the pattern object
                // GetArrivalDistributionPattern returns, so it only reaches the generator if that
                // object is the one held in settings.ArrivalPattern.
                pattern.GetType().GetProperty("InstanceNumber").SetValue(pattern, instance);
                // Dropping the header compares samples only, since the header itself names the
                // instance number.
                return Generate(settings).Skip(1).ToArray();
            }

            Assert.Equal(Run(7), Run(7));
            Assert.NotEqual(Run(7), Run(8));
        }

        [Theory]
        [InlineData(true, 2.5)]   // cancelled: only the first line is written
        [InlineData(false, 1.5)]  // MaxValue below Scale: no sample within the attempt ceiling
        public void CancelOrAFailedSampleReturnsFalse(bool cancel, double paretoMaxValue)
        {
            var settings = new GenerateSettings { DistributionType = Type.Pareto, Samples = 10 };
            settings.ArrivalPattern.Pareto.MaxValue = paretoMaxValue;

            var lines = Generate(settings, ref cancel, out var result);

            Assert.False(result);
            Assert.Single(lines);
        }
    }
}
