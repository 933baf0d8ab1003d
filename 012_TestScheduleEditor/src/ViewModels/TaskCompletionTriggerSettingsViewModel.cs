using System.Linq.Expressions;
using TestSchedule.DTO;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>
	/// Helper object to capture binding to the task completion trigger settings.<br/>
	/// This object sits in between the TaskStartupTriggerInput and TaskStartupTriggerSettingsDTO.
	/// </summary>
	public class TaskCompletionTriggerSettingsViewModel : TaskStartupTriggerSettingsViewModel
	{
		/// <summary>
		/// Valid only while Settings holds a TaskCompletionTriggerSettingsDTO; the constructor sets
		/// one, and a setter assigning another DTO type makes this cast throw.
		/// </summary>
		private TaskCompletionTriggerSettingsDTO TaskCompletionSettings => (TaskCompletionTriggerSettingsDTO)Settings;

		public TaskCompletionTriggerSettingsViewModel()
		{
			Settings = new TaskCompletionTriggerSettingsDTO();
		}//ctor

		/// <summary>Does the task need to complete successfully for the trigger to be triggered?</summary>
		public bool IsOnSuccessfulOnly
		{
			get { return TaskCompletionSettings.OnSuccessOnly; }
			set
			{
				// Equal values are ignored, so re-binding the same value neither raises
				// PropertyChanged nor marks the object dirty.
				if (value != TaskCompletionSettings.OnSuccessOnly)
				{
					((TaskCompletionTriggerSettingsDTO)Settings).OnSuccessOnly = value;
					OnPropertyChanged(() => IsOnSuccessfulOnly);
					IsDirty = true;
				}//if
			}//set
		}//IsOnSuccessfulOnly
	}//TaskCompletionTriggerSettingsViewModel
}//TestScheduleEditor.ViewModels
