/*
 * Shows one topmost notification window at the bottom-right of the work area, shared across calls.
 * The first call creates and positions it. Calls made while it is open replace its texts and close
 * callback and activate it. Closing clears the shared instance, so the next call builds a new
 * window.
 */
using System;
using System.Windows;
namespace App
{
    public sealed partial class NotificationWindow : Window
    {
        private static NotificationWindow instance; private Action closeAction; public NotificationWindow()
        {
            InitializeComponent();
        }
        public static void ShowNotification(string title, string message, string buttonText, Action onClose)
        {
            try
            {
                if (instance == null)
                {
                    instance = new NotificationWindow { closeAction = onClose };
                    instance.titleBlock.Text = title; instance.messageBlock.Text = message; instance.closeButton.Content = buttonText;
                    instance.Topmost = true; instance.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Example: a work area 1920 wide and a window 360 wide give Left = 1560.
                    instance.Left = SystemParameters.WorkArea.Width - instance.Width;
                    instance.Top = SystemParameters.WorkArea.Height - instance.Height;
                    instance.Closed += (s, e) => { instance = null; };
                    instance.Show();
                }
                else
                {
                    instance.titleBlock.Text = title; instance.messageBlock.Text = message; instance.closeButton.Content = buttonText; instance.closeAction = onClose; instance.Activate();
                }
            }
            catch { }
        }
        /// <summary>
        /// The callback that runs is whichever onClose was passed last.
        /// </summary>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e) { Close(); closeAction?.Invoke(); }
    }
}
