using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
	public sealed class SecondsToTimeConverter2 : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double totalSeconds;
			// Null, unparsable or negative input leaves the target unchanged.
			if (value == null || !double.TryParse(value.ToString(), out totalSeconds) || totalSeconds < 0.0)
			{
				return Binding.DoNothing;
			}
			// Fractions are truncated, and hours are not capped at 24. For example, 3725.9 gives 1
			// hour, 2 minutes and 5 seconds.
			int num = (int)totalSeconds;
			int num2 = num / 60 / 60;
			int num3 = num / 60 - num2 * 60;
			int num4 = num - num3 * 60 - num2 * 60 * 60;
			return string.Format(StringTable.Get(2051040922), num2, num3, num4);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
