using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using TestSchedule.DTO;
using TestScheduleEditor.Interactions;
using TestScheduleEditor.Model;

namespace TestScheduleEditor.ViewModels
{
    public partial class TestScheduleViewModel : BindableBase
    {
        /// <summary>
        /// Reads the opened file once, when the view is first shown; a new schedule starts empty.
        /// Rows follow the file's custom order, as in the execution view.
        /// </summary>
        public void OnLoad()
        {
            if (_isLoaded)
                return;
            _isLoaded = true;

            if (!IsNew)
            {
                try
                {
                    // A custom order naming a missing task, or a repeated task id, fails the open
                    // as an unreadable file does, before any row is shown.
                    var schedule = TestScheduleDTO.Deserialize(FileName);
                    var tasks = schedule.ScheduledTasks.ToDictionary(t => t.Id, MakeTask);
                    var order = schedule.Settings.CustomOrder != null && schedule.Settings.CustomOrder.Count > 0
                        ? schedule.Settings.CustomOrder
                        : schedule.ScheduledTasks.Select(t => t.Id).ToList();
                    ScheduledTasksEx.AddRange(order.Select(id => tasks[id]).ToList());
                    _testScheduleDTO = schedule;
                }
                catch (Exception e)
                {
                    ModuleComponents.Logging.Log.Exception(e, "Failed to deserialize the test schedule", FileName);
                    WarningNotification.Raise(new Notification
                    {
                        Title = "Failed to open the file",
                        Content = $"Failed to open {FileName}. Please check that the path is correct and the file is a valid test schedule file."
                    });
                    return;
                }
            }

            OnPropertyChanged((string)null);
            IsDirty = false;
        }

        /// <summary>
        /// Builds one grid row. Its cells (X.Value) write through to the task DTO; every row has a
        /// cell for every task-settings property, and only those of this task's settings type hold
        /// values.
        /// </summary>
        private ExpandoObject MakeTask(TaskDTO task)
        {
            dynamic eo = new ExpandoObject();
            var row = (IDictionary<string, object>)eo;
            eo.TaskDTO = task;
            eo.Prerequisites = PrerequisitesInfo.GetPrerequisites(task);
            eo.Type = task.Type;
            eo.Id = Hold(() => task.Id, v => task.Id = Convert.ToInt32(v));
            eo.Name = Hold(() => task.Name, v => task.Name = Convert.ToString(v));
            eo.IsEnabled = Hold(() => task.IsEnabled, v =>
            {
                task.IsEnabled = Convert.ToBoolean(v);
                if (task.IsEnabled)
                    CascadeEnableUp(task, ScheduledTasksEx);
            });
            foreach (var property in _taskSettingsProperties)
            {
                if (task.Settings.GetType() == property.DeclaringType)
                    row[property.Name] = Hold(() => property.GetValue(task.Settings),
                        v => property.SetValue(task.Settings, Convert.ChangeType(v, property.PropertyType)));
                else if (!row.ContainsKey(property.Name))
                    row[property.Name] = Hold(() => null, v => { });
            }
            return eo;
        }

        private ValueHolder Hold(Func<object> getValue, Action<object> setValue)
        {
            var holder = new ValueHolder(getValue, setValue);
            holder.PropertyChanged += (s, e) => IsDirty = true;
            return holder;
        }

        /// <summary>
        /// An enabled task needs the tasks its trigger waits on: they are enabled too, and their
        /// own dependencies in turn.
        /// </summary>
        private void CascadeEnableUp(TaskDTO task, IEnumerable<ExpandoObject> scheduledTasks)
        {
            var dependencyTrigger = task.TriggerSettings as TaskStartupTriggerSettingsDTO;
            if (dependencyTrigger == null)
                return;

            foreach (dynamic parent in scheduledTasks.ToList())
            {
                int id = ((TaskDTO)parent.TaskDTO).Id;
                if (dependencyTrigger.Tasks.Exists(d => d.Id == id) && !(bool)parent.IsEnabled.Value)
                    parent.IsEnabled.Value = true;
            }
        }

