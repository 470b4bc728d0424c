using System;
using System.Linq;
using System.Windows.Data;

namespace App
{
    /// <summary>转换多个绑定的值到一个string。</summary>
    public sealed class FormatStringMultiConverter : IMultiValueConverter
    {
        /// <summary>处理从源到目标传播的绑定的值。</summary>
        /// <param name="values">绑定源中的多个值传播的数组。</param>
        /// <param name="targetType">绑定目标属性类型。</param>
        /// <param name="parameter">目标中传播的转换器参数。</param>
        /// <param name="culture">要在转换器中使用的区域性信息。</param>
        /// <returns>值转换+ 1为绑定目标对象的属性的字符串格式。<see cref="System.Windows.DependencyProperty.UnsetValue" />当转换返回null时，<see cref="System.Windows.Data.Binding.DoNothing" />或<see cref="System.Windows.Data.Binding" />。 <see cref="System.Windows.Data.Binding.FallbackValue" />用于指示源机构不应传输值或要使用<see cref="System.Windows.Data.BindingOperations.DisconnectedSource" />应使用值的特殊值。</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // At least two values are required: the last is the format string and the rest are
                // its arguments. Only the first and last are null-checked; middle nulls are passed
                // through.
                if (values == null || values.Length < 2 || values[0] == null || values[1] == null || values[values.Length - 1] == null)
                    return Binding.DoNothing;
                // E.g. values {3, 10, "{0} of {1}"} gives "3 of 10"; the format string itself is
                // excluded from the arguments.
                return string.Format(values[values.Length - 1].ToString(), values.Take(values.Length - 1).ToArray());
            }
            catch
            {
            }
            return Binding.DoNothing;
        }

        /// <summary>将目标绑定的值转换回绑定源的类型。 这种方法是不被支持的。</summary>
        /// <param name="value">值，它来自绑定目标。</param>
        /// <param name="targetTypes">数组的类型</param>
        /// <param name="parameter">转换器参数</param>
        /// <param name="culture">要在转换器中使用的区域性信息。</param>
        /// <returns>从目标传播的转换值。<see cref="System.Windows.DependencyProperty.UnsetValue" />如果方法返回null，<see cref="System.Windows.Data.Binding.DoNothing" />或<see cref="System.Windows.Data.Binding" />。 <see cref="System.Windows.Data.Binding.FallbackValue" />用于指示源机构不应传输值或要使用<see cref="System.Windows.Data.BindingOperations.DisconnectedSource" />应使用值的特殊值。</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null means a two-way binding gets nothing back; use this converter
            // one-way.
            return null;
        }
    }
}
