/*
 * Turns a VideoSourceType value into display text by inserting it into the lproj_17_OpenUSB
 * resource format; any other value, or a formatting failure, leaves the target unchanged.
 */
using ValbeRia;
using ValbeRia.Models;
using System;
using System.Windows.Data;

namespace App
{
    /// <summary>
    /// 播放器及USB设备使用方法切换Converter
    /// </summary>
    public sealed class VideoSourceTypeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (!(value is VideoSourceType))
                {
                    return Binding.DoNothing;
                }
                var tmpType = (VideoSourceType)value;
                // The enum value fills the format placeholder through its ToString, normally its
                // member name.
                return string.Format(Resources.lproj_17_OpenUSB, tmpType);
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

    }
}
