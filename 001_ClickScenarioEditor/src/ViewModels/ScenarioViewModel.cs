using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ClickScenarioEditor.Interactions;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// The editor of one scenario/config file for one driver version: the driver's Config as
    /// Settings, and the scenario's actions as ScenarioItems (in file order).
    /// </summary>
    public class ScenarioViewModel : BindableBase
    {
        public enum UpdateIdsMethod
        {
            FindParentSheet
        }

        private readonly PropertyChangedEventHandler _changedEventHandler;
        private FileInfo _configFile;
        private bool _saved;
        private bool _isConnecting;
        private string _connectionGuideText = string.Empty;

        /// <summary>
        /// A new scenario: the driver's default Config and no actions.
        /// </summary>
        public ScenarioViewModel(string driverPath, IEventAggregator eventAggregator)
            : this(new SdkExerciserAssembly(driverPath), eventAggregator, null, null)
        {
        }

        /// <summary>
        /// A scenario opened from configFile, parsed into config by SdkExerciserAssembly.ParseConfig.
        /// With no file, config may be null and the driver's default Config is used.
        /// </summary>
        public ScenarioViewModel(SdkExerciserAssembly assembly, IEventAggregator eventAggregator, object config, FileInfo configFile)
        {
            if (config == null && configFile != null) throw new ArgumentException("Not a valid config file", nameof(config));
            ExerciserAssembly = assembly;
            EventAggregator = eventAggregator;
            WarningNotification = new InteractionRequest<InformationInteraction>();
            YesNoConfirmationRequest = new InteractionRequest<Confirmation3WayInteraction>();
            // A refreshed id list (Ids) is no edit of the scenario.
            _changedEventHandler = (sender, args) => { if (args.PropertyName != nameof(AssemblyIdItemViewModel.Ids)) Saved = false; };
            config = config ?? assembly.Config;

            Settings = new AssemblyObjectViewModel("Settings", config, config.GetType(), assembly, _changedEventHandler, isSettingsItem: true);
            ScenarioItems = new List<AssemblyObjectViewModel>();
            var scenario = config.GetType().GetProperty("Scenario")?.GetValue(config) as JArray;
            foreach (var jToken in scenario ?? new JArray())
            {
                var action = (string)(jToken as JObject)?.GetValue("action", StringComparison.InvariantCultureIgnoreCase);
                var item = ExerciserAssembly.ScenarioItemList.FirstOrDefault(i => i.GetType().Name == action);
                ScenarioItems.Add(item != null
                    ? CreateScenarioItemFromJson(new JProperty(action, jToken), item.GetType(), action)
                    : new UnsupportedActionViewModel(action ?? "Unsupported", new UnsupportedObject(jToken), typeof(UnsupportedObject), assembly, _changedEventHandler) { IsScenarioItem = true });
            }

            _configFile = configFile;
            _saved = configFile != null;
            ExerciserAssembly.StructureChanged += (sender, args) =>
            {
                OnPropertyChanged(nameof(HasStructure));
                UpdateAllIdItems();
            };
        }

        public SdkExerciserAssembly ExerciserAssembly { get; }
        public IEventAggregator EventAggregator { get; }
        public InteractionRequest<InformationInteraction> WarningNotification { get; }
        public InteractionRequest<Confirmation3WayInteraction> YesNoConfirmationRequest { get; }
        public AssemblyObjectViewModel Settings { get; }
        public List<AssemblyObjectViewModel> ScenarioItems { get; }

        public string Title => (ConfigFile?.Name ?? "New scenario") + (Saved ? "" : " *");
        public string Tooltip => ConfigFile?.FullName ?? ExerciserAssembly.Location;
        public bool HasStructure => ExerciserAssembly.HasStructure;

        public FileInfo ConfigFile
        {
            get { return _configFile; }
            set
            {
                SetProperty(ref _configFile, value);
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Tooltip));
            }
        }

        public bool Saved
        {
            get { return _saved; }
            set
            {
                if (SetProperty(ref _saved, value)) OnPropertyChanged(nameof(Title));
            }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            set { SetProperty(ref _isConnecting, value); }
        }

        #region Connection guide
        /// <summary>
        /// What Connect found, newest line first.
        /// </summary>
        public string ConnectionGuideText
        {
            get { return _connectionGuideText; }
            private set { SetProperty(ref _connectionGuideText, value); }
        }

        public void ConnectionGuideReset()
        {
            IsConnecting = true;
            ConnectionGuideText = "Connecting...";
        }

        public void PrependConnectionGuideText(string text)
        {
            ConnectionGuideText = text + Environment.NewLine + ConnectionGuideText;
        }

        public void ConnectionGuideFail()
        {
            PrependConnectionGuideText("Connection to app failed");
        }

        public void ConnectionGuideSuccess()
        {
            ConnectionGuideText = "Connected, app structure updated";
        }
        #endregion

        #region Scenario items
        public AssemblyObjectViewModel CreateScenarioItem(string name, object item)
        {
            return new AssemblyObjectViewModel(name, item, item.GetType(), ExerciserAssembly, _changedEventHandler, isScenarioItem: true);
        }

        /// <summary>
        /// jProperty.Value is the item's JSON object; type is the driver's item class for it.
        /// </summary>
        public AssemblyObjectViewModel CreateScenarioItemFromJson(JProperty jProperty, Type type, string key)
        {
            var viewModel = CreateScenarioItem(key, jProperty.Value.ToObject(type));
            SetIdEvents(viewModel);
            return viewModel;
        }

        /// <summary>
        /// Appends a new item of the given driver class (from the Add button).
        /// </summary>
        public AssemblyObjectViewModel AddScenarioItem(string name, object item)
        {
            var viewModel = CreateScenarioItem(name, item);
            AddScenarioItem(viewModel);
            SetIdEvents(viewModel);
            UpdateIds(UpdateIdsMethod.FindParentSheet, viewModel);
            return viewModel;
        }

        public void AddScenarioItem(AssemblyObjectViewModel viewModel)
        {
            ScenarioItems.Add(viewModel);
            Saved = false;
        }

        public void InsertScenarioItem(int index, AssemblyObjectViewModel viewModel)
        {
            ScenarioItems.Insert(index, viewModel);
            Saved = false;
        }

        public bool RemoveScenarioItem(AssemblyObjectViewModel viewModel)
        {
            if (!ScenarioItems.Remove(viewModel)) return false;
            Saved = false;
            return true;
        }

        /// <summary>
        /// Switches every item of the same type to the opposite of this item's state.
        /// </summary>
        public void EnableDisableAllOfType(AssemblyObjectViewModel viewModel)
        {
            var disable = !viewModel.IsDisabled;
            foreach (var item in ScenarioItems.Where(i => i.Type == viewModel.Type && i.HasDisableProperty))
                item.IsDisabled = disable;
        }
        #endregion

        #region Ids
        /// <summary>
        /// A sheet action (ChangeSheet, CreateSheet) changes the sheet of the items after it, so a
        /// change of its sheet id refreshes every id field.
        /// </summary>
        public void SetIdEvents(AssemblyObjectViewModel viewModel)
        {
            if (!viewModel.Flags.IsSheetAction) return;
            foreach (var idItem in viewModel.Children.OfType<AssemblyIdItemViewModel>())
                idItem.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(AssemblyItemViewModel.Value)) UpdateAllIdItems();
                };
        }

        public void UpdateAllIdItems()
        {
            foreach (var item in ScenarioItems)
                UpdateIds(UpdateIdsMethod.FindParentSheet, item);
        }

        /// <summary>
        /// FindParentSheet: the item's object ids come from the sheet named by the nearest sheet
        /// action before it; sheet id fields are told to read the sheets again.
        /// </summary>
        public void UpdateIds(UpdateIdsMethod method, AssemblyObjectViewModel viewModel)
        {
            var index = ScenarioItems.IndexOf(viewModel);
            var sheetAction = ScenarioItems.Take(Math.Max(index, 0)).LastOrDefault(i => i.Flags.IsSheetAction);
            var sheetId = sheetAction?.Children.OfType<AssemblyIdItemViewModel>().FirstOrDefault()?.Value as string;
            foreach (var idItem in viewModel.Children.OfType<AssemblyIdItemViewModel>())
                idItem.ParentSheetId = sheetId;
        }
        #endregion

        public void OnLoaded()
        {
            UpdateAllIdItems();
        }
    }
}
