/*
 * Checks that GetExerciserList orders driver folders as the GuiSettings sort order lists them and
 * marks unlisted ones as custom. The constructor creates three i9- folders under the output
 * folder's SDKExerciser directory, each holding the two empty files the test gives a driver, and
 * Dispose deletes them.
 */
using System;
using System.IO;
using System.Linq;
using ModuleComponents.Helpers;
using ModuleComponents.Settings;
using Xunit;

namespace Tests.ModuleComponentsTests
{
    public class ExerciserHelperTests : IDisposable
    {
        private static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser");
        private static readonly string[] Folders = { "i9-old", "i9-custom", "i9-new" };

        public ExerciserHelperTests()
        {
            foreach (var folder in Folders)
            {
                var dir = Directory.CreateDirectory(Path.Combine(Root, folder)).FullName;
                File.WriteAllText(Path.Combine(dir, "SDKExerciserService.Driver.dll"), "");
                File.WriteAllText(Path.Combine(dir, "SDKExerciserConsole.exe"), "");
            }
        }

        public void Dispose()
        {
            foreach (var folder in Folders)
                Directory.Delete(Path.Combine(Root, folder), true);
        }

        [Fact]
        public void DriversFollowTheSortOrderSettingAndUnlistedOnesAreCustom()
        {
            var config = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config")).FullName;
            File.WriteAllText(Path.Combine(config, "GuiSettings.json"), "{ \"ExerciserSortOrder\": [\"i9-new\", \"i9-old\"] }");
            // Constructing Settings is the only step between writing the file and listing the
            // drivers; the instance itself is not kept.
            new ModuleComponents.Settings.Settings("GuiSettings", typeof(GuiSettings));

            var drivers = ExerciserHelper.GetExerciserList().Where(d => d.Name.StartsWith("i9-")).ToList();

            // Listed folders come first in the setting's order, and i9-custom, missing from it,
            // comes last.
            Assert.Equal(new[] { "i9-new", "i9-old", "i9-custom" }, drivers.Select(d => d.Name));
            Assert.Equal(new[] { false, false, true }, drivers.Select(d => d.IsCustom));
            Assert.All(drivers, d => Assert.Equal(Path.Combine(Root, d.Name, "SDKExerciserConsole.exe"), d.Executable.FullName));
        }
    }
}
