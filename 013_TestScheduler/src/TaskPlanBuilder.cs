/*
 * Collects tasks and the conditions that start them, then assembles a TaskPlan from them. Each
 * AddTask overload asks the condition for a trigger bound to the task and subscribes that trigger
 * to the matching EventAggregator event on a background thread. The task, its trigger and the
 * subscription token are then stored under the task's TaskId. Offsets after a completion or start
 * condition are made with an extra OffsetTask whose id is the negated TaskId. Time offsets from
 * TimeCondition tasks are gathered and given to the TimeEventEmitter in BuildTestPlan.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using TestSchedule.DTO;
using TestScheduler.Conditions;
using TestScheduler.Events;
using TestScheduler.Interfaces;
using TestScheduler.Tasks;

namespace TestScheduler
{
    public class TaskPlanBuilder
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// These dictionaries are keyed by TaskId. Dictionary.Add throws ArgumentException for a
        /// repeated id, so each id may be added only once.
        /// </summary>
        private readonly Dictionary<int, ITask> _tasks;
        private readonly Dictionary<int, ITaskTrigger> _taskTriggers;
        private readonly Dictionary<int, SubscriptionToken> _subscriptionTokens;
        /// <summary>
        /// Only tasks added with a TimeCondition have an entry here.
        /// </summary>
        private readonly Dictionary<int, TimeSpan> _taskTimeOffsets;
        private readonly SettingsDTO _taskPlanSettings;

        private string _taskPlanName;

        public TaskPlanBuilder(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            _tasks = new Dictionary<int, ITask>();
            _taskTriggers = new Dictionary<int, ITaskTrigger>();
            _subscriptionTokens = new Dictionary<int, SubscriptionToken>();
            _taskTimeOffsets = new Dictionary<int, TimeSpan>();

            _taskPlanSettings = new SettingsDTO();
        }

        public void SetName(string taskPlanName)
        {
            _taskPlanName = taskPlanName;
        }

        /// <summary>
        /// The four fields are copied into the builder's own SettingsDTO, so reassigning the
        /// caller's properties later does not affect the plan. Without this call the plan gets a
        /// default SettingsDTO.
        /// </summary>
        public void ApplySettings(SettingsDTO taskPlanSettings)
        {
            _taskPlanSettings.LogFolder = taskPlanSettings.LogFolder;
            _taskPlanSettings.FailureBehavior = taskPlanSettings.FailureBehavior;
            _taskPlanSettings.MaxDurationHours = taskPlanSettings.MaxDurationHours;
            _taskPlanSettings.BaseDirectory = taskPlanSettings.BaseDirectory;
        }

        public void AddTask(ITask task, TimeCondition timeCondition)
        {
            var timeOffsetTrigger = timeCondition.GetTriggerFor(task);
            // The trigger receives every TimeOffsetEvent and decides for itself whether its offset
            // was reached.
            var token = _eventAggregator.GetEvent<TimeOffsetEvent>().Subscribe(timeOffsetTrigger.OnTimeOffsetEvent, ThreadOption.BackgroundThread);

            _tasks.Add(task.TaskId, task);
            _taskTriggers.Add(task.TaskId, (ITaskTrigger)timeOffsetTrigger);
            _subscriptionTokens.Add(task.TaskId, token);
            _taskTimeOffsets.Add(task.TaskId, timeCondition.TimeOffset);
        }

        public void AddTask(ITask task, TaskCompletionCondition taskCompletionCondition)
        {
            var taskCompleteTrigger = taskCompletionCondition.GetTriggerFor(task);
            var token = _eventAggregator.GetEvent<TaskCompletedEvent>().Subscribe(taskCompleteTrigger.OnTaskCompletedEvent, ThreadOption.BackgroundThread);

            _tasks.Add(task.TaskId, task);
            _taskTriggers.Add(task.TaskId, (ITaskTrigger)taskCompleteTrigger);
            _subscriptionTokens.Add(task.TaskId, token);
        }

        /// <summary>
        /// A zero offset needs no helper and falls through to the plain overload.
        /// </summary>
        public void AddTask(ITask task, TaskCompletionCondition taskCompletionCondition, TimeSpan offset)
        {
            if(offset == TimeSpan.Zero)
            {
                AddTask(task, taskCompletionCondition);
                return;
            }

            //this will make sure to run a task at a certain time offset

            //create a dummy task
            var offsetTask = new OffsetTask(GetIdForOffsetTask(task.TaskId), "TimeOffsetTask", offset);
            // The helper task takes over the original condition, and the real task waits only for
            // the helper to complete. For example, task 7 with a 10-minute offset gives OffsetTask
            // -7 under the given condition, and task 7 then depends on -7.
            AddTask(offsetTask, taskCompletionCondition);
            AddTask(task, new TaskCompletionCondition(new[] { offsetTask.TaskId }, WaitMode.All, true));
        }

        public static int GetIdForOffsetTask(int actualTaskId)
        {
            // Negating gives an id that maps back to the task by negating again, as
            // GetIdForActualTask does.
            return -actualTaskId;
        }

        public static int GetIdForActualTask(int offsetTaskId)
        {
            return -offsetTaskId;
        }

        public void AddTask(ITask task, TaskStartCondition taskStartCondition)
        {
            var taskStartTrigger = taskStartCondition.GetTriggerFor(task);
            var token = _eventAggregator.GetEvent<TaskStartedEvent>().Subscribe(taskStartTrigger.OnTaskStartedEvent, ThreadOption.BackgroundThread);
            // The trigger listens to both started and completed events, but only the
            // TaskStartedEvent token is kept in _subscriptionTokens.
            _eventAggregator.GetEvent<TaskCompletedEvent>().Subscribe(taskStartTrigger.OnTaskCompletedEvent, ThreadOption.BackgroundThread);

            _tasks.Add(task.TaskId, task);
            _taskTriggers.Add(task.TaskId, (ITaskTrigger)taskStartTrigger);
            _subscriptionTokens.Add(task.TaskId, token);
        }

        public void AddTask(ITask task, TaskStartCondition taskStartCondition, TimeSpan offset)
        {
            if(offset == TimeSpan.Zero)
            {
                AddTask(task, taskStartCondition);
                return;
            }

            //this will make sure to run a task at a certain time offset

            //create a dummy task
            var offsetTask = new OffsetTask(GetIdForOffsetTask(task.TaskId), "Time offset task", offset);
            AddTask(offsetTask, taskStartCondition);
            AddTask(task, new TaskCompletionCondition(new[] { offsetTask.TaskId }, WaitMode.All, true));
        }

        /// <summary>
        /// Each entry is removed only if present, so an unknown task is a no-op. Disposing the
        /// token stops the trigger from receiving that event. A companion OffsetTask under the
        /// negated id is not removed.
        /// </summary>
        public void RemoveTask(ITask task)
        {
            if(_tasks.ContainsKey(task.TaskId))
            { 
                _tasks.Remove(task.TaskId);
            }
            if(_taskTriggers.ContainsKey(task.TaskId))
            {
                _taskTriggers.Remove(task.TaskId);
            }
            if(_subscriptionTokens.ContainsKey(task.TaskId))
            {
                _subscriptionTokens[task.TaskId].Dispose();
                _subscriptionTokens.Remove(task.TaskId);
            }
            if(_taskTimeOffsets.ContainsKey(task.TaskId))
            {
                _taskTimeOffsets.Remove(task.TaskId);
            }
        }

        public TaskPlan BuildTestPlan()
        {
            // Only offsets recorded from TimeCondition tasks reach the emitter.
            var timeEventEmitter = new TimeEventEmitter(_eventAggregator, _taskTimeOffsets.Values);
            // The plan is given the builder's dictionaries and event aggregator, so it holds the
            // same tasks, triggers and tokens that were registered here.
            return new TaskPlan(_taskPlanName, _eventAggregator, timeEventEmitter, _taskPlanSettings, _tasks, _taskTriggers, _subscriptionTokens);
        }
    }
}
