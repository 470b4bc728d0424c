/*
 * Formats a count of seconds as hours, minutes and seconds through a table format string; null,
 * negative or unparseable input returns DoNothing, which leaves the target unchanged.
 */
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
			if (value == null || !double.TryParse(value.ToString(), out totalSeconds) || totalSeconds < 0.0)
			{
				return Binding.DoNothing;
			}
			// Fractions are cut off; for example, 3725 gives hours 1, minutes 62 - 60 = 2 and
			// seconds 3725 - 120 - 3600 = 5.
			int wholeSeconds = (int)totalSeconds;
			int hours = wholeSeconds / 60 / 60;
			int minutes = wholeSeconds / 60 - hours * 60;
			int seconds = wholeSeconds - minutes * 60 - hours * 60 * 60;
			return string.Format(StringTable.Get(2051040922), hours, minutes, seconds);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
