/*
 * Shows one text value: the same view model serves as ViewModel and as the DataContext of the
 * bindings, and AddRemoveButton puts a given button into column 0 of mainGrid.
 */
using System.Windows.Controls;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    public partial class AssemblyItemView
    {
        public AssemblyItemView(AssemblyItemViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public AssemblyItemViewModel ViewModel { get; }

        public void AddRemoveButton(Button button)
        {
            Grid.SetColumn(button, 0);
            mainGrid.Children.Add(button);
        }
    }
}
