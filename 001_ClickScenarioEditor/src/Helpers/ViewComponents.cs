/*
 * Builds the red "-" remove button and runs the dependency hider, which shows or hides property
 * views in an object's panel based on the current values of the enum and bool views in that same
 * panel. The public ApplyDependencyHider looks up the object's Key in the settings'
 * ScenarioItemPropertyHiderMap. The private overload then collapses every key in the map's Hide
 * list, gathers the Show lists matched by each enum and bool child's current value, and makes
 * those views visible. On the first pass it subscribes to each of those views' ValueChanged event,
 * so any later change reruns the pass without subscribing again.
 */
using ClickScenarioEditor.Abstractions;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ClickScenarioEditor.Views;
using ModuleComponents.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClickScenarioEditor.Helpers
{
    public static class ViewComponents
    {
        /// <summary>
        /// A fixed 14 by 14 button. The caller attaches the click handler.
        /// </summary>
        public static Button RemoveButton(string tooltip = "Remove item")
        {
            return new Button()
            {
                Content = "-",
                Margin = new Thickness(0, 0, 3, 0),
                Padding = new Thickness(0, -4, 0, 0),
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#e03e38"),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13,
                Width = 14,
                Height = 14,
                Foreground = Brushes.White,
                ToolTip = tooltip
            };
        }

        #region DependencyHider
        /// <summary>
        /// Returns the keys to show for one child. The child's Key selects an entry in
        /// ShowPropertiesMap, and the first pair whose key matches the child's current value
        /// supplies the list. The list is empty if the Key is absent, no pair matches, or the child
        /// is neither an enum nor a bool.
        /// </summary>
        private static IEnumerable<string> GetPropertiesToShow(AbstractAssemblyViewModel viewModel, AbstractAssemblyViewModel childViewModel, ScenarioItemPropertyHiderMap hiderMap)
        {
            var showProperties = new List<string>();

            if (!hiderMap.ShowPropertiesMap.ContainsKey(childViewModel.Key)) return showProperties;

            var cvmMap = hiderMap.ShowPropertiesMap[childViewModel.Key];

            var vm = childViewModel as AssemblyEnumViewModel;
            if (vm != null)
            {
                var enumVal = vm.Value;

                foreach (var pair in cvmMap)
                {
                    // See if it auto-parses.
                    var memberVal = pair.Key;

                    // With a string, Enum.IsDefined checks member names case-sensitively, so a
                    // pair key that is not an exact member name is skipped before it is parsed.
                    if (!Enum.IsDefined(vm.Type, memberVal)) continue;

                    object outVal;
                    try
                    {
                        outVal = Enum.Parse(vm.Type, memberVal, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "Failed to convert<{0}> to enum type<{1}>", memberVal, viewModel.Type);
                        continue;
                    }

                    // The loop stops at the first match, so at most one pair adds keys.
                    if (!enumVal.Equals(outVal)) continue;

                    showProperties.AddRange(pair.Value);
                    break;
                }

            }
            else if (childViewModel is AssemblyBoolViewModel)
            {
                var objVal = ((AssemblyBoolViewModel)childViewModel).Object;

                foreach (var pair in cvmMap)
                {
                    bool success;

                    // See if it auto-parses.
                    var key = pair.Key;
                    // bool.TryParse ignores case, so a pair key of "True" matches when the bool is
                    // true. Keys that are not booleans are skipped.
                    if (!bool.TryParse(key, out success) || !objVal.Equals(success)) continue;

                    showProperties.AddRange(pair.Value);
                    break;
                }
            }

            return showProperties;
        }

        /// <summary>
        /// Nothing changes when the settings, the map, or an entry for this Key is missing.
        /// </summary>
        public static void ApplyDependencyHider(AssemblyObjectViewModel viewModel, Panel panel)
        {
            var maps = ClickScenarioEditorSettings.GetSettings()?.ScenarioItemPropertyHiderMap;

            // Can't find the Key in the Validator Dependency hider map
            if (maps == null || !maps.ContainsKey(viewModel.Key)) return;

            var hidersMap = maps[viewModel.Key];
            if (hidersMap == null) return;

            ApplyDependencyHider(true, viewModel, hidersMap, panel);
        }

        /// <summary>
        /// Hiding runs before showing, so a key that is both in Hide and in a matched Show list
        /// ends up visible. Views named in neither list keep their current visibility.
        /// </summary>
        private static void ApplyDependencyHider(bool subscribe, AbstractAssemblyViewModel viewModel, ScenarioItemPropertyHiderMap hiderMap, Panel panel)
        {
            // Hide properties
            TogglePropertiesVisibility(false, hiderMap.Hide.ToList(), panel);

            var showProperties = new List<string>();

            // Enum
            var enumViews = panel.Children.OfType<AssemblyEnumView>().ToList();
            if (enumViews.Any())
            {
                enumViews.ForEach(e =>
                {
                    // Except keeps keys that several children share from being added twice.
                    showProperties.AddRange(GetPropertiesToShow(viewModel, e.ViewModel, hiderMap).Except(showProperties));

                    // Only the first call subscribes. Reruns pass false, so each view keeps
                    // exactly one handler, added the first time.
                    if (!subscribe) return;
                    // Attach event 
                    e.ValueChanged += (sender, args) => ApplyDependencyHider(false, viewModel, hiderMap, panel);
                });
            }
            //Bool
            var boolViews = panel.Children.OfType<AssemblyBoolView>().ToList();
            if (boolViews.Any())
            {
                boolViews.ForEach(e =>
                {
                    showProperties.AddRange(GetPropertiesToShow(viewModel, e.ViewModel, hiderMap).Except(showProperties));

                    if (!subscribe) return;
                    // Attach event 
                    e.ValueChanged += (sender, args) => ApplyDependencyHider(false, viewModel, hiderMap, panel);
                });
            }
            TogglePropertiesVisibility(true, showProperties, panel);
        }

        /// <summary>
        /// Does nothing for an empty panel or an empty list. Each child's key comes from its view
        /// model; a view type that is not supported logs a warning and is left as it is.
        /// </summary>
        private static void TogglePropertiesVisibility(bool visible, IList<string> propertyList, Panel panel)
        {
            if (panel.Children.Count < 1 || !propertyList.Any()) return;

            foreach (var childView in panel.Children.OfType<UIElement>())
            {
                string key = string.Empty;

                switch (ViewSwitchHelper.GetViewType(childView))
                {
                    case ViewSwitchHelper.ViewTypes.AssemblyArrayView:
                        key = ((AssemblyArrayView)childView).ViewModel.Key;
                        break;
                    case ViewSwitchHelper.ViewTypes.AssemblyBoolView:
                        key = ((AssemblyBoolView)childView).ViewModel.Key;
                        break;
                    case ViewSwitchHelper.ViewTypes.AssemblyEnumView:
                        key = ((AssemblyEnumView)childView).ViewModel.Key;
                        break;
                    case ViewSwitchHelper.ViewTypes.AssemblyIdItemView:
                        key = ((AssemblyIdItemView)childView).ViewModel.Key;
                        break;
                    case ViewSwitchHelper.ViewTypes.AssemblyItemView:
                        key = ((AssemblyItemView)childView).ViewModel.Key;
                        break;
                    case ViewSwitchHelper.ViewTypes.AssemblyObjectView:
                        key = ((AssemblyObjectView)childView).ViewModel.Key;
                        break;
                    default:
                        Log.Warn("Viewtype<{0}> not supported in AssemblyObjectView::TogglePropertiesVisibility", childView.GetType().ToString());
                        break;
                }

                if (!string.IsNullOrWhiteSpace(key))
                {
                    TogglePropertyVisability(key, childView, propertyList, visible);
                }
            }
        }

        /// <summary>
        /// Contains here uses the default comparer, so keys must match case exactly, unlike the
        /// case-insensitive lookups against the settings lists.
        /// </summary>
        private static void TogglePropertyVisability(string key, UIElement uiElement, IEnumerable<string> propertyList, bool visible)
        {
            if (propertyList.Contains(key))
            {
                uiElement.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion
    }

}
