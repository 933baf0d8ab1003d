/*
 * Stores the executor's options. A SettingsData subclass wraps one ExecutorSettingsData object,
 * and a static accessor registers that object under a fixed key on first use and returns it.
 */
using ModuleComponents.Settings;

namespace Executor.Settings
{
    public class ExecutorSettings : SettingsData
    {
        const string SETTINGS_KEY = "ExecutorSettings";

        private ExecutorSettingsData _settings;

        public ExecutorSettings() : base(typeof(ExecutorSettingsData))
        {
            _settings = new ExecutorSettingsData();
        }

        /// <summary>
        /// The setter casts, so assigning an object of any other type throws InvalidCastException.
        /// </summary>
        protected override object Settings { get { return _settings; } set { _settings = (ExecutorSettingsData)value; } }

        /// <summary>
        /// Creates the registry entry when the key is absent, then fetches it by key and unwraps
        /// its data object.
        /// </summary>
        public static ExecutorSettingsData GetSettings()
        {
            if (!ModuleComponents.Settings.Settings.HasSettings(SETTINGS_KEY))
                new ModuleComponents.Settings.Settings(SETTINGS_KEY, typeof(ExecutorSettings));

            return ((ExecutorSettings)(object)ModuleComponents.Settings.Settings.GetSettings(SETTINGS_KEY)).Settings as ExecutorSettingsData;
        }
    }

    public class ExecutorSettingsData
    {
        /// <summary>
        /// Defaults are 100 output lines, a 300000 ms kill timeout, and a results folder named
        /// Results, which the view model turns into a full path.
        /// </summary>
        public ExecutorSettingsData()
        {
            DefaultOutputLine = 100;
            TimeoutBeforeProcessKilled = 300000;   // Try graceful cancel, wait 5 minutes before killing the process
            ResultsFolder = "Results";
        }

        public int DefaultOutputLine { get; set; }

        public int TimeoutBeforeProcessKilled { get; set; }

        public string ResultsFolder { get; set; }
    }
}
