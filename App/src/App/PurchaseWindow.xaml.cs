/*
 * Offers a purchase. The Buy button starts entitlement polling, opens the purchase link for the
 * Source placement, and then runs the confirm action the caller supplied. The Close button only
 * closes the window.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;

namespace App
{
  /// <summary>
  /// PurchaseWindow.xaml 的交互逻辑
  /// </summary>
  // ReSharper disable RedundantCheckBeforeAssignment
  public sealed partial class PurchaseWindow : Window
  {
    /// <summary>
    /// Optional. When it is null, Buy runs no follow-up.
    /// </summary>
    private Action confirmAction;

    public PurchaseWindow()
    {
      InitializeComponent();
    }

    public Action GetConfirmAction()
    {
      return confirmAction;
    }

    public void SetConfirmAction(Action value)
    {
      confirmAction = value;
    }

    private PromoPlacement source;

    public PromoPlacement Source
    {
      get { return source; }

      set { source = value; }
    }

    private void OnBuyClick(object sender, RoutedEventArgs e)
    {
      PurchaseFlow.UpdateEntitlementsPolling();
      // IsBestPrice picks which of the two navigation actions is passed with the link.
      PurchaseFlow.OpenPurchaseLink(Source, ActivityManager.Instance.IsBestPrice ? NavigationAction.PreviewSFWindowLifetimeClick : NavigationAction.PreviewSFWindowMonthlyClick);

      var action = GetConfirmAction();
      action?.Invoke();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
