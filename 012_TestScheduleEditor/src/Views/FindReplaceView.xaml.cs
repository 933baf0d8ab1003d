/*
 * Creates its own FindReplaceViewModel, puts keyboard focus in the find text box once the control
 * loads, and tells the view model when the control unloads.
 */
using System.Windows;
using System.Windows.Controls;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Views
{
    /// <summary>
    /// Interaction logic for FindReplaceView.xaml
    /// </summary>
    public partial class FindReplaceView : UserControl
    {
        public FindReplaceView()
        {
            DataContext = new FindReplaceViewModel();

            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is set in Loaded because a WPF element cannot take keyboard focus until it is
            // part of the visual tree.
            textBoxFind.Focus();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ((FindReplaceViewModel)DataContext).OnWindowUnload();
        }
    }
}
