using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RegressionAnalyzerConsole.Model;
using Xunit;

namespace Tests.RegressionLogTests
{
    public class RegressionLogTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose() => File.Delete(file);

        // The lines the driver's RegressionLogger writes: LogAction's SCENARIODATA line, "SENT" + each
        // request, and each received message as it came (replies may come out of order).
        private static readonly string[] Run =
        {
            "SCENARIODATA;1;OpenApp;Sales",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":1,\"handle\":-1,\"method\":\"OpenDoc\",\"params\":[\"Sales\"]}",
            "{\"jsonrpc\":\"2.0\",\"id\":1,\"result\":{\"qReturn\":{\"qType\":\"Doc\",\"qHandle\":1}}}",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":2,\"handle\":1,\"method\":\"CreateSessionObject\",\"params\":[{\"qInfo\":{\"qType\":\"SheetList\"}}]}",
            "{\"jsonrpc\":\"2.0\",\"id\":2,\"result\":{\"qReturn\":{\"qType\":\"GenericObject\",\"qHandle\":2}}}",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":3,\"handle\":2,\"method\":\"GetLayout\",\"params\":[]}",
            "{\"jsonrpc\":\"2.0\",\"id\":3,\"result\":{\"qLayout\":{\"qInfo\":{\"qId\":\"sl\",\"qType\":\"SheetList\"},\"qAppObjectList\":{\"qItems\":[" +
                "{\"qInfo\":{\"qId\":\"s1\"},\"qMeta\":{\"title\":\"Overview\"}},{\"qInfo\":{\"qId\":\"s2\"},\"qMeta\":{\"title\":\"Details\"}}]}}}}",
            "SCENARIODATA;2;ChangeSheet;s2",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":4,\"handle\":1,\"method\":\"GetObject\",\"params\":[\"t1\"]}",
            "{\"jsonrpc\":\"2.0\",\"id\":4,\"result\":{\"qReturn\":{\"qType\":\"GenericObject\",\"qHandle\":3}}}",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":5,\"handle\":3,\"method\":\"GetLayout\",\"params\":[]}",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":6,\"handle\":3,\"method\":\"GetHyperCubeData\",\"params\":[\"/qHyperCubeDef\",[]]}",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":7,\"handle\":1,\"method\":\"GetAppLayout\",\"params\":[]}",
            "{\"jsonrpc\":\"2.0\",\"id\":6,\"result\":{\"qDataPages\":[{\"qMatrix\":[[{\"qText\":\"A\"}]]}]}}",
            "{\"jsonrpc\":\"2.0\",\"id\":7,\"result\":{\"qLayout\":{\"qTitle\":\"Sales\"}}}",
            "{\"jsonrpc\":\"2.0\",\"id\":5,\"result\":{\"qLayout\":{\"qInfo\":{\"qId\":\"t1\",\"qType\":\"table\"}}}}",
            "SCENARIODATA;2;ChangeSheet;s1",
            "SENT{\"jsonrpc\":\"2.0\",\"id\":8,\"handle\":3,\"method\":\"GetLayout\",\"params\":[]}",
            "{\"jsonrpc\":\"2.0\",\"id\":8,\"result\":{\"qLayout\":{\"qInfo\":{\"qId\":\"t1\",\"qType\":\"table\"}}}}",
            "SCENARIODATA;2;ChangeSheet;s9",
            "SCENARIODATA;2;Select;x",
        };

        [Fact]
        public void ReadsStepsInOrderAndPairsRequestsWithReplies()
        {
            File.WriteAllLines(file, Run);
            var log = new RegressionLog(file);
            log.ProcessObjects();
            log.ResolveDuplicates();

            Assert.True(log.HasScenarioData());
            Assert.False(log.HasNoSentMessages());
            // Steps in file order; a repeated id+action gets a suffix, another action keeps the id;
            // ChangeSheet details become the sheet's title where the sheet list has it.
            Assert.Equal(new[] { "1 OpenApp Sales", "2 ChangeSheet Details", "2(1) ChangeSheet Overview", "2(2) ChangeSheet s9", "2 Select x" },
                log.OfType<ScenarioEventEntry>().Select(e => $"{e.Id} {e.Action} {e.Details}"));

            var tables = log.OfType<RegressionLogEntry>().Where(e => e.Visible && e.Name != "SheetList").ToList();
            Assert.Equal(new[] { "table", "table(1)" }, tables.Select(e => e.Name));
            // The layout reply (id 5) gets the reply to the other request on its handle (id 6), not
            // the reply on another handle (id 7); the later GetLayout on that handle has no more data.
            Assert.Equal("A", (string)tables[0].Data.Single().SelectToken("qDataPages[0].qMatrix[0][0].qText"));
            Assert.Empty(tables[1].Data);
        }

