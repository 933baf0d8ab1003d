// Stand-in for AvalonDock (Xceed.Wpf.AvalonDock): the package is not served here, so this holds only
// what the views call and what a shell needs to host documents. The DockingManager is a TabControl: each
// LayoutDocument added to its DocumentPane shows its Content as a tab titled with its Title, and that
// content's logical parent is the DockingManager; the tab shows its IconSource and ToolTip and a close
// button. Closing a document asks Closing first (which may cancel), then removes the tab and raises Closed; a
// Close while Closing is being asked (the shell removing a document its module asked to close) removes it without
// asking again.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent : INotifyPropertyChanged
    {
        private string _title;
        private object _content;
        private bool _isActive;
        private object _toolTip;
        private ImageSource _iconSource;
        private bool _closing;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised before the document closes; setting Cancel keeps it open.</summary>
        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        public object Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged(nameof(Content)); }
        }

        /// <summary>Shown when the pointer rests on the document's tab.</summary>
        public object ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; OnPropertyChanged(nameof(ToolTip)); }
        }

        /// <summary>Shown before the title on the document's tab.</summary>
        public ImageSource IconSource
        {
            get { return _iconSource; }
            set { _iconSource = value; OnPropertyChanged(nameof(IconSource)); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public LayoutDocumentPane Parent { get; internal set; }

        /// <summary>Closes the document unless a Closing handler cancels.</summary>
        public void Close()
        {
            if (!_closing)
            {
                var args = new CancelEventArgs();
                _closing = true;
                try { Closing?.Invoke(this, args); }
                finally { _closing = false; }
                if (args.Cancel)
                    return;
            }
            if (Parent?.Children.Remove((LayoutDocument)this) == true)
                Closed?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutDocumentPane
    {
        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (LayoutDocument doc in e.OldItems)
                        doc.Parent = null;
                if (e.NewItems != null)
                    foreach (LayoutDocument doc in e.NewItems)
                        doc.Parent = this;
            };
        }

        public ObservableCollection<LayoutDocument> Children { get; } = new ObservableCollection<LayoutDocument>();
    }
}

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : TabControl
    {
        public DockingManager()
        {
            DocumentPane.Children.CollectionChanged += OnDocumentsChanged;
        }

        /// <summary>The documents shown as tabs.</summary>
        public LayoutDocumentPane DocumentPane { get; } = new LayoutDocumentPane();

        /// <summary>The content of the selected document.</summary>
        public object ActiveContent
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }

        private void OnDocumentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (LayoutDocument doc in e.OldItems)
                {
                    doc.IsActive = false;
                    doc.PropertyChanged -= OnDocumentPropertyChanged;
                    Items.Remove(doc.Content);
                }
            if (e.NewItems != null)
                foreach (LayoutDocument doc in e.NewItems)
                {
                    doc.PropertyChanged += OnDocumentPropertyChanged;
                    Items.Add(doc.Content);
                    SelectedItem = doc.Content;
                }
        }

        private void OnDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var doc = (LayoutDocument)sender;
            if (e.PropertyName == nameof(LayoutContent.IsActive) && doc.IsActive)
                SelectedItem = doc.Content;
            else if (e.PropertyName != nameof(LayoutContent.IsActive) && ItemContainerGenerator.ContainerFromItem(doc.Content) is TabItem tab)
                ShowHeader(tab, doc);
        }

        /// <summary>The tab shows the document's icon, title and a close button, and its tooltip.</summary>
        private static void ShowHeader(TabItem tab, LayoutDocument doc)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            if (doc.IconSource != null)
                header.Children.Add(new Image { Source = doc.IconSource, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
            header.Children.Add(new TextBlock { Text = doc.Title, VerticalAlignment = VerticalAlignment.Center });
            var close = new Button { Content = "\u00D7", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            close.Click += (s, e) => doc.Close();
            header.Children.Add(close);
            tab.Header = header;
            tab.ToolTip = doc.ToolTip;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var doc = DocumentPane.Children.FirstOrDefault(d => d.Content == item);
            if (doc != null && element is TabItem tab)
                ShowHeader(tab, doc);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (var doc in DocumentPane.Children)
                doc.IsActive = doc.Content == SelectedItem;
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    public static class Extentions
    {
        /// <summary>All visual descendants of type T, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
                yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T match)
                    yield return match;
                foreach (var descendant in child.FindVisualChildren<T>())
                    yield return descendant;
            }
        }
    }
}
