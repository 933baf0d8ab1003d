/*
 * Holds the IDs of tasks whose start is awaited, plus a wait mode, and builds a start trigger for
 * a given task. WaitMode.All yields the all-started trigger, and any other mode yields the
 * any-started trigger.
 */
using System.Collections.Generic;
using TestSchedule.DTO;
using TestScheduler.Interfaces;
using TestScheduler.Triggers;

namespace TestScheduler.Conditions
{
    public class TaskStartCondition
    {
        public List<int> TaskAwaitQueue { get; }
        public WaitMode TaskAwaitMode { get; }

        public TaskStartCondition(IEnumerable<int> taskAwaitQueue, WaitMode taskAwaitMode)
        {
            TaskAwaitQueue = new List<int>(taskAwaitQueue);
            TaskAwaitMode = taskAwaitMode;
        }

        public IOnTaskStartedTrigger GetTriggerFor(ITask task)
        {
            if (TaskAwaitMode == WaitMode.All)
            {
                return new OnAllTaskStartedTrigger(task, TaskAwaitQueue);
            }
            return new OnAnyTaskStartedTrigger(task, TaskAwaitQueue);
        }
    }
}
