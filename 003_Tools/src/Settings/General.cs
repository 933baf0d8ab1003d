using ModuleComponents.Settings;

namespace Tools.Settings
{
    public class General : SettingsData
    {
        private const string SETTINGS_KEY = "General";

        private GeneralData _settings;

        public General() : base(typeof (GeneralData))
        {
            _settings = new GeneralData();
        }

        #region implemented abstract members of SettingsData

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        protected override object Settings
        {
            get { return _settings; }
            // Throws an invalid cast exception if the stored value is not GeneralData.
            set { _settings = (GeneralData) value; }
        }

        #endregion;

        /// <summary>
        /// Convenience method to set access the settings class
        /// </summary>
        /// <returns>Settings Data</returns>
        public static GeneralData GetSettings()
        {
            if (!ModuleComponents.Settings.Settings.HasSettings(SETTINGS_KEY))
            {
                // Constructing the settings object registers it under the key as a side effect, so
                // the lookup below finds it.
                new ModuleComponents.Settings.Settings(SETTINGS_KEY, typeof(General));
            }
            
            // The cast assumes whatever is registered under this key is a General instance;
            // anything else makes this throw a null reference exception.
            return (ModuleComponents.Settings.Settings.GetSettings(SETTINGS_KEY) as General).Settings as GeneralData;
        }
    }


    public class GeneralData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralData"/> class.
        /// </summary>
        public GeneralData()
        {
            // Users may not override a setting's type unless this is turned on.
            AllowSettingsTypeOverride = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether let user allow settings type override.
        /// </summary>
        /// <value><c>true</c> if allow settings type override; otherwise, <c>false</c>.</value>
        public bool AllowSettingsTypeOverride { get; set; }
    }
}
