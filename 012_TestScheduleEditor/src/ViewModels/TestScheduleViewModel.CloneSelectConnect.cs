/*
 * Implements the schedule editor's clone, select-all, deselect-all, script-browse and connect
 * actions. These handlers share the bound task list ScheduledTasksEx, the selection
 * SelectedItemsEx and the underlying _testScheduleDTO, so edits made here must keep all three
 * consistent. Connecting runs in two steps: OnConnect raises a dialog request, and its callback
 * turns the user's choice into a ConnectInfo that is published to other modules.
 */
using ModuleComponents;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TestScheduleEditor.Interactions;
using TestScheduleEditor.Model;
using TestSchedule.DTO;
using Prism.Mvvm;
using Prism.Events;
using ModuleComponents.Helpers;

namespace TestScheduleEditor.ViewModels
{
    public partial class TestScheduleViewModel : BindableBase
    {
        /// <summary>
        /// Runs as the clone dialog's callback. On confirmation, the new task is added to the DTO
        /// and also wrapped for the bound list, so both stay in step.
        /// </summary>
        private void OnCloneTaskComplete(NewTaskInteraction interaction, ExpandoObject original)
        {
            if (interaction.Confirmed)
            {
                IsDirty = true;
                _testScheduleDTO.ScheduledTasks.Add(interaction.NewTask);
                dynamic task = MakeTask(interaction.NewTask);
                int index = this.ScheduledTasksEx.IndexOf(original);
                // IndexOf returns -1 when the original is no longer in the list, so the clone
                // falls back to being appended; otherwise it sits directly below its source.
                if (index >= 0)
                {
                    ScheduledTasksEx.Insert(index + 1, task);
                }
                else
                {
                    ScheduledTasksEx.Add(task);
                }
                if (interaction.NewTask.IsEnabled)
                {
                    CascadeEnableUp(interaction.NewTask, this.ScheduledTasksEx);
                }
                // Replaces the selection so that only the new clone is selected afterwards.
                SelectedItemsEx.Clear();
                SelectedItemsEx.Add(task);
            }
        }
        /// <summary>
        /// The task argument is ignored; cloning is allowed only when exactly one row is selected.
        /// </summary>
        private bool CanCloneTask(ExpandoObject task)
        {
            return this.SelectedItemsEx.Count == 1;
        }
        private bool CanDeselectAll()
        {
            return this.SelectedItemsEx.Count > 0;
        }

        private bool CanSelectAll()
        {
            // With 3 tasks and 3 selected, 3 < 3 is false, so the command disables once every row
            // is selected.
            return this.SelectedItemsEx.Count < this.ScheduledTasksEx.Count;
        }
        private void OnDeselectAll()
        {
            SelectedItemsEx.Clear();
        }
        private void OnSelectAll()
        {
            // Clearing first prevents rows that were already selected from being added twice.
            SelectedItemsEx.Clear();
            SelectedItemsEx.AddRange(ScheduledTasksEx);
        }
        private static void OnScriptFileBrowseCommand(ExpandoObject task)
        {
            dynamic dynTask = task;
            string script = "";
            dynamic scriptFile = dynTask.ScriptFile.Value;
            // A relative path is resolved against the task's BaseDirectory, and its folder becomes
            // the dialog's starting directory; with no script set, the dialog gets an empty start.
            if (!string.IsNullOrEmpty(scriptFile))
            {
                dynamic baseDir = dynTask.TaskDTO.Settings.BaseDirectory;
                dynamic fullPath = !Path.IsPathRooted(scriptFile)
                    ? Path.GetFullPath(Path.Combine(baseDir, scriptFile))
                    : scriptFile;
                script = Path.GetDirectoryName(fullPath);
            }
            string newScript = FileBrowser.OpenJsonFile(script);
            // An empty result, as when the dialog is cancelled, leaves the current script
            // unchanged.
            if (!string.IsNullOrEmpty(newScript))
            {
                dynTask.ScriptFile.Value = newScript;
            }
        }        
        private static Dictionary<string, string> GetSDKExerciserPaths()
        {
            var exerciserList = ExerciserHelper.GetExerciserList();
            // Maps each driver directory's full path to its exerciser name; a null list yields an
            // empty dictionary.
            var sdkPath = exerciserList?.ToDictionary(k => k.Driver.Directory?.FullName, k => k.Name);
            return sdkPath ?? new Dictionary<string, string>();
        }

        private void OnConnect()
        {
            ConnectRequest.Raise(new ConnectInteraction { Title = "Select an instance of TestScheduler to connect to" },
                this.OnConnectComplete);
        }

        private void OnConnectComplete(ConnectInteraction confirmation)
        {
            // Acts only when the user confirmed and actually picked a process id.
            if (confirmation.Confirmed && confirmation.SelectedPID.HasValue)
            {
                int pid = confirmation.SelectedPID.Value;
                string cfgFile = confirmation.FullPath;
                Guid notificationPipeToken = confirmation.NotificationPipeToken;
                Guid commandPipeToken = confirmation.CommandPipeToken;
                ConnectInfo ci = new ConnectInfo
                {
                    ScenarioType = "TestSchedule",
                    PID = pid,
                    ConfigFile = new FileInfo(cfgFile),
                    Executable = GetTestSchedulerExecutable(),
                    NotificationPipeToken = notificationPipeToken,
                    CommandPipeToken = commandPipeToken
                };
                // Only publishes the request; subscribers of DoConnect perform the actual
                // connection.
                _eventAggregator.GetEvent<ModuleComponents.DoConnect>().Publish(ci);
            }
        }

        private static FileInfo GetTestSchedulerExecutable()
        {
            // The executable is looked up in a TestScheduler subfolder of the application's base
            // directory.
            return new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestScheduler", "TestScheduler.exe"));
        }

    }

}
