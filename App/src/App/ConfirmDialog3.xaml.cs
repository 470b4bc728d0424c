/*
 * Shows a modal confirmation window and reports whether the user confirmed. The confirm handler
 * sets a private flag before closing, and ShowModal reads that flag once ShowDialog returns.
 */
using System.Windows;

namespace App
{
    /// <summary>
    /// Interaction logic for ConfirmDialog3.xaml
    /// </summary>
    public sealed partial class ConfirmDialog3
    {
        /// <summary>
        /// Stays false unless OnConfirmClick runs, so closing the window any other way counts as
        /// cancel.
        /// </summary>
        private bool confirmed;

        public ConfirmDialog3() { InitializeComponent(); }

        public static bool ShowModal()
        {
            var wasConfirmed = false;
            try
            {
                var window = new ConfirmDialog3();
                DialogHelper.CenterWindow(window);
                window.ShowDialog();
                wasConfirmed = window.confirmed;
            }
#pragma warning disable CC0004 // Catch block cannot be empty
            catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
            // Any exception while creating or showing the window is swallowed, so the result is
            // false.
            return wasConfirmed;
        }

        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            confirmed = true;
            Close();
        }
    }
}
