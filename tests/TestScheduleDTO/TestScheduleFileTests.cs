/*
 * Checks schedule files in the DTO layer: reading a sample with three tasks and three trigger
 * types, writing it back, refusing broken variants, deep cloning and rebasing relative paths. Each
 * test writes its JSON into its own temporary folder, which Dispose deletes with its contents. The
 * file is read through TestScheduleDTO.Deserialize. The tests expect each task's Settings and
 * TriggerSettings objects to take the types named by its type and triggerType fields.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TestSchedule.DTO;
using TestSchedule.DTO.TaskSettings;
using Xunit;

namespace Tests.TestScheduleDTOTests
{
    public class TestScheduleFileTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sched-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// The relative paths scripts/s.json, bin/driver and Results are the ones the rebasing test
        /// resolves. Task 2 is disabled and task 3 has an empty timeOffset, and both must survive
        /// the round trip.
        /// </summary>
        internal const string ScheduleJson = @"{
  ""apiVersion"": ""1.0"",
  ""settings"": { ""logFolder"": ""Results"", ""failureBehavior"": ""Stop"", ""maxDurationHours"": 2, ""customOrder"": [2, 1, 3] },
  ""scheduledTasks"": [
    { ""id"": 1, ""name"": ""load"", ""type"": ""SDKExerciserTask"", ""isEnabled"": true,
      ""settings"": { ""scriptFile"": ""scripts/s.json"", ""app"": ""Sales"", ""concurrentUsers"": 3, ""rampupSeconds"": 1.5,
        ""iterations"": 2, ""durationSeconds"": 60, ""server"": ""localhost"", ""virtualProxy"": """", ""header"": ""X"",
        ""usernamePrefix"": ""u"", ""instanceNumber"": 1, ""ssl"": false, ""sdkExerciserPath"": ""bin/driver"" },
      ""triggerType"": ""TimeOffset"", ""triggerSettings"": { ""seconds"": 5 } },
    { ""id"": 2, ""name"": ""restart"", ""type"": ""RestartGarvovexSenseServices"", ""isEnabled"": false,
      ""settings"": { ""server"": ""localhost"", ""restartEngine"": true, ""restartProxy"": false, ""restartScheduler"": false,
        ""restartPrinting"": false, ""restartRepository"": true, ""restartTimeoutSeconds"": 30, ""useCurrentUserAsServiceAccount"": true },
      ""triggerType"": ""TaskCompletion"", ""triggerSettings"": { ""waitMode"": ""Any"", ""onSuccessOnly"": true,
        ""tasks"": [ { ""id"": 1 } ], ""timeOffset"": { ""minutes"": 1 } } },
    { ""id"": 3, ""name"": ""after start"", ""type"": ""RestartGarvovexSenseServices"", ""isEnabled"": true,
      ""settings"": { ""server"": ""other"", ""restartEngine"": false, ""restartProxy"": true, ""restartScheduler"": true,
        ""restartPrinting"": true, ""restartRepository"": false, ""restartTimeoutSeconds"": 10, ""useCurrentUserAsServiceAccount"": false },
      ""triggerType"": ""TaskStartup"", ""triggerSettings"": { ""waitMode"": ""All"", ""tasks"": [ { ""id"": 1 } ], ""timeOffset"": {} } }
  ]
}";

        private string Write(string name, string json)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public void DeserializeThenSerializeRoundTripsTasksTriggersAndSettings()
        {
            var schedule = TestSchedule.DTO.TestScheduleDTO.Deserialize(Write("a.json", ScheduleJson));

            Assert.Equal(FailureHandlingMode.Stop, schedule.Settings.FailureBehavior);
            Assert.Equal(new[] { 2, 1, 3 }, schedule.Settings.CustomOrder);
            var sdk = Assert.IsType<SDKExerciserTaskSettingsDTO>(schedule.ScheduledTasks[0].Settings);
            // The 1.5 in the file compares equal to the decimal 1.5m, so RampupSeconds reads back
            // with no rounding.
            Assert.Equal(1.5m, sdk.RampupSeconds);
            Assert.Equal(5, Assert.IsType<TimeOffsetTriggerSettingsDTO>(schedule.ScheduledTasks[0].TriggerSettings).Seconds);
            Assert.True(Assert.IsType<RestartQSSTaskSettingsDTO>(schedule.ScheduledTasks[1].Settings).RestartRepository);
            var completion = Assert.IsType<TaskCompletionTriggerSettingsDTO>(schedule.ScheduledTasks[1].TriggerSettings);
            Assert.True(completion.OnSuccessOnly);
            Assert.Equal(WaitMode.Any, completion.WaitMode);
            Assert.Equal(1, completion.TimeOffset.Minutes);
            Assert.IsType<TaskStartupTriggerSettingsDTO>(schedule.ScheduledTasks[2].TriggerSettings);

            var copy = Path.Combine(dir, "b.json");
            TestSchedule.DTO.TestScheduleDTO.Serialize(copy, schedule);
            var again = TestSchedule.DTO.TestScheduleDTO.Deserialize(copy);

            // Comparing the two serialized strings checks every property after a write and reread,
            // not only the ones asserted above.
            Assert.Equal(JsonConvert.SerializeObject(schedule), JsonConvert.SerializeObject(again));
            // The trigger type is written as its name, TaskCompletion, rather than as a number.
            Assert.Equal("TaskCompletion", Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(copy))["scheduledTasks"][1]["triggerType"].ToString());
        }

        /// <summary>
        /// The three cases remove the required maxDurationHours, give a boolean setting a string,
        /// and replace the first task's settings object with an empty array plus an unknown
        /// property.
        /// </summary>
        [Theory]
        [InlineData("\"maxDurationHours\": 2, ", "")]
        [InlineData("\"restartEngine\": true", "\"restartEngine\": \"maybe\"")]
        [InlineData("\"settings\": { \"scriptFile\"", "\"settings\": [ ], \"x\": { \"scriptFile\"")]
        public void FileMissingARequiredPropertyOrWithInvalidTaskSettingsIsRefused(string part, string replacement)
        {
            var json = ScheduleJson.Replace(part, replacement);
            // Guards against a replacement that no longer matches the sample, which would leave
            // the file valid and the test passing for the wrong reason.
            Assert.NotEqual(ScheduleJson, json);
            Assert.ThrowsAny<Exception>(() => TestSchedule.DTO.TestScheduleDTO.Deserialize(Write("bad.json", json)));
        }

        [Fact]
        public void CloneIsADeepCopy()
        {
            var schedule = TestSchedule.DTO.TestScheduleDTO.Deserialize(Write("a.json", ScheduleJson));
            // Each assignment below changes a nested object of the clone. The original keeping its
            // values shows that task settings, trigger settings, dependency lists, tasks and
            // schedule settings are all copies, not shared objects.
            var clone = (TestSchedule.DTO.TestScheduleDTO)schedule.Clone();

            ((SDKExerciserTaskSettingsDTO)clone.ScheduledTasks[0].Settings).App = "changed";
            ((TaskCompletionTriggerSettingsDTO)clone.ScheduledTasks[1].TriggerSettings).Tasks[0].Id = 9;
            clone.ScheduledTasks[2].Name = "renamed";
            clone.Settings.MaxDurationHours = 99;

            Assert.Equal("Sales", ((SDKExerciserTaskSettingsDTO)schedule.ScheduledTasks[0].Settings).App);
            Assert.Equal(1, ((TaskCompletionTriggerSettingsDTO)schedule.ScheduledTasks[1].TriggerSettings).Tasks[0].Id);
            Assert.Equal("after start", schedule.ScheduledTasks[2].Name);
            Assert.Equal(2, schedule.Settings.MaxDurationHours);
        }

        [Fact]
        public void SetBaseDirectoryRebasesEveryTasksRelativePaths()
        {
            var schedule = TestSchedule.DTO.TestScheduleDTO.Deserialize(Write("a.json", ScheduleJson));
            var sub = Directory.CreateDirectory(Path.Combine(dir, "moved")).FullName;

            // Each rebased path, combined with the new base folder, must still resolve to the same
            // place under the original folder.
            schedule.SetBaseDirectory(sub);

            var sdk = (SDKExerciserTaskSettingsDTO)schedule.ScheduledTasks[0].Settings;
            Assert.Equal(sub, schedule.ScheduledTasks.Select(t => t.BaseDirectory).Distinct().Single());
            Assert.Equal(Path.Combine(dir, "scripts", "s.json"), Path.GetFullPath(Path.Combine(sub, sdk.ScriptFile)));
            // TrimEnd lets the stored folder path end with a separator or not.
            Assert.Equal(Path.Combine(dir, "bin", "driver"), Path.GetFullPath(Path.Combine(sub, sdk.SDKExerciserPath)).TrimEnd(Path.DirectorySeparatorChar));
            Assert.Equal(Path.Combine(dir, "Results"), Path.GetFullPath(Path.Combine(sub, schedule.Settings.LogFolder)).TrimEnd(Path.DirectorySeparatorChar));
        }
    }
}
