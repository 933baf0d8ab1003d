using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TestSchedule.DTO;
using TestScheduleEditor.Model;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>
	/// Helper object to capture binding for task startup trigger settings.
	/// </summary>
	public class TaskStartupTriggerSettingsViewModel : ValidatableViewModel
	{
		private TaskStartupTriggerSettingsDTO _settings;
		private Dictionary<WaitMode, string> _waitModes;
		private TrulyObservableCollection<TaskDependency> _taskDependencies;

		public TaskStartupTriggerSettingsDTO Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
				// A null property name tells WPF to refresh every binding, so swapping the DTO
				// updates all fields at once; per the base class remarks it skips rule checks.
				OnPropertyChanged((string)null);
			}//set
		}//Settings

		public ICommand SelectAllTasksCommand { get; private set; }

		public ICommand UnselectAllTasksCommand { get; private set; }

		public TaskStartupTriggerSettingsViewModel()
		{
			_settings = new TaskStartupTriggerSettingsDTO();

			SelectAllTasksCommand = new DelegateCommand(OnSelectAllTasks);
			UnselectAllTasksCommand = new DelegateCommand(OnUnselectAllTasks);
			TaskDependencies = new TrulyObservableCollection<TaskDependency>();
			// Hooked before any task is added so each added TaskDependency gets a PropertyChanged
			// handler and selection changes reach the DTO.
			TaskDependencies.CollectionChanged += OnTaskDependenciesChanged;
			// Validation passes only when at least one listed dependency is selected; with an
			// empty list it always fails.
			AddRule(nameof(TaskDependencies), new ValidationRule(nameof(TaskDependencies),
				() => TaskDependencies.Count(d => d.IsSelected) > 0, "At least one task must be selected"));
		}//ctor

		protected virtual void OnTaskDependenciesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
				{
					var inpc = item as INotifyPropertyChanged;
					if (inpc != null)
						inpc.PropertyChanged += OnTaskPropertyChanged;
				}
			}//if

			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
				{
					var inpc = item as INotifyPropertyChanged;
					if (inpc != null)
						inpc.PropertyChanged -= OnTaskPropertyChanged;
				}
			}
		}//OnTaskDependenciesChanged

		/// <summary>
		/// Only IsSelected changes matter; each one syncs the DTO and re-raises TaskDependencies so
		/// WPF asks IDataErrorInfo again and the "at least one" rule is re-checked.
		/// </summary>
		protected virtual void OnTaskPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(TaskDependency.IsSelected))
				return;

			var dependency = sender as TaskDependency;
			if (dependency != null)
			{
				UpdateDTODependency(dependency);
			}//if

			OnPropertyChanged(nameof(TaskDependencies));
		}//OnTaskPropertyChanged

		/// <summary>
		/// Keeps Settings.Tasks in step with the checkboxes: selecting adds one DependencyDTO only
		/// if the Id is absent, and deselecting removes every entry with that Id, so duplicates
		/// never build up.
		/// </summary>
		protected virtual void UpdateDTODependency(TaskDependency dependency)
		{
			// Selected in UI but not in DTO
			if (dependency.IsSelected && !Settings.Tasks.Exists(d => d.Id == dependency.Id))
			{
				Settings.Tasks.Add(new DependencyDTO() { Id = dependency.Id });
			}//if

			// Not selected in UI but it is in the DTO
			if (!dependency.IsSelected && Settings.Tasks.Exists(d => d.Id == dependency.Id))
			{
				Settings.Tasks.RemoveAll(d => d.Id == dependency.Id);
			}//if
		}//UpdateDTODependency

		/// <summary>Un-check all tasks</summary>
		protected virtual void OnUnselectAllTasks()
		{
			// Setting only items that differ avoids raising change events and DTO updates for rows
			// already in the target state.
			foreach (var item in TaskDependencies)
			{
				if (item.IsSelected)
					item.IsSelected = false;
			}
		}//OnUnselectAllTasks

		/// <summary>Select all tasks</summary>
		protected virtual void OnSelectAllTasks()
		{
			foreach (var item in TaskDependencies)
			{
				if (!item.IsSelected)
					item.IsSelected = true;
			}//foreach
		}//OnSelectAllTasks

		/// <summary>Did anything change?</summary>
		public bool IsDirty { get; protected set; }

		/// <summary>List of options for combo to display</summary>
		public Dictionary<WaitMode, string> WaitModes => _waitModes ?? (_waitModes = new Dictionary<WaitMode, string>
		{
			{ WaitMode.All, "All" }, { WaitMode.Any, "Any" },
		});

		/// <summary>Wait for all or any of the preceding tasks?</summary>
		public WaitMode WaitMode
		{
			get { return _settings.WaitMode; }
			set
			{
				if (value != _settings.WaitMode)
				{
					_settings.WaitMode = value;
					OnPropertyChanged(() => WaitMode);
					IsDirty = true;
				}//if
			}//set
		}//WaitMode

		/// <summary>List of tasks that can be selected as a requirement to start</summary>
		/// <remarks>This is initialized to the tasks that have finished based on the start-time so far in the execution</remarks>
		public TrulyObservableCollection<TaskDependency> TaskDependencies
		{
			get { return _taskDependencies; }
			private set { SetProperty(ref _taskDependencies, value); }
		}//TaskDependencies

		/// <summary>Point in the schedule to start</summary>
		public int Hours
		{
			// Writes go straight into the shared TimeOffset object inside the settings DTO, so the
			// task's DTO changes immediately, without any save step.
			get { return _settings.TimeOffset.Hours; }
			set
			{
				if (value != _settings.TimeOffset.Hours)
				{
					_settings.TimeOffset.Hours = value;
					OnPropertyChanged(() => Hours);
					IsDirty = true;
				}//if
			}//set
		}//Hours

		/// <summary>Point in the schedule to start</summary>
		public int Minutes
		{
			get { return _settings.TimeOffset.Minutes; }
			set
			{
				if (value != _settings.TimeOffset.Minutes)
				{
					_settings.TimeOffset.Minutes = value;
					OnPropertyChanged(() => Minutes);
					IsDirty = true;
				}//if
			}//set
		}//Minutes

		/// <summary>Point in the schedule to start</summary>
		public int Seconds
		{
			get { return _settings.TimeOffset.Seconds; }
			set
			{
				if (value != _settings.TimeOffset.Seconds)
				{
					_settings.TimeOffset.Seconds = value;
					OnPropertyChanged(() => Seconds);
					IsDirty = true;
				}//if
			}//set
		}//Seconds

		/// <summary>Set the list of prereq tasks so far that the user can select from</summary>
		/// <param name="taskId">excludes specified task to avoid a circular dependency</param>
		/// <param name="scheduledTasks">list of tasks that can be selected, excluding this trigger's task to avoid circular dependencies</param>
		public void  SetScheduledTasks(int taskId, IEnumerable<TaskDTO> scheduledTasks)
		{
			// Materialised once because the query below walks the list again for every candidate
			// task.
			var enumerated = scheduledTasks.ToList();
			// A task is offered only if it is not this task and this task is not among its
			// ancestors, which blocks loops. Example: if 3 waits on 2 and 2 waits on 5, editing
			// task 5 hides 2 and 3 as well as 5.
			var tasks = (from t in enumerated
						 where t.Id != taskId && !GetTaskAncestors(t.Id, enumerated).Contains(taskId)
						 select new TaskDependency()
						 {
							 Id = t.Id,
							 Name = t.Name,
							 IsSelected = _settings.Tasks.Exists(item => item.Id == t.Id)
						 });
			// The list is rebuilt each time; clearing removes old rows, and their handlers are
			// dropped through OldItems when the collection reports them.
			TaskDependencies.Clear();
			foreach (var task in tasks)
			{
				TaskDependencies.Add(task);
			}//foreach
		}//SetScheduledTasks

		/// <summary>
		/// Recursively gathers every task Id the given task waits on, directly or indirectly. An
		/// unknown Id, a time-offset task or settings of another type give an empty result. It has
		/// no visited set, so a loop already present in the data would recurse without end.
		/// </summary>
		private static IEnumerable<int> GetTaskAncestors(int taskId, IEnumerable<TaskDTO> scheduledTasks)
		{
			var ancestors = new List<int>();

			// Ugh: Really helps to have an entity framework
			var list = scheduledTasks as IList<TaskDTO> ?? scheduledTasks.ToList();
			var task = list.FirstOrDefault(t => t.Id == taskId);
			if (task == null)
				return ancestors;

			// Only StartupTriggerType has a list of tasks
			if (task.TriggerType == TriggerType.TimeOffset)
				return ancestors;

			// Lets not be constantly re-checking this
			var settings = task.TriggerSettings as TaskStartupTriggerSettingsDTO;
			if (settings == null)
				return ancestors;

			// Add direct child IDs
			ancestors.AddRange(settings.Tasks.Select(t => t.Id));

			// get the children ancestors and add those too
			foreach (var dependency in settings.Tasks)
			{
				// The list is passed down so each level reuses it and does not copy it again.
				ancestors.AddRange(GetTaskAncestors(dependency.Id, list));
			}//foreach

			// Distinct removes Ids reached by more than one path, e.g. a diamond where 1 and 2
			// both wait on 4.
			return ancestors.Distinct();
		}//GetTaskAncestors
	}//TaskStartupTriggerSettingsViewModel

}//TestScheduleEditor.ViewModels
