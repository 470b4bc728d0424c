/*
 * ShowConfirm builds a modal yes/no window, centers it with DialogHelper, blocks in ShowDialog,
 * and returns true only if OnConfirmClick ran before the window closed. Cancel, any other way of
 * closing, or any exception yields false.
 */
using System.Windows;
using System.Windows.Controls;
using TSCommon;

namespace App
{
    public sealed partial class ConfirmDialog : Window
    {
        private bool confirmed;

        public ConfirmDialog()
        {
            InitializeComponent();
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            this.confirmed = true;
            base.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        public static bool ShowConfirm()
        {
            try
            {
                ConfirmDialog dialog = new ConfirmDialog();
                DialogHelper.CenterWindow(dialog);
                dialog.ShowDialog();
                return dialog.confirmed;
            }
            catch
            {
            }
            return false;
        }
    }
}
