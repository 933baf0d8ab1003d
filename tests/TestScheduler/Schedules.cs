/*
 * Builds schedule JSON by string interpolation and writes each schedule to its own file in a
 * per-instance temporary folder, which Dispose deletes with its contents. The static helpers
 * return JSON fragments that nest into one another: Sdk and Restart build a task through Task, and
 * At, After and OnStart build the trigger settings passed to them.
 */
using System;
using System.IO;
using System.Linq;

namespace Tests.TestSchedulerTests
{
    /// <summary>Writes schedule files (011's format) into a temporary folder.</summary>
    public class Schedules : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ts-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(Dir, true);

        public string Write(string failureBehavior, int maxHours, params string[] tasks)
        {
            // Each call gets a new name, so one test can write several schedules into the same
            // folder.
            var path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".json");
            // Arguments are inserted verbatim, so each task must already be a valid JSON object;
            // the doubled braces are literal braces in the interpolated string.
            File.WriteAllText(path, $@"{{ ""apiVersion"": ""1.0"",
  ""settings"": {{ ""logFolder"": ""Results"", ""failureBehavior"": ""{failureBehavior}"", ""maxDurationHours"": {maxHours} }},
  ""scheduledTasks"": [ {string.Join(",\n", tasks)} ] }}");
            return path;
        }

        /// <summary>An SDKExerciser task whose console (driver/SDKExerciserConsole.exe) does not exist.</summary>
        public static string Sdk(int id, string triggerType, string triggerSettings) =>
            Task(id, "SDKExerciserTask", @"""scriptFile"": ""s.json"", ""app"": ""Sales"", ""concurrentUsers"": 1, ""rampupSeconds"": 1,
        ""iterations"": 1, ""durationSeconds"": 5, ""server"": ""localhost"", ""virtualProxy"": """", ""header"": """",
        ""usernamePrefix"": ""u"", ""instanceNumber"": 1, ""ssl"": false, ""sdkExerciserPath"": ""driver""", triggerType, triggerSettings);

        /// <summary>
        /// All restart flags are written as false, and the one named by flag is switched by text
        /// replacement, so "restartEngine" gives "restartEngine": true; a name not in the list
        /// leaves every flag false.
        /// </summary>
        public static string Restart(int id, string server, string flag, string triggerType, string triggerSettings) =>
            Task(id, "RestartGarvovexSenseServices", $@"""server"": ""{server}"", ""restartEngine"": false, ""restartProxy"": false, ""restartScheduler"": false,
        ""restartPrinting"": false, ""restartRepository"": false, ""restartTimeoutSeconds"": 30, ""useCurrentUserAsServiceAccount"": true".Replace($@"""{flag}"": false", $@"""{flag}"": true"), triggerType, triggerSettings);

        /// <summary>
        /// The name is "task" plus the id, which is how the scheduler's log lines refer to the
        /// task, e.g. "Task 1 - task1".
        /// </summary>
        private static string Task(int id, string type, string settings, string triggerType, string triggerSettings) =>
            $@"{{ ""id"": {id}, ""name"": ""task{id}"", ""type"": ""{type}"", ""isEnabled"": true, ""settings"": {{ {settings} }},
      ""triggerType"": ""{triggerType}"", ""triggerSettings"": {triggerSettings} }}";

        public static string At(int seconds) => $@"{{ ""seconds"": {seconds} }}";

        /// <summary>
        /// bool.ToString gives "True" or "False", so it is lowered to a JSON literal.
        /// </summary>
        public static string After(string waitMode, bool onSuccessOnly, int offsetSeconds, params int[] ids) =>
            $@"{{ ""waitMode"": ""{waitMode}"", ""onSuccessOnly"": {onSuccessOnly.ToString().ToLowerInvariant()}, ""tasks"": [{Ids(ids)}], ""timeOffset"": {At(offsetSeconds)} }}";

        public static string OnStart(string waitMode, params int[] ids) =>
            $@"{{ ""waitMode"": ""{waitMode}"", ""tasks"": [{Ids(ids)}], ""timeOffset"": {{}} }}";

        /// <summary>
        /// For ids 1 and 2 this gives { "id": 1 }, { "id": 2 }.
        /// </summary>
        private static string Ids(int[] ids) => string.Join(", ", ids.Select(i => $@"{{ ""id"": {i} }}"));
    }
}
