using System;
using System.CodeDom.Compiler;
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
    public class ExecutorTests
    {
        // Until SDKExerciserConsole (014) is built, a small console compiled here plays its part:
        // it prints its arguments, serves the pipe named on its command line with the handshake
        // 008's NamedPipeClient expects, and ends when a command arrives.
        const string ConsoleSource = @"
[assembly: System.Reflection.AssemblyFileVersion(""2.2.0.0"")]
class P
{
    static int Main(string[] args)
    {
        System.Console.WriteLine(""ARGS "" + string.Join(""|"", args));
        var name = System.Array.Find(args, a => a.StartsWith(""pipename="")).Substring(9);
        using (var pipe = new System.IO.Pipes.NamedPipeServerStream(name, System.IO.Pipes.PipeDirection.InOut))
        {
            pipe.WaitForConnection();
            var writer = new System.IO.StreamWriter(pipe);
            writer.WriteLine(""SDKExerciser:"" + System.Diagnostics.Process.GetCurrentProcess().Id);
            writer.Flush();
            System.Console.WriteLine(""GOT "" + new System.IO.StreamReader(pipe).ReadLine());
        }
        return 0;
    }
}";

        static ExecutorViewModel NewExecutor(out string script)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "executor-" + Guid.NewGuid())).FullName;
            var driver = Path.Combine(dir, "SDKExerciserService.Driver.dll");
            File.WriteAllText(driver, "");
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll" }, Path.Combine(dir, "SDKExerciserConsole.exe")) { GenerateExecutable = true };
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, ConsoleSource);
            Assert.False(result.Errors.HasErrors);
            script = Path.Combine(dir, "my scenario.json");
            File.WriteAllText(script, "{ \"Server\": \"localhost\", \"ConcurrentUsers\": 2 }");

            // The executor lists the versions under SDKExerciser; the one used is handed over as DoExecute does.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser"));
            return new ExecutorViewModel
            {
                ConfigFile = script,
                Arguments = "iterations=1",
                SdkExerciserExecutable = new ExerciserDescription("test", new FileInfo(driver))
            };
        }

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
            WaitFor(() => executor.Output.Contains("ARGS"));
            var logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Results", DateTime.Now.ToString("yyyy-MM-dd"));
            Assert.Matches("ARGS c=" + Regex.Escape(script) + @"\|pipecmd=1\|pipename=[0-9a-f-]{36}\|logdir=" + Regex.Escape(logDir) + @"\|iterations=1", executor.Output);
            Assert.True(Directory.Exists(logDir));

            executor.DoStop();
            WaitFor(() => executor.Output.Contains("GOT Cancel"));
            WaitFor(() => executor.Executing == false);
        }

        [Fact]
        public void AScriptChangedSinceItWasOpenedIsNotRunUnlessConfirmed()
        {
            var executor = NewExecutor(out var script);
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
            entry.Overwrite(allowOverride);
            if (expected == null)
            {
                Assert.Throws<FormatException>(() => entry.Value = input);
                Assert.Equal(original, entry.Value.ToString(), ignoreCase: true);
                return;
            }
            entry.Value = input;
            Assert.Equal(expected, entry.Value.Type);
            Assert.Equal(input, entry.Value.ToString());
        }
    }
}
