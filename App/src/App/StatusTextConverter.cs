/*
 * Binding converter that turns a bound value into size text through SizeFormatter, with Format (1
 * unless set) and bytes as the source unit. It works one way only, since ConvertBack leaves the
 * source untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
  public sealed class StatusTextConverter : IValueConverter
  {
    private byte format = 1;

    public byte Format
    {
      get => format;
      set => format = value;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        if (value == null)
          return string.Empty;
        // Null input, an empty result or any exception from formatting all give an empty string,
        // so the bound text never shows an error.
        string str = SizeFormatter.FormatSize(value, Format, SizeUnit.BYTE, true);
        return !string.IsNullOrEmpty(str) ? str : (object) string.Empty;
      }
      catch
      {
      }
      return (object) string.Empty;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }
}
