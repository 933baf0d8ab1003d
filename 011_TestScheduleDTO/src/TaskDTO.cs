/*
 * Describes one scheduled task: its identity, an enabled flag, a kind-specific settings object and
 * a trigger settings object. Settings and TriggerSettings are typed as object because their class
 * depends on Type and TriggerType. They arrive from JSON as JObject instances, and the schedule
 * loader replaces them with typed DTOs. SetBaseDirectory passes the schedule folder down to
 * whichever of the two needs it, and Clone copies the task deeply through the settings objects'
 * own Clone methods.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TestSchedule.DTO.TaskSettings;

namespace TestSchedule.DTO
{
    /// <summary>
    /// DTO with details on a task.
    /// </summary>
    public class TaskDTO : ICloneable, IBaseDirectoryChangeListener
    {
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public TaskType Type { get; set; }

        [JsonProperty(PropertyName = "isEnabled", Required = Required.Always)]
        public bool IsEnabled { get; set; }

        [JsonProperty(PropertyName = "settings", Required = Required.Always)]
        public object Settings { get; set; }

        [JsonProperty(PropertyName = "triggerType", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public TriggerType TriggerType { get; set; }

        [JsonProperty(PropertyName = "triggerSettings", Required = Required.Always)]
        public object TriggerSettings { get; set; }

        // Directory containing the test schedule file (absolute path).
        [JsonIgnore]
        public string BaseDirectory { get; set; }


        /// <summary>
        /// Settings objects that do not implement IBaseDirectoryChangeListener are left untouched;
        /// only the task's own BaseDirectory is set for them.
        /// </summary>
        public void SetBaseDirectory(string newBaseDirectory)
        {
            BaseDirectory = newBaseDirectory;

            // Propagate
            if (Settings is IBaseDirectoryChangeListener)
            {
                ((IBaseDirectoryChangeListener) Settings).SetBaseDirectory(newBaseDirectory);
            }
            if (TriggerSettings is IBaseDirectoryChangeListener)
            {
                ((IBaseDirectoryChangeListener) TriggerSettings).SetBaseDirectory(newBaseDirectory);
            }
        }

        /// <summary>
        /// Both settings objects must be non-null and ICloneable, otherwise the cast or the Clone
        /// call throws.
        /// </summary>
        public object Clone()
        {
            return new TaskDTO()
            {
                Id = this.Id,
                Name = this.Name,
                Type = this.Type,
                IsEnabled = this.IsEnabled,
                Settings = ((ICloneable)this.Settings).Clone(),
                TriggerType = this.TriggerType,
                TriggerSettings = ((ICloneable)this.TriggerSettings).Clone(),
                BaseDirectory = this.BaseDirectory
            };
        }

        /// <summary>
        /// Id, Name and IsEnabled keep their defaults (0, null, false) for the caller to fill in.
        /// </summary>
        public static TaskDTO DefaultTask()
        {
            return new TaskDTO()
            {
                Type = TaskType.SDKExerciserTask,
                Settings = new SDKExerciserTaskSettingsDTO(),
                TriggerType = TriggerType.TimeOffset,
                TriggerSettings = new TimeOffsetTriggerSettingsDTO()
            };
        }
    }
}
