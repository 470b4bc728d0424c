/*
 * Compares the bound value with the converter parameter as integers and returns one of three
 * string-table entries: one for greater and one for equal. The third covers less, and any value or
 * parameter that fails to parse.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
public sealed class NumericCompareConverter : IValueConverter
{
	public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
	{
		string valueText = null;
		int number;
		int threshold;
		// A null value leaves the text null, which TryParse rejects, so control falls to the last
		// return.
		if (value != null)
		{
			valueText = value.ToString();
		}
		if (int.TryParse(valueText, out number))
		{
			string parameterText = null;
			if (parameter != null)
			{
				parameterText = parameter.ToString();
			}
			if (!int.TryParse(parameterText, out threshold))
			{
				return StringTable.dpy(2051041759);
			}
			if (number > threshold)
			{
				return StringTable.dpy(2051041712);
			}
			if (number == threshold)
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
