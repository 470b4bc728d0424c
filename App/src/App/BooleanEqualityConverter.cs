/*
 * Produces a bool that is true when the bound value differs from the converter parameter. On the
 * way back it yields the parameter only when the bound bool is true. A null input or a failed
 * conversion gives Binding.DoNothing, which leaves the target unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
    public sealed class BooleanEqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null || parameter == null)
                {
                    return Binding.DoNothing;
                }
                // A parameter of another type, such as a XAML string, is first converted to the
                // value's type. For value 3 and parameter "3" the parameter becomes 3, the two are
                // equal, and the result is false.
                return value.GetType() == parameter.GetType()
                    ? !value.Equals(parameter)
                    : !value.Equals(System.Convert.ChangeType(parameter, value.GetType(), CultureInfo.InvariantCulture));
            }
            catch
            {
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null || parameter == null)
                {
                    return Binding.DoNothing;
                }
                if (!(bool)value)
                {
                    return Binding.DoNothing;
                }
                return parameter.GetType() == targetType
                    ? parameter
                    : System.Convert.ChangeType(parameter, targetType, CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            return Binding.DoNothing;
        }
    }
}
