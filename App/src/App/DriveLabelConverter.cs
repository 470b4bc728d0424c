/*
 * Turns a name and a format string from a multi-binding into display text. The name is
 * upper-cased, and when it is longer than four characters it is cut to four and followed by a
 * table suffix; the result is then placed into the format.
 */
namespace App;

using System;
using System.Globalization;
using System.Windows.Data;

public sealed class DriveLabelConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		try
		{
			if (values == null || values.Length != 2 || values[0] == null || values[1] == null)
			{
				return System.Windows.Data.Binding.DoNothing;
			}
			string label = values[0].ToString();
			// For example "backup" becomes "BACK" plus the suffix, while "usb" becomes "USB".
			if (label.Length > 4)
			{
				label = string.Concat(label.Substring(0, 4).ToUpperInvariant(), StringTable.dpy(2051047194));
			}
			else
			{
				label = label.ToUpperInvariant();
			}
			// A format string that throws ends in DoNothing through the catch.
			return string.Format(values[1].ToString(), label);
		}
		catch
		{
			return System.Windows.Data.Binding.DoNothing;
		}
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	{
		return null;
	}
}
