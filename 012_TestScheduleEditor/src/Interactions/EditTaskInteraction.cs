using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;
using TestSchedule.DTO;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Provides an interaction that's used to make modifications to a TaskDTO instance.
    /// </summary>

    public class EditTaskInteraction : Confirmation
    {

        /// <summary>
        /// The edited task
        /// </summary>
        /// <value>The edit task.</value>
        public TaskDTO EditTask { get; private set; }

        /// <summary>
        /// The collection of currently scheduled tasks
        /// </summary>
        /// <value>The scheduled tasks.</value>
        public IEnumerable<TaskDTO> ScheduledTasks { get; private set; }

        /// <summary>
        /// Flag indicating that the task should be removed from the schedule.
        /// </summary>
        /// <value><c>true</c> if [delete task]; otherwise, <c>false</c>.</value>
        public bool DeleteTask { get; set; } = false;

        /// <summary>
        /// Gets or sets the parent closed.
        /// </summary>
        /// <value>The parent closed.</value>
        public TestScheduleViewModel.OnParentClosed ParentClosed { get; set; } = (a, b) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="EditTaskInteraction" /> class.
        /// </summary>
        /// <param name="editTask">The edit task.</param>
        /// <param name="scheduledTasks">The scheduled tasks.</param>
        public EditTaskInteraction(TaskDTO editTask, IEnumerable<TaskDTO> scheduledTasks)
        {
            // The task reference is kept as given, so dialog changes land on the caller's TaskDTO;
            // DeleteTask stays false unless the dialog sets it.
            this.EditTask = editTask;
            // The scheduled tasks are stored as given, with no copy and no null check.
            this.ScheduledTasks = scheduledTasks;
        }
    }
}
