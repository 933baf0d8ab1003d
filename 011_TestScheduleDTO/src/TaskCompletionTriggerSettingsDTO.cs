using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Object representing settings for a task completion trigger.
    /// </summary>
    public class TaskCompletionTriggerSettingsDTO : TaskStartupTriggerSettingsDTO
    {
        /// <summary>
        /// By default the trigger fires whether the awaited task succeeds or fails.
        /// </summary>
        public TaskCompletionTriggerSettingsDTO()
        {
            OnSuccessOnly = false;
        }

        /// <summary>
        /// On Success Only triggers only if the task with the specified ID has ended in success. Otherwise triggers in all conditions (failure or success).
        /// </summary>
        [JsonProperty(PropertyName = "onSuccessOnly", Required = Required.Always)]
        public bool OnSuccessOnly { get; set; }

        /// <summary>
        /// Rebuilds the base fields itself instead of calling the base Clone, so fields added to
        /// the base class must be added here too.
        /// </summary>
        public override object Clone()
        {
            var settings = new TaskCompletionTriggerSettingsDTO()
            {
                WaitMode = this.WaitMode,
                OnSuccessOnly = this.OnSuccessOnly,
                TimeOffset = (TimeOffsetTriggerSettingsDTO)this.TimeOffset.Clone(),
                Tasks = new List<DependencyDTO>(this.Tasks.Count)
            };

            // Dependencies are copied one by one so the two lists share no DependencyDTO
            // instances.
            foreach (var dependency in this.Tasks)
            {
                settings.Tasks.Add((DependencyDTO) dependency.Clone());
            }

            return settings;
        }
    }
}
