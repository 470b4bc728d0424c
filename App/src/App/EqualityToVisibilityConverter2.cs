/*
 * Binds a value to Visibility: Collapsed when it equals the converter parameter, and Visible
 * otherwise, including when either is null or the comparison throws. A parameter of another type,
 * such as the string "2" from XAML against the int 2, is first converted to the value's type with
 * invariant culture.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App
{
	/// <summary>
	/// 当参数一致时返回Collapsed非一致值时返回Visible
	/// </summary>
	public sealed class EqualityToVisibilityConverter2 : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				if (value == null || parameter == null)
				{
					return System.Windows.Visibility.Visible;
				}

				if (value.GetType() == parameter.GetType())
				{
					return value.Equals(parameter) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				}

				//生成新的值为原值的类型
				return value.Equals(System.Convert.ChangeType(parameter, value.GetType(), System.Globalization.CultureInfo.InvariantCulture)) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			}
			catch
			{
				return Visibility.Visible;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
