/*
 * Joins two bound sizes into one string. Each size is passed through SizeFormatter.FormatSize with
 * the same arguments, and a string from StringTable goes between them. A value count other than
 * two, a null or unset value, or any exception yields Binding.DoNothing. ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace App
{
    public sealed partial class ConcatenateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values != null && values.Length == 2)
                {
                    // The predicate delegate is built on the first call and kept in a static
                    // field, so later calls reuse it instead of creating a new one.
                    Func<object, bool> predicate = PredicateCache.cachedPredicate;
                    if (predicate == null)
                    {
                        predicate = PredicateCache.Instance.IsMissingValue;
                        PredicateCache.cachedPredicate = predicate;
                    }
                    // Both values must be set; a single missing value leaves the text as it was
                    // rather than showing half a result.
                    if (!values.Any(predicate))
                    {
                        return SizeFormatter.FormatSize(values[0], 1, SizeUnit.AUTO, true)
                            + StringTable.dpy(2051047184)
                            + SizeFormatter.FormatSize(values[1], 1, SizeUnit.AUTO, true);
                    }
                }
                return Binding.DoNothing;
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

        [Serializable]
        private sealed partial class PredicateCache
        {
            public static Func<object, bool> cachedPredicate;
            public static readonly PredicateCache Instance = new PredicateCache();

            /// <summary>
            /// A binding value that is not there yet.
            /// </summary>
            internal bool IsMissingValue(object value) => value == null || value == DependencyProperty.UnsetValue;
        }
    }
}
