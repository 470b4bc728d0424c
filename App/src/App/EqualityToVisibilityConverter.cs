/*
 * Shows a bound value as Visible when it equals the converter parameter and as Hidden otherwise;
 * it works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App
{
	public sealed class EqualityToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (value == null || parameter == null)
				{
					return Visibility.Hidden;
				}
				if (value.GetType() == parameter.GetType())
				{
					return value.Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
				}
				// The parameter is converted with the invariant culture, so an int 3 against the
				// string "3" shows; a parameter that can't be converted throws, and the catch
				// yields Hidden.
				return value.Equals(System.Convert.ChangeType(parameter, value.GetType(), CultureInfo.InvariantCulture)) ? Visibility.Visible : Visibility.Hidden;
			}
			catch
			{
			}
			return Visibility.Hidden;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
