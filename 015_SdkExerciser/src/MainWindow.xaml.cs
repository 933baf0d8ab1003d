using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ModuleComponents;
using Prism.Events;
using Xceed.Wpf.AvalonDock.Layout;

namespace IxriZo.SdkExerciser
{
    /// <summary>
    /// Hosts each ModuleUserControl a module publishes as a document; closing the document asks the
    /// control (OnClosing, which may cancel) and then tells it (OnClosed).
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly DependencyProperty[] DocumentProperties =
        {
            ModuleUserControl.TitleProperty, ModuleUserControl.TooltipProperty, ModuleUserControl.IconProperty
        };

        public MainWindow(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Modules may publish from other threads; the documents are changed on the window's.
            eventAggregator.GetEvent<AddUserControlEvent>().Subscribe(control => Dispatcher.Invoke(() => AddDocument(control)));
            eventAggregator.GetEvent<RemoveUserControlEvent>().Subscribe(control => Dispatcher.Invoke(() => RemoveDocument(control)));
        }

        private void AddDocument(ModuleUserControl control)
        {
            var document = new LayoutDocument { Content = control };
            // Title, Tooltip and Icon follow the control's, however they are set (code or binding).
            EventHandler show = (s, e) =>
            {
                document.Title = control.Title;
                document.ToolTip = control.Tooltip;
                document.IconSource = control.Icon;
            };
            show(control, EventArgs.Empty);
            foreach (var property in DocumentProperties)
                DependencyPropertyDescriptor.FromProperty(property, typeof(ModuleUserControl)).AddValueChanged(control, show);

            document.Closing += control.OnClosing;
            document.Closed += (s, e) =>
            {
                foreach (var property in DocumentProperties)
                    DependencyPropertyDescriptor.FromProperty(property, typeof(ModuleUserControl)).RemoveValueChanged(control, show);
                control.OnClosed(s, e);
            };
            dockingManager.DocumentPane.Children.Add(document);
        }

        private void RemoveDocument(ModuleUserControl control)
        {
            dockingManager.DocumentPane.Children.FirstOrDefault(d => d.Content == control)?.Close();
        }
    }
}
