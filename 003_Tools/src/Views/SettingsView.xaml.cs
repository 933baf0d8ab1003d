/*
 * Code-behind of the settings window. Each handler casts the sender's DataContext to
 * SettingsViewModel and forwards to the matching method, while filtering of the value box happens
 * here using the view model's IsTxtAllowed. The view model arrives by Unity property injection,
 * and closing the window always runs its save prompt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModuleComponents.Helpers;
using Tools.ViewModels;
using Unity;

namespace Tools.Views
{
    public partial class SettingsView : Window
    {
        /// <summary>
        /// Text of the value box before the latest typed input, restored when a change is rejected.
        /// </summary>
        private string _oldText = "";

        public SettingsView()
        {
            InitializeComponent();
            Icon = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Tools );
        }

        /// <summary>
        /// Unity injects the view model here; it becomes the DataContext the handlers read and gets
        /// a back-reference used to close this window.
        /// </summary>
        [Dependency]
        public SettingsViewModel ViewModel
        {
            set
            {
                DataContext = value;
                value.Window = this;
            }
        }

        private void FileList_SelectionChange( object sender, RoutedEventArgs e )
        {
            FrameworkElement control = sender as FrameworkElement;
            ( (SettingsViewModel) control.DataContext ).FileList_SelectionChange((DataGrid)sender);

        }

        private void PropList_SelectionChange( object sender, RoutedEventArgs e )
        {
            FrameworkElement control = sender as FrameworkElement;
            ( (SettingsViewModel) control.DataContext ).PropList_SelectionChange((DataGrid)sender);
        }

        private void ValueTextBlock_TextInput( object sender, KeyEventArgs keyEventArgs )
        {
            FrameworkElement control = sender as FrameworkElement;
            ( (SettingsViewModel) control.DataContext ).ValueTextBlock_TextInput((TextBox)sender);
        }

        private void AutoGeneratingColumn( object sender, DataGridAutoGeneratingColumnEventArgs e )
        {
            string name = e.Column.Header.ToString();
            if ( name == "Value" ) { e.Column.Visibility = Visibility.Hidden; }
            else { e.Column.Visibility = Visibility.Visible; }
        }

        private void SaveButton_Click( object sender, RoutedEventArgs e )
        {
            // The save button only closes the window; the save prompt comes from Window_Closing.
            Close();
        }

        private void PreviewTextInput( object sender, TextCompositionEventArgs e )
        {
            // Runs before the typed text is applied, so this captures the last accepted text.
            _oldText = ( (TextBox) sender ).Text;
        }

        private void ValueTextBlock_OnTextChanged( object sender, TextChangedEventArgs e )
        {
            FrameworkElement control = sender as FrameworkElement;
            var isAllowed = ( (SettingsViewModel) control.DataContext ).IsTxtAllowed( ( (TextBox) sender ).Text );

            // Example for an int entry: clearing the box leaves "", so the fallback becomes "0";
            // "" fails IsTxtAllowed, the box is set to "0", and that change passes on the next
            // TextChanged call.
            if ( ( (TextBox) sender ).Text.Length < 2 )
            {
                _oldText = "0";
            }
            if ( !isAllowed ) ( (TextBox) sender ).Text = _oldText;
        }

        private void ValueCheckBox_OnChecked( object sender, RoutedEventArgs e )
        {
            FrameworkElement control = sender as FrameworkElement;
            ( (SettingsViewModel) control.DataContext ).ValueCheckBox_OnChecked(((CheckBox) sender).IsChecked );
        }

        private void RestoreButton_Click( object sender, RoutedEventArgs e )
        {
            FrameworkElement control = sender as FrameworkElement;
            ( (SettingsViewModel) control.DataContext ).RestoreButton_Click((Button)sender );
        }

        /// <summary>
        /// Runs the view model's save flow on every close with a null button and never cancels, so
        /// declining the prompt still closes the window.
        /// </summary>
        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            ( (SettingsViewModel) DataContext ).SaveButton_Click( null );
            e.Cancel = false;
        }
    }
}
