/*
 * Shows one id field: the view model is kept in ViewModel and set as the DataContext for the XAML
 * bindings, and AddRemoveButton places a supplied button in column 0 of mainGrid.
 */
using System.Windows.Controls;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class AssemblyIdItemView
    {
        public AssemblyIdItemView(AssemblyIdItemViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public AssemblyIdItemViewModel ViewModel { get; }

        public void AddRemoveButton(Button button)
        {
            Grid.SetColumn(button, 0);
            mainGrid.Children.Add(button);
        }
    }
}
