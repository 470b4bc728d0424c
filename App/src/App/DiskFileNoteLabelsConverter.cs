/*
 * Turns a bound DiskFile into a list of NoteLabelField by reading its Key as JSON. Only
 * restore-scan files with a non-blank Key are parsed; any other value, and any exception while
 * parsing, gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using SytaRel.Helper;
using SytaRel.Models;
using SytaRel.Models.Cloud;
namespace App
{
    public sealed class DiskFileNoteLabelsConverter :
        IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { try { DiskFile file = value as DiskFile;
if (file != null && file.ScanType == FileScanType.Restore && !string.IsNullOrWhiteSpace(file.Key))
                { return SerializableHelper.JsonDerialize<List<NoteLabelField>>(file.Key); }
                return (new List<NoteLabelField>());
} catch (Exception) { } return (new List<NoteLabelField>());
        }
        /// <summary>
        /// The conversion is one-way: Binding.DoNothing leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return (Binding.DoNothing);
}
    }
}
