/*
 * Chooses a border brush from a task status. A status whose upper-cased text equals FAILED gets
 * the RedBrush resource; any other status gets the brush passed as parameter, or BorderBrush when
 * none is passed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace IxriZo.Styles.Converters
{
    public class TaskStatusToBorderColorConverter : IValueConverter
    {
        const string FAILED = "FAILED";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = parameter as SolidColorBrush;

            // A throwaway element gives access to FindResource. Because it has no parent, lookups
            // fall back to application and theme resources.
            var f = new FrameworkElement();

            var status = value?.ToString();

            if (!string.IsNullOrEmpty(status))
            {
                var upper = status.ToUpper();

                if (upper == FAILED)
                {
                    return f.FindResource("RedBrush") as SolidColorBrush;
                }
            }
            
            return color ?? f.FindResource("BorderBrush") as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
