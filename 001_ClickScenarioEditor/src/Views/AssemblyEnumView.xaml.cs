/*
 * Code-behind for an enum editor. The combo box selection is copied into the view model, and
 * ValueChanged is then raised so listeners learn of the edit.
 */
using System;
using System.Windows.Controls;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class AssemblyEnumView
    {
        public AssemblyEnumView(AssemblyEnumViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public event EventHandler ValueChanged;

        private void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public void AddRemoveButton(Button button)
        {
            Grid.SetColumn(button, 0);

            mainGrid.Children.Add(button);
        }


        public AssemblyEnumViewModel ViewModel { get; }

        private void AssemblyEnumComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change that only removes items carries no new value and is ignored;
            // otherwise the first added item is cast with as, so an item that is not an Enum sets
            // Value to null.
            if (e.AddedItems.Count <= 0) return;
            ViewModel.Value = e.AddedItems[0] as Enum;
            e.Handled = true;
            OnValueChanged();
        }
    }
}
