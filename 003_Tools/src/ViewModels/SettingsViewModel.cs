/*
 * Backs the settings window. It reads every *.json file in the config folder beside the entry
 * assembly, lists them, and lets the user edit one top-level property at a time, as text or, for
 * booleans, with a checkbox. An edit moves in three stages: the text box value goes into
 * ValueText, SaveCurrentSetting copies it into the selected PropEntry, and SaveCurrentJson copies
 * PropList entries back into the selected JObject. Selection changes and the save path run these
 * stages first so that no edit is lost. Saving rewrites the parsed files after a confirmation, and
 * restoring deletes them and closes the window held in Window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ModuleComponents.Logging;
using ModuleComponents.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Tools.Interactions;
using Tools.Model;
using Tools.Settings;
using Tools.Views;

namespace Tools.ViewModels
{
    public class SettingsViewModel : BindableBase
    {
        /// <summary>
        /// Back-reference set by SettingsView's injected ViewModel setter; RestoreAll closes it, so
        /// it must be set before a restore is confirmed.
        /// </summary>
        public SettingsView Window;

        public SettingsViewModel()
        {
            ConfigFiles = new List<JObject>();
            ConfigFileNames = new List<string>();
            ValueText = "";
            WarningNotification = new InteractionRequest<INotification>();
            RestoreConfirmation = new InteractionRequest<Confirmation>();

            // Runs during construction, so Directory.GetFiles throws here if the config folder
            // does not exist.
            LoadSettingFiles();

            IsBool = false;
        }

        public InteractionRequest<INotification> WarningNotification { get; set; }

        public InteractionRequest<Confirmation> RestoreConfirmation { get; }

        public ObservableCollection<FileEntry> FileList {get; private set;}
        public ICollectionView FileListBinding { get; private set; }

        public ObservableCollection<PropEntry> PropList {get; private set;}
        public ICollectionView PropListBinding { get; private set; }

        /// <summary>
        /// ConfigFiles holds one entry per listed file, null where parsing failed, so its indexes
        /// match FileList and the grid's SelectedIndex; ConfigFileNames holds full paths only for
        /// files that parsed.
        /// </summary>
        private List<JObject> ConfigFiles { get; }
        private List<string> ConfigFileNames { get; }

        private int FileSelection { get; set; }

        /// <summary>
        /// Pending text of the value editor; it reaches the selected PropEntry only when
        /// SaveCurrentSetting runs, and change notifications for it and the other plain properties
        /// are raised by hand.
        /// </summary>
        public string ValueText { get; set; }

        public JObject CurrentJson { get; set; }

        public PropEntry CurrentEntry { get; set; }

        public bool ValueCheckBox { get; set; }

        public bool IsBool { get; set; }

        /// <summary>
        /// Always the inverse of IsBool; ValueCheckBox_OnChecked ignores the checkbox while this is
        /// true.
        /// </summary>
        public bool IsText => !IsBool;

        private static string ConfigDirectory
        {
            get
            {
                // Resolves to the "config" subfolder of the folder holding the entry assembly, for
                // example X\app.exe gives X\config.
                FileInfo f = new FileInfo( Assembly.GetEntryAssembly().Location );
                return f.DirectoryName + "\\config";
            }
        }

        public bool Unsaved { get; private set; }

        private static bool ShowUnsupportedSettings
        {
            get
            {
                try
                {
                    // Read on every access; a missing key hands null to bool.Parse, which throws,
                    // as does any text other than true or false. The catch then stores
                    // showUnsupported=false in the executable's config file, reloads the section
                    // and returns false, and assigning Value after Add leaves the key holding
                    // false whether or not Add created it.
                    bool parsedValue = bool.Parse( ( System.Configuration.ConfigurationManager.GetSection( "appSettings" ) as System.Collections.Specialized.NameValueCollection )[ "showUnsupported" ] );
                    return parsedValue;
                }
                catch ( Exception )
                {
                    // Default value
                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration( System.Configuration.ConfigurationUserLevel.None );
                    config.AppSettings.Settings.Add( "showUnsupported", "false" );
                    config.AppSettings.Settings[ "showUnsupported" ].Value = "false";
                    config.Save( System.Configuration.ConfigurationSaveMode.Modified );
                    System.Configuration.ConfigurationManager.RefreshSection( "appSettings" );
                    return false;
                }
            }
        }

        private void LoadSettingFiles()
        {
            string[] files = Directory.GetFiles(ConfigDirectory, "*.json");

            FileList = new ObservableCollection<FileEntry>();

            foreach (string fileName in files)
            {
                var configFile = new FileInfo( fileName );
                var configFileName = configFile.Name;
                // The display name is the file name up to its first dot, so "a.b.json" is listed
                // as "a".
                configFileName = configFileName.Split( '.' )[ 0 ];

                var fileEntry = new FileEntry( configFileName);

                FileList.Add( fileEntry );

                JObject json = null;
                using (StreamReader configStreamReader = configFile.OpenText())
                {
                    using ( JsonTextReader reader = new JsonTextReader(configStreamReader) )
                    {
                        try
                        {
                            // A file that fails to parse leaves json null, and so does a top-level
                            // array, because the cast to JObject throws and is caught the same
                            // way.
                            json = (JObject) JObject.ReadFrom( reader );
                        }
                        catch ( Exception )
                        {
                        }
                    }
                }

                // The null is still added so that ConfigFiles stays aligned with FileList; for
                // example a.json valid, b.json broken, c.json valid gives ConfigFiles [A, null, C]
                // and ConfigFileNames [a, c].
                ConfigFiles.Add( json );
                if ( json != null )
                {
                    ConfigFileNames.Add( fileName );
                }
            }

            FileListBinding = CollectionViewSource.GetDefaultView( FileList );
        }

        public void FileList_SelectionChange(DataGrid dg)
        {
            // SaveCurrentSetting must run before SaveCurrentJson, or the latest text edit would
            // not reach the JObject; both run before CurrentJson changes, so edits land in the
            // file that was shown.
            SaveCurrentSetting();
            SaveCurrentJson();

            FileSelection = dg.SelectedIndex;

            if ( FileSelection < 0 || FileSelection > ConfigFiles.Count - 1 ) // Should not happen but...
            {
                return;
            }

            CurrentJson = ConfigFiles[ FileSelection ];

            // A file that failed to parse raises a warning and returns before PropList is rebuilt;
            // with CurrentJson now null, SaveCurrentJson does nothing until another file is
            // chosen.
            if ( CurrentJson == null )
            {
                WarningNotification.Raise(
                    new InformationInteraction
                    {
                        Title = "Format error",
                        Content = "This config file has an unsupported file format.",
                        IsError = true
                    }
                );
                return;
            }

            PropList = new ObservableCollection<PropEntry>();

            foreach ( var kv in CurrentJson.Children<JProperty>() ) {
                var configKey = kv.Name;
                var configValue = kv.Value;

                // Skip unsupported settings like Lists showing as null in the GUI, unless you set the show unsupported to true.
                if ( !ShowUnsupportedSettings && configValue.ToString().Contains( '\n' ) ) {
                    continue;
                }

                // Entries are built from the value's text form, which is what the value editor
                // later shows and compares against.
                var propEntry = new PropEntry(configKey, configValue.ToString());

                PropList.Add( propEntry );
            }

            // A new collection is built for each file, so the view is re-created and the
            // notifications are raised by hand, because these auto-properties do not notify.
            PropListBinding = CollectionViewSource.GetDefaultView( PropList );

            OnPropertyChanged( "PropList" );
            OnPropertyChanged( "PropListBinding" );

            // Clears the editor state so that the next SaveCurrentSetting has nothing to commit.
            CurrentEntry = null;
            ValueText = "";
        }

        private void SaveCurrentJson()
        {
            // Writes PropList back into CurrentJson by key. Properties skipped when listing are
            // skipped here too, so they keep their original tokens.
            if ( CurrentJson == null || PropList == null )
            {
                return;
            }

            foreach ( var kv in CurrentJson.Children<JProperty>() )
            {
                var key = kv.Name;
                var value = kv.Value;

                // Skip unsupported settings like Lists showing as null in the GUI, unless you set the show unsupported to true.
                if ( !ShowUnsupportedSettings && value.ToString().Contains( '\n' ) )
                {
                    continue;
                }

                var items = PropList.Where( entry => entry.Key == key );

                // Not very elegant but it assumes that the PropList might have changed in size since setting the original config json. 
                foreach ( PropEntry item in items )
                {
                    // The value is first stored as given, and only text containing a newline is
                    // re-parsed into an array or object; if that parse fails, the string form
                    // stays and a warning is shown.
                    kv.Value = item.Value;

                    // Attempt to reinterpret a JSON type from an assumed string. An alternative would be to track original JSON type until a change happens, then override with a string. 
                    if ( item.Value.ToString().Contains( "\n" ) )
                    {
                        try
                        {
                            kv.Value = JToken.Parse( item.Value.ToString() );
                        }
                        catch ( Exception ex )
                        {
                            WarningNotification.Raise(
                                new InformationInteraction
                                {
                                    Title = "Format error",
                                    Content = $"In setting \"{item.Key}\": Invalid JSON data.\n\n{ex.Message}",
                                    IsError = true
                                }
                            );
                        }
                    }
                }
            }
        }

        public void PropList_SelectionChange(DataGrid dg)
        {
            // Commits the text edit to the previously selected entry before CurrentEntry is
            // replaced.
            SaveCurrentSetting();

            PropEntry selectedItem = (PropEntry)dg.SelectedValue;

            if ( selectedItem == null )
            {
                dg.SelectedIndex = -1;
                ValueText = "";
                CurrentEntry = null;
            }
            else
            {
                CurrentEntry = selectedItem;
                ValueText = selectedItem.Value.ToString();
            }


            OnPropertyChanged( "ValueText" );

            // With type override allowed, or with nothing selected, the checkbox state is left as
            // it was and only text editing applies.
            if ( General.GetSettings().AllowSettingsTypeOverride || CurrentEntry == null ) 
                return;

            // Boolean entries switch the editor to checkbox mode and preload the tick from the
            // entry.
            IsBool = CurrentEntry.MyOriginalType() == PropEntry.JsonType.JsonBool;
            ValueCheckBox = CurrentEntry.IsTrue();
            OnPropertyChanged( "ValueCheckBox" );
            OnPropertyChanged( "IsBool" );
            OnPropertyChanged( "IsText" );
        }

        private void SaveCurrentSetting()
        {
            // There is nothing to commit when no entry is selected or ValueText is null.
            if ( CurrentEntry == null || ValueText == null )
            {
                return;
            }

            // Only a text difference marks the window as unsaved; committing an unchanged value
            // leaves Unsaved as it is.
            if ( CurrentEntry.Value.ToString() != ValueText )
            {
                Unsaved = true;
            }

            try
            {
                // Overwrite receives the type-override flag before the string is assigned as a
                // JToken; if either step throws, the warning names the JSON type detected in the
                // text and the entry's original type.
                CurrentEntry.Overwrite(General.GetSettings().AllowSettingsTypeOverride);
                CurrentEntry.Value = (JToken) ValueText;
            } catch ( Exception )
            {
                WarningNotification.Raise(
                    new InformationInteraction
                    {
                        Title = "Format error",
                        Content =
                            $"In setting \"{CurrentEntry.Key}\": The input does not match the data type of the field. " +
                            $"Input was {CurrentEntry.DescribeJsonType(CurrentEntry.DetermineJsonType(ValueText))} but expected {CurrentEntry.DescribeJsonType(CurrentEntry.MyOriginalType())}. " +
                            $"The value will be reset.",
                        IsError = true
                    }
                );

            }
        }

        public void ValueTextBlock_TextInput(TextBox sender)
        {
            // Called from the view's key handler, so ValueText follows the text box.
            ValueText = sender.Text;
        }

        public void SaveButton_Click(Button sender)
        {
            // Commits the open edit first, so a change made just before pressing save counts; with
            // nothing unsaved, no dialog is shown and nothing is written. The view's Closing
            // handler also calls this, with a null sender.
            SaveCurrentSetting();

            if ( !Unsaved )
                return;

            RestoreConfirmation.Raise(
                new Confirmation
                { 
                    Title = "Close", Content = "Save your changes to the configuration?"
                },
                SaveAll
            );
        }

        private void SaveAll(Confirmation confirmation )
        {
            // Runs as the confirmation callback; a declined dialog writes nothing.
            if ( !confirmation.Confirmed ) return;
            try
            {
                SaveCurrentSetting();
                SaveCurrentJson();

                // Filtering out nulls makes validConfigFiles line up with ConfigFileNames, which
                // only has paths of parsed files, so index i pairs each path with its own JObject.
                var validConfigFiles = ConfigFiles.Where( json => json != null ).ToList();

                int i = 0;
                foreach ( string fileName in ConfigFileNames )
                {
                    // FileMode.Create truncates or creates each file before the indented JSON is
                    // written.
                    using ( FileStream fileStream = File.Open( fileName, FileMode.Create ) )
                    {
                        using ( StreamWriter streamWriter = new StreamWriter( fileStream ) )
                        {
                            using ( JsonTextWriter writer = new JsonTextWriter( streamWriter ) )
                            {
                                Log.Info( $"Save: {fileName}" );
                                writer.Formatting = Formatting.Indented;
                                JsonSerializer serializer = new JsonSerializer();
                                serializer.Serialize( writer, validConfigFiles[ i ] );
                                i++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex )
            {
                // Any failure, including one after some files were already written, shows the
                // message and returns before DropSettings.
                WarningNotification.Raise(
                    new InformationInteraction
                    { 
                        Title = "Save error", 
                        Content = $"Could not save due to an error.\n\n{ex.Message}", IsError = true
                    }
                );
                return;
            }

            // Regenerate settings object
            ModuleComponents.Settings.Settings.DropSettings();
        }

        public bool IsTxtAllowed(string text)
        {
            // Used by the view's TextChanged handler to accept or roll back each change; for
            // example an int entry accepts "42" but rejects "4x" and the empty string, because
            // int.TryParse fails on both.
            if ( General.GetSettings().AllowSettingsTypeOverride )
                return true;

            switch ( CurrentEntry?.MyOriginalType() )
            {
                // No selected entry means no text is accepted.
                case null:
                    return false;
                case PropEntry.JsonType.JsonString:
                    return true;
                case PropEntry.JsonType.JsonFloat:
                    return float.TryParse( text, out float _ );
                case PropEntry.JsonType.JsonInt:
                    return int.TryParse( text, out int _);
                case PropEntry.JsonType.JsonBool:
                    return true; // Takes a checkbox
                default:
                    return true;
            }
        }

        public void ValueCheckBox_OnChecked(bool? isChecked)
        {
            // Only boolean mode uses the checkbox; a tick becomes the text True and a cleared box
            // becomes False, which SaveCurrentSetting then commits.
            if ( !isChecked.HasValue || IsText )
            {
                return;
            }

            ValueText = isChecked.Value.ToString();
        }

        public void RestoreButton_Click(Button sender)
        {
            // Restore only asks first; RestoreAll does the work in the confirmation callback.
            RestoreConfirmation.Raise(
                new Confirmation
                {
                    Title = "Restore settings",
                    Content = "Do you want to restore all settings to their default values?"
                },
                RestoreAll
            );
        }

        private void RestoreAll( Confirmation confirmation )
        {
            if ( !confirmation.Confirmed ) return;
            
            // Deletes only the files that parsed, since ConfigFileNames lists nothing else;
            // unparsable files stay on disk.
            foreach ( string fileName in ConfigFileNames )
            {
                var file = new FileInfo( fileName );
                file.Delete(); // Files will automatically be regenerated with default values when the application loads the setting.
            }

            // Regenerate settings object
            ModuleComponents.Settings.Settings.DropSettings();

            WarningNotification.Raise(
                new InformationInteraction
                { 
                    Title = "Saved",
                    Content = "All defaults have been restored. The application might need to be restarted before all settings are visible.",
                    IsError = false 
                }
            );

            // Clear settings so that there will be no prompt in the settings window.
            Unsaved = false;
            // Closing runs SettingsView's Closing handler, which calls SaveButton_Click.
            Window.Close();

        }
    }
}
