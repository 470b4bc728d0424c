/*
 * Attaches to a Window and binds the system close, minimize and maximize commands to handlers that
 * act on that window, so controls issuing SystemCommands work on it. OnDetaching clears every
 * command binding on the window, including ones not added here.
 */
using System.Windows;
using System.Windows.Input;

namespace App
{
    public sealed class WindowCommandBehavior : TS.MvvmLight.Interactivity.Behavior<Window>
    {
        protected override void OnAttached()
        {
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, ExecutedCloseWindow));
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, ExecutedMinimizeWindow));
            AssociatedObject.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, ExecutedMaximizeWindow));
        }

        protected override void OnDetaching()
        {
            AssociatedObject.CommandBindings.Clear();
        }

        private static void ExecutedCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(sender as Window);
        }

        private static void ExecutedMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(sender as Window);
        }

        private static void ExecutedMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // Maximize toggles the window: a maximized window is restored, and a window in any
            // other state is maximized.
            if ((sender as Window).WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(sender as Window);
            }
            else
            {
				SystemCommands.MaximizeWindow(sender as Window);
            }
        }
    }
}
