/*
 * Starts the scheduler executable as a separate process under mono, feeds it schedule files
 * written by Schedules, and checks its exit code, its combined console output and what it sends
 * over named pipes. Scheduler owns the process and collects every stdout and stderr line, while
 * Editor connects the notification and command clients to the pipe tokens that Scheduler put on
 * the command line and records each notification as "id:status". Tests wait by polling, with a
 * 30-second limit, for either logged text or a received message, and only then assert on order or
 * content. A process still running at dispose is killed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using TestSchedule.DTO.Remoting;
using TestScheduler;
using Xunit;
using static Tests.TestSchedulerTests.Schedules;

namespace Tests.TestSchedulerTests
{
    /// <summary>
    /// Runs TestScheduler.exe (copied beside the tests) under mono and drives it as the editor does. One
    /// class, so the processes (which all serve the well-known sentinel pipe) run one at a time.
    /// </summary>
    [Collection("TestScheduler processes")]
    public class SchedulerProcessTests : IDisposable
    {
        /// <summary>
        /// Resolved from the folder of the assembly that defines TaskPlan; CodeBase is a file URI,
        /// so it goes through Uri.LocalPath to become a plain path.
        /// </summary>
        private static readonly string Exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TaskPlan).Assembly.CodeBase).LocalPath), "TestScheduler.exe");
        private readonly Schedules schedules = new Schedules();

        public void Dispose() => schedules.Dispose();

        private sealed class Scheduler : IDisposable
        {
            /// <summary>
            /// New tokens for each process, passed as -N and -C in 32-digit form, then used by
            /// Editor to connect and by the sentinel test to match ServerInfo.
            /// </summary>
            public readonly Guid N = Guid.NewGuid(), C = Guid.NewGuid();
            public readonly Process Process;
            private readonly List<string> lines = new List<string>();

            public Scheduler(string arguments, bool pipes = true)
            {
                // With pipes false no tokens are passed, so the file-only tests need nothing to
                // connect; the exe path is quoted so that a folder containing spaces still works.
                Process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{Exe}\" {arguments}" + (pipes ? $" -N {N:N} -C {C:N}" : ""))
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
                // Sets the variable named by ServiceController.ServicesSetting for the child
                // process only, mapping localhost to one service, so restart tasks in the schedule
                // act on that list; the run test expects that service's Running -> Stopped ->
                // Running lines.
                Process.StartInfo.EnvironmentVariables[System.ServiceProcess.ServiceController.ServicesSetting] = "localhost=QlikSenseEngineService";
                // Both streams go into one list under a lock because the handlers run on other
                // threads; a null Data marks the end of a stream and is skipped.
                Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                Process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                // The handlers are attached before Start so no line is missed, and asynchronous
                // reading can only begin after Start.
                Process.Start();
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }

            /// <summary>
            /// Joins a snapshot taken under the same lock, one line per entry.
            /// </summary>
            public string Output { get { lock (lines) return string.Join("\n", lines); } }

            public void WaitLogged(string text)
            {
                var until = DateTime.Now.AddSeconds(30);
                while (!Output.Contains(text))
                {
                    // Fails after 30 seconds, or as soon as the process has exited without logging
                    // the text, and shows the output collected so far.
                    Assert.True(DateTime.Now < until && !Process.HasExited, $"\"{text}\" not logged:\n{Output}");
                    Thread.Sleep(50);
                }
            }

            public int Exit()
            {
                // The bounded wait turns a hung process into a failed assertion after 60 seconds.
                Assert.True(Process.WaitForExit(60000), Output);
                // The untimed overload also waits for the asynchronous readers to reach end of
                // stream, so Output is complete before the caller inspects it.
                Process.WaitForExit();
                return Process.ExitCode;
            }

            public void Dispose()
            {
                // Tests that leave a long plan running end here, so the process is killed rather
                // than waited for.
                if (!Process.HasExited)
                    Process.Kill();
                Process.WaitForExit(10000);
                Process.Dispose();
            }
        }

        /// <summary>The editor's side: both 011 clients connected to a scheduler.</summary>
        private sealed class Editor : IDisposable
        {
            public readonly TestSchedulerCommandClient Commands = new TestSchedulerCommandClient();
            private readonly TestSchedulerNotificationClient notifications = new TestSchedulerNotificationClient();
            private readonly List<string> received = new List<string>();

            public Editor(Scheduler scheduler)
            {
                // Handlers are attached before Start so early notifications are recorded; plan
                // completion is stored as the fixed text "plan completed".
                notifications.NotificationReceived += (s, e) => { lock (received) received.Add($"{e.Id}:{e.Status}"); };
                notifications.TaskPlanCompletedReceived += (s, e) => { lock (received) received.Add("plan completed"); };
                // The scheduler may not have opened its pipes yet, so both connections are
                // retried; the notification client starts before the command client connects.
                Retry(() => notifications.Start(scheduler.N));
                Retry(() => Commands.Connect(scheduler.C, 1000));
            }

            public static void Retry(Action connect)
            {
                // Makes up to 21 attempts, 250 ms apart. The filter lets failures with i from 0 to
                // 19 retry, and the failure at i = 20 propagates to the caller.
                for (var i = 0; ; i++)
                {
                    try
                    {
                        connect();
                        return;
                    }
                    catch (Exception) when (i < 20)
                    {
                        Thread.Sleep(250);
                    }
                }
            }

            public List<string> Until(string message)
            {
                var until = DateTime.Now.AddSeconds(30);
                while (true)
                {
                    // Returns a copy taken under the lock, so the caller can inspect it while
                    // notifications keep arriving.
                    lock (received)
                        if (received.Contains(message))
                            return received.ToList();
                    Assert.True(DateTime.Now < until, $"\"{message}\" not received: {string.Join(", ", received)}");
                    Thread.Sleep(50);
                }
            }

            public void Dispose()
            {
                Commands.Dispose();
                notifications.Dispose();
            }
        }

        private static void InOrder(string output, params string[] texts)
        {
            // Uses the first ordinal occurrence of each text. Every text must be found and the
            // positions must rise strictly, so 5, 12, 40 passes while 5, -1 or 12, 5 fails.
            var at = texts.Select(t => output.IndexOf(t, StringComparison.Ordinal)).ToArray();
            Assert.True(at.All(i => i >= 0) && at.Zip(at.Skip(1), (a, b) => a < b).All(x => x), $"Not in order: {string.Join(" < ", texts)}\n{output}");
        }

        [Theory]
        [InlineData("", "TestScheduler v1.0.0")]
        [InlineData("-F missing.json", "Invalid file name: missing.json")]
        public void MissingFileArgumentOrFileGivesExitCode2(string arguments, string shown)
        {
            // No -N/-C here, because the process should fail on its arguments before any pipe is
            // needed.
            using (var scheduler = new Scheduler(arguments, false))
            {
                Assert.Equal(2, scheduler.Exit());
                Assert.Contains(shown, scheduler.Output);
            }
        }

        [Fact]
        public void RunsAScheduleInTheOrderItsTriggersSayToItsEnd()
        {
            // Task 1 restarts the engine at one second. Task 2 waits for all of task 1 to succeed,
            // then one more second. Task 3 waits for any of task 2 to succeed, and task 4 starts
            // when task 1 starts.
            var path = schedules.Write("IgnoreNContinue", 1,
                Restart(1, "localhost", "restartEngine", "TimeOffset", At(1)),
                Sdk(2, "TaskCompletion", After("All", true, 1, 1)),
                Restart(3, "localhost", "restartEngine", "TaskCompletion", After("Any", true, 0, 2)),
                Sdk(4, "TaskStartup", OnStart("Any", 1)));

            using (var scheduler = new Scheduler($"-F \"{path}\"", false))
            {
                Assert.Equal(0, scheduler.Exit());
                var output = scheduler.Output;
                InOrder(output, "Task 1 - task1 started", "Service QlikSenseEngineService on localhost: Running -> Stopped",
                    "Service QlikSenseEngineService on localhost: Stopped -> Running", "Task -2 - TimeOffsetTask started", "Task 2 - task2 started",
                    "Task 2 - task2 completed: Faulted", "Task plan", "Shutting down");
                // Task 4 is triggered by task 1 starting, so its start and failure fall inside
                // task 1's run.
                InOrder(output, "Task 4 - task4 started", "Task 4 - task4 completed: Faulted", "Task 1 - task1 completed: Success");
                // The missing console fails the SDKExerciser task and its path is shown.
                Assert.Contains(Path.Combine(schedules.Dir, "driver", "SDKExerciserConsole.exe"), output);
                // "On success only" cancels the dependant of the failed task.
                Assert.Contains("Task 3 - task3 completed: Cancelled", output);
                Assert.DoesNotContain("Task 3 - task3 started", output);
            }
        }

        [Fact]
        public void PassingTheTimeLimitStopsEveryTask()
        {
            // A zero-hour limit with a task due in an hour, so the limit is passed before the task
            // can start; the test ends without waiting for exit, and Dispose kills the process.
            var path = schedules.Write("IgnoreNContinue", 0, Sdk(1, "TimeOffset", At(3600)));

            using (var scheduler = new Scheduler($"-F \"{path}\"", false))
            {
                scheduler.WaitLogged("Giving it 30 seconds to wrap-up");
                InOrder(scheduler.Output, "Stopping task plan", "Task 1 - task1 completed: Cancelled", "Giving it 30 seconds to wrap-up");
            }
        }

        [Fact]
        public void NotificationClientReceivesEachTasksStartAndEndAndThePlansEnd()
        {
            // Task 2 runs one second after task 1 ends, whatever task 1's result; task 3 needs
            // task 2 to succeed, so it is cancelled when task 2 faults.
            var path = schedules.Write("IgnoreNContinue", 1,
                Sdk(1, "TimeOffset", At(3)),
                Sdk(2, "TaskCompletion", After("Any", false, 1, 1)),
                Sdk(3, "TaskCompletion", After("All", true, 0, 2)));

            using (var scheduler = new Scheduler($"-F \"{path}\""))
            using (var editor = new Editor(scheduler))
            {
                var received = editor.Until("plan completed");

                // Sorted ordinally because arrival order across tasks is not fixed; order within a
                // task and the final message are checked separately below. The -2 entries come
                // from a helper task that the stop test cancels along with task 2.
                Assert.Equal(new[] { "-2:Started", "-2:Success", "1:Faulted", "1:Started", "2:Faulted", "2:Started", "3:Cancelled", "plan completed" }, received.OrderBy(m => m, StringComparer.Ordinal));
                Assert.Equal("plan completed", received.Last());
                Assert.True(received.IndexOf("1:Started") < received.IndexOf("1:Faulted") && received.IndexOf("2:Started") < received.IndexOf("2:Faulted"));
                Assert.Equal(0, scheduler.Exit());
            }
        }

        [Fact]
        public void StatusReportRequestReturnsEveryTasksStatus()
        {
            // Task 1 faults at once because its console is missing; task 2 is an hour away, so it
            // is still NotStarted when the report is requested.
            var path = schedules.Write("IgnoreNContinue", 1, Sdk(1, "TimeOffset", At(0)), Sdk(2, "TimeOffset", At(3600)));

            using (var scheduler = new Scheduler($"-F \"{path}\""))
            using (var editor = new Editor(scheduler))
            {
                scheduler.WaitLogged("Task 1 - task1 completed: Faulted");
                editor.Commands.SendStatusReportRequest();

                // Only the report sends 2:NotStarted, so once it arrives the whole report has come
                // in, and its two entries are the last two received.
                var received = editor.Until("2:NotStarted");
                Assert.Equal(new[] { "1:Faulted", "2:NotStarted" }, received.Skip(received.Count - 2));
            }
        }

        [Fact]
        public void StopTaskStopsThatTaskAndItsOffsetHelperAndThePlanGoesOn()
        {
            // Task 2 waits an hour after task 1 ends, while task 3 runs at four seconds
            // independently.
            var path = schedules.Write("IgnoreNContinue", 1,
                Sdk(1, "TimeOffset", At(0)),
                Sdk(2, "TaskCompletion", After("Any", false, 3600, 1)),
                Sdk(3, "TimeOffset", At(4)));

            using (var scheduler = new Scheduler($"-F \"{path}\""))
            using (var editor = new Editor(scheduler))
            {
                // Stops task 2 while its offset helper is running, before task 2 itself has
                // started.
                scheduler.WaitLogged("Task -2 - TimeOffsetTask started");
                editor.Commands.SendStopTask(2);

                var received = editor.Until("plan completed");
                Assert.Contains("-2:Cancelled", received);
                Assert.DoesNotContain("2:Started", received);
                // The IndexOf >= 0 check makes the cancellation required, and its position before
                // 3:Started shows the stop took effect before the four-second task began.
                Assert.True(received.IndexOf("2:Cancelled") >= 0 && received.IndexOf("2:Cancelled") < received.IndexOf("3:Started"), string.Join(", ", received));
                Assert.Contains("3:Faulted", received);
                Assert.Equal(0, scheduler.Exit());
            }
        }

        [Fact]
        public void StopAllEndsThePlan()
        {
            var path = schedules.Write("IgnoreNContinue", 1, Sdk(1, "TimeOffset", At(3600)), Sdk(2, "TaskCompletion", After("All", true, 0, 1)));

            using (var scheduler = new Scheduler($"-F \"{path}\""))
            using (var editor = new Editor(scheduler))
            {
                // Sent right after connecting, while task 1 still waits for its one-hour offset
                // and task 2 waits on task 1.
                editor.Commands.SendStopAll();

                var received = editor.Until("plan completed");
                Assert.Contains("1:Cancelled", received);
                Assert.Contains("2:Cancelled", received);
                Assert.Equal(0, scheduler.Exit());
            }
        }

        [Fact]
        public void SentinelAnswersWithPidTokensAndSchedulePath()
        {
            var path = schedules.Write("IgnoreNContinue", 1, Sdk(1, "TimeOffset", At(3600)));

            using (var scheduler = new Scheduler($"-F \"{path}\""))
            {
                ServerInfo info = null;
                // Retried because the sentinel pipe may not be served yet; a failed assertion
                // inside the lambda is also an exception, so it is retried too.
                Editor.Retry(() =>
                {
                    using (var pipe = new NamedPipeClientStream(".", PipeNames.Sentinel, PipeDirection.In))
                    {
                        pipe.Connect(1000);
                        // The pipe is opened read-only, and a single message is read from it and
                        // checked to be ServerInfo.
                        var message = PipeMessage.Read(new StreamReader(pipe));
                        Assert.Equal(PipeMessageType.ServerInfo, message.Type);
                        info = message.PayloadAs<ServerInfo>();
                    }
                });

                Assert.Equal(scheduler.Process.Id, info.PID);
                Assert.Equal(scheduler.N, info.NotificationPipeToken);
                Assert.Equal(scheduler.C, info.CommandPipeToken);
                Assert.Equal(path, info.ScriptFile);
            }
        }
    }
}
