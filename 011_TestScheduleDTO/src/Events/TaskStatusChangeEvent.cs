using System;

namespace TestSchedule.DTO.Events
{
    /*
        Called when a task's status changes (e.g. goes from NotStarted to Started).
    */
    public class TaskStatusChangeEvent : EventArgs
    {
        /// <summary>
        /// Reports the task's ID together with the status it has just entered.
        /// </summary>
        public TaskStatusChangeEvent(int id, TaskStatus status)
        {
            Id = id;
            Status = status;
        }

        public int Id { get; }

        public TaskStatus Status { get; }
    }
}
