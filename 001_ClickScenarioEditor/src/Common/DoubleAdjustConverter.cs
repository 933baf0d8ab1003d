using System;
using System.Globalization;
using System.Windows.Data;

namespace ClickScenarioEditor.Common
{
	/// <summary>
	/// Adds the converter parameter to a double (a width), never going below zero.
	/// </summary>
	public class DoubleAdjustConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var adjusted = System.Convert.ToDouble(value, culture) + System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			return Math.Max(0, adjusted);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
