using Prism.Mvvm;
using System;
using TestSchedule.DTO;

namespace TestScheduleEditor.Model
{
    /// <summary>Helper object used on the Input tab for startup ask depnedencies</summary>
    public partial class TaskDependency : BindableBase
    {
        #region Members

        /// <summary>Whether or not the scheduler waits for the task to complete before starting the task with this dependency</summary>
        public bool WaitForCompletion { get; set; }

	    private bool _isSelected;
	    /// <summary>Whether or not this task has been selected with the current trigger for completion</summary>
	    public bool IsSelected { get { return _isSelected; }
		    set
			{
				// LockSelected is raised on every assignment, even when the value did not change.
				SetProperty(ref _isSelected, value);

				if (LockSelected != null)
				{
					LockSelected(this, EventArgs.Empty);
				}//if
			}//set
		}//IsSelected

		public event EventHandler LockSelected;

		bool _isLockSelected;
		public bool IsLockSelected { get { return _isLockSelected; } set { SetProperty(ref _isLockSelected, value); } }

		#endregion
	}//TaskDependency
}//TestScheduleEditor.Model
