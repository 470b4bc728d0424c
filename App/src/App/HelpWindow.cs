/*
 * Code-behind for the help window: a keyword click opens a product link through PurchaseFlow,
 * passing "HelpKeyword", and the confirm button closes the window.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using TS;
using SytaRel;

namespace App
{
  /// <summary>
  /// HelpWindow.xaml 的交互逻辑
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  [SuppressMessage("ReSharper", "UnusedMember.Local")]
  public sealed partial class HelpWindow
  {
    public HelpWindow()
    {
      InitializeComponent();
    }

    #region Event Handler
    private void OnKeywordClick(object sender, TS.MvvmLight.Common.Controls.KeywordRoutedEventArgs e)
    {
      PurchaseFlow.OpenProductLink(TSCommon.ProductLinkType.MyNetdiskVIP, "HelpKeyword");
    }

    private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
    #endregion
  }
}
