/*
 * Code-behind for the about window: the constructor builds the XAML-defined UI, a hyperlink click
 * opens a product page through PurchaseFlow, and on load a text run is filled from PidProvider.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using TSCommon;

namespace App
{
  /// <summary>
  /// AboutWindow.xaml 的交互逻辑
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  [SuppressMessage("ReSharper", "UnusedMember.Local")]
  [SuppressMessage("Microsoft.Maintainability", "CA1502")]
  public sealed partial class AboutWindow
  {
    public AboutWindow()
    {
      InitializeComponent();
    }

    private void OnHyperlinkClick(object sender, RoutedEventArgs e)
    {
      PurchaseFlow.OpenProductLink(TSCommon.ProductLinkType.DebProductPage, string.Empty);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Any exception from the provider is swallowed, leaving the run's XAML-set text unchanged.
        this.HomeAddressRun.Text = PidProvider.Instance().GetHomeAddressForAboutShow();
      }
      catch
      {
      }
    }
  }
}
