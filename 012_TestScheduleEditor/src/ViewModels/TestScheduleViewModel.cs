/*
 * Backs a test schedule editor. It holds a schedule DTO, shows its tasks as dynamic ExpandoObject
 * rows, and turns each user command into a Prism interaction request that the view answers with a
 * dialog. Any change to the row collection marks the schedule dirty. Any change to the selection
 * makes the selection-dependent commands recheck whether they can run. Find and replace dialogs
 * subscribe to CloseChildren so they hear when this editor closes. Cloning copies a row's TaskDTO,
 * gives it a fresh id and runs it through the add-task dialog before OnCloneTaskComplete handles
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using TestSchedule.DTO;
using TestScheduleEditor.Interactions;
using TestScheduleEditor.Model;

namespace TestScheduleEditor.ViewModels
{
    public partial class TestScheduleViewModel : BindableBase
    {
        /// <summary>
        /// Filled once in the constructor from Common.GetTaskSettingsProperties and never
        /// reassigned.
        /// </summary>
        readonly List<PropertyInfo> _taskSettingsProperties;
        TestScheduleDTO _testScheduleDTO;
        bool _isLoaded;
        readonly IEventAggregator _eventAggregator;

        CancelEventArgs _cancelEventArgs;
        string _fileName;
        /// <summary>
        /// Task rows shown in the grid. Its CollectionChanged is hooked in the constructor to set
        /// IsDirty.
        /// </summary>
        TrulyObservableCollection<ExpandoObject> _scheduledTasksEx;
        bool _isNew;
        bool _isDirty;

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event EventHandler RequestClose = delegate { };
        /// <summary>
        /// Find/replace interactions subscribe to this in OnFindCommand and OnReplaceCommand, and
        /// raising it calls their ParentClosed.
        /// </summary>
        public event EventHandler CloseChildren = delegate { };

        public ICommand SaveCommand { get; }
        public ICommand SaveAsCommand { get; }
        public ICommand ExecuteCommand { get; }
        public ICommand ConnectCommand { get; }
        public ICommand DeleteTaskCommand { get; }
        public ICommand EditTaskCommand { get; }
        public ICommand AddTaskCommand { get; }
        public ICommand EnableAllTasksCommand { get; }
        public ICommand DisableAllTasksCommand { get; }
        public ICommand ScriptFileBrowseCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }
        public ICommand CloneTaskCommand { get; }
        public ICommand FindCommand { get; }
        public ICommand ReplaceCommand { get; }

        public InteractionRequest<Confirmation> DeleteConfirmationRequest { get; }
        public InteractionRequest<Confirmation3WayInteraction> CloseConfirmationRequest { get; }
        public InteractionRequest<Confirmation3WayInteraction> ExecuteUnsavedConfirmationRequest { get; }
        public InteractionRequest<NewTaskInteraction> AddTaskRequest { get; }
        public InteractionRequest<EditTaskInteraction> EditTaskRequest { get; }
        public InteractionRequest<INotification> WarningNotification { get; }
        public InteractionRequest<ConnectInteraction> ConnectRequest { get; }
        public InteractionRequest<FindReplaceInteraction> FindReplaceInteractionRequest { get; }

        public TestScheduleViewModel(IEventAggregator eventAggregator)
        {
            _isLoaded = false;
            _eventAggregator = eventAggregator;
            _taskSettingsProperties = Common.GetTaskSettingsProperties();
            // Starts from an empty DTO so the editor has a schedule object before any file is
            // loaded.
            _testScheduleDTO = new TestScheduleDTO();

            SaveCommand = new DelegateCommand(OnSave);
            SaveAsCommand = new DelegateCommand(OnSaveAs);
            ExecuteCommand = new DelegateCommand(OnExecute, CanExecute);
            ConnectCommand = new DelegateCommand(OnConnect);
            DeleteTaskCommand = new DelegateCommand(OnDeleteTask, CanDeleteTask);
            EditTaskCommand = new DelegateCommand(OnEditTask, CanEditTask);
            AddTaskCommand = new DelegateCommand(OnAddTask);
            EnableAllTasksCommand = new DelegateCommand(OnEnableAllTasks);
            DisableAllTasksCommand = new DelegateCommand(OnDisableAllTasks);
            FindCommand = new DelegateCommand<DataGrid>(OnFindCommand);
            ReplaceCommand = new DelegateCommand<DataGrid>(OnReplaceCommand);
            ScriptFileBrowseCommand = new DelegateCommand<ExpandoObject>(OnScriptFileBrowseCommand);
            SelectAllCommand = new DelegateCommand(OnSelectAll, CanSelectAll);
            DeselectAllCommand = new DelegateCommand(OnDeselectAll, CanDeselectAll);
            CloneTaskCommand = new DelegateCommand<ExpandoObject>(OnCloneTask, CanCloneTask);
            DeleteConfirmationRequest = new InteractionRequest<Confirmation>();
            CloseConfirmationRequest = new InteractionRequest<Confirmation3WayInteraction>();
            ExecuteUnsavedConfirmationRequest = new InteractionRequest<Confirmation3WayInteraction>();
            AddTaskRequest = new InteractionRequest<NewTaskInteraction>();
            EditTaskRequest = new InteractionRequest<EditTaskInteraction>();
            WarningNotification = new InteractionRequest<INotification>();
            ConnectRequest = new InteractionRequest<ConnectInteraction>();
            FindReplaceInteractionRequest = new InteractionRequest<FindReplaceInteraction>();

            _scheduledTasksEx = new TrulyObservableCollection<ExpandoObject>();
            // Any add, remove or reset of rows sets IsDirty, including changes made by cloning or
            // adding tasks.
            ScheduledTasksEx.CollectionChanged += (s, e) => IsDirty = true;
            SelectedItemsEx = new ObservableCollection<ExpandoObject>();
            // Delete, edit, select-all, deselect-all and clone depend on the selection, so they
            // are re-queried on every selection change. Without this their buttons would keep a
            // stale enabled state.
            SelectedItemsEx.CollectionChanged += (s, e) =>
            {
                ((DelegateCommand)DeleteTaskCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)EditTaskCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SelectAllCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)DeselectAllCommand).RaiseCanExecuteChanged();
                ((DelegateCommand<ExpandoObject>)CloneTaskCommand).RaiseCanExecuteChanged();
            };

            // The exerciser paths are looked up once, when the view model is built.
            SDKExerciserPaths = GetSDKExerciserPaths();
        }

        void OnReplaceCommand(DataGrid taskGrid)
        {
            var interaction = new FindReplaceInteraction()
            {
                Title = "Replace...",
                Mode = FindReplaceMode.Replace,
                Grid = taskGrid,
                SelectedItems = SelectedItemsEx
            };
            // A new handler is added on each call, so every find/replace dialog opened here gets
            // ParentClosed when CloseChildren is raised.
            CloseChildren += (s, e) => interaction.ParentClosed(s, e);
            FindReplaceInteractionRequest.Raise(interaction);
        }

        void OnFindCommand(DataGrid taskGrid)
        {
            var interaction = new FindReplaceInteraction()
            {
                Title = "Find...",
                Mode = FindReplaceMode.Find,
                Grid = taskGrid,
                SelectedItems = SelectedItemsEx
            };
            CloseChildren += (s, e) => interaction.ParentClosed(s, e);
            FindReplaceInteractionRequest.Raise(interaction);
        }

        void OnCloneTask(ExpandoObject task)
        {
            dynamic original = task;
            dynamic newTask = original.TaskDTO.Clone();
            // The new id is one more than the largest TaskDTO.Id among current rows. Take ids 1, 4
            // and 2: the result is 5. On an empty list DefaultIfEmpty(0) gives 0, so the id is 1.
            newTask.Id = ((IEnumerable<dynamic>)ScheduledTasksEx).Select(t => ((TaskDTO)t.TaskDTO).Id).DefaultIfEmpty(0).Max() + 1;
            // The row's Id and Name members are read through their Value. For a row with id 3 and
            // name "Boot" this gives "Copy of 3-Boot".
            newTask.Name = string.Format("Copy of {0}-{1}", original.Id.Value, original.Name.Value);
            // The copy is enabled whatever the original's enabled state was.
            newTask.IsEnabled = true;
            // The dialog receives the clone together with the schedule's current task list.
            var newTaskInteraction = new NewTaskInteraction(newTask, _testScheduleDTO.ScheduledTasks)
            {
                Title = "Add task..."
            };
            // The callback runs once the dialog is closed. OnCloneTaskComplete gets both the
            // interaction and the original row.
            AddTaskRequest.Raise(newTaskInteraction,
            interaction =>
            {
                OnCloneTaskComplete(interaction, original);
            });
        }
    }
}
