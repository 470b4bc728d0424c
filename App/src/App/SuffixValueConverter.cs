/*
 * One-way converter returning the text after the single '-' in the value's string form, with
 * trailing ';' and ':' trimmed; "a-b;:" gives "b". Null values, no '-' or more than one give
 * Binding.DoNothing.
 */
using System;
using System.Windows.Data;

namespace App
{
	public sealed class SuffixValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			string delString = null;
			object result;
			try
			{
				if (value == null)
				{
					result = Binding.DoNothing;
				}
				else
				{
					delString = value.ToString();
					string[] arr = delString.Split(new char[]
					{
						'-'
					});
					if (arr.Length != 2)
					{
						result = Binding.DoNothing;
					}
					else
					{
						result = arr[1].TrimEnd(new char[]
						{
							';',
							':'
						});
					}
				}
			}
			catch
			{
				result = Binding.DoNothing;
			}
			return result;
		}

		/// <summary>
		/// Back conversion does nothing, so the source is never updated.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
