/*
 * Binding converter that looks up one entry in an ErrorContext, using the converter parameter as
 * the entry's name. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IxriZo.Styles.ViewModels;

namespace IxriZo.Styles.Converters
{
    [ValueConversion(typeof(ErrorContext), typeof(Error))]
    public class ErrorConverter : IValueConverter
    {
        public object Convert(object value, Type t, object parameter, CultureInfo culture)
        {
            var error = value as ErrorContext;

            if (error != null)
            {
                var name = parameter as string;

                // A value that is not an ErrorContext, or a missing or empty name, returns an
                // empty string rather than null.
                if (!string.IsNullOrEmpty(name))
                    return error.Get(name);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type t, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
