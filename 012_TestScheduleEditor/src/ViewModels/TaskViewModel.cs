/*
 * Backs the dialog that creates or edits one scheduled task. Id, name, enabled state and type are
 * edited directly on a TaskDTO, while task settings and trigger settings are handled by two
 * facades that share that same DTO. Assigning Notification with a new-task or edit-task
 * interaction swaps in that interaction's DTO and scheduled-task list, passes both to the facades
 * and refreshes all bindings. Save, cancel and delete record the outcome on the interaction and
 * then call FinishInteraction. Save is enabled only when this view model and both current settings
 * view models are valid.
 */
using Prism.Commands;
using ModuleComponents.Helpers;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TestSchedule.DTO;
using TestScheduleEditor.Interactions;

namespace TestScheduleEditor.ViewModels
{
    public class TaskViewModel : ValidatableViewModel, IInteractionRequestAware
    {
        #region Fields

        /// <summary>
        /// Notification returns the new-task interaction whenever one has been set, and otherwise
        /// the edit interaction.
        /// </summary>
        private NewTaskInteraction _newTaskInteraction;
        private EditTaskInteraction _editTaskInteraction;

        private TaskDTO _taskDTO;
        private IEnumerable<TaskDTO> _scheduledTasks;

        private readonly TriggerSettingsFacadeViewModel _triggerSettingsFacade;
        private readonly TaskSettingsFacadeViewModel _settingsFacade;

        #endregion Fields

        #region Properties

        #region Commands

        public ICommand DeleteTaskCommand { get; }
        public ICommand SaveTaskCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion Commands

        /// <summary>
        /// Set by edits to Id, Name and IsEnabled. Changing the task type or the trigger type does
        /// not set it.
        /// </summary>
        public bool IsDirty { get; private set; }

        public int Id
        {
            get { return _taskDTO.Id; }
            set
            {
                if (value == _taskDTO.Id)
                {
                    return;
                }
                _taskDTO.Id = value;
                OnPropertyChanged(() => Id);
                IsDirty = true;
            }
        }

        public string Name
        {
            get { return _taskDTO.Name; }
            set
            {
                if (value == _taskDTO.Name)
                {
                    return;
                }
                _taskDTO.Name = value;
                OnPropertyChanged(() => Name);
                IsDirty = true;
            }
        }

