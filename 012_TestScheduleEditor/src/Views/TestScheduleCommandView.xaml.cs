/*
 * Menu item whose data context is the command view model that Unity injects through a set-only
 * property. The constructor loads the editor, new and open icons from shared resources. The editor
 * icon gets a display workaround once it has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using ModuleComponents.Helpers;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Views
{
	/// <summary>
	/// Interaction logic for TestScheduleCommandView.xaml
	/// </summary>
	public partial class TestScheduleCommandView : MenuItem
	{
		[Unity.Dependency]
		public TestScheduleCommandViewModel ViewModel {
			set { DataContext = value; }
		}

		public TestScheduleCommandView() {
			InitializeComponent();

			editorImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Editor);
			newImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.New);
			openImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Open);
		}

		private void EditorImageIcon_OnLoaded(object sender, RoutedEventArgs e) {
			ResourceHelper.FixWin8Bug(editorImageIcon);
		}
	}
}
