using System;
using System.IO;
using Newtonsoft.Json;

namespace ModuleComponents.Settings
{
    /// <summary>
    /// Abstract class that holds the arbitrary settings for
    /// each module.
    /// </summary>
    public abstract class SettingsData
    {
        /// <summary>
        /// Private field to hold the type of object
        /// inheriting this interface.
        /// </summary>
        private readonly Type _objectType;

        /// <summary>
        /// Basic Json serializer instance that replaces existing objects on deserialization.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer { ObjectCreationHandling = ObjectCreationHandling.Replace };

        /// <summary>
        /// Constructor that sets the object type.
        /// </summary>
        /// <param name="objectType">Serialized object type (this)</param>
        protected SettingsData(Type objectType)
        {
            // This type is passed to both Serialize and Deserialize, and Load assigns whatever
            // Deserialize builds for it to Settings.
            _objectType = objectType;
        }

        /// <summary>
        /// Function to force the serialization of the
        /// object back to the connected source.
        /// </summary>
        public void Save()
        {
            // The Settings constructor sets SettingsFile before its first Load or Save; an
            // instance built elsewhere must set it too.
            if (SettingsFile == null)
            {
                throw new FileNotFoundException(string.Format("Settings file<{0}> not found", Key));
            }

            // Ensure we remove any old copies
            SettingsFile.Delete();

            // scope the file
            using (var file = SettingsFile.OpenWrite())
            {
                // OpenWrite does not truncate, so the Delete above keeps a shorter write from
                // leaving old trailing bytes in the file.
                using (StreamWriter sw = new StreamWriter(file))
                {
                    using (var writer = new JsonTextWriter(sw))
                    {
                        writer.Formatting = Formatting.Indented;
                        // The text only reaches disk once the writer, stream writer and file are
                        // disposed, innermost first.
                        _serializer.Serialize(writer, Settings, _objectType);
                    }
                }
            }
        }

        /// <summary>
        /// Function to call when loading the
        /// serialized data.
        /// </summary>
        public void Load()
        {
            if (SettingsFile == null)
            {
                throw new FileNotFoundException(string.Format("Settings file<{0}> not found", Key));
            }

            // OpenText reads UTF-8, matching the StreamWriter default used in Save.
            using (var file = SettingsFile.OpenText())
            {
                using (var reader = new JsonTextReader(file))
                {
                    // The Replace setting makes values read from the file replace collections the
                    // constructor already filled, instead of adding to them.
                    Settings = _serializer.Deserialize(reader, _objectType);
                }
            }
        }

        /// <summary>
        /// Defines the serialized data type so that
        /// we can use the Json.NET library to serialize
        /// and manage all of our settings easily.
        /// </summary>
        protected abstract object Settings { get; set; }

        /// <summary>
        /// Converted settings key that resolves to a locally
        /// serialized data section based upon the settings key field.
        /// </summary>
        internal string Key { get; set; }

        /// <summary>
        /// File information associated with the working settings file.
        /// </summary>
        [JsonIgnore]
        public FileInfo SettingsFile { get; set; }
    }
}
