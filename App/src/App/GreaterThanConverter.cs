namespace App;

using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Compares a bound number against the converter parameter, reading both with the invariant
/// culture, and reports whether the value is strictly greater.
/// </summary>
public sealed class GreaterThanConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null || parameter == null)
		{
			return false;
		}
		try
		{
			// For example, value "10.5" with parameter "3" gives true. Null inputs, and
			// conversions that fail or overflow, give false.
			double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			double threshold = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			return number > threshold;
		}
		catch (InvalidCastException)
		{
			return false;
		}
		catch (FormatException)
		{
			return false;
		}
		catch (OverflowException)
		{
			return false;
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException(StringTable.dpy(2051040935));
	}
}
