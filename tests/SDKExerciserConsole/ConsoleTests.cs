/*
 * Starts the console driver under mono as a child process and checks its exit codes, output lines,
 * log files and named-pipe commands. Each test gets a fresh Schedules folder holding a default
 * scenario of ChangeSheet, Select and a short TimerDelay, plus any extra files the test writes.
 * The Console wrapper merges both output streams into one locked list and kills the process on
 * dispose if it is still running. Connect attaches a NamedPipeClient to a given process for the
 * pipe tests. The last theory runs the TestScheduler executable on a one-task schedule and reads
 * its standard output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ModuleComponents.NamedPipe;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.Logging;
using Tests.TestSchedulerTests;
using Xunit;

namespace Tests.SDKExerciserConsoleTests
{
    /// <summary>Run alone: the TestScheduler it starts serves the well-known sentinel pipe, as 013's tests' do.</summary>
    [CollectionDefinition("SDKExerciserConsole", DisableParallelization = true)]
    public class ConsoleCollection { }

    /// <summary>
    /// Runs SDKExerciserConsole.exe (copied beside the tests) under mono against the engine stand-in's
    /// sample app, as 002's Executor, 001's scenario editor and 013's SDKExerciserTask start it.
    /// </summary>
    [Collection("SDKExerciserConsole")]
    public class ConsoleTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ConsoleTests).Assembly.CodeBase).LocalPath);
        private static readonly string Exe = Path.Combine(Bin, "SDKExerciserConsole.exe");
        /// <summary>
        /// Its Dir folder holds the scenario and schedule files written by each test, and it is
        /// disposed with the test.
        /// </summary>
        private readonly Schedules dir = new Schedules();
        private readonly string scenario;

        public ConsoleTests()
        {
            scenario = Scenario("scenario", @"{ ""action"": ""ChangeSheet"", ""name"": ""overview"" },
                { ""action"": ""Select"", ""name"": ""lb-region"", ""type"": ""Values"", ""values"": [0] },
                { ""action"": ""TimerDelay"", ""distribution"": ""Constant"", ""param1"": 0.1 }");
        }

        public void Dispose() => dir.Dispose();

        private string Scenario(string name, string actions)
        {
            var path = Path.Combine(dir.Dir, name + ".json");
            File.WriteAllText(path, $@"{{ ""app"": ""Sales"", ""rampupDelay"": 0, ""scenario"": [ {actions} ] }}");
            return path;
        }

        /// <summary>
        /// On Unix a process exit status keeps only its low eight bits, so the enum value is masked
        /// the same way before comparing; a value of 259 would read back as 3.
        /// </summary>
        private static int Code(GlobalValues.ExitCode code) => (int)code & 0xFF;

        private sealed class Console : IDisposable
        {
            public readonly Process Process;
            private readonly List<string> lines = new List<string>();

            /// <summary>
            /// Both streams are redirected, and asynchronous line reads start right after Start, so
            /// the child cannot block on a full pipe buffer. Error lines get a "stderr: " prefix so
            /// expected texts can tell the two streams apart.
            /// </summary>
            public Console(string arguments)
            {
                Process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{Exe}\" {arguments}")
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
                // The handlers run on other threads, so every access to lines takes the lock. A
                // null Data marks the end of a stream and is dropped.
                Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add("stderr: " + e.Data); };
                Process.Start();
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }

            /// <summary>
            /// Returns a copy, so callers can enumerate it while output keeps arriving.
            /// </summary>
            public string[] Lines { get { lock (lines) return lines.ToArray(); } }

            public int Exit()
            {
                // The timed wait fails the test and shows everything printed so far. The untimed
                // WaitForExit that follows also waits for the asynchronous output handlers to
                // deliver their last lines, which the timed overload does not do.
                Assert.True(Process.WaitForExit(60000), string.Join("\n", Lines));
                Process.WaitForExit();
                return Process.ExitCode;
            }

            public void Dispose()
            {
                // A process left running after a failed assertion is killed, so it cannot outlive
                // the test.
                if (!Process.HasExited)
                    Process.Kill();
                Process.Dispose();
            }
        }

        private static NamedPipeClient Connect(Console console, string pipename)
        {
            var client = new NamedPipeClient();
            // The connect call gets the target process id and the executable's version info; the
            // test fails if it returns false.
            Assert.True(client.TryCreateAndConnectNamedPipe(pipename, console.Process.Id, FileVersionInfo.GetVersionInfo(Exe)));
            return client;
        }

        [Fact]
        public void RunsAScenarioWithTheArgumentsOverridingItsConfigAndLogsUnderLogDir()
        {
            var logDir = Path.Combine(dir.Dir, "logs");
            // The arguments set two users and two iterations, overriding the scenario file. The
            // logs subfolder is only named here, so any files found in it come from this run.
            using (var console = new Console($"config=\"{scenario}\" server=localhost iterations=2 concurrentusers=2 logDir=\"{logDir}\""))
            {
                Assert.Equal(0, console.Exit());
                Assert.NotEmpty(console.Lines);
                // Every output line must be a status line showing zero errors; a line of any other
                // kind fails the test.
                Assert.All(console.Lines, line => Assert.Matches("Workers:\\d+\tErrors:0\t", line));
                // 2 users times 2 iterations gives the 4 sessions expected in the final status
                // line.
                Assert.Contains("Sessions:4", console.Lines.Last());
                // Sorting by name puts the _Scenario log before the _Status log, because "Sc"
                // sorts before "St".
                var logs = Directory.GetFiles(logDir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
                Assert.Equal(2, logs.Length);
                Assert.Matches("^scenario_.*_Scenario.txt$", logs[0]);
                Assert.Matches("^scenario_.*_Status.txt$", logs[1]);
                var scenarioLog = File.ReadAllLines(Path.Combine(logDir, logs[0]));
                // Two users, two iterations each.
                Assert.Equal(4, scenarioLog.Count(l => l.Contains("\tSelect #") && l.Contains("\tEnd\t")));
                Assert.DoesNotContain(scenarioLog, l => l.Contains("SCENARIOERROR"));
            }
        }

        /// <summary>
        /// Each case's argument text is formatted with {0} as the valid scenario, {1} as the broken
        /// file and {2} as the scenario with an unknown action. The empty case expects the
        /// parameter help line.
        /// </summary>
        [Theory]
        [InlineData("", GlobalValues.ExitCode.InvalidArguments, "The following parameters will override value in config file:")]
        [InlineData("config=\"{0}\" nosuchsetting=1", GlobalValues.ExitCode.InvalidArguments, "Invalid argument <nosuchsetting=1>")]
        [InlineData("c=\"{0}\" iterations=many", GlobalValues.ExitCode.InvalidArguments, "Invalid argument")]
        [InlineData("c=\"{1}\"", GlobalValues.ExitCode.ConfigParseError, "Failed to parse config file")]
        [InlineData("c=\"{0}\" worker=ComplexityIndexWorker", GlobalValues.ExitCode.ExecutionError, "Illegal worker: ComplexityIndexWorker")]
        [InlineData("c=\"{2}\" scheduler=LinearScheduler", GlobalValues.ExitCode.ConfigParseError, "stderr: Illegal action: Nonexistent")]
        public void BadArgumentsAndConfigsEndWithTheirExitCodes(string arguments, GlobalValues.ExitCode code, string shown)
        {
            var broken = Path.Combine(dir.Dir, "broken.json");
            // Truncated JSON, so reading it as a config fails to parse.
            File.WriteAllText(broken, @"{ ""app"": ""Sales"", ");
            var illegal = Scenario("illegal", @"{ ""action"": ""ChangeSheet"", ""name"": ""overview"" }, { ""action"": ""Nonexistent"" }");
            using (var console = new Console(string.Format(arguments, scenario, broken, illegal)))
            {
                Assert.Equal(Code(code), console.Exit());
                // Both streams are joined, so the expected text may come from either one; error
                // lines carry the "stderr: " prefix, as the last case expects.
                Assert.Contains(shown, string.Join("\n", console.Lines));
            }
        }

        [Fact]
        public void CancelOnThePipeEndsARunAsCancelled()
        {
            var pipename = Guid.NewGuid().ToString();
            // A fresh GUID names the pipe, so no two processes share it. The expected Cancelled
            // exit code shows that the Cancel message ended the run.
            using (var console = new Console($"c=\"{scenario}\" pipecmd=1 pipename={pipename} iterations=0 logdir=\"{dir.Dir}\""))
            {
                var client = Connect(console, pipename);
                client.SendMsg("Cancel");
                client.Close();
                Assert.Equal(Code(GlobalValues.ExitCode.Cancelled), console.Exit());
            }
        }

        [Fact]
        public void PipeCmd2AnswersTheAppStructureOrAnError()
        {
            // The same exchange runs once for a known app and once for an unknown one, each
            // against its own console process.
            foreach (var app in new[] { "Sales", "NoSuchApp" })
            {
                var pipename = Guid.NewGuid().ToString();
                using (var console = new Console($"pipecmd=2 pipename={pipename}"))
                {
                    var client = Connect(console, pipename);
                    client.SendMsg($"{{ \"app\": \"{app}\", \"server\": \"localhost\" }}");
                    // One JSON request is sent and one reply read. The client is closed before
                    // waiting for the process to exit.
                    var reply = client.ReadMsg();
                    client.Close();
                    console.Exit();
                    // An unknown app gives a reply starting with "ERROR:", and the structure
                    // checks are skipped.
                    if (app != "Sales")
                    {
                        Assert.StartsWith("ERROR:", reply);
                        continue;
                    }
                    var structure = JObject.Parse(reply);
                    // Sheet names are sorted, so their JSON order is not tested, while the
                    // overview sheet's children are compared in their given order.
                    Assert.Equal(new[] { "details", "overview" }, ((JObject)structure["sheets"]).Properties().Select(p => p.Name).OrderBy(n => n));
                    Assert.Equal(new[] { "fp-1", "bar-1", "tbl-1" }, structure.SelectToken("sheets.overview.Children").Select(c => (string)c["Id"]));
                    Assert.Equal("Dimension", (string)structure.SelectToken("library.dim-region.Type"));
                    Assert.Equal("Measure", (string)structure.SelectToken("library.msr-sales.Type"));
                }
            }
        }

        /// <summary>013's SDKExerciser task runs the console from a schedule.</summary>
        [Theory]
        [InlineData(-1, 1, "Success")]
        [InlineData(1, 0, "Faulted")]
        public void TestSchedulerRunsItFromAScheduleAndStopsItAtTheErrorLimit(int maxNumberOfErrors, int iterations, string status)
        {
            // The error limit is read from the status lines, written every ten seconds.
            var script = maxNumberOfErrors < 0 ? scenario : Scenario("failing", @"{ ""action"": ""TimerDelay"", ""distribution"": ""Constant"", ""param1"": 0.2 },
                { ""action"": ""ChangeSheet"", ""name"": ""nosuchsheet"" }");
            // A limit of -1 with one iteration of the default scenario is expected to succeed. A
            // limit of 1 with iterations 0 and a scenario that changes to a missing sheet is
            // expected to end Faulted.
            var path = dir.Write("IgnoreNContinue", 1, $@"{{ ""id"": 1, ""name"": ""task1"", ""type"": ""SDKExerciserTask"", ""isEnabled"": true,
      ""settings"": {{ ""scriptFile"": ""{script}"", ""app"": ""Sales"", ""concurrentUsers"": 1, ""rampupSeconds"": 0, ""iterations"": {iterations},
        ""durationSeconds"": 0, ""server"": ""localhost"", ""virtualProxy"": """", ""header"": """", ""usernamePrefix"": ""u"", ""instanceNumber"": 1,
        ""ssl"": false, ""sdkExerciserPath"": ""{Bin}"", ""maxNumberOfErrors"": {maxNumberOfErrors} }},
      ""triggerType"": ""TimeOffset"", ""triggerSettings"": {{ ""seconds"": 0 }} }}");
            using (var scheduler = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "TestScheduler.exe")}\" -F \"{path}\"")
                { UseShellExecute = false, RedirectStandardOutput = true } })
            {
                scheduler.Start();
                try
                {
                    // Output is read asynchronously before the wait, so the scheduler cannot block
                    // on a full output pipe. The timeout message includes the output only if
                    // reading it has finished.
                    var output = scheduler.StandardOutput.ReadToEndAsync();
                    Assert.True(scheduler.WaitForExit(90000), output.IsCompleted ? output.Result : "");
                    Assert.Contains($"Task 1 - task1 completed: {status}", output.Result);
                    Assert.Contains("Errors:", output.Result);
                    Assert.Equal(0, scheduler.ExitCode);
                }
                finally
                {
                    // A scheduler still running after a failed assertion is killed, so it cannot
                    // hold the pipes for later tests.
                    if (!scheduler.HasExited)
                        scheduler.Kill();
                }
            }
        }
    }
}
