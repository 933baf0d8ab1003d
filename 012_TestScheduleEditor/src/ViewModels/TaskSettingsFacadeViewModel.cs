/*
 * Holds one task's DTO and exposes, through TaskSettings, the settings view model that matches the
 * task's type. Setting TaskDTO, including from the constructor, calls SetTaskType. That method
 * hands the DTO's Settings object to a lazily created child view model of the matching kind and
 * makes it current; each child is created once and then reused across type switches. Validity
 * events from either child are forwarded through IsValidChanged, and IsValid defers to whichever
 * child is current.
 */
using System;
using Prism.Mvvm;
using TestSchedule.DTO;
using TestSchedule.DTO.TaskSettings;

namespace TestScheduleEditor.ViewModels
{
    public class TaskSettingsFacadeViewModel : BindableBase, IValidatableViewModel
    {
        #region Fields

        private SDKExerciserTaskSettingsViewModel _sdkExerciserTaskSettings;
        private RestartQSSTaskSettingsViewModel _restartQSSTaskSettings;
        private ValidatableViewModel _taskSettings;
        private TaskDTO _taskDTO;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Created on first use and kept afterwards. Because creation happens once, the handler
        /// that forwards the child's validity changes to this facade's listeners is also attached
        /// only once.
        /// </summary>
        private SDKExerciserTaskSettingsViewModel SDKExerciserTaskSettings
        {
            get
            {
                if (_sdkExerciserTaskSettings != null)
                {
                    return _sdkExerciserTaskSettings;
                }

                _sdkExerciserTaskSettings = new SDKExerciserTaskSettingsViewModel();

                _sdkExerciserTaskSettings.IsValidChanged += (s, e) =>
                {
                    IsValidChanged(s, e);
                };

                return _sdkExerciserTaskSettings;
            }
        }

        /// <summary>
        /// Uses the same lazy creation and event forwarding as the SDK exerciser child.
        /// </summary>
        private RestartQSSTaskSettingsViewModel RestartQSSTaskSettings
        {
            get
            {
                if (_restartQSSTaskSettings != null)
                {
                    return _restartQSSTaskSettings;
                }

                _restartQSSTaskSettings = new RestartQSSTaskSettingsViewModel();

                _restartQSSTaskSettings.IsValidChanged += (s, e) =>
                {
                    IsValidChanged(s, e);
                };

                return _restartQSSTaskSettings;
            }
        }

        /// <summary>
        /// Stays null until SetTaskType handles one of its known types.
        /// </summary>
        public ValidatableViewModel TaskSettings
        {
            get { return _taskSettings; }
            private set
            {
                SetProperty(ref _taskSettings, value);
                // Calls the new child's OnIsValidChanged right after the switch so that its
                // validity is announced again.
                _taskSettings.OnIsValidChanged(this, EventArgs.Empty);
            }
        }


        public TaskDTO TaskDTO
        {
            get
            {
                return _taskDTO;
            }
            set
            {
                SetProperty(ref _taskDTO, value);
                // Every new DTO is routed through SetTaskType without newDTO, so the DTO's
                // existing Settings object is reused.
                SetTaskType(_taskDTO.Type);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty delegate so the forwarding handlers can invoke it without a null
        /// check.
        /// </summary>
        public event Action<object, EventArgs> IsValidChanged = delegate { };


        public TaskSettingsFacadeViewModel(TaskDTO task)
        {
            TaskDTO = task;
        }

        #endregion Constructors

        #region Methods



        /// <summary>
        /// With newDTO set, an empty settings DTO of the right kind first replaces the task's
        /// Settings, so the cast that follows succeeds. Without newDTO, the existing Settings must
        /// already be of the type matching type, or the cast throws. Any other type leaves
        /// TaskSettings unchanged.
        /// </summary>
        public void SetTaskType(TaskType type, bool newDTO = false)
        {
            switch (type)
            {
                case TaskType.SDKExerciserTask:
                    if (newDTO)
                    {
                        _taskDTO.Settings = new SDKExerciserTaskSettingsDTO();
                    }
                    SDKExerciserTaskSettings.Settings = (SDKExerciserTaskSettingsDTO)_taskDTO.Settings;
                    TaskSettings = SDKExerciserTaskSettings;
                    break;
                case TaskType.RestartGarvovexSenseServices:
                    if (newDTO)
                    {
                        _taskDTO.Settings = new RestartQSSTaskSettingsDTO();
                    }
                    RestartQSSTaskSettings.Settings = (RestartQSSTaskSettingsDTO)_taskDTO.Settings;
                    TaskSettings = RestartQSSTaskSettings;
                    break;
            }
        }

        /// <summary>
        /// Returns the current child's validity and its reason.
        /// </summary>
        public bool IsValid(out string reason)
        {
            return TaskSettings.IsValid(out reason);
        }

        #endregion Methods
    }
}
