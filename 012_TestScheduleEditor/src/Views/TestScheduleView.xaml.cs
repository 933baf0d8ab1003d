/*
 * Hosts the schedule editor as a docked document whose data context is the injected view model,
 * and forwards load and close events to it. On closing, the document is made active before the
 * view model handles the close. The log folder button opens a Windows Forms folder dialog owned by
 * this window. The dialog starts at the current folder if that folder exists, and the chosen path
 * is written back through the text box's binding.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Prism.Events;
using ModuleComponents;
using Prism.Interactivity.InteractionRequest;
using TestScheduleEditor.ViewModels;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace TestScheduleEditor.Views
{
	public partial class TestScheduleView : ModuleUserControl
	{
		[Unity.Dependency]
		public TestScheduleViewModel ViewModel {
			set { DataContext = value; }
		}

		public TestScheduleView() {
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			((TestScheduleViewModel)DataContext).OnLoad();
		}

		public override void OnClosing(object sender, CancelEventArgs args) {
			MakeDocumentActive(sender);
			((TestScheduleViewModel)DataContext).OnWindowClose(args);
		}

		/// <summary>
		/// Only a LayoutDocument that is not yet active is switched, and only when the parent is a
		/// DockingManager; otherwise nothing changes.
		/// </summary>
		private void MakeDocumentActive(object sender) {
			var doc = sender as LayoutDocument;
			if (doc == null || doc.IsActive) {
				return;
			}
			var dockingManager = Parent as DockingManager;
			if (dockingManager != null) {
				dockingManager.ActiveContent = this;
			}
		}

		private void BrowseLogFolderClick(object sender, RoutedEventArgs e) {
			var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

			string baseDirectory = ((TestScheduleViewModel)DataContext).GetBaseDirectory();
			// A relative log folder is resolved against the view model's base directory, so the
			// dialog opens where the schedule would actually write; text that is no path leaves
			// the dialog at its default location.
			string path = null;
			try {
				path = System.IO.Path.IsPathRooted(tbLogFolder.Text) ?
					tbLogFolder.Text : System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDirectory, tbLogFolder.Text));
			} catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException) {
			}
			if (!string.IsNullOrEmpty(path) && System.IO.Directory.Exists(path)) {
				folderBrowserDialog.SelectedPath = System.IO.Path.GetFullPath(path);
			}

			var source = (System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource);
			// Without an HwndSource there is no native window to own the dialog, so it is not
			// shown.
			if (source == null)
				return;
			System.Windows.Forms.IWin32Window win = new OldWindow(source.Handle);
			if (folderBrowserDialog.ShowDialog(win) == System.Windows.Forms.DialogResult.OK) {
				this.tbLogFolder.Text = folderBrowserDialog.SelectedPath;
				// Setting Text from code does not commit the binding on its own, so the source is
				// updated explicitly to store the chosen folder at once.
				this.tbLogFolder.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			}
		}

		/// <summary>
		/// Exposes the WPF window's native handle through the Windows Forms owner interface, so the
		/// folder dialog is modal to this window.
		/// </summary>
		private class OldWindow : System.Windows.Forms.IWin32Window
		{
			private readonly IntPtr _handle;
			public OldWindow(IntPtr handle) {
				_handle = handle;
			}

			#region IWin32Window Members

			IntPtr System.Windows.Forms.IWin32Window.Handle {
				get { return _handle; }
			}

			#endregion
		}
	}
}
