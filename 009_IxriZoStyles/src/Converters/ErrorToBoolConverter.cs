/*
 * Binding converter that returns true when the ErrorContext has no entry under the name given as
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IxriZo.Styles.ViewModels;

namespace IxriZo.Styles.Converters
{
    public class ErrorToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type t, object parameter, CultureInfo culture)
        {
            var error = value as ErrorContext;

            if (error != null)
            {
                var name = parameter as string;

                if (!string.IsNullOrEmpty(name))
                    return !error.Exists(name);
            }

            // A value that is not an ErrorContext, or a missing name, also gives false, just as an
            // existing entry does.
            return false;
        }

        public object ConvertBack(object value, Type t, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
