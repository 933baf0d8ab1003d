using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Decides whether every listed task, or just one, must reach the trigger point before firing.
    /// </summary>
    public enum WaitMode { All, Any }

    /// <summary>
    /// Object representing settings for a task startup trigger.
    /// </summary>
    public class TaskStartupTriggerSettingsDTO : ICloneable
    {
        /// <summary>
        /// Both members are initialised so that Clone and serialization never meet null for a
        /// default-constructed object.
        /// </summary>
        public TaskStartupTriggerSettingsDTO()
        {
            Tasks = new List<DependencyDTO>();
            TimeOffset = new TimeOffsetTriggerSettingsDTO();
        }


        /// <summary>
        /// Wait Mode configures how the test should fire when it is waiting on several tasks: "All" means that all must be complete and "Any" means that any of them may complete.
        /// </summary>
        [JsonProperty(PropertyName = "waitMode", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public WaitMode WaitMode { get; set; }

        /// <summary>
        /// Array of tasks to wait for (is blank for a time offset trigger).
        /// </summary>
        [JsonProperty(PropertyName = "tasks", Required = Required.Always)]
        public List<DependencyDTO> Tasks { get; set; }

        /// <summary>
        /// Time to wait after last task is finished or after test schedule start.
        /// </summary>
        [JsonProperty(PropertyName = "timeOffset", Required = Required.Always)]
        public TimeOffsetTriggerSettingsDTO TimeOffset { get; set; }
        
        /// <summary>
        /// Virtual so that the completion trigger can return its own type, including its extra
        /// field.
        /// </summary>
        public virtual object Clone()
        {
            var settings = new TaskStartupTriggerSettingsDTO()
            {
                WaitMode = this.WaitMode,
                TimeOffset = (TimeOffsetTriggerSettingsDTO)this.TimeOffset.Clone(),
                Tasks = new List<DependencyDTO>(this.Tasks.Count)
            };

            foreach (var dependency in this.Tasks)
            {
                settings.Tasks.Add((DependencyDTO)dependency.Clone());
            }

            return settings;
        }
    }
}
