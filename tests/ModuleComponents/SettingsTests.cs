/*
 * Checks the settings store against a JSON file named after a random per-test key in the config
 * folder beside the binaries. Each test builds a Settings object for that key with SampleSettings
 * as the section type. SampleSettings exposes its SampleData through the overridden Settings
 * property. The tests then inspect the written file, the section fetched back by key, or the
 * exception thrown. Dispose deletes the key's file after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModuleComponents.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ModuleComponentsTests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The random suffix gives each test instance its own file name, so tests in this class
        /// never share a config file.
        /// </summary>
        private readonly string key = "i9-" + Guid.NewGuid().ToString("N");

        public void Dispose() => File.Delete(ConfigFile(key));

        public class SampleSettings : SettingsData
        {
            private SampleData _settings = new SampleData();

            public SampleSettings() : base(typeof(SampleData))
            {
            }

            /// <summary>
            /// The setter casts to SampleData, so assigning a value of any other type throws
            /// InvalidCastException.
            /// </summary>
            protected override object Settings
            {
                get { return _settings; }
                set { _settings = (SampleData)value; }
            }

            public SampleData Data => _settings;
        }

        public class SampleData
        {
            public string Name { get; set; } = "default";

            /// <summary>
            /// These defaults are what the first test expects in a newly written file: Name
            /// "default" and Order a, b.
            /// </summary>
            public List<string> Order { get; set; } = new List<string> { "a", "b" };
        }

        private static string ConfigFile(string key) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", key + ".json");

        /// <summary>
        /// The cast assumes the section stored under the key was created from SampleSettings, which
        /// each test's constructor call arranges.
        /// </summary>
        private static SampleSettings Section(string key) => (SampleSettings)ModuleComponents.Settings.Settings.GetSettings(key);

        [Fact]
        public void MissingFileIsWrittenWithDefaults()
        {

            new ModuleComponents.Settings.Settings(key, typeof(SampleSettings));

            Assert.True(ModuleComponents.Settings.Settings.HasSettings(key));
            var written = JObject.Parse(File.ReadAllText(ConfigFile(key)));
            Assert.Equal("default", (string)written["Name"]);
            Assert.Equal(new[] { "a", "b" }, written["Order"].ToObject<string[]>());
        }

        [Fact]
        public void FileValuesReplaceDefaultsAndSaveWritesChangesBack()
        {
            // The config folder may not exist yet in a fresh output directory, so it is created
            // before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(key)));
            File.WriteAllText(ConfigFile(key), "{ \"Name\": \"from file\", \"Order\": [\"z\"] }");

            new ModuleComponents.Settings.Settings(key, typeof(SampleSettings));
            var section = Section(key);

            Assert.Equal("from file", section.Data.Name);
            Assert.Equal(new[] { "z" }, section.Data.Order);

            section.Data.Name = "x";
            section.Save();
            Assert.Equal("x", (string)JObject.Parse(File.ReadAllText(ConfigFile(key)))["Name"]);
        }

        [Fact]
        public void MalformedFileThrowsAndIsLeftAsItWas()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(key)));
            File.WriteAllText(ConfigFile(key), "{ \"Name\": ");

            // The JSON stops right after a property name, so parsing fails. ThrowsAny also accepts
            // subclasses of JsonException, such as JsonReaderException.
            Assert.ThrowsAny<JsonException>(() => new ModuleComponents.Settings.Settings(key, typeof(SampleSettings)));

            Assert.False(ModuleComponents.Settings.Settings.HasSettings(key));
            Assert.Equal("{ \"Name\": ", File.ReadAllText(ConfigFile(key)));
        }
    }
}
