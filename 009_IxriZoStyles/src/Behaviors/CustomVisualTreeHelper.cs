/*
 * Searches the WPF visual tree for elements of type TReturn. One method climbs parents from a
 * starting element; the other collects matching descendants depth-first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace IxriZo.Styles.Behaviors
{
    public static class CustomVisualTreeHelper<TReturn> where TReturn : DependencyObject
    {
        public static TReturn FindAncestor(DependencyObject descendant)
        {
            // The check covers the starting element itself, so a start already of type TReturn is
            // returned unchanged. Climbing past the root returns null.
            while (descendant != null && !(descendant is TReturn))
            {
                descendant = VisualTreeHelper.GetParent(descendant);
            }
            return (TReturn)descendant;
        }

        public static IEnumerable<TReturn> FindChildrenRecursive(DependencyObject parent)
        {
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            var list = new List<TReturn>();

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is TReturn)
                    list.Add(child as TReturn);

                // Recursion runs on every child, matching or not, so matches nested inside matches
                // follow their ancestor in pre-order.
                list.AddRange(FindChildrenRecursive(child));
            }

            return list.ToArray();
        }
    }
}
