/*
 * Acts as a WPF binding converter that passes on only text that parses as the selected numeric
 * kind, in both directions. Convert and ConvertBack share one remembered value. Each accepted
 * input replaces it, a null or empty input clears it to an empty string, and a rejected input gets
 * the remembered value back, so the binding snaps back to the last good text. What is passed on is
 * the original object, not the parsed number.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App
{
    public sealed class NumericConverter : IValueConverter
    {
        private NumericKind kind;
        /// <summary>
        /// Both directions read and write this field. It starts empty, so a rejected first input
        /// yields an empty string. Example with Int: "12" is returned and stored, then "12a" fails
        /// to parse and "12" is returned again.
        /// </summary>
        private object lastValidValue = string.Empty;

        public NumericKind Type
        {
            get => kind;
            set => kind = value;
        }

        public object Convert(object value, Type type, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                lastValidValue = string.Empty;
                return string.Empty;
            }

            switch (Type)
            {
                case NumericKind.Int:
                    {
                        int result;
                        if (int.TryParse(value.ToString(), out result))
                        {
                            lastValidValue = value;
                            return value;
                        }
                        break;
                    }
                case NumericKind.Double:
                    {
                        double result;
                        // This overload parses with the current thread culture rather than the
                        // culture argument, so the decimal separator it accepts follows the
                        // thread's settings.
                        if (double.TryParse(value.ToString(), out result))
                        {
                            lastValidValue = value;
                            return value;
                        }
                        break;
                    }
            }

            // Reached when parsing fails, and also for any kind other than Int or Double.
            return lastValidValue;
        }

        /// <summary>
        /// Follows the same steps as Convert and updates the same remembered value, so a rejected
        /// edit falls back to whichever direction last succeeded.
        /// </summary>
        public object ConvertBack(object value, Type type, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                lastValidValue = string.Empty;
                return string.Empty;
            }

            switch (Type)
            {
                case NumericKind.Int:
                    {
                        int result;
                        if (int.TryParse(value.ToString(), out result))
                        {
                            lastValidValue = value;
                            return value;
                        }
                        break;
                    }
                case NumericKind.Double:
                    {
                        double result;
                        if (double.TryParse(value.ToString(), out result))
                        {
                            lastValidValue = value;
                            return value;
                        }
                        break;
                    }
            }

            return lastValidValue;
        }
    }
}
