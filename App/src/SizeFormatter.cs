/*
 * Turns numbers into display strings through one shared number format whose decimal separator
 * comes from the language strings and whose group separators are empty. FormatSize parses its
 * input and routes it to FormatWithSuffix or FormatValue, which scale by powers of 1024 and apply
 * a precision pattern built from the requested decimals. The remaining methods format times, plain
 * doubles and integers with the same format. Most paths catch every exception and return an empty
 * string or the language's not-a-value text instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TSLang;

/// <summary>
/// Formats sizes, times and numbers.
/// </summary>
public sealed class SizeFormatter {
   /// <summary>
   /// Empty group separators mean no thousands grouping appears in any output, whatever the current
   /// culture.
   /// </summary>
   private static readonly NumberFormatInfo s_format = new NumberFormatInfo() { NumberDecimalSeparator = LangDefString.SF_FileSize_DecimalSeparator, NumberGroupSeparator = string.Empty, CurrencyGroupSeparator = string.Empty, CurrencyDecimalSeparator = LangDefString.SF_FileSize_DecimalSeparator, PercentDecimalSeparator = LangDefString.SF_FileSize_DecimalSeparator, PercentGroupSeparator = string.Empty };

   public static string FormatSize(object value, byte decimals, SizeUnit m2, bool converted) {
      try {
         double d;
         // Going through ToString and TryParse accepts any object whose text parses under the
         // current culture; a null value throws inside the try and ends in an empty string.
         bool b = double.TryParse(value.ToString(), out d);
         if (!b || double.IsInfinity(d) || double.IsNaN(d)) {
            return String.Empty;
         }
         // With value 1536, AUTO and converted true, the size becomes 1.5 kilo units followed by
         // the kilo suffix, with digits set by the precision pattern.
         return converted ? FormatWithSuffix(d, decimals, m2) : FormatValue(d, decimals, m2);
      } catch { }
      return string.Empty;
   }

   private static string FormatWithSuffix(double size, byte decimals, SizeUnit m2) {
      string suffix = string.Empty;
      double adjustedSize = 0.0;
      switch (m2) {
         // AUTO picks the largest power of 1024 not above the size; anything below 1024, including
         // negatives, stays in bytes.
         case SizeUnit.AUTO:
            if (size >= 1024.0 * 1024.0 * 1024.0 * 1024.0) {
               suffix = LangDefString.Suff_Tera;
               adjustedSize = (size / (1024.0 * 1024.0 * 1024.0 * 1024.0));
            } else if (size >= 1024.0 * 1024.0 * 1024.0) {
               suffix = LangDefString.Suff_Giga;
               adjustedSize = (size / (1024.0 * 1024.0 * 1024.0));
            } else if (size >= 1024.0 * 1024.0) {
               suffix = LangDefString.Suff_Mega;
               adjustedSize = (size / (1024.0 * 1024.0));
            } else if (size >= 1024.0) {
               suffix = LangDefString.Suff_Kilo;
               adjustedSize = (size / 1024.0);
            } else {
               adjustedSize = size;
               suffix = LangDefString.Suff_Byte;
            }
            break;
         case SizeUnit.TERA:
            suffix = LangDefString.Suff_Tera;
            adjustedSize = (size / (1024.0 * 1024.0 * 1024.0 * 1024.0));
            break;
         case SizeUnit.GIGA:
            suffix = LangDefString.Suff_Giga;
            adjustedSize = (size / (1024.0 * 1024.0 * 1024.0));
            break;
         case SizeUnit.MEGA:
            suffix = LangDefString.Suff_Mega;
            adjustedSize = (size / (1024.0 * 1024.0));
            break;
         case SizeUnit.KILO:
            suffix = LangDefString.Suff_Kilo;
            adjustedSize = (size / 1024.0);
            break;
         case SizeUnit.BYTE:
            adjustedSize = size;
            suffix = LangDefString.Suff_Byte;
            // Bytes are always shown whole here, overriding the requested decimals; FormatValue
            // keeps them.
            decimals = 0;
            break;
      }
      // A SizeUnit value not listed above leaves the size at zero and the suffix empty, so the
      // result is a formatted zero.
      string prec = String.Format(LangDefString.PrecisionStringFormat, decimals);
      return (adjustedSize).ToString(prec, s_format) + suffix;
   }

   private static string FormatValue(double size, byte decimals, SizeUnit m2) {
      double adjustedSize = 0.0;
      // Same scaling as FormatWithSuffix, but no suffix is appended and bytes keep the caller's
      // decimals.
      switch (m2) {
         case SizeUnit.AUTO:
            if (size >= 1024.0 * 1024.0 * 1024.0 * 1024.0) {
               adjustedSize = (size / (1024.0 * 1024.0 * 1024.0 * 1024.0));
            } else if (size >= 1024.0 * 1024.0 * 1024.0) {
               adjustedSize = (size / (1024.0 * 1024.0 * 1024.0));
            } else if (size >= 1024.0 * 1024.0) {
               adjustedSize = (size / (1024.0 * 1024.0));
            } else if (size >= 1024.0) {
               adjustedSize = (size / 1024.0);
            } else {
               adjustedSize = size;
            }
            break;
         case SizeUnit.TERA:
            adjustedSize = (size / (1024.0 * 1024.0 * 1024.0 * 1024.0));
            break;
         case SizeUnit.GIGA:
            adjustedSize = (size / (1024.0 * 1024.0 * 1024.0));
            break;
         case SizeUnit.MEGA:
            adjustedSize = (size / (1024.0 * 1024.0));
            break;
         case SizeUnit.KILO:
            adjustedSize = (size / 1024.0);
            break;
         case SizeUnit.BYTE:
            adjustedSize = size;
            break;
      }
      string prec = String.Format(LangDefString.PrecisionStringFormat, decimals);
      return (adjustedSize).ToString(prec, s_format) ?? String.Empty;
   }

   /// <summary>
   /// Formats seconds as hours.
   /// </summary>
   /// <param name="seconds">The seconds.</param>
   /// <param name="decimals">The decimals.</param>
   /// <returns>System.String.</returns>
   public static string FormatHours(double seconds, byte decimals) {
      try {
         // 7200 seconds becomes 2 before formatting; unlike FormatPlain, NaN and infinity are not
         // checked here.
         double adjustedTime = seconds / 3600.0;
         string prec = String.Format(LangDefString.PrecisionStringFormat, decimals);
         return (adjustedTime).ToString(prec, s_format);
      } catch { }
      // Reached only when building the precision pattern or formatting throws.
      return LangDefString.SF_Time_NaV;
   }

   /// <summary>
   /// Formats milliseconds as seconds.
   /// </summary>
   /// <param name="milliseconds">The milliseconds.</param>
   /// <param name="decimals">The decimals.</param>
   /// <returns>System.String.</returns>
   public static string FormatThousands(double milliseconds, byte decimals) {
      try {
         // 1500 milliseconds becomes 1.5 before formatting.
         double adjustedTime = milliseconds / 1000.0;
         string prec = String.Format(LangDefString.PrecisionStringFormat, decimals);
         return (adjustedTime).ToString(prec, s_format);
      } catch { }
      return LangDefString.SF_Time_NaV;
   }

   public static string FormatPlain(double d, byte p) {
      try {
         // NaN and infinity get the not-a-value text rather than a formatted symbol.
         if (double.IsInfinity(d) || double.IsNaN(d)) {
            return LangDefString.SF_Time_NaV;
         }
         string prec = String.Format(LangDefString.PrecisionStringFormat, p);
         return (d).ToString(prec, s_format);
      } catch { }
      return LangDefString.SF_Time_NaV;
   }

   /// <summary>
   /// Ints the s.
   /// </summary>
   /// <param name="value">The value.</param>
   /// <returns>System.String.</returns>
   [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
   public static string FormatInt(Int32 value) {
      string output = string.Empty;
      try {
         // Formatting with s_format uses the general format, so no grouping appears; the default
         // pattern below is used only if this throws or yields blank text.
         output = value.ToString(s_format);
      } catch { }
      if (String.IsNullOrWhiteSpace(output)) {
         return string.Format(LangDefString.SF_Generic_Int_Default, value);
      } else {
         return output;
      }
   }

   /// <summary>
   /// Uints the s.
   /// </summary>
   /// <param name="value">The value.</param>
   /// <returns>System.String.</returns>
   [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
   public static string FormatUInt(UInt32 value) {
      string output = string.Empty;
      try {
         // Same formatting and fallback as FormatInt, for unsigned 32-bit values.
         output = value.ToString(s_format);
      } catch { }
      if (String.IsNullOrWhiteSpace(output)) {
         return string.Format(LangDefString.SF_Generic_Int_Default, value);
      } else {
         return output;
      }
   }

   /// <summary>
   /// Int64s2s.
   /// </summary>
   /// <param name="value">The value.</param>
   /// <returns>System.String.</returns>
   [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
   public static string FormatLong(Int64 value) {
      string output = string.Empty;
      try {
         // Same formatting and fallback as FormatInt, for 64-bit values.
         output = value.ToString(s_format);
      } catch { }
      if (String.IsNullOrWhiteSpace(output)) {
         return string.Format(LangDefString.SF_Generic_Int_Default, value);
      } else {
         return output;
      }
   }

   /// <summary>
   /// UInt64s2s.
   /// </summary>
   /// <param name="value">The value.</param>
   /// <returns>System.String.</returns>
   [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "<Pending>")]
   public static string FormatULong(UInt64 value) {
      string output = string.Empty;
      try {
         // Same formatting and fallback as FormatInt, for unsigned 64-bit values.
         output = value.ToString(s_format);
      } catch { }
      if (String.IsNullOrWhiteSpace(output)) {
         return string.Format(LangDefString.SF_Generic_Int_Default, value);
      } else {
         return output;
      }
   }
}
