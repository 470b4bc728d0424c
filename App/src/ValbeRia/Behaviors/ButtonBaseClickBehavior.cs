/*
 * Lets any ButtonBase run an ICommand with a parameter on Click through attached properties,
 * separate from its own Command. Setting EnableClick to true subscribes OnClick to Click, and
 * false unsubscribes it. ClickCommand and CommandParameter are read only when a click happens, so
 * they can be set or rebound in any order relative to EnableClick.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ValbeRia.Behaviors
{
    public static class ButtonBaseClickBehavior
    {
        public static readonly DependencyProperty EnableClickProperty = DependencyProperty.RegisterAttached("EnableClick", typeof(bool), typeof(ButtonBaseClickBehavior), new PropertyMetadata(false, OnEnableClickChanged));

        public static bool GetEnableClick(DependencyObject obj) => (bool)obj.GetValue(EnableClickProperty);

        public static void SetEnableClick(DependencyObject obj, bool value) => obj.SetValue(EnableClickProperty, value);

        public static readonly DependencyProperty ClickCommandProperty = DependencyProperty.RegisterAttached("ClickCommand", typeof(ICommand), typeof(ButtonBaseClickBehavior), new PropertyMetadata(null));

        public static ICommand GetClickCommand(DependencyObject obj) => (ICommand)obj.GetValue(ClickCommandProperty);

        public static void SetClickCommand(DependencyObject obj, ICommand value) => obj.SetValue(ClickCommandProperty, value);
       
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ButtonBaseClickBehavior), new PropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(DependencyObject obj, object value) => obj.SetValue(CommandParameterProperty, value);


        static void OnEnableClickChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not ButtonBase are ignored, so the property has no effect on them.
            if (ent is not ButtonBase ele)
                return;
            if ((bool)e.NewValue)
            {
                // Remove-then-add keeps a single subscription, so one click never runs the command
                // twice.
                ele.Click-= OnClick;
                ele.Click += OnClick;
            }
            else
            {
                ele.Click -= OnClick;
            }
        }

        static void OnClick(object sender, RoutedEventArgs e)
        {
            if(sender is not ButtonBase ele) return;
            var command = GetClickCommand(ele);
            // With no command bound, the click is left unhandled and keeps bubbling to ancestors.
            if (command == null)
                return;
            // Execute gets the CommandParameter value current at click time; Handled is set only
            // after the command has run.
            command.Execute(GetCommandParameter(ele));
            e.Handled = true;
        }
    }
}
