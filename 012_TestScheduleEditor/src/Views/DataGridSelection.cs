/*
 * Links a DataGrid's selection and a bound IList through an attached property. Setting the
 * property hooks the grid's SelectionChanged and the list's CollectionChanged, and each handler
 * copies changes to the other side. A flag shared by both handlers stops a copy from echoing back.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace TestScheduleEditor.Views
{
    /// <summary>
    /// Keeps a view model's list of selected rows and a DataGrid's selection the same, both ways
    /// (DataGrid.SelectedItems cannot be bound).
    /// </summary>
    public static class DataGridSelection
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(DataGridSelection), new PropertyMetadata(null, OnSelectedItemsChanged));

        public static IList GetSelectedItems(DependencyObject element) => (IList)element.GetValue(SelectedItemsProperty);

        public static void SetSelectedItems(DependencyObject element, IList value) => element.SetValue(SelectedItemsProperty, value);

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            var list = (IList)e.NewValue;
            // A null list, as when the property is cleared, hooks nothing; a non-null list must
            // implement INotifyCollectionChanged, or the cast below throws.
            if (list == null)
                return;
            // Captured by both handlers, it marks a copy in progress so the change made on the
            // other side is not copied back again.
            var busy = false;
            grid.SelectionChanged += (s, args) =>
            {
                // Selection changes of controls inside the cells bubble up here too.
                if (busy || args.OriginalSource != grid)
                    return;
                busy = true;
                foreach (var item in args.RemovedItems)
                    list.Remove(item);
                foreach (var item in args.AddedItems)
                    if (!list.Contains(item))
                        list.Add(item);
                busy = false;
            };
            ((INotifyCollectionChanged)list).CollectionChanged += (s, args) =>
            {
                if (busy)
                    return;
                busy = true;
                // Any list change rebuilds the grid's selection from the whole list rather than
                // applying just the changed items.
                grid.SelectedItems.Clear();
                foreach (var item in list)
                    grid.SelectedItems.Add(item);
                busy = false;
            };
        }
    }
}
