/*
 * Shows a modal message box with an image, a text, a confirm button and an optional cancel button,
 * and reports whether the confirm button closed it. ShowMessage fills the named elements and
 * centres the window. It then blocks in ShowDialog and afterwards reads the commite flag, which
 * only the confirm click handler sets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App
{
	public sealed partial class MessageDialog : Window
    {
        /// <summary>
        /// Set to true only by the confirm handler; it stays false when the window is closed by the
        /// cancel button or any other way.
        /// </summary>
        bool commite;
        public MessageDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Builds a fresh dialog on each call, so commite starts false. Any exception, including
        /// one thrown while the dialog is shown, is swallowed and reported as false, the same
        /// result as a cancel.
        /// </summary>
        public static bool ShowMessage(string Content, string ButtonText, string CancelText, ImageSource Img)
        {
            try
            {
                var dialog = new MessageDialog();
                DialogHelper.CenterWindow(dialog);
                dialog.iconImage.Source = Img;
                dialog.messageText.Text = Content;
                dialog.confirmButton.Content = ButtonText;
                dialog.cancelButton.Content = CancelText;

                // A null or empty cancel text collapses the cancel button, leaving a single-button
                // notice.
                dialog.cancelButton.Visibility = string.IsNullOrEmpty(CancelText) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                dialog.ShowDialog();
                return dialog.commite;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Works like the other overload but fills a dialog the caller supplies, so the result is
        /// whatever commite value that instance holds when ShowDialog returns.
        /// </summary>
        public static bool ShowMessage(string Content, string ButtonText, string CancelText, ImageSource Img, MessageDialog dialog)
        {
            try
            {
                DialogHelper.CenterWindow(dialog);
                dialog.iconImage.Source = Img;
                dialog.messageText.Text = Content;
                dialog.confirmButton.Content = ButtonText;
                dialog.cancelButton.Content = CancelText;

                dialog.cancelButton.Visibility = string.IsNullOrEmpty(CancelText) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                dialog.ShowDialog();
                return dialog.commite;
            }
            catch
            {

            }
            return false;
        }


        private void btn_commit_Click(object sender, RoutedEventArgs e)
        {
            // The flag must be set before Close, because ShowDialog returns to ShowMessage as soon
            // as the window closes.
            commite = true;
            Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
