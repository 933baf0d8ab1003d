using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;
using TestSchedule.DTO;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Provides an interaction that's used to configure a new task
    /// </summary>
    public class NewTaskInteraction : Confirmation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewTaskInteraction"/> class.
        /// </summary>
        /// <param name="newTask">The new task.</param>
        /// <param name="scheduledTasks">The scheduled tasks.</param>
        public NewTaskInteraction(TaskDTO newTask, IEnumerable<TaskDTO> scheduledTasks)
        {
            // The task reference is kept as given, so the dialog edits the same TaskDTO instance
            // the caller passed in.
            this.NewTask = newTask;
            // The sequence is stored without copying; if it is a lazy query, each enumeration runs
            // it again.
            this.ScheduledTasks = scheduledTasks;
        }
        /// <summary>
        /// The new task
        /// </summary>
        /// <value>The new task.</value>
        public TaskDTO NewTask { get; private set; }

        /// <summary>
        /// The collection of currently scheduled tasks
        /// </summary>
        /// <value>The scheduled tasks.</value>
        public IEnumerable<TaskDTO> ScheduledTasks { get; private set; }

        /// <summary>
        /// Gets or sets the parent closed.
        /// </summary>
        /// <value>The parent closed.</value>
        public TestScheduleViewModel.OnParentClosed ParentClosed { get; set; } = (a, b) => { };

    }
}
