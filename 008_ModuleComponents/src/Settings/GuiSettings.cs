using System.Collections.Generic;

namespace ModuleComponents.Settings
{
    /// <summary>
    /// Settings of the GUI itself (config/GuiSettings.json).
    /// </summary>
    public class GuiSettings : SettingsData
    {
        private const string SETTINGS_KEY = "GuiSettings";

        private GuiSettingsData _settings;

        public GuiSettings() : base(typeof(GuiSettingsData))
        {
            _settings = new GuiSettingsData();
        }

        protected override object Settings
        {
            get { return _settings; }
            set { _settings = (GuiSettingsData)value; }
        }

        /// <summary>
        /// Convenience method to access the settings, loading them on first use.
        /// </summary>
        public static GuiSettingsData GetSettings()
        {
            if (!ModuleComponents.Settings.Settings.HasSettings(SETTINGS_KEY))
            {
                new ModuleComponents.Settings.Settings(SETTINGS_KEY, typeof(GuiSettings));
            }

            return (ModuleComponents.Settings.Settings.GetSettings(SETTINGS_KEY) as GuiSettings).Settings as GuiSettingsData;
        }
    }

    public class GuiSettingsData
    {
        public GuiSettingsData()
        {
            ExerciserSortOrder = new List<string>();
        }

        /// <summary>
        /// Exerciser folder names in the order the menus list them; drivers in other folders come
        /// after them and are flagged as custom.
        /// </summary>
        public List<string> ExerciserSortOrder { get; set; }
    }
}
