/*
 * Handles deleting scheduled tasks, launching execution, saving the schedule to a file, and the
 * settings properties that write straight into _testScheduleDTO.Settings. Deleting removes the
 * chosen rows from both the bound ScheduledTasksEx collection and the DTO task list, then removes
 * the deleted tasks from the dependency triggers of the tasks that remain. Executing offers to
 * save first when there are unsaved changes, then publishes an ExecuteInfo through the event
 * aggregator. Saving records the current row order, serializes the DTO, and only after that
 * succeeds clears IsNew and IsDirty and updates FileName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using Microsoft.Win32;
using TestSchedule.DTO;
using Prism.Interactivity.InteractionRequest;

namespace TestScheduleEditor.ViewModels
{
    public partial class TestScheduleViewModel : BindableBase
    {
        /// <summary>
        /// Display text for each failure mode, shared by all instances and exposed to bindings
        /// through FailureHandlingModes.
        /// </summary>
        public static Dictionary<FailureHandlingMode, string> FAILURE_HANDLING_MODES = new Dictionary<FailureHandlingMode, string>
        {
            {FailureHandlingMode.IgnoreNContinue, "Ignore & Continue" },
            {FailureHandlingMode.Stop, "Stop" }
        };

        private void OnDeleteTaskConfirmation(Confirmation confirmation)
        {
            if (!confirmation.Confirmed)
                return;

            IsDirty = true;

            // The selection is copied because it is cleared on the next line, while the loop and
            // the pruning below still need the selected items.
            var itemsToDelete = new List<ExpandoObject>(SelectedItemsEx);
            SelectedItemsEx.Clear();

            foreach(dynamic item in itemsToDelete)
            {
                ScheduledTasksEx.Remove(item);
                // The task is removed from both lists so the grid and the serialized DTO stay in
                // step.
                _testScheduleDTO.ScheduledTasks.Remove(item.TaskDTO);
            }

            // Pruning runs after the removal, so it only looks at the tasks that survive.
            var toDelete = itemsToDelete.Select(t => (TaskDTO)(t as dynamic).TaskDTO).ToList();
            PruneDependencies(toDelete);

            OnPropertyChanged(() => ScheduledTasksEx);
        }

        private void PruneDependencies(List<TaskDTO> toDelete)
        {
            // Tasks on a TimeOffset trigger are skipped. For the others, deleted tasks are matched
            // by Id and removed from the startup-trigger list. For example, if task B depends only
            // on A and A is deleted, B's list becomes empty and B reverts to a TimeOffset trigger
            // with the hours, minutes and seconds kept in its dependency settings.
            foreach (dynamic scheduledTask in ScheduledTasksEx)
            {
                var taskDTO = (TaskDTO)scheduledTask.TaskDTO;
                if (taskDTO.TriggerType != TriggerType.TimeOffset)
                {
                    var dependencyTrigger = taskDTO.TriggerSettings as TaskStartupTriggerSettingsDTO;
                    // Settings that are not startup-trigger settings have no dependency list to
                    // prune.
                    if (dependencyTrigger == null)
                        continue;

                    dependencyTrigger.Tasks.RemoveAll(d => toDelete.Exists(dd => dd.Id == d.Id));

                    // If no more dependencies are left, revert back to TimeOffset trigger
                    if (dependencyTrigger.Tasks.Count == 0)
                    {
                        var oldTrigger = dependencyTrigger.TimeOffset;

                        taskDTO.TriggerType = TriggerType.TimeOffset;
                        taskDTO.TriggerSettings = new TimeOffsetTriggerSettingsDTO
                        {
                            Hours   = oldTrigger.Hours,
                            Minutes = oldTrigger.Minutes,
                            Seconds = oldTrigger.Seconds
                        };
                    }
                }
            }
        }


        /// <summary>
        /// Execution passes FileName to the runner, so an unsaved new schedule cannot run. The
        /// IsNew setter refreshes this check.
        /// </summary>
        private bool CanExecute() => !IsNew;

        private void OnExecute()
        {
            // When there are unsaved changes, a three-way prompt is shown and
            // OnExecuteUsavedConfirmed decides what happens next.
            if (IsDirty)
                ExecuteUnsavedConfirmationRequest.Raise(
                    new Interactions.Confirmation3WayInteraction
                    {
                        Title = "Save changes",
                        Content = "Save changes to the test schedule before launching the execution?"
                    },
                    OnExecuteUsavedConfirmed);
            else
                DoExecute();
        }

        private void DoExecute()
        {
            // The config file is taken from the current FileName, so a save made just before this
            // call is the file that gets run.
            var info = new ModuleComponents.ExecuteInfo
            {
                ScenarioType = "TestSchedule",
                ConfigFile = new FileInfo(FileName),
                Executable = GetTestSchedulerExecutable()
            };

            var evt = _eventAggregator.GetEvent<ModuleComponents.DoExecute>();
            evt.Publish(info);
        }

        /// <summary>
        /// If the prompt is cancelled, nothing runs. Yes saves and then executes. No executes the
        /// file already on disk without the pending edits.
        /// </summary>
        private void OnExecuteUsavedConfirmed(Interactions.Confirmation3WayInteraction confirmation)
        {
            if (!confirmation.Confirmed)
                return;

            if (confirmation.YesSelected)
                OnSave();

            DoExecute();
        }

        private void OnSaveAs()
        {
            string filePath;
            // If the dialog is cancelled, nothing is written and IsNew and IsDirty keep their
            // values.
            if (GetSaveFilePath(out filePath))
                SaveTestSchedule(filePath);
        }

        private void OnSave()
        {
            // A new schedule has no file yet, so it goes through the Save As dialog.
            if (IsNew)
                OnSaveAs();
            else
                SaveTestSchedule(FileName);
        }

        private void SaveTestSchedule(string filePath)
        {
            // The grid order is stored in the DTO before serializing, so the file keeps the order
            // the user sees.
            SetCustomOrder();

            try
            {
                TestScheduleDTO.Serialize(filePath, _testScheduleDTO);

                // These state changes are reached only if Serialize did not throw.
                IsNew = false;
                IsDirty = false;

                FileName = filePath;
                // LogFolder is announced again so that bindings read it anew after the save.
                OnPropertyChanged("LogFolder");
            }
            catch (Exception e)
            {
                // On failure the error is logged and a warning is shown. IsDirty and FileName are
                // left as they were, so the schedule still counts as unsaved.
                ModuleComponents.Logging.Log.Exception(e, "Failed to serialize the test schedule", filePath);
                WarningNotification.Raise(
                new Notification
                {
                    Title = "Failed to save the file",
                    Content = $"Failed to save the file {filePath}. Please check that the path is correct " +
                              "and the file is not read-only."
                });
            }
        }

        /// <summary>
        /// The order is rebuilt from scratch on each save from the Id of each row. For example,
        /// rows with Ids 3, 1 and 2 give [3, 1, 2].
        /// </summary>
        private void SetCustomOrder()
        {
            _testScheduleDTO.Settings.CustomOrder = new List<int>();
            foreach (var item in ScheduledTasksEx)
                _testScheduleDTO.Settings.CustomOrder.Add((item as dynamic).Id.Value);
        }

        private bool GetSaveFilePath(out string filePath)
        {
            // The dialog opens in the current file's folder with its name filled in, and asks
            // before overwriting an existing file.
            SaveFileDialog dialog = new SaveFileDialog
            {
                InitialDirectory = Path.GetDirectoryName(FileName),
                DefaultExt = $"*.json",
                Filter = "JSON files (*.json)|*.json|All files|*.*",
                OverwritePrompt = true,
                Title = $"Save test schedule",
                FileName = FileName
            };

            var result = dialog.ShowDialog();
            filePath = dialog.FileName;

            // ShowDialog returns a nullable bool, and only true means the user confirmed. filePath
            // is always assigned, but callers use it only when this returns true.
            return result != null && result.Value;
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                // Title is built from FileName, so it is announced along with it.
                if (_fileName == value)
                    return;
                _fileName = value;
                OnPropertyChanged(() => FileName);
                OnPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// For example, a dirty schedule with the file C:\x\plan.json shows "*plan.json".
        /// </summary>
        public string Title => $"{(IsDirty ? "*" : string.Empty)}{Path.GetFileName(FileName)}";

        public string LogFolder
        {
            get { return _testScheduleDTO.Settings.LogFolder; }
            set
            {
                // A relative path is resolved against BaseDirectory. For example, "logs" with a
                // base of C:\run becomes C:\run\logs.
                string output = Path.IsPathRooted(value)
                    ? value
                    : Path.GetFullPath(Path.Combine(_testScheduleDTO.Settings.BaseDirectory, value));

                // A folder that does not exist is ignored without any message, and the stored
                // value stays the same.
                if (string.IsNullOrEmpty(output) || !Directory.Exists(output))
                    return;

                if (_testScheduleDTO.Settings.LogFolder != output)
                {
                    _testScheduleDTO.Settings.LogFolder = output;
                    OnPropertyChanged(() => LogFolder);
                    IsDirty = true;
                }
            }
        }

        public string GetBaseDirectory()
        {
            // With no file name, the application's own base directory is used. Otherwise the
            // folder of the file's absolute path is returned.
            if (string.IsNullOrEmpty(FileName))
                return AppDomain.CurrentDomain.BaseDirectory;
            else
                return Path.GetDirectoryName(Path.GetFullPath(FileName));
        }

        public Dictionary<FailureHandlingMode, string> FailureHandlingModes => FAILURE_HANDLING_MODES;
        /// <summary>
        /// The value is written straight into the DTO settings. Only a real change sends a
        /// notification and marks the schedule dirty.
        /// </summary>
        public FailureHandlingMode FailureHandlingMode
        {
            get { return _testScheduleDTO.Settings.FailureBehavior; }
            set
            {
                if (value == _testScheduleDTO.Settings.FailureBehavior)
                    return;

                _testScheduleDTO.Settings.FailureBehavior = value;
                OnPropertyChanged(() => FailureHandlingMode);
                IsDirty = true;
            }
        }
        /// <summary>
        /// This works the same way as FailureHandlingMode: a write-through to the settings that
        /// marks the schedule dirty only on a change.
        /// </summary>
        public int MaxDurationHours
        {
            get { return _testScheduleDTO.Settings.MaxDurationHours; }
            set
            {
                if (_testScheduleDTO.Settings.MaxDurationHours == value)
                    return;

                _testScheduleDTO.Settings.MaxDurationHours = value;
                OnPropertyChanged(() => MaxDurationHours);
                IsDirty = true;
            }
        }

        public Dictionary<string, string> SDKExerciserPaths { get; private set; }
        public Model.TrulyObservableCollection<ExpandoObject> ScheduledTasksEx
        {
            get { return _scheduledTasksEx; }
            private set { SetProperty(ref _scheduledTasksEx, value); }
        }
        public ObservableCollection<ExpandoObject> SelectedItemsEx { get; }

        public bool IsNew
        {
            get { return _isNew; }
            // CanExecute depends on IsNew, so the execute command is told to check it again.
            set
            {
                if (value == _isNew)
                    return;

                _isNew = value;
                OnPropertyChanged(() => IsNew);
                ((DelegateCommand)ExecuteCommand).RaiseCanExecuteChanged();
            }
        }
        public bool IsDirty
        {
            get { return _isDirty; }
            // The "*" prefix in Title depends on this flag, so Title is announced too.
            set
            {
                if (value == _isDirty)
                    return;

                _isDirty = value;
                OnPropertyChanged(() => IsDirty);
                OnPropertyChanged(() => Title);
            }
        }

        protected virtual void OnRequestClose()
        {
            // Child windows are closed before this view asks to be closed.
            CloseChildren(this, EventArgs.Empty);
            RequestClose(this, EventArgs.Empty);
        }
    }
}