        private void OnAddTask()
        {
            var newTask = TaskDTO.DefaultTask();
            newTask.Id = _testScheduleDTO.ScheduledTasks.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1;
            newTask.IsEnabled = true;
            newTask.SetBaseDirectory(GetBaseDirectory());
            // Completes like a clone with no original: the new row goes to the end.
            AddTaskRequest.Raise(new NewTaskInteraction(newTask, _testScheduleDTO.ScheduledTasks) { Title = "Add task..." },
                interaction => OnCloneTaskComplete(interaction, null));
        }

        private bool CanEditTask() => SelectedItemsEx.Count == 1;

        private void OnEditTask()
        {
            var row = SelectedItemsEx[0];
            var task = (TaskDTO)((dynamic)row).TaskDTO;
            // The dialog edits a copy, so Cancel leaves the schedule as it was.
            var interaction = new EditTaskInteraction((TaskDTO)task.Clone(), _testScheduleDTO.ScheduledTasks) { Title = "Edit task..." };
            EditTaskRequest.Raise(interaction, i => OnEditTaskComplete(i, row));
        }

        private void OnEditTaskComplete(EditTaskInteraction interaction, ExpandoObject row)
        {
            if (!interaction.Confirmed)
                return;

            IsDirty = true;
            var original = (TaskDTO)((dynamic)row).TaskDTO;
            SelectedItemsEx.Clear();
            if (interaction.DeleteTask)
            {
                ScheduledTasksEx.Remove(row);
                _testScheduleDTO.ScheduledTasks.Remove(original);
            }
            else
            {
                _testScheduleDTO.ScheduledTasks[_testScheduleDTO.ScheduledTasks.IndexOf(original)] = interaction.EditTask;
                var task = MakeTask(interaction.EditTask);
                ScheduledTasksEx[ScheduledTasksEx.IndexOf(row)] = task;
                if (interaction.EditTask.IsEnabled)
                    CascadeEnableUp(interaction.EditTask, ScheduledTasksEx);
                SelectedItemsEx.Add(task);
            }

            // A deleted task, or the old id of a renumbered one, is no longer anyone's dependency.
            if (interaction.DeleteTask || interaction.EditTask.Id != original.Id)
                PruneDependencies(new List<TaskDTO> { original });

            OnPropertyChanged(() => ScheduledTasksEx);
        }

        private bool CanDeleteTask() => SelectedItemsEx.Count > 0;

        private void OnDeleteTask()
        {
            DeleteConfirmationRequest.Raise(new Confirmation
            {
                Title = "Delete tasks",
                Content = $"Do you really want to delete the {SelectedItemsEx.Count} selected task(s)?"
            }, OnDeleteTaskConfirmation);
        }

        private void OnEnableAllTasks()
        {
            foreach (dynamic task in ScheduledTasksEx)
                task.IsEnabled.Value = true;
        }

        private void OnDisableAllTasks()
        {
            foreach (dynamic task in ScheduledTasksEx)
                task.IsEnabled.Value = false;
        }

        /// <summary>
        /// Closing with unsaved changes asks to save them first: Yes saves (a failed or cancelled
        /// save keeps the view open), No closes without saving, Cancel keeps the view open.
        /// </summary>
        public void OnWindowClose(object eventArgs)
        {
            _cancelEventArgs = eventArgs as CancelEventArgs;
            if (!IsDirty)
            {
                OnRequestClose();
                return;
            }

            CloseConfirmationRequest.Raise(new Confirmation3WayInteraction
            {
                Title = "Save changes",
                Content = $"Save changes to {Path.GetFileName(FileName)} before closing?"
            }, OnWindowCloseConfirmed);
        }

        private void OnWindowCloseConfirmed(Confirmation3WayInteraction confirmation)
        {
            if (confirmation.Confirmed && confirmation.YesSelected)
                OnSave();

            if (!confirmation.Confirmed || (confirmation.YesSelected && IsDirty))
            {
                if (_cancelEventArgs != null)
                    _cancelEventArgs.Cancel = true;
                return;
            }

            OnRequestClose();
        }
    }
}
