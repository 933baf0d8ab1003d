/*
 * Wraps a driver object as an editable tree node. The constructor collects the GuiFlag arguments
 * of the type into Flags, fills Children through PopulateChildren, and sorts them. If a bool child
 * keyed "Disabled" exists, the constructor ties it to IsDisabled in both directions. AsJToken
 * joins the children's properties into one JSON object. UpdateStructure makes the id children
 * re-read their lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ClickScenarioEditor.Abstractions;
using ClickScenarioEditor.Helpers;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// An object of the driver (the settings, a scenario item or a nested value): one child view
    /// model per public property, built by AssemblyViewModelChildPopulator.
    /// </summary>
    public class AssemblyObjectViewModel : AbstractAssemblyViewModel
    {
        public List<AbstractAssemblyViewModel> Children;
        private bool _isDisabled;

        public AssemblyObjectViewModel(string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description = null, GuiFlags flags = null,
            bool isScenarioItem = false, bool isSettingsItem = false)
            : base(key, obj, type, assembly, changedEventHandler, description)
        {
            IsScenarioItem = isScenarioItem;
            IsSettingsItem = isSettingsItem;
            ChangedEventHandler = changedEventHandler;
            // The type's own GuiFlag attributes (e.g. IsSheetAction), beside those of the property.
            Flags = flags ?? new GuiFlags();
            // Attributes are matched by type name, not by type, so any attribute class named
            // GuiFlagAttribute counts; each of its constructor arguments is passed to SetFlag as
            // text.
            foreach (var attribute in type.CustomAttributes.Where(a => a.AttributeType.Name.Equals("GuiFlagAttribute")))
                foreach (var argument in attribute.ConstructorArguments)
                    Flags.SetFlag(argument.Value.ToString());

            // This fills Children, which the sort and the Disabled lookup below both read, so it
            // has to run first.
            this.PopulateChildren(changedEventHandler);
            // Stable sort: keys named in PropertySortOrder first, the rest in declaration order.
            Children = Children.OrderBy(c => c, Comparer<AbstractAssemblyViewModel>.Create(AssemblyViewChildPopulator.SortViewModelChildComparison)).ToList();

            // Only a bool child keyed exactly "Disabled" is linked; without one,
            // HasDisableProperty stays false and EnableDisableAllOfType skips this item.
            var disabled = Children.OfType<AssemblyBoolViewModel>().FirstOrDefault(c => c.Key == "Disabled");
            if (disabled == null) return;
            HasDisableProperty = true;
            // The field is set directly, so building the item raises no change event and no
            // write-back.
            _isDisabled = Equals(disabled.Object, true);
            // A change to the child's Object updates IsDisabled, and IsDisabled's event writes the
            // new state back to the child; the equality checks on both sides end the loop after
            // one round.
            disabled.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Object)) IsDisabled = Equals(disabled.Object, true);
            };
            ItemDisabledChanged += (sender, args) =>
            {
                if (!Equals(disabled.Object, IsDisabled)) disabled.Object = IsDisabled;
            };
        }

        public PropertyChangedEventHandler ChangedEventHandler { get; }
        public GuiFlags Flags { get; }
        public bool IsScenarioItem { get; set; }
        public bool IsSettingsItem { get; }
        public bool HasDisableProperty { get; set; }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (_isDisabled == value) return;
                _isDisabled = value;
                OnPropertyChanged();
                // This is raised after PropertyChanged, so the Disabled child is written once the
                // new state is already readable.
                ItemDisabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ItemDisabledChanged;

        /// <summary>
        /// Lets the id fields read the app structure again.
        /// </summary>
        public void UpdateStructure()
        {
            // Only direct children are visited; id fields nested deeper are not told to refresh.
            foreach (var idItem in Children.OfType<AssemblyIdItemViewModel>())
                idItem.OnPropertyChanged(nameof(AssemblyIdItemViewModel.Ids));
        }

        public override JToken AsJToken(bool asValue = false)
        {
            // A null object with no children stays null in the file; otherwise only the children
            // whose token is a JProperty are kept, e.g. children Name and Disabled give {"Name":
            // ..., "Disabled": false}.
            JToken value = Object == null && !Children.Any()
                ? JValue.CreateNull()
                : new JObject(Children.Select(c => c.AsJToken()).OfType<JProperty>());
            return asValue ? value : new JProperty(Key, value);
        }
    }
}
