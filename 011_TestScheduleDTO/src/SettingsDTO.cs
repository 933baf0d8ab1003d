using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

namespace TestSchedule.DTO
{
    public enum FailureHandlingMode { IgnoreNContinue, Stop }

    /// <summary>
    /// Object containing test schedule settings.
    /// </summary>
    public class SettingsDTO : ICloneable, IBaseDirectoryChangeListener
    {
        public const int DEFAULT_TIMEOUT_HOURS = 48;
        public const FailureHandlingMode DEFAULT_FAILURE_MODE = FailureHandlingMode.IgnoreNContinue;
        public const string DEFAULT_LOG_SUBFOLDER = @".\Results";

        public SettingsDTO()
        {
            MaxDurationHours = DEFAULT_TIMEOUT_HOURS;
            FailureBehavior = FailureHandlingMode.IgnoreNContinue;
            // The default is an absolute folder under the application directory; it only becomes
            // relative once a base directory is set.
            LogFolder = GetDefaultLogFolder();
            CustomOrder = null;
        }

        /// <summary>
        /// Log folder path (directory to store results in). If relative, relative to the test schedule file.
        /// </summary>
        [JsonProperty(PropertyName = "logFolder", Required = Required.Always)]
        public string LogFolder { get; set; }

        [JsonProperty(PropertyName = "failureBehavior", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public FailureHandlingMode FailureBehavior { get; set; }

        [JsonProperty(PropertyName = "maxDurationHours", Required = Required.Always)]
        public int MaxDurationHours { get; set; }

        /// <summary>
        /// Custom order to deploy the test schedule tasks in (IDs).
        /// </summary>
        [JsonProperty(PropertyName = "customOrder", Required = Required.Default)]
        public List<int> CustomOrder { get; set; }


        // Set a new base directory for all RELATIVE paths referenced by this test schedule settings file. All others are left as is.
        public void SetBaseDirectory(string newBaseDirectory)
        {
            string oldBaseDirectory = BaseDirectory;
            // Stored before the rewrite so that the next call resolves against this directory.
            BaseDirectory = newBaseDirectory; // for subsequent calls to SetBaseDirectory

            // If old base directory was not known, a relative path is taken to be relative to the new base directory already; a rooted path is made relative to the new base directory.
            if (string.IsNullOrEmpty(oldBaseDirectory))
            {
                if (Path.IsPathRooted(LogFolder))
                {
                    LogFolder = Common.GetRelativePath(newBaseDirectory, LogFolder);
                }
                return;
            }

            // A relative log folder is resolved against the old base directory first, so it still
            // points to the same place after the base changes.
            string logFolderFullPath = Path.IsPathRooted(LogFolder) ? LogFolder : Path.GetFullPath(Path.Combine(oldBaseDirectory, LogFolder));
            // The stored path is always relative to the new base, e.g. old "C:\A" plus "Results"
            // moved to "C:\B" gives "..\A\Results".
            LogFolder = Common.GetRelativePath(newBaseDirectory, logFolderFullPath);
        }

        // Directory containing the test schedule file (absolute path).
        [JsonIgnore]
        public string BaseDirectory { get; set; }


        public object Clone()
        {
            return new SettingsDTO()
            {
                LogFolder = this.LogFolder,
                FailureBehavior = this.FailureBehavior,
                MaxDurationHours = this.MaxDurationHours,
                BaseDirectory = this.BaseDirectory,
                CustomOrder = this.CustomOrder
            };
        }

        /// <summary>
        /// Resolves the "Results" subfolder against the application's own directory, not against
        /// the schedule file.
        /// </summary>
        public static string GetDefaultLogFolder()
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_LOG_SUBFOLDER));
        }
    }
}