        public bool IsEnabled
        {
            get { return _taskDTO.IsEnabled; }
            set
            {
                if (value == _taskDTO.IsEnabled)
                {
                    return;
                }
                _taskDTO.IsEnabled = value;
                OnPropertyChanged(() => IsEnabled);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Display text for each selectable task type. A new dictionary is built on every read.
        /// </summary>
        public static Dictionary<TaskType, string> TaskTypes => new Dictionary<TaskType, string>()
        {
            { TaskType.SDKExerciserTask, "SDK Exerciser load script" },
            { TaskType.RestartGarvovexSenseServices, "Restart Qlik Sense services" }
        };

        public TaskType TaskType
        {
            get { return _taskDTO.Type; }
            set
            {
                if (value == _taskDTO.Type)
                {
                    return;
                }
                _taskDTO.Type = value;
                // Switching type replaces the task's settings DTO with an empty one, so settings
                // entered for the previous type are discarded.
                _settingsFacade.SetTaskType(_taskDTO.Type, newDTO: true);
                OnPropertyChanged(() => TaskType);
                // TaskSettings is computed from the facade, so its change has to be announced by
                // hand after the switch.
                OnPropertyChanged(() => TaskSettings);
            }
        }

        public Dictionary<TriggerType, string> TriggerTypes => new Dictionary<TriggerType, string>()
        {
            { TriggerType.TimeOffset, "Time offset" },
            { TriggerType.TaskStartup, "On task startup" },
            { TriggerType.TaskCompletion, "On task completion" }
        };

        public TriggerType TriggerType
        {
            get { return _taskDTO.TriggerType; }
            set
            {
                if (value == _taskDTO.TriggerType)
                {
                    return;
                }
                _taskDTO.TriggerType = value;
                // As with the task type, the trigger settings DTO is replaced, and TriggerSettings
                // is announced afterwards.
                _triggerSettingsFacade.SetTriggerType(_taskDTO.TriggerType, newDTO: true);
                OnPropertyChanged(() => TriggerType);
                OnPropertyChanged(() => TriggerSettings);
            }
        }
        public ValidatableViewModel TriggerSettings => _triggerSettingsFacade.TriggerSettings;

        public ValidatableViewModel TaskSettings => _settingsFacade.TaskSettings;

        #endregion Properties

        #region Constructors

        public TaskViewModel()
        {
            DeleteTaskCommand = new DelegateCommand(OnDelete, CanDelete);
            SaveTaskCommand = new DelegateCommand(OnSave, CanSave);
            CancelCommand = new DelegateCommand(OnCancel);

            // The default DTO gives both facades something to bind to until Notification supplies
            // the real task.
            _taskDTO = TaskDTO.DefaultTask();

            // Both facades receive the same DTO instance. Their validity changes, and this view
            // model's own, all make the save command check CanSave again.
            _settingsFacade = new TaskSettingsFacadeViewModel(_taskDTO);
            _settingsFacade.IsValidChanged += RevalidateCanSave;
            _triggerSettingsFacade = new TriggerSettingsFacadeViewModel(_taskDTO, Enumerable.Empty<TaskDTO>());
            _triggerSettingsFacade.IsValidChanged += RevalidateCanSave;

            AddRule("Name", new ValidationRule("Name", () =>
            {
                return !string.IsNullOrEmpty(Name);
            },
            "Name is required"));

            IsValidChanged += RevalidateCanSave;
        }

        private void RevalidateCanSave(object sender, EventArgs args)
        {
            ((DelegateCommand)SaveTaskCommand).RaiseCanExecuteChanged();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// When the interaction is a confirmation, it is marked unconfirmed before closing, which
        /// distinguishes cancel from save.
        /// </summary>
        private void OnCancel()
        {
            if (Notification is IConfirmation notification)
            {
                notification.Confirmed = false;
            }
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Checks this view model's rules first, then the task settings, then the trigger settings.
        /// The &amp;&amp; operator stops at the first failure, and the reason text is discarded.
        /// </summary>
        private bool CanSave()
        {
            string reason;
            return IsValid(out reason) && TaskSettings.IsValid(out reason) && TriggerSettings.IsValid(out reason);
        }

        private void OnSave()
        {
            if (Notification is IConfirmation notification)
            {
                notification.Confirmed = true;
            }
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Disabled while IsNew is true, that is, while a new task is being created.
        /// </summary>
        private bool CanDelete()
        {
            return !IsNew;
        }

        /// <summary>
        /// Only an edit interaction can carry a delete request; it is flagged both for deletion and
        /// as confirmed. With any other interaction, the dialog just closes.
        /// </summary>
        private void OnDelete()
        {
            if (Notification is EditTaskInteraction twpDTO)
            {
                twpDTO.DeleteTask = true;
                twpDTO.Confirmed = true;
            }
            FinishInteraction?.Invoke();
        }

        #region Editor.IInteractionRequestAware implementation

        public INotification Notification
        {
            get
            {
                return _newTaskInteraction ?? (INotification)_editTaskInteraction;
            }
            set
            {
                // The working DTO becomes the interaction's own task, so edits go straight into
                // the object the interaction carries. The trigger facade receives the scheduled
                // tasks before the DTO.
                if (value is NewTaskInteraction)
                {
                    _newTaskInteraction = (NewTaskInteraction)value;
                    IsNew = true;
                    // The interaction can then end this dialog through OnParentClosed.
                    _newTaskInteraction.ParentClosed = OnParentClosed;
                    _taskDTO = _newTaskInteraction.NewTask;
                    _scheduledTasks = _newTaskInteraction.ScheduledTasks;

                    _settingsFacade.TaskDTO = _taskDTO;
                    _triggerSettingsFacade.ScheduledTasks = _scheduledTasks;
                    _triggerSettingsFacade.TaskDTO = _taskDTO;
                    // An empty name refreshes every binding, since all properties now read from a
                    // different DTO.
                    OnPropertyChanged(String.Empty);
                }
                else
                {
                    // Any other kind of notification is ignored and leaves the current state
                    // unchanged.
                    if (value is EditTaskInteraction)
                    {
                        _editTaskInteraction = (EditTaskInteraction)value;
                        IsNew = false;
                        _editTaskInteraction.ParentClosed = OnParentClosed;
                        _taskDTO = _editTaskInteraction.EditTask;
                        _scheduledTasks = _editTaskInteraction.ScheduledTasks;

                        _settingsFacade.TaskDTO = _taskDTO;
                        _triggerSettingsFacade.ScheduledTasks = _scheduledTasks;
                        _triggerSettingsFacade.TaskDTO = _taskDTO;
                        OnPropertyChanged(String.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Closes without touching Confirmed, so whatever result the interaction already holds is
        /// kept.
        /// </summary>
        private void OnParentClosed(object sender, EventArgs eventArgs)
        {
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Invoked by every close path, but only if it has been assigned.
        /// </summary>
        public Action FinishInteraction { get; set; }

        #endregion Editor.IInteractionRequestAware implementation

        /// <summary>
        /// Controls whether delete is offered. It is set from the kind of interaction assigned to
        /// Notification.
        /// </summary>
        public bool IsNew { get; set; }

        #endregion Methods
    }
}
