/*
 * Lets XAML bindings tell whether a disk file was scanned as FILE_INFO_JSON_SCAN.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SytaRel;
using SytaRel.Models;

namespace App
{
    public sealed class ScanTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var diskFile = (value is DiskFile) ? (value as DiskFile) : (value as DiskFile);
                if (diskFile == null) return false;
                // True only for a DiskFile with that scan type; null or any other value gives
                // false.
                return diskFile.ScanType == FileScanType.FILE_INFO_JSON_SCAN;
            }
            catch { }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing makes the binding engine leave the source untouched, so the conversion is
            // one-way.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
