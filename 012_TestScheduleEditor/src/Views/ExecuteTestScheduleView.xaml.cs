/*
 * Hosts a test-schedule run inside an AvalonDock document. Loading is handed to the view model. On
 * closing, the document is first made active in its DockingManager. The CancelEventArgs are then
 * passed to whichever of the two view model types is the DataContext, so that view model can act
 * on the close or cancel it.
 */
using System.ComponentModel;
using System.Windows;
using ModuleComponents;
using TestScheduleEditor.ViewModels;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace TestScheduleEditor.Views
{
    /// <summary>
    /// Interaction logic for ExecuteTestScheduleView.xaml
    /// </summary>
    public partial class ExecuteTestScheduleView : ModuleUserControl
    {
        public ExecuteTestScheduleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the schedule and starts it (or, for a connected view model, attaches to it).
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((ExecuteTestScheduleViewModel)DataContext).OnLoad();
        }

        public override void OnClosing(object sender, CancelEventArgs args)
        {
            // Activation happens first, so the document being closed is the one shown while its
            // view model handles the close.
            MakeDocumentActive(sender);

            if (DataContext is ExecuteTestScheduleViewModel)
                ((ExecuteTestScheduleViewModel)DataContext).OnWindowClose(args);

            if (DataContext is ConnectedTestScheduleViewModel)
                ((ConnectedTestScheduleViewModel)DataContext).OnWindowClose(args);
        }

        private void MakeDocumentActive(object sender)
        {
            LayoutDocument layoutDocument = sender as LayoutDocument;
            // Nothing changes when the sender is not a LayoutDocument or is already the active
            // document.
            if (layoutDocument == null || layoutDocument.IsActive)
                return;

            // Only a DockingManager that is the direct Parent of this control is used; with any
            // other parent, the active content stays unchanged.
            DockingManager dockingManager = Parent as DockingManager;
            if (dockingManager != null)
                dockingManager.ActiveContent = this;
        }
    }
}
