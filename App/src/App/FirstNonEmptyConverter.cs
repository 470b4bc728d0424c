/*
 * Shows the first of two bound values unless its text form is null, empty or whitespace. In that
 * case the second value is returned as is, even if it is empty too.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
    public sealed class FirstNonEmptyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Any value count other than two leaves the target unchanged.
                if (values == null || values.Length != 2)
                {
                    return Binding.DoNothing;
                }
                if (values[0] == null || string.IsNullOrWhiteSpace(values[0].ToString()))
                {
                    return values[1];
                }
                return values[0];
            }
            catch
            {
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
