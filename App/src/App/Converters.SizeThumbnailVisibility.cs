/*
 * WPF value converters used from XAML bindings: they format a byte count, load a thumbnail for an
 * image control, flag a folder as a mount root, and map equality or a timestamp to Visibility.
 * Each converter is one-way, with ConvertBack returning Binding.DoNothing or null. Most wrap their
 * work in a catch-all and return a fallback value instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using SytaRel;
using SytaRel.Models;

namespace App
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  public sealed class FileSizeConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        double d;
        // Any value whose ToString parses as a double is accepted, so strings and numeric types
        // both work; unparsable input leaves the target unchanged.
        if (null == value || !double.TryParse(value.ToString(), out d))
        {
          return Binding.DoNothing;
        }

        // Thresholds are decimal powers of 1000, and below 1000 the number itself is returned
        // unformatted. Example: 2,500,000 falls in the second band, giving FormatPlain(2.5, 1)
        // followed by the second suffix.
        if (d < 1000)
        {
          return d;
        }
        if (d < 1000000)
        {
          return SizeFormatter.FormatPlain(d / 1000, 1) + "ModelNameBytes_1";
        }
        if (d < 1000000000)
        {
          return SizeFormatter.FormatPlain(d / 1000000, 1) + "ModelNameBytes_2";
        }

        return SizeFormatter.FormatPlain(d / 1000000000, 1) + "ModelNameBytes_3";
      }
      catch (Exception)
      {
        return Binding.DoNothing;
      }
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
    #endregion
  }

  public sealed class ThumbnailConverter : System.Windows.Data.IMultiValueConverter
  {
    #region Implementation of IMultiValueConverter
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        System.Windows.Controls.Image imgCtrl;

        // Requires exactly two values, the second being the target Image control, plus an integer
        // parameter that is passed to the thumbnail loader as an index.
        if (values == null || values.Length != 2 || (imgCtrl = values[1] as System.Windows.Controls.Image) == null ||
            parameter == null || !int.TryParse(parameter.ToString(), out var index))
        {
          return null;
        }

        var model = values[0] as DiskFile;
        // Thumbnails are produced only for Diff-scanned files with a non-blank source path.
        if (model == null || model.ScanType != FileScanType.Diff || string.IsNullOrWhiteSpace(model.SourcePath))
        {
          return null;
        }

        // The file must yield a non-empty image size before a thumbnail is loaded.
        if (false == ImageSizeReader.GetImageSizeFromFile(model.SourcePath).IsEmpty)
        {
          var thumbSource = ImageExtensions.LoadThumbnailFromPath(model.SourcePath, index);
          if (null != thumbSource)
          {
            // The control's current source stream is released before the new one is returned, and
            // the unload handler is reattached once so the new source is released when the control
            // unloads.
            ImageExtensions.ReleaseImageStream(imgCtrl.Source);
            imgCtrl.Unloaded -= OnImageUnloaded;
            imgCtrl.Unloaded += OnImageUnloaded;
            return thumbSource;
          }
        }
      }
      catch
      {
      }

      return null;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4")]
    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
    #endregion

    private static void OnImageUnloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        var imgCtrl = sender as System.Windows.Controls.Image;
        if (null != imgCtrl)
        {
          // Detaches itself so the release happens once per attachment, then clears Source so the
          // released stream is no longer referenced.
          imgCtrl.Unloaded -= OnImageUnloaded;
          var source = imgCtrl.Source;
          ImageExtensions.ReleaseImageStream(source);
          imgCtrl.Source = null;
        }
      }
      catch
      {
      }
    }
  }

  public sealed class MountedFolderConverter : System.Windows.Data.IValueConverter
  {
    #region ILIConverter Members

    // 是不是根目录,目录的 fullpath 和 mount 相同
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        var disk = value as DiskFolder;
        if (null == disk || null == disk.MountPoint)
        {
          return false;
        }

        if (disk.FullPath.EndsWith(disk.MountPoint + "://" + disk.FileName, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      catch
      {
      }

      return false;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
    #endregion
  }

  /// <summary>
  /// 值比较转换成 visible 和 collapsed
  /// </summary>
  public sealed class EqualsToVisibilityConverter : IValueConverter
  {
    #region Implementation of IValueConverter
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // A missing value or parameter, and any conversion failure below, defaults to Visible.
        if (null == value || null == parameter)
        {
          return Visibility.Visible;
        }

        if (value.GetType() == parameter.GetType())
        {
          return value.Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        // Parameters from XAML usually arrive as strings, so the parameter is converted to the
        // value's type first; for an int value 3 and parameter "3", ChangeType yields 3 and the
        // result is Visible.
        return value.Equals(System.Convert.ChangeType(parameter, value.GetType(), System.Globalization.CultureInfo.InvariantCulture)) ? Visibility.Visible : Visibility.Collapsed;
      }
      catch
      {
      }

      return Visibility.Visible;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
    #endregion
  }

  /// <summary>
  /// 时间戳转换成 visible 和 collapsed
  /// </summary>
  public sealed class TimestampToVisibilityConverter : System.Windows.Data.IMultiValueConverter
  {
    #region Implementation of IMultiValueConverter
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values == null || values.Length == 0 || !(values[0] is long))
      {
        return Visibility.Collapsed;
      }

      var dataTime = (long)values[0];
      // Non-positive timestamps, and ones the helper cannot convert, are hidden.
      if (dataTime <= 0)
      {
        return Visibility.Collapsed;
      }

      try
      {
        var dateTime = SytaRel.Helper.DataParseHelper.TimestampToDataTime(dataTime);
        if (!dateTime.HasValue)
        {
          return Visibility.Collapsed;
        }

        // With parameter "Recent", only times from the last seven days up to now are visible;
        // future times give a negative span and are hidden. Any other parameter shows every valid
        // timestamp.
        if (string.Equals(parameter as string, "Recent", StringComparison.Ordinal))
        {
          var ts = DateTime.Now - dateTime.Value;
          return (ts >= TimeSpan.Zero && ts <= TimeSpan.FromDays(7)) ? Visibility.Visible : Visibility.Collapsed;
        }

        return Visibility.Visible;
      }
      catch
      {
        return Visibility.Collapsed;
      }
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      return new object[] { Binding.DoNothing, Binding.DoNothing };
    }

    #endregion
  }
}
