/*
 * Tests the scheduler's classes in-process rather than through the executable. The trigger theory
 * feeds start and completion payloads straight into a condition's trigger and reads its state. The
 * plan theory parses a written schedule, runs it to completion and compares the status report. The
 * restart test checks the order of service state changes through captured log events, and the last
 * theory checks how an error count is read from a console line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Prism.Events;
using TestSchedule.DTO;
using TestSchedule.DTO.TaskSettings;
using TestScheduler;
using TestScheduler.Conditions;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestScheduler.Tasks;
using Xunit;
using static Tests.TestSchedulerTests.Schedules;

namespace Tests.TestSchedulerTests
{
    public class TaskPlanTests : IDisposable
    {
        private readonly Schedules schedules = new Schedules();

        public void Dispose() => schedules.Dispose();

        // Events are "S<id>" (started) or "C<id>:<status>" (completed); tasks 1 and 2 are awaited.
        [Theory]
        [InlineData("AllCompletion", true, "C1:Success C2:Success", "On")]
        [InlineData("AllCompletion", true, "C1:Success", "Waiting")]
        [InlineData("AllCompletion", true, "C1:Success C2:Faulted", "Cancelled")]
        [InlineData("AllCompletion", false, "C1:Faulted C2:Cancelled", "On")]
        [InlineData("AnyCompletion", true, "C1:Faulted", "Waiting")]
        [InlineData("AnyCompletion", true, "C1:Faulted C2:Success", "On")]
        [InlineData("AnyCompletion", true, "C1:TimedOut C2:Faulted", "Cancelled")]
        [InlineData("AnyCompletion", false, "C2:Faulted", "On")]
        [InlineData("AllStarted", false, "S1 C1:Faulted", "Waiting")]
        [InlineData("AllStarted", false, "S1 S2", "On")]
        [InlineData("AllStarted", false, "S1 C2:Cancelled", "Cancelled")]
        [InlineData("AnyStarted", false, "S2", "On")]
        [InlineData("AnyStarted", false, "C1:Cancelled", "Waiting")]
        [InlineData("AnyStarted", false, "C1:Cancelled C2:Cancelled", "Cancelled")]
        public void TriggerFiresOrCancelsByItsRule(string rule, bool successOnly, string events, string expected)
        {
            var ea = new EventAggregator();
            var cancelled = new List<int>();
            // Records every task reported as Cancelled, which is how a trigger's cancellation is
            // seen beyond its own IsCancelled flag.
            ea.GetEvent<TaskCompletedEvent>().Subscribe(e => { if (e.TaskStatus == TaskStatus.Cancelled) cancelled.Add(e.TaskId); });
            // Task 3 is the dependant whose trigger is tested, and its id is the only one expected
            // in cancelled.
            var task = new ScheduledTask(3, "task3", TimeSpan.Zero);
            var awaited = new[] { 1, 2 };
            // The rule name picks both parts. A Completion suffix selects the completion
            // condition, with successOnly; any other suffix selects the start condition. An All
            // prefix selects WaitMode.All.
            var trigger = rule.EndsWith("Completion")
                ? new TaskCompletionCondition(awaited, rule.StartsWith("All") ? WaitMode.All : WaitMode.Any, successOnly).GetTriggerFor(task)
                : new TaskStartCondition(awaited, rule.StartsWith("All") ? WaitMode.All : WaitMode.Any).GetTriggerFor(task);
            // Init gets the aggregator whose TaskCompletedEvent the subscription above listens on;
            // the events below are delivered by direct calls, not published.
            trigger.Init(ea);

            foreach (var e in events.Split(' '))
            {
                // The id is the single character after the letter, so ids must be one digit; for
                // "C2:Faulted" the id is 2 and the status text starts at index 3.
                var id = int.Parse(e.Substring(1, 1));
                // Start events need the IOnTaskStartedTrigger cast, so "S" entries appear only
                // with the start rules.
                if (e[0] == 'S')
                    ((IOnTaskStartedTrigger)trigger).OnTaskStartedEvent(new TaskStartedPayload(id, "t", ea));
                else
                    trigger.OnTaskCompletedEvent(new TaskCompletedPayload(id, "t", (TaskStatus)Enum.Parse(typeof(TaskStatus), e.Substring(3)), ea));
            }

            // IsOn is checked first, so a trigger reporting both states would read as On.
            Assert.Equal(expected, trigger.IsOn ? "On" : trigger.IsCancelled ? "Cancelled" : "Waiting");
            // A cancelled trigger reports its task as completed (Cancelled) so that its dependants cancel too.
            Assert.Equal(expected == "Cancelled" ? new[] { 3 } : new int[0], cancelled.ToArray());
        }

        [Theory]
        [InlineData("IgnoreNContinue", "-2: Success|1: Faulted|2: Faulted|3: Cancelled|4: Faulted")]
        [InlineData("Stop", "-2: Cancelled|1: Faulted|2: Cancelled|3: Cancelled|4: Cancelled")]
        public void PlanCompletesWhenEveryTaskHasEndedAndAFailureStopsItOnlyIfSet(string failureBehavior, string expected)
        {
            // Task 1 runs at once and faults because its console is missing. Task 2 follows it
            // whatever the result, task 3 needs task 2 to succeed, and task 4 starts when task 2
            // starts. With IgnoreNContinue only task 3 is cancelled; with Stop every task except
            // task 1 ends Cancelled, the -2 helper included.
            var path = schedules.Write(failureBehavior, 1,
                Sdk(1, "TimeOffset", At(0)),
                Sdk(2, "TaskCompletion", After("Any", false, 1, 1)),
                Sdk(3, "TaskCompletion", After("All", true, 0, 2)),
                Sdk(4, "TaskStartup", OnStart("All", 2)));
            var ea = new EventAggregator();
            var plan = TaskPlanParser.ParseTaskPlan(path, ea);
            string report = null;
            ea.GetEvent<StatusReportEvent>().Subscribe(e => report = e.StatusReport);

            // Run returns a wait handle that is waited on for at most 20 seconds.
            Assert.True(plan.Run().WaitOne(TimeSpan.FromSeconds(20)));
            plan.ReportStatus();

            // Report lines are split on either line-ending character and sorted ordinally, so the
            // assertion does not depend on report order.
            Assert.Equal(expected, string.Join("|", report.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(l => l, StringComparer.Ordinal)));
        }

        [Fact]
        public void RestartStopsServicesInListOrderAndStartsThemInReverse()
        {
            var memory = new MemoryAppender();
            // Log events go to memory so the service state changes can be read back.
            BasicConfigurator.Configure(memory);
            var machine = Environment.MachineName;
            // Sets the services setting in this process to three services on this machine, and
            // only the repository flag is set on the task.
            Environment.SetEnvironmentVariable(System.ServiceProcess.ServiceController.ServicesSetting,
                $"{machine}=QlikSenseRepositoryService,QlikSenseEngineService,OtherService");
            var ea = new EventAggregator();
            var completed = new ManualResetEvent(false);
            TaskStatus status = TaskStatus.NotStarted;
            ea.GetEvent<TaskCompletedEvent>().Subscribe(e => { status = e.TaskStatus; completed.Set(); });
            var task = new RestartQSSTask(1, "restart", new RestartQSSTaskSettingsDTO { Server = machine, RestartRepository = true, RestartTimeoutSeconds = 10 });

            task.DoTask(ea, CancellationToken.None);

            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(40)));
            Assert.Equal(TaskStatus.Success, status);
            // Keeps only events from loggers whose name ends in ServiceController and strips the
            // machine name so the text matches on any host; OtherService never appears in the
            // expected list.
            var changes = memory.GetEvents().Where(e => e.LoggerName.EndsWith("ServiceController")).Select(e => e.RenderedMessage.Replace($" on {machine}", ""));
            Assert.Equal(new[]
            {
                "Service QlikSenseEngineService: Running -> Stopped",
                "Service QlikSenseRepositoryService: Running -> Stopped",
                "Service QlikSenseRepositoryService: Stopped -> Running",
                "Service QlikSenseEngineService: Stopped -> Running"
            }, changes);
        }

        [Theory]
        [InlineData("Workers:2\tErrors:12\tWarnings:0", 12)]
        [InlineData("Execution end time reached, disposing", 0)]
        public void TheConsolesErrorCountIsReadFromItsStatusLinesOnly(string line, int errors)
        {
            // A tab-separated status line yields the number after "Errors:", here 12, and the
            // other line gives 0.
            Assert.Equal(errors, SDKExerciserTask.GetErrorCount(line));
        }
    }
}
