/*
 * Turns a bound timestamp into a date/time for display through DataParseHelper, and works one way
 * only.
 */
using System;
using System.Windows.Data;

namespace App
{
    public sealed class TimestampToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    // A value that is not a long becomes null through the as cast, and any
                    // exception falls through to return null.
                    return SytaRel.Helper.DataParseHelper.TimestampToDataTime(value as long?);
                }
            }
            catch
            {
            }

            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged when a two-way binding writes back.
            return Binding.DoNothing;
        }
    }
}
