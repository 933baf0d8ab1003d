/*
 * Holds the IDs of tasks to wait for, a wait mode and a success-only flag, and turns them into a
 * completion trigger for a given task. WaitMode.All selects the all-tasks trigger, and every other
 * mode selects the any-task trigger.
 */
using System.Collections.Generic;
using TestSchedule.DTO;
using TestScheduler.Interfaces;
using TestScheduler.Triggers;

namespace TestScheduler.Conditions
{
    public class TaskCompletionCondition
    {
        public bool SuccessfulOnly { get; }
        public List<int> TaskAwaitQueue { get; }
        public WaitMode TaskAwaitMode { get; }

        public TaskCompletionCondition(IEnumerable<int> taskAwaitQueue, WaitMode taskAwaitMode, bool successfulOnly = true)
        {
            SuccessfulOnly = successfulOnly;
            // Copies the sequence, so later changes to the caller's collection do not reach this
            // condition.
            TaskAwaitQueue = new List<int>(taskAwaitQueue);
            TaskAwaitMode = taskAwaitMode;
        }

        public IOnTaskCompletionTrigger GetTriggerFor(ITask task)
        {
            if (TaskAwaitMode == WaitMode.All)
            {
                return new OnAllTaskCompletionTrigger(task, TaskAwaitQueue, SuccessfulOnly);
            }
            return new OnAnyTaskCompletionTrigger(task, TaskAwaitQueue, SuccessfulOnly);
        }
    }
}
