/*
 * Shows a modal About window centered by DialogHelper and reports whether it was closed through
 * the confirm button. A keyword click opens a product link and leaves the window open. ShowAbout
 * swallows any exception from creating or showing the window and then returns false.
 */
using System.Windows;
using System.Windows.Controls;
using TS.MvvmLight.Common.Controls;
using TSCommon;

namespace App
{
    public sealed partial class AboutDialog : Window
    {
        private bool confirmed;

        public AboutDialog()
        {
            InitializeComponent();
        }

        public static bool ShowAbout()
        {
            try
            {
                AboutDialog dialog = new AboutDialog();
                DialogHelper.CenterWindow(dialog);
                dialog.ShowDialog();
                // confirmed is set only by OnConfirmClick before Close, so closing through the
                // close button or the window frame returns false.
                return dialog.confirmed;
            }
            catch
            {
            }
            return false;
        }

        private void OnKeywordClick(object sender, KeywordRoutedEventArgs e)
        {
            PurchaseFlow.OpenProductLink(ProductLinkType.TSPassportPrice, string.Empty);
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            this.confirmed = true;
            base.Close();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
