/*
 * Builds a predicate that selects disabled items whose task appears in a dependency trigger's task
 * list.
 */
using System;
using Prism.Mvvm;
using TestSchedule.DTO;

namespace TestScheduleEditor.ViewModels {
	public partial class TestScheduleViewModel : BindableBase {
		private static Func<dynamic, bool> CanRunTasksWithFailedDependencies_Canceled(TaskStartupTriggerSettingsDTO dependencyTrigger) {
			// Items are matched by Id; an enabled item short-circuits to false before the
			// trigger's task list is searched.
			return t => !t.IsEnabled.Value && dependencyTrigger.Tasks.Exists(d => d.Id == t.Value.Id);
		}
	}
}
