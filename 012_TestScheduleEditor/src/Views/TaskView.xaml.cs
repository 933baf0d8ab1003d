/*
 * Creates its own TaskViewModel and selects the settings tab whenever the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Views
{
    /// <summary>
    /// Interaction logic for TaskView.xaml
    /// </summary>
    public partial class TaskView : UserControl
    {
        public TaskView()
        {
            DataContext = new TaskViewModel();

            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control is added back to the visual tree, so the settings
            // tab is selected again each time.
            tabItemSettings.IsSelected = true;
        }
    }
}
