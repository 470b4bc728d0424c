using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
public sealed class NumericCompareConverter : IValueConverter
{
	public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
	{
		string value2 = null;
		int result;
		int result2;
		if (value != null)
		{
			value2 = value.ToString();
		}
		// A value that is null or not an integer falls through to the same string as "less than".
		if (int.TryParse(value2, out result))
		{
			string value3 = null;
			if (parameter != null)
			{
				value3 = parameter.ToString();
			}
			if (!int.TryParse(value3, out result2))
			{
				// An unparsable parameter also gives that string, so bad input cannot be told
				// apart from a smaller number.
				return StringTable.dpy(2051041759);
			}
			// Three outcomes: greater, equal, or else; for example 5 with parameter 3 gives the
			// first string.
			if (result > result2)
			{
				return StringTable.dpy(2051041712);
			}
			if (result == result2)
			{
				return StringTable.dpy(2051041709);
			}
			return StringTable.dpy(2051041759);
		}
		return StringTable.dpy(2051041759);
	}

	public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
	{
		return Binding.DoNothing;
	}
}
}
