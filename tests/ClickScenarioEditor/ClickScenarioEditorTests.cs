/*
 * Exercises the scenario editor end to end against the driver assembly. A JSON scenario is written
 * to a temporary folder and opened into a ScenarioViewModel through SdkExerciserAssembly. It is
 * then edited through the child view models, saved the way Combine builds it, and read back both
 * by the driver's own Config and Scenario parsers and by the editor again. A second test fetches
 * an app structure and checks that the sheet and object id pickers are filled from it, with object
 * ids following the sheet chosen by the preceding ChangeSheet item.
 */
using System;
using System.IO;
using System.Linq;
using ClickScenarioEditor;
using ClickScenarioEditor.Helpers;
using ClickScenarioEditor.ViewModels;
using Newtonsoft.Json.Linq;
using Prism.Events;
using SDKExerciserService.Driver.Workers;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using Xunit;

namespace ClickScenarioEditorTests
{
    /// <summary>
    /// Tests sharing this collection name run one after another, never in parallel with each other.
    /// </summary>
    [Collection("SDKExerciserConsole")]
    public class ClickScenarioEditorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder;
        /// Dispose removes it again.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// Open loads the driver from beside the test binaries unless a path is given.
        /// </summary>
        private static readonly string DriverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciserService.Driver.dll");

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// The five items cover a label, an array value, a disabled delay, an action with no
        /// fields, and an action the driver does not know; the unknown one is disabled, which lets
        /// the driver skip it when it reads the saved file.
        /// </summary>
        private const string ScenarioFile = @"{
  ""Server"": ""localhost"", ""App"": ""Sales"", ""ConnectionType"": ""NTLM"", ""Iterations"": 3,
  ""scenario"": [
    { ""action"": ""ChangeSheet"", ""Name"": ""sheet1"", ""label"": ""first sheet"" },
    { ""action"": ""Select"", ""Name"": ""obj1"", ""Type"": ""Values"", ""Values"": [1, 2] },
    { ""action"": ""TimerDelay"", ""Distribution"": ""Constant"", ""Param1"": 2.0, ""Disabled"": true },
    { ""action"": ""ClearAll"" },
    { ""action"": ""NoSuchAction"", ""Foo"": 1, ""Disabled"": true }
  ]
}";

        /// <summary>
        /// Builds the view model from settings that the driver assembly parses from the file, and
        /// passes on the same FileInfo.
        /// </summary>
        private static ScenarioViewModel Open(string path, string driverPath = null)
        {
            var assembly = new SdkExerciserAssembly(driverPath ?? DriverPath);
            var file = new FileInfo(path);
            return new ScenarioViewModel(assembly, new EventAggregator(), assembly.ParseConfig(file), file);
        }

        // What ScenarioView's Save writes: the settings, with the items under "scenario".
        private static JObject Combine(ScenarioViewModel viewModel)
        {
            // The settings serialize to an object, and its scenario key is replaced by the items
            // in their current editor order.
            var json = (JObject)viewModel.Settings.AsJToken(true);
            json["scenario"] = new JArray(viewModel.ScenarioItems.Select(i => i.AsJToken(true)));
            return json;
        }

        /// <summary>
        /// Single throws unless exactly one child has the key; with the wrong T the as-cast gives
        /// null, which fails at the caller's first member access.
        /// </summary>
        private static T Child<T>(AssemblyObjectViewModel item, string key) where T : class =>
            item.Children.Single(c => c.Key == key) as T;

        /// <summary>
        /// GetProperty returns null for an unknown name, so a misspelled name fails with
        /// NullReferenceException.
        /// </summary>
        private static object Prop(object item, string name) => item.GetType().GetProperty(name).GetValue(item);

        [Fact]
        public void OpenEditSaveGivesTheDriverTheEditedActionsAndOpensAgainTheSame()
        {
            var path = Path.Combine(_dir, "scenario.json");
            File.WriteAllText(path, ScenarioFile);
            var vm = Open(path);
            // A file just opened counts as saved; the edits below must clear this.
            Assert.True(vm.Saved);
            Assert.Equal(new[] { "ChangeSheet", "Select", "TimerDelay", "ClearAll", "NoSuchAction" }, vm.ScenarioItems.Select(i => i.Key));
            // The unknown action gets a view model of its own instead of failing the open, so it
            // can be written back unchanged.
            Assert.IsType<UnsupportedActionViewModel>(vm.ScenarioItems[4]);
            Assert.True(vm.ScenarioItems[2].IsDisabled);
            // Keyed by type name, so the new TimerDelay and Select items below are built from the
            // driver's own types.
            var types = vm.ExerciserAssembly.ScenarioItemList.ToDictionary(i => i.GetType().Name, i => i.GetType());

            // Edit: sheet id, bool setting, enum, array element, insert, add, disable, remove.
            var changeSheet = vm.ScenarioItems[0];
            Child<AssemblyIdItemViewModel>(changeSheet, "Name").Value = "sheet2";
            Child<AssemblyBoolViewModel>(vm.Settings, "SSL").Object = true;
            var select = vm.ScenarioItems[1];
            var selectType = Child<AssemblyEnumViewModel>(select, "Type");
            selectType.Value = (Enum)Enum.Parse(selectType.Type, "RandomFromAll");
            var values = Child<AssemblyArrayViewModel>(select, "Values");
            // Appends 3 after the existing 1 and 2, giving the [1, 2, 3] checked after the read
            // back.
            values.AddChild(3, typeof(int), values.ChangedEventHandler);
            var delay = vm.CreateScenarioItem("TimerDelay", Activator.CreateInstance(types["TimerDelay"]));
            // Values are entered as text; "7.5" comes back from the driver as the double 7.5.
            Child<AssemblyItemViewModel>(delay, "Param1").Value = "7.5";
            vm.InsertScenarioItem(1, delay);
            var added = vm.AddScenarioItem("Select", Activator.CreateInstance(types["Select"]));
            Child<AssemblyIdItemViewModel>(added, "Name").Value = "obj2";
            // After the insert the order is ChangeSheet, new TimerDelay, Select, old TimerDelay,
            // ClearAll, NoSuchAction, added Select. So index 4 disables ClearAll, and index 3,
            // removed next, is the original disabled delay.
            vm.ScenarioItems[4].IsDisabled = true;
            // True means the item was found and removed.
            Assert.True(vm.RemoveScenarioItem(vm.ScenarioItems[3]));
            Assert.False(vm.Saved);

            var saved = Path.Combine(_dir, "saved.json");
            File.WriteAllText(saved, Combine(vm).ToString());

            // The driver reads it back: the unknown disabled action is skipped.
            var config = Config.ParseConfigFile(new FileInfo(saved));
            // SSL was set through the settings view model, while Iterations and ConnectionType
            // were never edited and survive unchanged.
            Assert.True(config.SSL);
            Assert.Equal(3, config.Iterations);
            Assert.Equal(Config.ConnectionTypes.NTLM, config.ConnectionType);
            var items = Scenario.DeserializeScenarioItems(config.Scenario).ToList();
            // Of the six editor items, the driver skips the disabled NoSuchAction, leaving five
            // with ClearAll as the disabled fourth.
            Assert.Equal(new[] { "ChangeSheet", "TimerDelay", "Select", "ClearAll", "Select" }, items.Select(i => i.GetType().Name));
            Assert.Equal("sheet2", Prop(items[0], "Name"));
            // The label was not edited but is still carried through the save.
            Assert.Equal("first sheet", items[0].Label);
            Assert.Equal(7.5, ((TimerDelay)items[1]).Param1);
            Assert.Equal(SelectRandom.SelectionType.RandomFromAll, ((Select)items[2]).Type);
            Assert.Equal(new[] { 1, 2, 3 }, ((Select)items[2]).Values);
            Assert.Equal(new[] { false, false, false, true, false }, items.Select(i => i.Disabled));
            Assert.Equal("obj2", ((Select)items[4]).Name);

            // Open shows the same items again, unknown action included.
            var reopened = Open(saved);
            // The reopened scenario must match in keys, order and JSON, so the unknown action is
            // neither lost nor moved.
            Assert.Equal(vm.ScenarioItems.Select(i => i.Key), reopened.ScenarioItems.Select(i => i.Key));
            Assert.True(JToken.DeepEquals(Combine(vm)["scenario"], Combine(reopened)["scenario"]));
        }

        [Fact]
        public async System.Threading.Tasks.Task ConnectFillsTheIdPickersFromTheSheetChangedToBefore()
        {
            // The driver beside the tests, with the real console (014) beside it, against the engine stand-in's sample app.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenario"));
            var path = Path.Combine(_dir, "scenario.json");
            // The ChangeSheet item now names the sheet whose objects include bar-1, the object the
            // Select item names.
            File.WriteAllText(path, ScenarioFile.Replace("sheet1", "overview").Replace("obj1", "bar-1"));
            var vm = Open(path);
            var sheetIds = Child<AssemblyIdItemViewModel>(vm.ScenarioItems[0], "Name");
            var objectIds = Child<AssemblyIdItemViewModel>(vm.ScenarioItems[1], "Name");
            var sheetIdsRefreshed = false;
            // Records a refresh of Ids; such a refresh leaves Value alone, so Saved stays true.
            sheetIds.PropertyChanged += (s, e) => sheetIdsRefreshed |= e.PropertyName == nameof(AssemblyIdItemViewModel.Ids);
            vm.OnLoaded();

            // What ScenarioView's Connect sends: the settings without the scenario.
            await vm.ExerciserAssembly.DoGetAppStructure(((JProperty)vm.Settings.AsJToken()).Value.ToString());

            Assert.True(vm.HasStructure);
            // The sheet picker already in the scenario is told to read the sheets; nothing was edited.
            Assert.True(sheetIdsRefreshed);
            Assert.True(vm.Saved);
            // Sheet order is not asserted, hence the sort; Ids here holds Sheet objects.
            Assert.Equal(new[] { "details", "overview" }, sheetIds.Ids.Cast<ClickScenarioEditor.AppConnector.Sheet>().Select(s => s.Id).OrderBy(id => id));
            // The first word of each entry's text is its object id, listed for the overview sheet
            // set in the ChangeSheet item.
            Assert.Equal(new[] { "fp-1", "bar-1", "tbl-1" }, objectIds.Ids.Select(o => o.ToString().Split(' ')[0]));
            // Choosing another sheet is an edit, and the following Select's picker switches to
            // that sheet's objects.
            sheetIds.Value = "details";
            Assert.False(vm.Saved);
            Assert.Equal(new[] { "fp-2", "pivot-1", "line-1" }, objectIds.Ids.Select(o => o.ToString().Split(' ')[0]));
            // A reply that reports an error is raised as WarningException rather than parsed.
            Assert.Throws<System.ComponentModel.WarningException>(() => vm.ExerciserAssembly.ParseAppStructureResults("ERROR: no app"));
            // A reply without a library section skips what refers to it.
            vm.ExerciserAssembly.ParseAppStructureResults(@"{""sheets"": {""s"": {""Children"": [{""Id"": ""v"", ""DimensionLibraryId"": ""d"", ""Measures"": [{""libraryid"": ""m""}, {""Measure"": ""Sum(X)""}]}]}}}");
            // The measure that only refers to the library is dropped and the inline one is kept;
            // the child itself stays despite its dimension library id.
            Assert.Equal(new[] { "Sum(X)" }, vm.ExerciserAssembly.Sheets.Single().Children.Single().Measure);
        }
    }
}
