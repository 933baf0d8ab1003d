/*
 * Turns a schedule file into a runnable task plan. The file is deserialized into a DTO, and a
 * builder is created, named after the file's base name and given the plan settings before any task
 * is added. Each enabled task is routed by its trigger type to a helper. The helper checks that
 * the trigger settings match that trigger, converts the offset, builds the concrete task from its
 * type, and registers it with a start condition. Any unknown trigger, unknown task type or
 * mismatched settings throws, which aborts the whole parse.
 */
using System;
using System.Linq;
using System.IO;
using Prism.Events;
using TestSchedule.DTO;
using TestScheduler.Conditions;
using TestScheduler.Interfaces;
using TestScheduler.Tasks;

namespace TestScheduler
{
    public static class TaskPlanParser
    {
        public static TaskPlan ParseTaskPlan(string filePath, IEventAggregator eventAggregator)
        {
            // Deserialize file into DTO
            TestScheduleDTO testScheduleDTO = TestScheduleDTO.Deserialize(filePath);
            // Create Task Plan builder
            TaskPlanBuilder taskPlanBuilder = new TaskPlanBuilder(eventAggregator);
            // Set name of the plan
            taskPlanBuilder.SetName(Path.GetFileNameWithoutExtension(filePath));
            // Set Task Plan settings
            taskPlanBuilder.ApplySettings(testScheduleDTO.Settings);

            // Create Tasks
            foreach (var task in testScheduleDTO.ScheduledTasks)
            {
                // Skip disabled task
                if (!task.IsEnabled) continue;

                switch (task.TriggerType)
                {
                    // TimeOffset Task
                    case TriggerType.TimeOffset:
                        AddOnTimeOffsetTask(taskPlanBuilder, task, testScheduleDTO.Settings);
                        break;

                    case TriggerType.TaskCompletion:
                        AddOnTaskCompletionTask(taskPlanBuilder, task, testScheduleDTO.Settings);
                        break;

                    case TriggerType.TaskStartup:
                        AddOnTaskStartTask(taskPlanBuilder, task, testScheduleDTO.Settings);
                        break;

                    // An unrecognised trigger type throws instead of skipping the task, so no plan
                    // is returned with that task silently missing.
                    default:
                        throw new ApplicationException($"Unknown trigger type: \"{task.TriggerType}\".");
                }
            }

            // The plan is built only after every enabled task has been registered, so conditions
            // can refer to any task in the file.
            return taskPlanBuilder.BuildTestPlan();
        }

        /// <summary>
        /// Picks the concrete task class from the task type. The cast goes through object so it
        /// compiles whatever the static type of Settings is; settings of the wrong kind fail at
        /// runtime with InvalidCastException. Only the SDK exerciser task also receives the global
        /// settings.
        /// </summary>
        private static ITask BuildTask(TaskDTO task, SettingsDTO globalSettings)
        {
            switch (task.Type)
            {
                case TaskType.SDKExerciserTask:
                    return new SDKExerciserTask(task.Id, task.Name, (TestSchedule.DTO.TaskSettings.SDKExerciserTaskSettingsDTO)(object)task.Settings, globalSettings);

                case TaskType.RestartGarvovexSenseServices:
                    return new RestartQSSTask(task.Id, task.Name, (TestSchedule.DTO.TaskSettings.RestartQSSTaskSettingsDTO)(object)task.Settings);
            }

            throw new ArgumentException($"Invalid type of task: {task.Type}");
        }

        private static void AddOnTaskStartTask(TaskPlanBuilder taskPlanBuilder, TaskDTO task, SettingsDTO globalSettings)
        {
            // The as-cast gives null when the trigger settings belong to another trigger kind,
            // which is turned into an ApplicationException here.
            var trigger = task.TriggerSettings as TaskStartupTriggerSettingsDTO;
            if (trigger == null) throw new ApplicationException("Invalid task startup trigger settings");
            var offset = TimeOffset(trigger.TimeOffset);
            // The condition is built from the ids of the referenced tasks plus the wait mode, and
            // the converted offset is passed to the builder separately.
            taskPlanBuilder.AddTask(BuildTask(task, globalSettings),
                new TaskStartCondition(trigger.Tasks.Select(t => t.Id), trigger.WaitMode), offset);
        }

        private static void AddOnTaskCompletionTask(TaskPlanBuilder taskPlanBuilder, TaskDTO task, SettingsDTO globalSettings)
        {
            var trigger = task.TriggerSettings as TaskCompletionTriggerSettingsDTO;
            if (trigger == null) throw new ApplicationException("Invalid task completion trigger settings");
            var offset = TimeOffset(trigger.TimeOffset);

            taskPlanBuilder.AddTask(BuildTask(task, globalSettings),
                new TaskCompletionCondition(trigger.Tasks.Select(t => t.Id), trigger.WaitMode, trigger.OnSuccessOnly), offset);
        }

        /// <summary>
        /// Returns zero unless at least one component is positive. For example, 0 h, 1 min, 30 s
        /// gives 00:01:30, while 1 h and -10 min gives 50 minutes.
        /// </summary>
        private static TimeSpan TimeOffset(TimeOffsetTriggerSettingsDTO dto)
        {
            var offset = TimeSpan.Zero;
            if (dto.Hours > 0 || dto.Minutes > 0 || dto.Seconds > 0)
            {
                offset = new TimeSpan(dto.Hours, dto.Minutes, dto.Seconds);
            }
            return offset;
        }

        private static void AddOnTimeOffsetTask(TaskPlanBuilder taskPlanBuilder, TaskDTO task, SettingsDTO globalSettings)
        {
            var trigger = task.TriggerSettings as TimeOffsetTriggerSettingsDTO;
            if (trigger == null)
                throw new ApplicationException("Time offset must be specified for the Time-offset triggers.");

            // For time-offset triggers the offset is the condition itself rather than an extra
            // delay.
            var timeout = TimeOffset(trigger);
            taskPlanBuilder.AddTask(BuildTask(task, globalSettings), new TimeCondition(timeout));
        }
    }
}
