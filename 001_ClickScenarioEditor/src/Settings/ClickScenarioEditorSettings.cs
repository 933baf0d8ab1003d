using ModuleComponents.Settings;

namespace ClickScenarioEditor.Settings
{
    public class ClickScenarioEditorSettings : SettingsData
    {
        private ClickScenarioEditorSettingsData _settings;

        public ClickScenarioEditorSettings()
            : base( typeof(ClickScenarioEditorSettingsData) )
        {
            _settings = new ClickScenarioEditorSettingsData();
        }

        /// <summary>
        /// The base class reads and replaces the data through this property; the setter expects a
        /// ClickScenarioEditorSettingsData.
        /// </summary>
        protected override object Settings
        {
            get
            {
                return _settings;
            }

            set
            {
                _settings = (ClickScenarioEditorSettingsData) value;
            }
        }

        /// <summary>
        /// Registers the "ClickScenarioSettings" entry on first use, so later calls reuse the same
        /// shared instance.
        /// </summary>
        public static ClickScenarioEditorSettingsData GetSettings()
        {
            if ( !ModuleComponents.Settings.Settings.HasSettings( "ClickScenarioSettings" ) )
            {
                new ModuleComponents.Settings.Settings( "ClickScenarioSettings", typeof(ClickScenarioEditorSettings) );
            }

            // The cast through object is needed because the store's return type does not convert
            // directly to this class.
            return ((ClickScenarioEditorSettings) (object) ModuleComponents.Settings.Settings.GetSettings( "ClickScenarioSettings" )).Settings as ClickScenarioEditorSettingsData;
        }
    }
}
