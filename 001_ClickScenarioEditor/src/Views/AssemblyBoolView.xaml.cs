/*
 * Code-behind for a checkbox editor of a boolean value. Checking or unchecking writes true or
 * false to the view model, marks the routed event handled and then raises ValueChanged for
 * listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class AssemblyBoolView
    {
        public AssemblyBoolView(AssemblyBoolViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = ViewModel;
        }

        public void AddRemoveButton(Button button)
        {
            Grid.SetColumn(button, 0);

            mainGrid.Children.Add(button);
        }

        public AssemblyBoolViewModel ViewModel { get; set; }

        public event EventHandler ValueChanged;

        private void AssemblyBoolCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops Checked from bubbling to parent elements, and
            // ValueChanged fires only after the view model already holds the new value.
            ViewModel.Object = true;
            e.Handled = true;
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(this, EventArgs.Empty);
            }
        }


        private void AssemblyBoolCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ViewModel.Object = false;
            e.Handled = true;
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
