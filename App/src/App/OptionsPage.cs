/*
 * Holds the options page code-behind, which only builds its XAML UI, and a multi-value converter
 * that turns two boolean flags into Visibility.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Microsoft.WindowsAPICodePack.Dialogs;

using TS;
using TSCommon;
using SytaRel;
using SytaRel.Models;

namespace App
{
  /// <summary>
  /// OptionsPage.xaml 的交互逻辑
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public sealed partial class OptionsPage : System.Windows.Controls.Page
  {
    public OptionsPage()
    {
      InitializeComponent();
    }

  }

  public sealed class BoolsToVisibilityConverter : System.Windows.Data.IMultiValueConverter
  {
    #region ILIConverter Members

    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values == null)
        {
          return Binding.DoNothing;
        }

        // Missing or non-bool entries count as false, so a single value of true is enough for
        // Visible. The result is Visible only when the first flag is true and the second is not;
        // for true, true it is Collapsed.
        var isValid = values.Length > 0 && values[0] is bool && (bool)values[0];
        var isEmptyStr = values.Length > 1 && values[1] is bool && (bool)values[1];

        return isValid && !isEmptyStr ? Visibility.Visible : Visibility.Collapsed;
      }
      catch
      {
      }

      return Binding.DoNothing;
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      return new object[] { Binding.DoNothing, Binding.DoNothing };
    }

    #endregion
  }
}