        /// <summary>SDKExerciserConsole (beside the tests) with WriteRegression on, against the engine stand-in's sample app.</summary>
        [Fact]
        public void AConsoleRunWithWriteRegressionWritesALogThatReadsBackStepByStep()
        {
            var bin = Path.GetDirectoryName(new Uri(typeof(RegressionLogTests).Assembly.CodeBase).LocalPath);
            var dir = Directory.CreateDirectory(file + ".d").FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "run.json"), @"{ ""app"": ""Sales"", ""rampupDelay"": 0, ""scenario"": [
                    { ""action"": ""ChangeSheet"", ""name"": ""overview"" }, { ""action"": ""Select"", ""name"": ""lb-region"", ""type"": ""Values"", ""values"": [0] },
                    { ""action"": ""ChangeSheet"", ""name"": ""details"" } ] }");
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "SDKExerciserConsole.exe")}\" config=\"{Path.Combine(dir, "run.json")}\" server=localhost " +
                    $"iterations=1 concurrentusers=1 writeregression=true logDir=\"{dir}{Path.DirectorySeparatorChar}\"") { UseShellExecute = false };
                start.EnvironmentVariables["ENGINE_SDK_APPS"] = Path.Combine(bin, "apps");
                using (var console = Process.Start(start))
                {
                    try
                    {
                        Assert.True(console.WaitForExit(60000));
                        Assert.Equal(0, console.ExitCode);
                    }
                    finally
                    {
                        if (!console.HasExited)
                            console.Kill();
                    }
                }

                var log = new RegressionLog(Directory.GetFiles(dir, "run_*_Regression.txt").Single());
                log.ProcessObjects();
                Assert.Equal(new[] { "2 ConnectWebSocket ", "3 OpenApp ", "4 ChangeSheet Overview", "5 Select lb-region", "6 ChangeSheet Details" },
                    log.OfType<ScenarioEventEntry>().Select(e => $"{e.Id} {e.Action} {e.Details}"));
                // Within each step every request has its reply, by id.
                var steps = log.Aggregate(new[] { new { Sent = new List<string>(), Received = new List<string>() } }.ToList(), (list, entry) =>
                {
                    if (entry is ScenarioEventEntry) list.Add(new { Sent = new List<string>(), Received = new List<string>() });
                    else if (entry is RegressionLogEntry e) (e.TransmissionType == RegressionLogEntry.TransmissionTypes.Sent ? list.Last().Sent : list.Last().Received).Add(e.GetValue("id"));
                    return list;
                }).Skip(1).ToList();
                Assert.All(steps, step => Assert.Equal(step.Sent.OrderBy(id => id), step.Received.OrderBy(id => id)));
                Assert.All(steps, step => Assert.NotEmpty(step.Sent));
                // A layout reply gets the data fetched on its object's handle.
                var table = log.OfType<RegressionLogEntry>().First(e => e.Name == "table");
                Assert.Equal("North", (string)table.Data.Single().SelectToken("[0].qMatrix[0][0].qText"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        // A SCENARIODATA line with fewer than four fields aborts the read.
        [InlineData(typeof(IndexOutOfRangeException), "SCENARIODATA;1;OpenApp")]
        // A layout reply with no request of the same id: an older log, refused.
        [InlineData(typeof(AggregateException), "{\"jsonrpc\":\"2.0\",\"id\":5,\"result\":{\"qLayout\":{\"qInfo\":{\"qId\":\"t1\",\"qType\":\"table\"}}}}")]
        // A ChangeSheet step with no sheet list in the log.
        [InlineData(typeof(AggregateException), "SCENARIODATA;2;ChangeSheet;s1")]
        public void BadLogsFail(Type expected, string line)
        {
            File.WriteAllLines(file, new[] { line });
            Assert.IsType(expected, Record.Exception(() => new RegressionLog(file).ProcessObjects()));
        }
    }
}
