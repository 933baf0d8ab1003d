using System;
using System.Collections.Concurrent;
using System.IO;
using log4net;
using ModuleComponents.Logging;

namespace ModuleComponents.Settings
{
    /// <summary>
    /// Top level settings class
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Internal concurrent dictionary
        /// </summary>
        private static readonly ConcurrentDictionary<string, SettingsData> _sections = new ConcurrentDictionary<string, SettingsData>();

        /// <summary>
        /// Local const to hold our application settings
        /// folder name.
        /// </summary>
        private const string SETTINGS_FOLDER_PATH = "config";

        /// <summary>
        /// Builds the application settings folder and returns
        /// a reference to the folder.
        /// </summary>
        /// <returns>Application settings folder information</returns>
        private static DirectoryInfo ConfigFolder()
        {
            // The folder sits under the program's base directory, not the current working
            // directory.
            var folder = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGS_FOLDER_PATH));

            if (folder.Exists)
            {
                return folder;
            }

            Log.Warn(string.Format("Directory <{0}> does not exist, creating", folder.FullName));

            folder.Create();

            return folder;
        }

        /// <summary>
        /// The key doubles as the file name, so each key owns one file in the config folder.
        /// </summary>
        public Settings(string key, Type dataType)
            : this(key, dataType, key)
        {
        }

        /// <summary>
        /// Singular Settings constructor
        /// </summary>
        /// <param name="key">Base key to use for the section</param>
        /// <param name="filename">Settings filename to push/load</param>
        private Settings(string key, Type dataType, string filename = "")
        {
            // if section is null or empty

            if (string.IsNullOrWhiteSpace(key))
            {
                Log.Error("Settings section key empty");

                throw new ArgumentException("Settings section key empty");
            }
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                ThrowFileNotFoundError(filename);
            }

            var folder = ConfigFolder();

            // ChangeExtension replaces any extension the name already has: key "app.cfg" maps to
            // config/app.json, key "Foo" to config/Foo.json.
            var settingsFile = new FileInfo(Path.ChangeExtension(Path.Combine(folder.FullName, filename), ".json"));

            // Instantiate a new instance of our desired data type as 'object'
            // I don't like using reflection here because of performance issues
            // but the performance impact is minimal because we only do this on
            // an arbitrary use. We can swap CreateInstance for a factory pattern
            // when we need.

            var data = Activator.CreateInstance(dataType) as SettingsData;

            // The as-cast yields null for a type not derived from SettingsData; a type without a
            // public parameterless constructor makes CreateInstance throw instead.
            if (data == null)
            {
                throw new Exception(string.Format("Failed to create instance of object type<{0}>", dataType));
            }

            data.Key = key;
            data.SettingsFile = settingsFile;

            // If Load throws, for instance on malformed JSON, the exception leaves before Save, so
            // the existing file is not overwritten and the key is not registered.
            if (settingsFile.Exists)
            {
                // It exists we will try and load from there.

                data.Load();
            }
            else
            {
                // On first run the Save below writes these defaults out, creating the file.
                Log.Warn("Requested settings file <{0}> does not exist using default values", settingsFile.FullName);
            }

            if (data == null)
            {
                throw new Exception(string.Format("Unable to create Settings data of type <{0}>", dataType.Name));
            }

            // Immediate save
            data.Save();

            // Registration comes last, so only sections that loaded and saved become visible; a
            // repeated key replaces the earlier instance.
            _sections.AddOrUpdate(key, data, (k, d) => data);
        }

        /// <summary>
        /// Throw a file not found error.
        /// </summary>
        /// <param name="file">Settings file in question</param>
        private static void ThrowFileNotFoundError(string file)
        {
            var message = string.Format("Settings file <{0}> not valid", file);

            Log.Error(message);

            throw new FileNotFoundException(message);
        }

        /// <summary>
        /// Checks the static settings object to determine
        /// if the supplied key exists in the settings domain.
        /// This WON'T verify if the local object exists, call
        /// GetSettings() to retrieve a copy of the object.
        /// </summary>
        /// <param name="key">Section key to check.</param>
        /// <returns>Bool true it exists bool false it doesn't</returns>
        public static bool HasSettings(string key)
        {
            // Blank keys return false here instead of reaching ContainsKey, which throws on null.
            return !string.IsNullOrWhiteSpace(key) && _sections.ContainsKey(key);
        }
 
		public static object GetSettings(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }
            if (HasSettings(key))
            {
                // This is the registered instance itself, shared by every caller.
                return _sections[key];
            }
            return null;
        }

        /// <summary>
        /// Forgets every loaded section, so the next GetSettings reads its file again.
        /// </summary>
        public static void DropSettings()
        {
            _sections.Clear();
        }
    }
}
