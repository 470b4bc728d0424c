/*
 * Attaches to a WPF Selector and tracks its mouse presses in the Selector's Tag, optionally
 * blocking arrow and W/A/S/D keys. Input handlers are hooked only while the control is loaded:
 * Loaded subscribes them and Unloaded removes them. Tag becomes true on a press and null again on
 * any move or release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;
namespace ValbeRia.Behaviors
{
    public class SelectDataHandledBehavior : Behavior<Selector>
    {
        /// <summary>
        /// Defaults to false, so keys pass through unless a binding or setter enables blocking.
        /// </summary>
        public static readonly DependencyProperty DisableUpDownKeyProperty = DependencyProperty.Register(pw.eai(1517503591), typeof(bool), typeof(SelectDataHandledBehavior), new PropertyMetadata(false));
        public bool DisableUpDownKey
        {
            get { return (bool)GetValue(DisableUpDownKeyProperty); }
            set { SetValue(DisableUpDownKeyProperty, value); }
        }
        protected override void OnAttached()
        {
            // Removing handlers first clears any existing subscriptions. Removing a handler that
            // was never added has no effect, so this is harmless on a fresh control.
            this.OnUnloaded(null, null);
            // Input handlers are added only when Loaded fires, not here.
            this.AssociatedObject.Loaded += OnLoaded;
            this.AssociatedObject.Unloaded += OnUnloaded;
        }
        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= OnLoaded;
            this.AssociatedObject.Unloaded -= OnUnloaded;
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
            this.AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;
            this.AssociatedObject.PreviewMouseUp -= OnPreviewMouseUp;
            this.AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp -= OnPreviewKeyUp;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
            this.AssociatedObject.PreviewMouseMove += OnPreviewMouseMove;
            this.AssociatedObject.PreviewMouseUp += OnPreviewMouseUp;
            this.AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
            this.AssociatedObject.PreviewKeyUp += OnPreviewKeyUp;
        }
        /// <summary>
        /// Sets Tag to true for a plain press. The exception is a Shift- or Ctrl-click whose source
        /// is exactly a Border (not a subclass) carrying a ToggleButton in its own Tag; that case
        /// sets Tag to false.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.AssociatedObject.Tag = true;
                // The exact type comparison means a control derived from Border takes the else
                // branch.
                if (e.OriginalSource.GetType() == typeof(Border))
                {
                    var border = e.OriginalSource as Border;
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        if (border.Tag is ToggleButton)
                        {
                            this.AssociatedObject.Tag = false;
                        }
                        else
                        {
                            this.OnPreviewKeyDown(null, null);
                        }
                    }
                    else
                    {
                        this.OnPreviewKeyDown(null, null);
                    }
                }
                else
                {
                    this.OnPreviewKeyDown(null, null);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Any pointer movement, including a drag after the press, clears the press state to null.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            this.AssociatedObject.Tag = null;
        }
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.AssociatedObject.Tag = null;
        }
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview event handled stops later handlers that ignore handled events
            // from receiving the key. For example, with blocking on, Down and S are swallowed,
            // while Enter passes through.
            if (this.DisableUpDownKey && e != null && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.W || e.Key == Key.A || e.Key == Key.S || e.Key == Key.D))
            {
                e.Handled = true;
            }
        }
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key-up is suppressed for the same key set, so neither half of the keystroke gets
            // through.
            if (this.DisableUpDownKey && e != null && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.W || e.Key == Key.A || e.Key == Key.S || e.Key == Key.D))
            {
                e.Handled = true;
            }
        }
    }
}
