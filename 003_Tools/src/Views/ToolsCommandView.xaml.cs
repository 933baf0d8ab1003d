/*
 * Code-behind for the Tools menu item placed in the command region. It calls General.GetSettings
 * and GuiSettings.GetSettings before building the XAML, then assigns the editor, settings, help
 * and about icons from ResourceHelper, with the about icon using the Help image. Unity injects the
 * view model as the DataContext, and once loaded each icon goes through FixWin8Bug.
 */
using System.Windows.Controls;
using Tools.ViewModels;
using Tools.Settings;
using ModuleComponents.Helpers;
using ModuleComponents.Settings;
using Unity;

namespace Tools.Views
{
    /// <summary>
    ///     Interaction logic for ToolsCommandView.xaml
    /// </summary>
    public partial class ToolsCommandView : MenuItem
    {
        public ToolsCommandView()
        {
            // Both settings loaders run before InitializeComponent; their results are not kept
            // here.
            General.GetSettings();
            GuiSettings.GetSettings();

            InitializeComponent();
            editorImageIcon.Source = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Editor );
            settingsIcon.Source = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Settings );
            helpIcon.Source = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Help );
            aboutIcon.Source = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Help );
        }

        [Dependency]
        public ToolsCommandViewModel ViewModel
        {
            set { DataContext = value;}
        }

        private void EditorImageIcon_OnLoaded( object sender, System.Windows.RoutedEventArgs e )
        {
            ResourceHelper.FixWin8Bug( editorImageIcon );
            ResourceHelper.FixWin8Bug( settingsIcon );
            ResourceHelper.FixWin8Bug( helpIcon );
            ResourceHelper.FixWin8Bug( aboutIcon );
        }
    }
}
