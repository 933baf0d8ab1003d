/*
 * Holds the settings of an SDK exerciser load-test task and maps them to and from JSON with
 * Newtonsoft, where most properties must be present when deserializing. When a base directory is
 * assigned, the script path and the exerciser path are rewritten relative to it: absolute paths
 * are converted directly, and paths relative to the previous base are first resolved against it. A
 * static reader builds an instance from an exerciser script's JSON, matching keys without regard
 * to case and using fallback numbers when a value does not parse. Clone copies every property,
 * including the base directory that JSON skips.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TestSchedule.DTO.TaskSettings
{
    public class SDKExerciserTaskSettingsDTO: ICloneable, IBaseDirectoryChangeListener
    {
        /// <summary>
        /// Starts with an absolute default exerciser path; a later SetBaseDirectory call turns it
        /// into a path relative to the base directory.
        /// </summary>
        public SDKExerciserTaskSettingsDTO()
        {
            SDKExerciserPath = GetDefaultPath();
        }

        [JsonProperty("scriptFile", Required = Required.Always)]
        public string ScriptFile { get; set; }

        [JsonProperty("app", Required = Required.Always)]
        public string App { get; set; }

        [JsonProperty("concurrentUsers", Required = Required.Always)]
        public int ConcurrentUsers { get; set; }

        [JsonProperty("rampupSeconds", Required = Required.Always)]
        public decimal RampupSeconds { get; set; }

        [JsonProperty("iterations", Required = Required.Always)]
        public int Iterations { get; set; }

        [JsonProperty("durationSeconds", Required = Required.Always)]
        public int DurationSeconds { get; set; }

        [JsonProperty("server", Required = Required.Always)]
        public string Server { get; set; }

        [JsonProperty("virtualProxy", Required = Required.Always)]
        public string VirtualProxy { get; set; }

        [JsonProperty("header", Required = Required.Always)]
        public string Header { get; set; }

        [JsonProperty("usernamePrefix", Required = Required.Always)]
        public string UsernamePrefix { get; set; }

        [JsonProperty("instanceNumber", Required = Required.Always)]
        public int InstanceNumber { get; set; }

        [JsonProperty("ssl", Required = Required.Always)]
        public bool SSL { get; set; }

        [JsonProperty("sdkExerciserPath", Required = Required.Always)]
        public string SDKExerciserPath { get; set; }

        /// <summary>
        /// These optional keys keep their initializer values when absent from the JSON, unlike the
        /// required properties above, which make deserialization fail when missing.
        /// </summary>
        [JsonProperty("appMode", Required = Required.Default)]
        public string AppMode { get; set; } = "Open";

        [JsonProperty("newUserForEachIteration", Required = Required.Default)]
        public bool NewUserForEachIteration { get; set; } = true;

        [JsonProperty("afterIterationWait", Required = Required.Default)]
        public string AfterIterationWait { get; set; } = "NoWait";

        [JsonProperty("afterIterationWaitTime", Required = Required.Default)]
        public int AfterIterationWaitTime { get; set; } = 0;

        [JsonProperty("maxNumberOfErrors", Required = Required.Default)]
        public int MaxNumberOfErrors { get; set; } = -1;

        public void SetBaseDirectory(string newBaseDirectory)
        {
            // The previous base is kept before it is overwritten, because the else branch needs it
            // to resolve paths that are relative to it.
            var oldBaseDirectory = BaseDirectory;
            BaseDirectory = newBaseDirectory;

            // On the first assignment, relative paths are left unchanged because there is no old
            // base to resolve them against; only rooted paths are converted.
            if (string.IsNullOrEmpty(oldBaseDirectory))
            {
                if (Path.IsPathRooted(ScriptFile))
                {
                    ScriptFile = Common.GetRelativePath(newBaseDirectory, ScriptFile);
                }

                // An empty exerciser path gets the absolute default, which is rooted, so the next
                // check converts it as well.
                if (String.IsNullOrEmpty(SDKExerciserPath))
                {
                    SDKExerciserPath = GetDefaultPath();
                }

                if (Path.IsPathRooted(SDKExerciserPath))
                {
                    SDKExerciserPath = Common.GetRelativePath(newBaseDirectory, SDKExerciserPath);
                }
            }
            else
            {
                // A relative script path is resolved against the old base, e.g. old base C:\a with
                // "s\x.json" gives C:\a\s\x.json, and is then expressed relative to the new base.
                var scriptPath = Path.IsPathRooted(ScriptFile) ?
                    ScriptFile :
                    Path.GetFullPath(Path.Combine(oldBaseDirectory, ScriptFile));

                ScriptFile = Common.GetRelativePath(newBaseDirectory, scriptPath);

                if (String.IsNullOrEmpty(SDKExerciserPath))
                {
                    SDKExerciserPath = GetDefaultPath();
                }

                // Uses the same resolve-then-relativize steps as the script path, so both paths
                // stay relative to the current base.
                var sdkPath = Path.IsPathRooted(SDKExerciserPath) ?
                    SDKExerciserPath :
                    Path.GetFullPath(Path.Combine(oldBaseDirectory, SDKExerciserPath));

                SDKExerciserPath = Common.GetRelativePath(newBaseDirectory, sdkPath);
            }
        }

        /// <summary>
        /// Not serialized. Assigning it directly, as Clone does, changes no paths; only
        /// SetBaseDirectory rewrites them.
        /// </summary>
        [JsonIgnore]
        public string BaseDirectory { get; set; }

        /// <summary>
        /// Copies each property by name, so a new property must be added here or clones will
        /// silently hold its default. The constructor's default path is replaced by the copied
        /// SDKExerciserPath.
        /// </summary>
        public object Clone()
        {
            return new SDKExerciserTaskSettingsDTO()
            {
                ScriptFile = ScriptFile,
                BaseDirectory = BaseDirectory,
                App = App,
                ConcurrentUsers = ConcurrentUsers,
                RampupSeconds = RampupSeconds,
                DurationSeconds = DurationSeconds,
                Iterations = Iterations,
                Server = Server,
                VirtualProxy = VirtualProxy,
                Header = Header,
                UsernamePrefix = UsernamePrefix,
                InstanceNumber = InstanceNumber,
                SSL = SSL,
                SDKExerciserPath = SDKExerciserPath,
                AppMode = AppMode,
                NewUserForEachIteration = NewUserForEachIteration,
                AfterIterationWait = AfterIterationWait,
                AfterIterationWaitTime = AfterIterationWaitTime,
                MaxNumberOfErrors = MaxNumberOfErrors
            };
        }

        /// <summary>
        /// Resolves to a fixed folder under the application's base directory, e.g. C:\app\ gives
        /// C:\app\SDKExerciser\v3.2.
        /// </summary>
        public static string GetDefaultPath()
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser", "v3.2"));
        }

        /// <summary>
        /// Never throws. On success it returns an instance and leaves exception null; on any read
        /// or parse error it returns null and puts the error in exception.
        /// </summary>
        public static SDKExerciserTaskSettingsDTO ReadFromSDKExerciserScript(string scriptPath, out Exception exception)
        {
            exception = null;

            try
            {
                // JObject.Parse throws when the file's top-level value is not a JSON object, and
                // the catch below reports that error.
                var json = JObject.Parse(File.ReadAllText(scriptPath));
                var result = new SDKExerciserTaskSettingsDTO();

                // An empty object yields an instance with only the constructor and initializer
                // defaults set.
                if (!json.HasValues)
                {
                    return result;
                }

                // Keys are lowercased, so "Server" and "SERVER" both match. Unknown keys are
                // ignored, and ScriptFile and SDKExerciserPath are never set from the script.
                foreach (var item in json)
                {
                    switch (item.Key.ToLowerInvariant())
                    {
                        case "server":
                            result.Server = item.Value.ToString();
                            break;
                        case "app":
                            result.App = item.Value.ToString();
                            break;
                        case "ssl":
                            // For a JSON boolean, the token's text is "True" or "False", which
                            // Boolean.TryParse accepts; any other text falls back to false.
                            result.SSL = TryParseBool(
                                item.Value.ToString(),
                                false);
                            break;
                        case "headername":
                            result.Header = item.Value.ToString();
                            break;
                        case "virtualproxyprefix":
                            result.VirtualProxy = item.Value.ToString();
                            break;
                        case "iterations":
                            // A value that is not a whole number, such as 3.5 (text "3.5"), fails
                            // Int32.TryParse and gives -1.
                            result.Iterations = TryParseInt(
                                item.Value.ToString(),
                                -1);
                            break;
                        case "usernameprefix":
                            result.UsernamePrefix = item.Value.ToString();
                            break;
                        case "concurrentusers":
                            result.ConcurrentUsers = TryParseInt(
                                item.Value.ToString(),
                                1);
                            break;
                        case "rampupdelay":
                            // If the value does not parse, it falls back to 7 seconds.
                            result.RampupSeconds = TryParseDecimal(
                                item.Value.ToString(),
                                7M);
                            break;
                        case "executiontime":
                            // If the value does not parse, it falls back to 2700 seconds, which is
                            // 45 minutes.
                            result.DurationSeconds = TryParseInt(
                                item.Value.ToString(),
                                2700);
                            break;
                        case "instancenumber":
                            result.InstanceNumber = TryParseInt(
                                item.Value.ToString(),
                                1);
                            break;
                        case "appmode":
                            result.AppMode = item.Value.ToString();
                            break;
                        case "newuserforeachiteration":
                            // Unlike ssl, this value falls back to true, which matches the
                            // property's initializer.
                            result.NewUserForEachIteration = TryParseBool(
                                item.Value.ToString(),
                                true);
                            break;
                        case "afteriterationwait":
                            result.AfterIterationWait = item.Value.ToString();
                            break;
                        case "afteriterationwaittime":
                            result.AfterIterationWaitTime = TryParseInt(
                                item.Value.ToString(),
                                0);
                            break;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                exception = e;
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed value, or defaultValue when parsing fails, including for null or
        /// empty text, so callers never see an exception.
        /// </summary>
        private static bool TryParseBool(string value, bool defaultValue)
        {
            if (!Boolean.TryParse(value, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Uses the same fallback pattern for integers; values outside the Int32 range also fail
        /// and return defaultValue.
        /// </summary>
        private static int TryParseInt(string value, int defaultValue)
        {
            if (!Int32.TryParse(value, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Parsing uses the current culture's number format, so the decimal separator it accepts
        /// depends on the machine.
        /// </summary>
        private static decimal TryParseDecimal(string value, decimal defaultValue)
        {
            if (!Decimal.TryParse(value, out var result))
            {
                return defaultValue;
            }

            return result;
        }
    }
}
