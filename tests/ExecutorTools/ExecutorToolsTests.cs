/*
 * Tests start an ExecutorViewModel against a real console process and check PropEntry's typed
 * values. NewExecutor writes a two-user scenario into a fresh temp folder and builds the view
 * model over the driver. The executor tests then read the private process by reflection to check
 * its command line, and poll its output and state with WaitFor. SettingsTests is a table checking
 * which JSON type a value keeps or takes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Executor;
using Executor.Interactions;
using Executor.ViewModels;
using ModuleComponents.Helpers;
using Newtonsoft.Json.Linq;
using Tools.Model;
using Xunit;

namespace ExecutorTools
{
    [Xunit.Collection("SDKExerciserConsole")]
    public class ExecutorTests
    {
        static ExecutorViewModel NewExecutor(out string script)
        {
            // The real console (014) lies beside the tests with the driver it runs.
            var driver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciserService.Driver.dll");
            // The GUID-named folder keeps each call's script apart, and the space in the file name
            // exercises the quoting around c= that the argument pattern expects.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "executor-" + Guid.NewGuid())).FullName;
            script = Path.Combine(dir, "my scenario.json");
            // concurrentUsers 2 is read back through RunSettings and expected as "Workers:2" in
            // the console output.
            File.WriteAllText(script, "{ \"server\": \"localhost\", \"app\": \"Sales\", \"concurrentUsers\": 2, \"rampupDelay\": 0, " +
                "\"scenario\": [ { \"action\": \"TimerDelay\", \"distribution\": \"Constant\", \"param1\": 0.1 } ] }");

            // The executor lists the versions under SDKExerciser; the one used is handed over as DoExecute does.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser"));
            return new ExecutorViewModel
            {
                ConfigFile = script,
                Arguments = "iterations=0",
                SdkExerciserExecutable = new ExerciserDescription("test", new FileInfo(driver))
            };
        }

        /// <summary>
        /// Polls up to 600 times at 50 ms, about 30 seconds, then asserts once more, so a timeout
        /// fails the test.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void ExecuteStartsTheConsoleAndStopCancelsItThroughThePipe()
        {
            var executor = NewExecutor(out var script);
            executor.YesNoConfirmationRequest.Raised += (s, e) => ((Confirmation3WayInteraction)e.Context).Confirmed = true;
            Assert.Equal(2, executor.RunSettings.ConcurrentUsers);

            executor.DoExecute();
            Assert.True(executor.Executing);
            // The started process is only reachable through the private _process field, so its
            // arguments and exit code are read from there.
            var process = (System.Diagnostics.Process)typeof(ExecutorViewModel).GetField("_process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(executor);
            try
            {
                var logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Results", DateTime.Now.ToString("yyyy-MM-dd"));
                // The pattern fixes the order: quoted config path, pipecmd=1, a 36-character GUID
                // pipe name, quoted log folder, then the Arguments set in NewExecutor.
                Assert.Matches("^c=\"" + Regex.Escape(script) + "\" pipecmd=1 pipename=[0-9a-f-]{36} logdir=\"" + Regex.Escape(logDir) + "\" iterations=0$", process.StartInfo.Arguments);
                WaitFor(() => executor.Output.Contains("Workers:2"));
                Assert.True(Directory.Exists(logDir));

                executor.DoStop();
                WaitFor(() => executor.Executing == false);
                // Cancelled is masked to its low byte, as an exit status on Unix-like systems
                // holds only 8 bits.
                Assert.Equal((int)SDKExerciserService.Driver.Logging.GlobalValues.ExitCode.Cancelled & 0xFF, process.ExitCode);

                // Stop once the run has ended leaves the executor ready for the next run.
                executor.DoStop();
                Thread.Sleep(1000);
                Assert.Equal(false, executor.Executing);
            }
            finally
            {
                // Kills the console if an assertion failed while it still ran, so no process
                // outlives the test.
                if (!process.HasExited)
                    process.Kill();
            }
        }

        [Fact]
        public void AScriptChangedSinceItWasOpenedIsNotRunUnlessConfirmed()
        {
            var executor = NewExecutor(out var script);
            // A day-old timestamp makes the script look changed since it was opened, so DoExecute
            // asks once; no handler sets Confirmed, so nothing starts.
            executor.Timestamp = new Timestamp(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(-1));
            var asked = 0;
            executor.YesNoConfirmationRequest.Raised += (s, e) => asked++;

            executor.DoExecute();
            Assert.Equal(1, asked);
            Assert.False(executor.Executing);
        }
    }

    public class SettingsTests
    {
        [Theory]
        [InlineData("5", "7", false, JTokenType.Integer)]
        [InlineData("5", "abc", false, null)]
        [InlineData("1.5", "2.25", false, JTokenType.Float)]
        [InlineData("1.5", "x", false, null)]
        [InlineData("true", "False", false, JTokenType.Boolean)]
        [InlineData("true", "5", false, null)]
        [InlineData("abc", "5", false, JTokenType.String)]
        [InlineData("5", "abc", true, JTokenType.String)]
        [InlineData("abc", "5", true, JTokenType.Integer)]
        public void AValueKeepsTheSettingsTypeUnlessOverrideIsAllowed(string original, string input, bool allowOverride, JTokenType? expected)
        {
            var entry = new PropEntry("Key", original);
            // Overwrite decides whether input may change the type inferred from the original. For
            // example, "5" is Integer, so "abc" throws FormatException unless override is allowed,
            // when it becomes a String.
            entry.Overwrite(allowOverride);
            if (expected == null)
            {
                Assert.Throws<FormatException>(() => entry.Value = input);
                // Case is ignored because a Boolean prints as "True" while the original was
                // "true".
                Assert.Equal(original, entry.Value.ToString(), ignoreCase: true);
                return;
            }
            entry.Value = input;
            Assert.Equal(expected, entry.Value.Type);
            Assert.Equal(input, entry.Value.ToString());
        }
    }
}
