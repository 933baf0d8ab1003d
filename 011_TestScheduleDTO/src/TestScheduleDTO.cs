/*
 * Root object of a schedule file, holding a format version, global settings and the task list, and
 * doing the file reading and writing. Deserialize reads the JSON, then ParseTaskSettings and
 * ParseTriggerSettings replace each task's untyped settings with the DTO class chosen by its Type
 * and TriggerType. Only after that does it set the base directory to the file's folder. Serialize
 * sets the base directory first, which may rewrite the passed schedule's LogFolder relative to the
 * target folder, and then writes the schedule out. BaseDirectory is never stored in the file and
 * is recomputed from the path on every load and save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TestSchedule.DTO.TaskSettings;
using Newtonsoft.Json.Linq;
using System.IO;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Test schedule definition.
    /// </summary>
    public class TestScheduleDTO : ICloneable, IBaseDirectoryChangeListener
    {
        public const string DEFAULT_SCHEDULE_SUBFOLDER = @".\Schedules";

        public TestScheduleDTO()
        {
            // Deserialization overwrites this with the file's apiVersion, which must be present.
            ApiVersion = "1.0"; // Update this if the file format changes.
            Settings = new SettingsDTO();
            ScheduledTasks = new List<TaskDTO>();
        }

        [JsonProperty(PropertyName = "apiVersion", Required = Required.Always)]
        public string ApiVersion { get; set; }

        [JsonProperty(PropertyName = "settings", Required = Required.Always)]
        public SettingsDTO Settings { get; set; }

        [JsonProperty(PropertyName = "scheduledTasks", Required = Required.Always)]
        public List<TaskDTO> ScheduledTasks { get; set; }

        // Directory containing the test schedule file (absolute path).
        [JsonIgnore]
        public string BaseDirectory { get; set; }


        public void SetBaseDirectory(string newBaseDirectory)
        {
            BaseDirectory = newBaseDirectory;

            // Propagate
            Settings.SetBaseDirectory(newBaseDirectory);
            foreach (var t in ScheduledTasks)
            {
                t.SetBaseDirectory(newBaseDirectory);
            }
        }

        /// <summary>
        /// Tasks are cloned one by one into a list presized to the same count, keeping their order.
        /// </summary>
        public object Clone()
        {
            TestScheduleDTO clone = new TestScheduleDTO
            {
                ApiVersion = this.ApiVersion,
                Settings = (SettingsDTO) this.Settings.Clone(),
                ScheduledTasks = new List<TaskDTO>(this.ScheduledTasks.Count),
                BaseDirectory = this.BaseDirectory
            };

            foreach (var t in this.ScheduledTasks)
            {
                clone.ScheduledTasks.Add((TaskDTO) t.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Example: with the application in C:\App\, ".\Schedules" normalises to C:\App\Schedules.
        /// </summary>
        public static string GetDefaultScheduleFolder()
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_SCHEDULE_SUBFOLDER));
        }
        
        // Serialize to JSON string and write to a text file.
        public static void Serialize(string filePath, TestScheduleDTO testSchedule)
        {
            // Set base directory first so we can serialize relative paths properly
            testSchedule.SetBaseDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));

            // Enum properties are written as names through their StringEnumConverter attributes,
            // and BaseDirectory is omitted by JsonIgnore.
            string json = JsonConvert.SerializeObject(testSchedule, Newtonsoft.Json.Formatting.Indented);
            // Overwrites any existing file at filePath.
            File.WriteAllText(filePath, json);
        }

        // Read from a JSON text file and parse into a test schedule file.
        public static TestScheduleDTO Deserialize(string filePath)
        {
            using (StreamReader file = File.OpenText(filePath))
            {
                JsonSerializer serializer = new JsonSerializer();
                // A missing apiVersion, settings or scheduledTasks makes Json.NET throw here
                // because these are Required.Always.
                TestScheduleDTO schedule = (TestScheduleDTO)serializer.Deserialize(file, typeof(TestScheduleDTO));

                // Use the right settings objects based on content
                ParseTaskSettings(schedule);
                ParseTriggerSettings(schedule);

                // A freshly loaded SettingsDTO has no BaseDirectory, so a relative LogFolder is
                // kept and a rooted one is rebased: file C:\S\plan.json with logFolder
                // C:\S\Results gives Results\.
                schedule.SetBaseDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                    
                return schedule;
            }
        }

        private static void ParseTaskSettings(TestScheduleDTO testSchedule)
        {
            // Use the right settings objects based on content
            foreach (var s in testSchedule.ScheduledTasks)
            {
                // The cast assumes Settings is still the JObject that Json.NET produced; calling
                // this on typed settings would throw InvalidCastException.
                JObject o = (JObject)s.Settings;
                switch (s.Type)
                {
                    case TaskType.SDKExerciserTask:
                        s.Settings = o.ToObject<SDKExerciserTaskSettingsDTO>();
                        break;
                    case TaskType.RestartGarvovexSenseServices:
                        s.Settings = o.ToObject<RestartQSSTaskSettingsDTO>();
                        break;
                    default:
                        // Only reached when Type holds a value outside the defined members; tasks
                        // earlier in the list stay converted.
                        throw new InvalidEnumArgumentException($"Invalid task type: {s.Type}");
                }
            }
        }

        private static void ParseTriggerSettings(TestScheduleDTO testSchedule)
        {
            // Use the right settings objects based on content
            foreach (var s in testSchedule.ScheduledTasks)
            {
                // This makes the same JObject assumption as for task settings; a TaskCompletion
                // trigger yields the subclass, which also carries OnSuccessOnly.
                JObject o = (JObject)s.TriggerSettings;
                switch (s.TriggerType)
                {
                    case TriggerType.TimeOffset:
                        s.TriggerSettings = o.ToObject<TimeOffsetTriggerSettingsDTO>();
                        break;
                    case TriggerType.TaskCompletion:
                        s.TriggerSettings = o.ToObject<TaskCompletionTriggerSettingsDTO>();
                        break;
                    case TriggerType.TaskStartup:
                        s.TriggerSettings = o.ToObject<TaskStartupTriggerSettingsDTO>();
                        break;
                    default:
                        throw new InvalidEnumArgumentException($"Invalid trigger type: {s.TriggerType}");
                }
            }
        }
    }
}
