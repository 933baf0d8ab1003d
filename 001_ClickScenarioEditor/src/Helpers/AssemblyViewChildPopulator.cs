/*
 * Turns a list of assembly view models into WPF child controls and keeps the controls and the
 * models in step. PopulateChildren walks a view model's Children, and CreateChildView maps each
 * one by its runtime type name to the matching view before adding it to the given panel. When an
 * AssemblyArrayView is passed, each child also gets a remove button whose click takes the child
 * out of the array's ViewModel.Children and then out of its stack panel. AddChildView does the
 * same for a single new item. SortViewModelChildComparison orders view models by where their Key
 * appears in the settings' PropertySortOrder.
 */
using ClickScenarioEditor.Abstractions;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ClickScenarioEditor.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ClickScenarioEditor.Helpers
{
    public static class AssemblyViewChildPopulator
    {
        #region AssemblyObjectView
        public static void PopulateChildren(this AssemblyObjectView view)
        {
            // No array view is passed here, so children of an object view get no remove buttons.
            PopulateChildren(view.ViewModel.Children, view.AssemblyObjectStackPanel);
        }
        #endregion

        #region AssemblyArrayView
        public static void PopulateChildren(this AssemblyArrayView view)
        {
            PopulateChildren(view.ViewModel.Children, view.assemblyArrayStackPanel, view);
        }

        /// <summary>
        /// Each view type has its own AddRemoveButton, so the switch picks the call by exact type
        /// name. The click handler captures both views, so a click removes the very child this
        /// button was built for.
        /// </summary>
        private static void ChildRemoveButton(this AssemblyArrayView view, UserControl childView, string tooltip = "Remove item")
        {
            var rmButton = ViewComponents.RemoveButton(tooltip);

            rmButton.Click += (o, e) => RemoveChildView(view, childView);

            switch (childView.GetType().Name)
            {
                case nameof(AssemblyObjectView):
                    (childView as AssemblyObjectView)?.AddRemoveButton(rmButton);
                    break;
                case nameof(AssemblyItemView):
                    (childView as AssemblyItemView)?.AddRemoveButton(rmButton);
                    break;
                case nameof(AssemblyIdItemView):
                    (childView as AssemblyIdItemView)?.AddRemoveButton(rmButton);
                    break;
                case nameof(AssemblyArrayView):
                    (childView as AssemblyArrayView)?.AddRemoveButton(rmButton);
                    break;
                case nameof(AssemblyEnumView):
                    (childView as AssemblyEnumView)?.AddRemoveButton(rmButton);
                    break;
                case nameof(AssemblyBoolView):
                    (childView as AssemblyBoolView)?.AddRemoveButton(rmButton);
                    break;
            }
        }

        /// <summary>
        /// Stops at once on an empty list. A child whose view model type has no matching view comes
        /// back null and is skipped, so the panel may end up with fewer children than the list.
        /// </summary>
        public static void PopulateChildren(List<AbstractAssemblyViewModel> children, Panel panel, AssemblyArrayView arrayView = null)
        {
            if (!children.Any()) return;

            foreach (var child in children)
            {
                var viewChild = CreateChildView(child, arrayView);

                if (viewChild != null)
                {
                    panel.Children.Add(viewChild);
                }
            }
        }

        /// <summary>
        /// Matches on the exact runtime type name, not on an is check, so a subclass of a listed
        /// view model falls to default and gets no view.
        /// </summary>
        private static UIElement CreateChildView(AbstractAssemblyViewModel viewModel, AssemblyArrayView arrayView = null)
        {
            UserControl view;
            switch (viewModel.GetType().Name)
            {
                case nameof(AssemblyObjectViewModel):
                    view = new AssemblyObjectView((AssemblyObjectViewModel)viewModel);
                    break;
                case nameof(AssemblyItemViewModel):
                    var itemViewModel = (AssemblyItemViewModel)viewModel;
                    view = new AssemblyItemView(itemViewModel);
                    // Keys listed in HideScenarioKeys (compared ignoring case) still get a view
                    // that is added to the panel, only collapsed, so their value stays in the
                    // model.
                    if (ClickScenarioEditorSettings.GetSettings().HideScenarioKeys.Contains(itemViewModel.Key, StringComparer.InvariantCultureIgnoreCase))
                    {
                        view.Visibility = Visibility.Collapsed;
                    }
                    break;
                case nameof(AssemblyIdItemViewModel):
                    view = new AssemblyIdItemView((AssemblyIdItemViewModel)viewModel);
                    break;
                case nameof(AssemblyArrayViewModel):
                    view = new AssemblyArrayView((AssemblyArrayViewModel)viewModel);
                    break;
                case nameof(AssemblyEnumViewModel):
                    view = new AssemblyEnumView((AssemblyEnumViewModel)viewModel);
                    break;
                case nameof(AssemblyBoolViewModel):
                    view = new AssemblyBoolView((AssemblyBoolViewModel)viewModel);
                    break;
                default:
                    view = null;
                    break;
            }

            // A remove button is added only inside an array, and only when a view was actually
            // built.
            if (arrayView != null && view != null) arrayView.ChildRemoveButton(view, $"Remove {viewModel.Key}");

            return view;
        }

        /// <summary>
        /// Returns the new view, or null when the view model type is not supported; in that case
        /// the panel is not changed.
        /// </summary>
        public static UIElement AddChildView(this AssemblyArrayView view, AbstractAssemblyViewModel viewModel)
        {
            var childView = CreateChildView(viewModel, view);

            if (childView != null)
            {
                view.assemblyArrayStackPanel.Children.Add(childView);
            }

            return childView;
        }

        /// <summary>
        /// The model entry is removed first. If it is not found, the method returns false before
        /// touching the panel, so the panel and Children never drift apart.
        /// </summary>
        private static bool RemoveChildView(this AssemblyArrayView parentView, UIElement childView)
        {
            switch (childView.GetType().Name)
            {
                case nameof(AssemblyObjectView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyObjectView)childView).ViewModel)) return false;
                    break;
                case nameof(AssemblyItemView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyItemView)childView).ViewModel)) return false;
                    break;
                case nameof(AssemblyIdItemView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyIdItemView)childView).ViewModel)) return false;
                    break;
                case nameof(AssemblyArrayView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyArrayView)childView).ViewModel)) return false;
                    break;
                case nameof(AssemblyEnumView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyEnumView)childView).ViewModel)) return false;
                    break;
                case nameof(AssemblyBoolView):
                    if (!parentView.ViewModel.Children.Remove(((AssemblyBoolView)childView).ViewModel)) return false;
                    break;
                default:
                    return false;
            }
            parentView.assemblyArrayStackPanel.Children.Remove(childView);
            return true;
        }

        #endregion

        #region General Methods
        /// <summary>
        /// Keys not in PropertySortOrder get int.MaxValue, so they sort after every listed key, and
        /// two unlisted keys compare equal. With order ["Name","Id"], comparing Key "id" (index 1)
        /// with "Name" (index 0) gives 1, so "Name" comes first. Indexes are never negative, so the
        /// subtraction cannot overflow.
        /// </summary>
        public static int SortViewModelChildComparison(AbstractAssemblyViewModel viewModel1, AbstractAssemblyViewModel viewModel2)
        {
            var index1 = int.MaxValue;
            var index2 = int.MaxValue;

            if (ClickScenarioEditorSettings.GetSettings().PropertySortOrder.Contains(viewModel1.Key, StringComparer.InvariantCultureIgnoreCase))
            {
                // FindIndex uses the same case-insensitive rule as Contains, so the index it finds
                // is the same entry that Contains matched.
                index1 = ClickScenarioEditorSettings.GetSettings().PropertySortOrder.FindIndex(k => k.Equals(viewModel1.Key, StringComparison.InvariantCultureIgnoreCase));
            }

            if (ClickScenarioEditorSettings.GetSettings().PropertySortOrder.Contains(viewModel2.Key, StringComparer.InvariantCultureIgnoreCase))
            {
                index2 = ClickScenarioEditorSettings.GetSettings().PropertySortOrder.FindIndex(k => k.Equals(viewModel2.Key, StringComparison.InvariantCultureIgnoreCase));
            }

            return index1 - index2;
        }
        #endregion
    }
}
