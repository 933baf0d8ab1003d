using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TestScheduleEditor.Model;

namespace TestScheduleEditor.Converters
{
    /// <summary>
    /// Class TaskDependenciesToBooleanConverter.
    /// Implements the <see cref="System.Windows.Data.IMultiValueConverter" />
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class TaskDependenciesToBooleanConverter : IMultiValueConverter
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
            // Only the first bound value is read; anything that is not a sequence of
            // TaskDependency yields null.
            var deps = values[0] as IEnumerable<TaskDependency>;
            if (deps != null)
            {
                // Reusing an existing list avoids running the source twice, once for the selected
                // count and once for the total.
                var tasks = deps as IList<TaskDependency> ?? deps.ToList();
                // The count comes from IsSelected, whose change notice lets the binding
                // re-evaluate when a box is toggled, provided the MultiBinding also listens to it.
                int result = tasks.Count(t => t.IsSelected);

                // An empty list gives zero of zero and reports true; four dependencies with one
                // selected give 1 against 4 and report null.
                if (result == tasks.Count())
                {
                    return true;
                }
                else if (result == 0)
                {
                    return false;
                }
                else
                {
                    // Null is returned for a partial selection, which a
                    // three-state checkbox shows as indeterminate.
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
            // Only one-way use is supported; a two-way binding reaching this throws.
            throw new NotImplementedException();
        }
    }
}
