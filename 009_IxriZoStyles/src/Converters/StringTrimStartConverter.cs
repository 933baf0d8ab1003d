/*
 * Strips leading whitespace from strings in both binding directions. Null, empty and non-string
 * values all become null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IxriZo.Styles.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class StringTrimStartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => TrimStart(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => TrimStart(value); 

        private static object TrimStart(object value)
        {
            var text = value as string;
            // Whitespace-only text comes out as an empty string, not null, because the emptiness
            // check runs before trimming.
            return string.IsNullOrEmpty(text) ? null : text.TrimStart();
        }
    }
}
