using TestSchedule.DTO;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>
	/// Helper object to capture binding to the time offset trigger settings.<br/>
	/// This object sits in between the TimeOffsetTriggerInput and TimeOffsetTriggerSettingsDTO.
	/// </summary>
	public class TimeOffsetTriggerSettingsViewModel : ValidatableViewModel
	{
		private TimeOffsetTriggerSettingsDTO _settings;

		public TimeOffsetTriggerSettingsDTO Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
				OnPropertyChanged((string)null);
			}//set
		}//Settings

		public TimeOffsetTriggerSettingsViewModel()
		{
			Settings = new TimeOffsetTriggerSettingsDTO();
		}//ctor

		/// <summary>Did any of the values change?</summary>
		public bool IsDirty { get; private set; }

		/// <summary>Point in the schedule to start</summary>
		public int Hours
		{
			get { return _settings.Hours; }
			set
			{
				if (value != _settings.Hours)
				{
					_settings.Hours = value;
					OnPropertyChanged(() => Hours);
					IsDirty = true;
				}//if
			}//set
		}//Hours

		/// <summary>Point in the schedule to start</summary>
		public int Minutes
		{
			get { return _settings.Minutes; }
			set
			{
				if (value != _settings.Minutes)
				{
					_settings.Minutes = value;
					OnPropertyChanged(() => Minutes);
					IsDirty = true;
				}//if
			}//set
		}//Minutes

		/// <summary>Point in the schedule to start</summary>
		public int Seconds
		{
			get { return _settings.Seconds; }
			set
			{
				if (value != _settings.Seconds)
				{
					_settings.Seconds = value;
					OnPropertyChanged(() => Seconds);
					IsDirty = true;
				}//if
			}//set
		}//Seconds
	}//TimeOffsetTriggerSettingsViewModel
}//TestScheduleEditor.ViewModels
