/*
 * Code-behind for an editor of a collection-typed value. It binds to its view model and builds
 * child views on construction. When the add button is clicked, it works out the element type,
 * creates a default element, and registers it as a child view model before adding a matching child
 * view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ClickScenarioEditor.Helpers;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class AssemblyArrayView
    {
        public AssemblyArrayView(AssemblyArrayViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            AssemblyViewChildPopulator.PopulateChildren(this);
        }

        public void AddRemoveButton(Button button)
        {
            Grid.SetColumn(button, 0);

            headerGrid.Children.Add(button);
        }

        public AssemblyArrayViewModel ViewModel { get; set; }

        private void AddItem_OnClick(object sender, RoutedEventArgs e)
        {
            var arrayType = ViewModel.Type;
            Type elementType = null;
            // Arrays report their element type directly, so int[] gives int; other types fall back
            // to their first generic argument, so List<int> also gives int.
            if (arrayType.IsArray && arrayType.HasElementType)
            {
                elementType = arrayType.GetElementType();
            }
            else
            {
                var arrayTypeArgs = arrayType.GetGenericArguments();
                if (arrayTypeArgs.Any())
                {
                    elementType = arrayTypeArgs[0];
                }
            }

            // A non-array type with no generic arguments has no known element type, so the click
            // does nothing.
            if (elementType == null) return;

            object value;
            try
            {
                value = Activator.CreateInstance(elementType);

            }
            catch
            {
                // string has no parameterless constructor, so CreateInstance throws for it and an
                // empty string is used instead; a failure for any other type is rethrown.
                if (elementType == typeof(string))
                {
                    value = string.Empty;
                }
                else
                {
                    throw new Exception($"Failed Invoking type {elementType}");
                }
            }

            // The child view model is added before its view, and the expander only opens when a
            // view was actually produced.
            var childViewModel = AssemblyViewModelChildPopulator.AddChild(ViewModel, value, elementType, ViewModel.ChangedEventHandler);
            var childView = AssemblyViewChildPopulator.AddChildView(this, childViewModel);
            if (childView == null) return;
            assemblyArrayExpander.IsExpanded = true;
        }
    }
}
