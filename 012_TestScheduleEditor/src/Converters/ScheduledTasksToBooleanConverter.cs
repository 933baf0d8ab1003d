using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TestScheduleEditor.Converters
{
    /// <summary>
    /// Class ScheduledTasksToBooleanConverter.
    /// Implements the <see cref="System.Windows.Data.IMultiValueConverter" />
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class ScheduledTasksToBooleanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.If the method returns null, the valid null value is used.
        /// A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else will use the default value.
        /// A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first bound value is read; any other value or a non-expando sequence yields
            // null, so the bound control shows its indeterminate state.
            var scheduledTasks = values[0] as IEnumerable<ExpandoObject>;
            if (scheduledTasks != null)
            {
                // Reusing an existing list avoids enumerating the source twice, once to count
                // enabled tasks and once to count all tasks.
                var tasks = scheduledTasks as IList<ExpandoObject> ?? scheduledTasks.ToList();
                // Each expando must expose an IsEnabled member with a Value property; a task
                // without one makes the dynamic call throw at run time.
                int result = tasks.Count<dynamic>(t => t.IsEnabled.Value);

                // An empty collection gives zero of zero, so it reports true; three tasks with two
                // enabled give 2 against 3 and report null.
                if (result == tasks.Count())
                {
                    return true;
                }
                else
                {
                    // Null rather than false is returned when only some or none are enabled, so a
                    // three-state checkbox shows indeterminate.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value
        /// back to the source values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding must be one-way; a two-way binding reaching this throws.
            throw new NotImplementedException();
        }
    }
}
