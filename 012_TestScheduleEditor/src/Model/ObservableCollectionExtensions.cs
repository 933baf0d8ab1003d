/*
 * Adds a sequence to an ObservableCollection item by item, so each addition raises its own change
 * notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TestScheduleEditor.Model
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
