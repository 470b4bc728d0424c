/*
 * Builds a price label from two multi-bound values. It returns Binding.DoNothing, leaving the
 * target unchanged, unless exactly two non-null values arrive, and also on any exception.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace App
{
	public sealed class PriceTextMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			string delString = null;
			object result;
			try
			{
				if (values != null && values.Length == 2 && !values.Any(x => x == null))
				{
					delString = values[0].ToString();
					// With the marker prefix, the segment after the first '-' (trailing ';'
					// removed) fills a localized format, and later segments are dropped. Without a
					// '-', arr[1] throws and the catch yields DoNothing.
					if (delString.StartsWith(StringTable.dpy(2051040796), StringComparison.OrdinalIgnoreCase))
					{
						string[] arr = delString.Split(new char[]
						{
							'-'
						});
						result = string.Format(LanguageSettings.GetLocalizedString(StringTable.dpy(2051041271)), arr[1].TrimEnd(new char[]
						{
							';'
						}));
					}
					else
					{
						result = string.Format(StringTable.dpy(2051037461), values[0], values[1]);
					}
				}
				else
				{
					result = Binding.DoNothing;
				}
			}
			catch
			{
				result = Binding.DoNothing;
			}
			return result;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, global::System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
