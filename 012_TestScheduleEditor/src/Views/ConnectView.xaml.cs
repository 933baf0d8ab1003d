/*
 * Creates its own ConnectViewModel and calls that view model's OnLoad when the control's Loaded
 * event fires.
 */
using System.Windows;
using System.Windows.Controls;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Views
{
    /// <summary>
    /// Interaction logic for ConnectView.xaml
    /// </summary>
    public partial class ConnectView : UserControl
    {
        public ConnectView()
        {
            // DataContext is set before InitializeComponent, so bindings created from the XAML
            // already find the view model.
            DataContext = new ConnectViewModel();

            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((ConnectViewModel)DataContext).OnLoad();
        }
    }
}
