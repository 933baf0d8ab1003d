/*
 * Immutable event arguments carrying only a task Id, set at construction.
 */
using System;

namespace TestSchedule.DTO.Events
{
    public class TaskStopCommandEvent : EventArgs
    {
        public TaskStopCommandEvent(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
