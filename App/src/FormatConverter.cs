using System;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Formats two bound values as "name  (sizeMB)". For example, "disc.iso" and 700 give "disc.iso
/// (700MB)".
/// </summary>
public sealed class FormatConverter : IMultiValueConverter
{
    public object Convert(object[] arg1, Type targetType, object parameter, CultureInfo culture)
    {
        object stringFormattedOutput = null;
        try
        {
            // Any count other than exactly two values leaves the target unchanged instead of
            // showing partial text.
            if (arg1 == null || arg1.Length != 2)
            {
                object binddigValue = Binding.DoNothing;
                return binddigValue;
            }

            string convertedStringFormattedOutput = string.Format
                   ("{0}  ({1}MB)", arg1[0], arg1[1]);

            stringFormattedOutput = convertedStringFormattedOutput;
            return stringFormattedOutput;
        }
        catch { }
        return Binding.DoNothing;

    }

    public object[] ConvertBack(object arg1, Type[] targetType, object parameter, CultureInfo culture)
    {
        //We just show the image path or something like that,
        //there is no need to convert back to any other data type.
        return null;
    }
}
