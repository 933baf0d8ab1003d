/*
 * Gives the trigger settings control a single view model. It routes to one of three child view
 * models, each created on first use and kept afterwards. Setting TaskDTO calls SetTriggerType,
 * which points the matching child at the task's settings DTO. For dependency triggers it also
 * fills the child's list of selectable tasks, then publishes the child as TriggerSettings.
 * IsValidChanged from every child is forwarded through this object's own event. IsValid reports
 * only the child currently shown.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using TestSchedule.DTO;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>
	/// This facade object satisfies the multiple binding paths to the TriggerSettingsControl user control.<br/>
	/// Its the only VM given to the control and is responsible for delegating TriggerType-specific bindings
	/// to appropriate view models.
	/// </summary>
	public class TriggerSettingsFacadeViewModel : BindableBase, IValidatableViewModel
	{
		private TimeOffsetTriggerSettingsViewModel _timeOffsetTriggerSettings;
		private TimeOffsetTriggerSettingsViewModel TimeOffsetTriggerSettings
		{
			get
			{
				if (_timeOffsetTriggerSettings == null)
				{
					_timeOffsetTriggerSettings = new TimeOffsetTriggerSettingsViewModel();
					// The lambda reads this object's event when it is raised, so handlers added to
					// the facade later still receive the child's notifications.
					_timeOffsetTriggerSettings.IsValidChanged += (s, e) => IsValidChanged(s, e);
				}//if

				return _timeOffsetTriggerSettings;
			}//get
		}//TimeOffsetTriggerSettings

		private TaskCompletionTriggerSettingsViewModel _taskCompletionTriggerSettings;
		private TaskCompletionTriggerSettingsViewModel TaskCompletionTriggerSettings
		{
			get
			{
				if (_taskCompletionTriggerSettings == null)
				{
					_taskCompletionTriggerSettings = new TaskCompletionTriggerSettingsViewModel();
					_taskCompletionTriggerSettings.IsValidChanged += (s, e) => IsValidChanged(s, e);
				}//if

				return _taskCompletionTriggerSettings;
			}//get
		}//TaskCompletionTriggerSettings

		private TaskStartupTriggerSettingsViewModel _taskStartupTriggerSettings;
		private TaskStartupTriggerSettingsViewModel TaskStartupTriggerSettings
		{
			get
			{
				if (_taskStartupTriggerSettings == null)
				{
					_taskStartupTriggerSettings = new TaskStartupTriggerSettingsViewModel();
					_taskStartupTriggerSettings.IsValidChanged += (s, e) => IsValidChanged(s, e);
				}//if

				return _taskStartupTriggerSettings;
			}//get
		}//TaskStartupTriggerSettings

		private ValidatableViewModel _triggerSettings;
		public ValidatableViewModel TriggerSettings
		{
			get { return _triggerSettings; }
			private set
			{
				// Setting TriggerSettings raises the new child's IsValidChanged with this facade
				// as sender. The child's forwarding lambda passes it on to the facade's event, so
				// listeners check validity again after a switch.
				SetProperty(ref _triggerSettings, value);
				_triggerSettings.OnIsValidChanged(this, EventArgs.Empty);
			}//set	
		}//TriggerSettings

		private TaskDTO _taskDTO;
		public TaskDTO TaskDTO
		{
			get { return _taskDTO; }
			set
			{
				SetProperty(ref _taskDTO, value);
				// A null task throws NullReferenceException here, because its TriggerType is read
				// without a check.
				SetTriggerType(_taskDTO.TriggerType, false);
			}//set
		}//TaskDTO

		private IEnumerable<TaskDTO> _scheduledTasks;
		public IEnumerable<TaskDTO> ScheduledTasks
		{
			get { return _scheduledTasks; }
			set { SetProperty(ref _scheduledTasks, value);  }
		}//ScheduledTasks

		public TriggerSettingsFacadeViewModel(TaskDTO task, IEnumerable<TaskDTO> scheduledTasks)
		{
			// ScheduledTasks must be assigned before TaskDTO, because setting TaskDTO passes
			// _scheduledTasks to SetScheduledTasks, which enumerates it.
			ScheduledTasks = scheduledTasks;
			TaskDTO = task;
		}//ctor

		/// <summary>
		/// Starting with an empty handler lets the event be raised with no subscribers without a
		/// null check.
		/// </summary>
		public event Action<object, EventArgs> IsValidChanged = (s, e) => { };

		public void SetTriggerType(TriggerType triggerType, bool newDTO = false)
		{
			// A trigger type not listed here leaves TriggerSettings and the task's settings
			// unchanged.
			switch (triggerType)
			{
				case TriggerType.TimeOffset:
					// When newDTO is true the task's settings are replaced with a fresh default
					// DTO and the old values are lost. When it is false the existing settings are
					// kept, and the cast on the next line must succeed.
					if (newDTO)
						_taskDTO.TriggerSettings = new TimeOffsetTriggerSettingsDTO();
					TimeOffsetTriggerSettings.Settings = (TimeOffsetTriggerSettingsDTO)_taskDTO.TriggerSettings;
					TriggerSettings = TimeOffsetTriggerSettings;
					break;

				case TriggerType.TaskCompletion:
					if (newDTO)
						_taskDTO.TriggerSettings = new TaskCompletionTriggerSettingsDTO();
					TaskCompletionTriggerSettings.Settings = (TaskCompletionTriggerSettingsDTO)_taskDTO.TriggerSettings;
					// Fills the selectable list with scheduled tasks other than this task and
					// those whose dependency chain already leads back to it.
					TaskCompletionTriggerSettings.SetScheduledTasks(_taskDTO.Id, _scheduledTasks);
					TriggerSettings = TaskCompletionTriggerSettings;
					break;

				case TriggerType.TaskStartup:
					if (newDTO)
						_taskDTO.TriggerSettings = new TaskStartupTriggerSettingsDTO();
					TaskStartupTriggerSettings.Settings = (TaskStartupTriggerSettingsDTO)_taskDTO.TriggerSettings;
					TaskStartupTriggerSettings.SetScheduledTasks(_taskDTO.Id, _scheduledTasks);
					TriggerSettings = TaskStartupTriggerSettings;
					break;
			}//switch
		}//SetTriggerType

		public bool IsValid(out string reason)
		{
			// Rules of the children not currently shown are not checked.
			return TriggerSettings.IsValid(out reason);
		}//IsValid
	}//TriggerSettingsFacadeViewModel
}//TestScheduleEditor.ViewModels
