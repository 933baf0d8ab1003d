/*
 * Tests the schedule editor's view models against schedule files written by the Files helper.
 * EditorRowsTests builds a TestScheduleViewModel without running its constructor and sets the
 * private fields its rows need by reflection. It then drives row edits, enabling, deletion and
 * saving through the dynamic ExpandoObject rows. SchedulerConnectionTests start real TestScheduler
 * processes, either through the execute view model or directly with pipe tokens, attach to them
 * and stop them with Stop all. They kill any process still running when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using TestSchedule.DTO;
using TestSchedule.DTO.TaskSettings;
using TestScheduleEditor.Interactions;
using TestScheduleEditor.Model;
using TestScheduleEditor.ViewModels;
using Xunit;
using State = TestScheduleEditor.ViewModels.ExecuteTestScheduleViewModel.ExecutionState;

namespace Tests.TestScheduleEditorTests
{
    /// <summary>Schedule files (011's format) in a temporary folder.</summary>
    public class Files : IDisposable
    {
        /// <summary>
        /// Each Files instance owns a fresh folder, which Dispose deletes with everything in it;
        /// the schedules written here also use it as their log folder.
        /// </summary>
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tse-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(Dir, true);

        public string Write(params TaskDTO[] tasks) => Write(null, tasks);

        /// <summary>
        /// Each schedule gets a random file name, so one folder can hold several. A null
        /// customOrder is stored as is.
        /// </summary>
        public string Write(List<int> customOrder, params TaskDTO[] tasks)
        {
            var schedule = new TestScheduleDTO { Settings = { LogFolder = Dir, CustomOrder = customOrder } };
            schedule.ScheduledTasks.AddRange(tasks);
            var path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".json");
            TestScheduleDTO.Serialize(path, schedule);
            return path;
        }

        /// <summary>
        /// The task type follows only from whether settings is null: null gives an SDK exerciser
        /// task with fixed sample settings, and any other object makes it a restart task.
        /// </summary>
        public static TaskDTO Task(int id, bool enabled, TriggerType triggerType, object triggerSettings, object settings = null) => new TaskDTO
        {
            Id = id, Name = "task" + id, IsEnabled = enabled, TriggerType = triggerType, TriggerSettings = triggerSettings,
            Type = settings == null ? TaskType.SDKExerciserTask : TaskType.RestartGarvovexSenseServices,
            Settings = settings ?? new SDKExerciserTaskSettingsDTO { ScriptFile = "s.json", App = "Sales", Server = "localhost", VirtualProxy = "", Header = "", UsernamePrefix = "u", ConcurrentUsers = 1, Iterations = 1, DurationSeconds = 5 }
        };

        public static TimeOffsetTriggerSettingsDTO At(int seconds) => new TimeOffsetTriggerSettingsDTO { Seconds = seconds };

        /// <summary>
        /// TimeOffset is set through a nested initializer, which assigns Minutes on the existing
        /// object, so a new T must already have a TimeOffset instance.
        /// </summary>
        public static T After<T>(int minutes, params int[] ids) where T : TaskStartupTriggerSettingsDTO, new()
        {
            var trigger = new T { TimeOffset = { Minutes = minutes } };
            trigger.Tasks.AddRange(ids.Select(i => new DependencyDTO { Id = i }));
            return trigger;
        }
    }

    /// <summary>The editor's rows: what a cell edit, an enable and a delete do to the schedule.</summary>
    public class EditorRowsTests : IDisposable
    {
        private readonly Files files = new Files();

        public void Dispose() => files.Dispose();

        /// <summary>
        /// Opens a file as the editor's view does (OnLoad). The constructor also builds the view's WPF
        /// commands, which Mono cannot load, so the editor gets the row state the constructor sets.
        /// </summary>
        private static TestScheduleViewModel Open(string file)
        {
            // GetUninitializedObject skips the constructor and all field initializers, so each
            // field the load path reads is set by hand. The two auto-properties are set through
            // their k__BackingField fields.
            var vm = (TestScheduleViewModel)FormatterServices.GetUninitializedObject(typeof(TestScheduleViewModel));
            Set(vm, "_taskSettingsProperties", TestScheduleEditor.ViewModels.Common.GetTaskSettingsProperties());
            Set(vm, "_testScheduleDTO", new TestScheduleDTO());
            Set(vm, "_scheduledTasksEx", new TrulyObservableCollection<ExpandoObject>());
            Set(vm, "<SelectedItemsEx>k__BackingField", new ObservableCollection<ExpandoObject>());
            Set(vm, "<WarningNotification>k__BackingField", new InteractionRequest<INotification>());
            vm.FileName = file;
            vm.OnLoad();
            return vm;
        }

        private static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        private static void Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        /// <summary>
        /// Each row is an ExpandoObject whose cells hold a Value. Single fails when no row, or more
        /// than one row, has the id.
        /// </summary>
        private static dynamic Row(TestScheduleViewModel vm, int id) => vm.ScheduledTasksEx.Cast<dynamic>().Single(r => (int)r.Id.Value == id);

        private static TaskDTO Saved(TestScheduleDTO schedule, int id) => schedule.ScheduledTasks.Single(t => t.Id == id);

        [Fact]
        public void CellEditsWriteThroughToTheSavedFile()
        {
            var file = files.Write(new List<int> { 2, 1 },
                Files.Task(1, true, TriggerType.TimeOffset, Files.At(0)),
                Files.Task(2, true, TriggerType.TaskCompletion, Files.After<TaskCompletionTriggerSettingsDTO>(0, 1), new RestartQSSTaskSettingsDTO { Server = "host1" }));
            var vm = Open(file);
            // Rows come out in the custom order 2, 1, not in file order 1, 2.
            Assert.Equal(new[] { 2, 1 }, vm.ScheduledTasksEx.Select(r => (int)((dynamic)r).Id.Value));
            Assert.False(vm.IsDirty);

            Row(vm, 1).Name.Value = "renamed";
            Row(vm, 1).ConcurrentUsers.Value = "7"; // text, as a grid cell or Replace gives it
            Row(vm, 2).Server.Value = "host2";
            // A cell edit marks the model dirty, and saving clears the flag again, as the end of
            // the test checks.
            Assert.True(vm.IsDirty);
            // SaveTestSchedule is private, so it is called by reflection with the target path.
            Call(vm, "SaveTestSchedule", file);

            var saved = TestScheduleDTO.Deserialize(file);
            Assert.Equal("renamed", Saved(saved, 1).Name);
            Assert.Equal(7, ((SDKExerciserTaskSettingsDTO)Saved(saved, 1).Settings).ConcurrentUsers);
            Assert.Equal("host2", ((RestartQSSTaskSettingsDTO)Saved(saved, 2).Settings).Server);
            // The custom order survives the save unchanged.
            Assert.Equal(new[] { 2, 1 }, saved.Settings.CustomOrder);
            Assert.False(vm.IsDirty);
        }

        [Fact]
        public async System.Threading.Tasks.Task ACustomOrderNamingAMissingTaskFailsTheOpenWithAWarning()
        {
            var file = files.Write(new List<int> { 1, 2 }, Files.Task(1, true, TriggerType.TimeOffset, Files.At(0)));
            // The custom order names task 2, which the file lacks, so the editor shows no rows at
            // all.
            Assert.Empty(Open(file).ScheduledTasksEx);

            var execute = new ExecuteTestScheduleViewModel(new EventAggregator()) { ScriptFileInfo = new FileInfo(file) };
            string warning = null;
            execute.WarningNotification.Raised += (s, e) => warning = e.Context.Title;
            // LoadScriptFile is private and returns Task<bool>. Awaiting it gives false for the
            // failed open, and the handler above captures the warning's title.
            Assert.False(await (System.Threading.Tasks.Task<bool>)typeof(ExecuteTestScheduleViewModel).GetMethod("LoadScriptFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(execute, null));
            Assert.Equal("Failed to open the file", warning);
        }

        [Fact]
        public void EnablingATaskEnablesTheTasksItWaitsOn()
        {
            var vm = Open(files.Write(
                Files.Task(1, false, TriggerType.TimeOffset, Files.At(0)),
                Files.Task(2, false, TriggerType.TaskStartup, Files.After<TaskStartupTriggerSettingsDTO>(0, 1)),
                Files.Task(3, false, TriggerType.TaskCompletion, Files.After<TaskCompletionTriggerSettingsDTO>(0, 2)),
                Files.Task(4, false, TriggerType.TimeOffset, Files.At(0))));

            // Task 3 waits on 2, and 2 waits on 1, so enabling 3 enables 2 and 1 too, while the
            // unrelated task 4 stays disabled.
            Row(vm, 3).IsEnabled.Value = true;

            Assert.Equal(new[] { true, true, true, false }, new[] { 1, 2, 3, 4 }.Select(id => ((TaskDTO)Row(vm, id).TaskDTO).IsEnabled));
        }

        [Fact]
        public void DeletingATaskPrunesItFromTheOtherTriggers()
        {
            var vm = Open(files.Write(
                Files.Task(1, true, TriggerType.TimeOffset, Files.At(0)),
                Files.Task(2, true, TriggerType.TaskCompletion, Files.After<TaskCompletionTriggerSettingsDTO>(5, 1)),
                Files.Task(3, true, TriggerType.TaskStartup, Files.After<TaskStartupTriggerSettingsDTO>(0, 1, 2))));
            // Deletion acts on the selected rows. The confirmation is passed in already confirmed,
            // as a Yes in the dialog would give.
            vm.SelectedItemsEx.Add(Row(vm, 1));

            Call(vm, "OnDeleteTaskConfirmation", new Confirmation { Confirmed = true });

            Assert.Equal(new[] { 2, 3 }, vm.ScheduledTasksEx.Select(r => (int)((dynamic)r).Id.Value));
            var task2 = (TaskDTO)Row(vm, 2).TaskDTO;
            Assert.Equal(TriggerType.TimeOffset, task2.TriggerType); // no dependency left: back to its delay
            // Task 2's five-minute offset carries over into the TimeOffset trigger as its Minutes.
            Assert.Equal(5, ((TimeOffsetTriggerSettingsDTO)task2.TriggerSettings).Minutes);
            // Task 3 loses only the deleted dependency and keeps waiting on 2.
            Assert.Equal(new[] { 2 }, ((TaskStartupTriggerSettingsDTO)((TaskDTO)Row(vm, 3).TaskDTO).TriggerSettings).Tasks.Select(d => d.Id));
        }
    }

    /// <summary>
    /// Execute and Connect against real TestScheduler processes (run under mono). The collection keeps
    /// them apart from the other tests' schedulers, since all serve the one well-known sentinel pipe.
    /// </summary>
    [Collection("TestScheduler processes")]
    public class SchedulerConnectionTests : IDisposable
    {
        /// <summary>
        /// The scheduler executable is expected beside the assembly that contains TaskPlan.
        /// </summary>
        private static readonly string Exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestScheduler.TaskPlan).Assembly.CodeBase).LocalPath), "TestScheduler.exe");
        private readonly Files files = new Files();

        public void Dispose() => files.Dispose();

        /// <summary>
        /// Polls every 50 ms for up to 30 seconds and fails with the given description if the
        /// condition never holds.
        /// </summary>
        private static void Wait(Func<bool> condition, string what)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Stop all, answered Yes as the view's confirmation window would.</summary>
        private static void StopAll(ExecuteTestScheduleViewModel vm)
        {
            // The handler must be attached before Execute raises the request. It marks the
            // confirmation as confirmed and calls the callback so the command can go on.
            vm.StopAllConfirmationRequest.Raised += (s, e) =>
            {
                ((IConfirmation)e.Context).Confirmed = true;
                e.Callback();
            };
            vm.StopAllCommand.Execute(null);
        }

        [Fact]
        public void ExecuteStartsTheSchedulerAndStopAllEndsIt()
        {
            // The only task is an hour away, so the scheduler has nothing to finish while the test
            // runs.
            var vm = new ExecuteTestScheduleViewModel(new EventAggregator())
            {
                ScriptFileInfo = new FileInfo(files.Write(Files.Task(1, true, TriggerType.TimeOffset, Files.At(3600)))),
                ExecutableInfo = new FileInfo(Exe)
            };

            string warning = null;
            vm.WarningNotification.Raised += (s, e) => warning = e.Context.Title;
            try
            {
                vm.OnLoad();
                // Waiting also ends on a warning, so a failed start reports the warning instead of
                // timing out.
                Wait(() => vm.CurrentState == State.Connected || warning != null, "both pipes connected");
                Assert.Null(warning);
                StopAll(vm);
                Wait(() => vm.CurrentState == State.NotRunning, "the scheduler exited");
            }
            finally
            {
                // The process field is private and is read by reflection, so a scheduler left
                // running by a failed assertion can be killed.
                var scheduler = (Process)typeof(ExecuteTestScheduleViewModel).GetField("_testSchedulerProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                if (scheduler != null && !scheduler.HasExited)
                    scheduler.Kill();
            }
        }

        [Fact]
        public void ConnectFindsARunningSchedulerAndAttachesToIt()
        {
            var file = files.Write(Files.Task(1, true, TriggerType.TimeOffset, Files.At(3600)));
            // Fresh notification and command pipe tokens are passed with -N and -C, and the
            // connect dialog must report both back unchanged.
            Guid n = Guid.NewGuid(), c = Guid.NewGuid();
            using (var scheduler = Process.Start(new ProcessStartInfo("mono", $"\"{Exe}\" -F \"{file}\" -N {n:N} -C {c:N}") { UseShellExecute = false }))
            {
                try
                {
                    var connect = new ConnectViewModel { Notification = new ConnectInteraction() };
                    RunningInstance found = null;
                    // A scan may run before the new process is listed, so up to ten scans are
                    // made, each waited out, until one lists the process id.
                    for (var i = 0; i < 10 && found == null; i++)
                    {
                        connect.RefreshCommand.Execute(null);
                        Wait(() => !connect.Scanning, "scan ended");
                        found = connect.RunningInstances.FirstOrDefault(r => r.PID == scheduler.Id);
                    }
                    Assert.NotNull(found);
                    connect.SelectedInstance = found;
                    connect.SelectCommand.Execute(null);

                    var selected = (ConnectInteraction)connect.Notification;
                    Assert.True(selected.Confirmed);
                    Assert.Equal(scheduler.Id, selected.SelectedPID);
                    Assert.Equal(file, selected.FullPath);
                    Assert.Equal(n, selected.NotificationPipeToken);
                    Assert.Equal(c, selected.CommandPipeToken);

                    // Attaches using the id and pipe tokens the dialog returned.
                    var vm = new ConnectedTestScheduleViewModel(new EventAggregator())
                    {
                        ScriptFileInfo = new FileInfo(selected.FullPath),
                        PID = selected.SelectedPID.Value,
                        NotificationPipeToken = selected.NotificationPipeToken,
                        CommandPipeToken = selected.CommandPipeToken
                    };
                    vm.OnLoad();
                    Wait(() => vm.CurrentState == State.Connected, "both pipes connected");
                    StopAll(vm);
                    // Stop all sent over the attached pipes must make the scheduler process exit
                    // within 30 seconds.
                    Assert.True(scheduler.WaitForExit(30000), "the scheduler did not stop");
                }
                finally
                {
                    if (!scheduler.HasExited)
                        scheduler.Kill();
                }
            }
        }
    }
}
