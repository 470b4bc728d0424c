using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
  /// <summary>
  /// PreviewTimeConverter
  /// </summary>
  public sealed class SecondsToTimeConverter : IValueConverter
  {
    /// <summary>
    /// Convert
    /// </summary>
    /// <param name="value">value</param>
    /// <param name="targetType">target type</param>
    /// <param name="parameter">parameter</param>
    /// <param name="culture">Culture</param>
    /// <returns>string</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double arg;
      // Null, non-numeric or negative input leaves the target unchanged.
      if (value == null || !Double.TryParse(value.ToString(), out arg) || arg < 0)
      {
        return Binding.DoNothing;
      }

      // The input is milliseconds, and the fraction is truncated. Example: 3725000 gives h=1, m=2,
      // s=5.
      var mill = (int) arg;

      // Hours don't wrap at a day, so 90000000 ms gives h=25.
      int h = mill / 60 / 60 / 1000;
      int m = mill / 60 / 1000 - h * 60;
      int s = mill / 1000 - m * 60 - h * 60 * 60;

      return string.Format(StringTable.Get(2051040922), h, m, s);
    }

    /// <summary>
    /// ConvertBack
    /// </summary>
    /// <param name="value">value</param>
    /// <param name="targetType">value type</param>
    /// <param name="parameter">parameter</param>
    /// <param name="culture">Culture</param>
    /// <returns>b value</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // One-way only. A value edited in the UI is never written back.
      return Binding.DoNothing;
    }
  }
}
