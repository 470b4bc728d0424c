/*
 * Attached properties that change how controls answer double-clicks and keep a row's
 * DiskBaseWrapper item told whether the row is shown. DisableDoubleClick swallows
 * PreviewMouseDoubleClick, and EnableDoubleClick runs Command with CommandParameter on
 * MouseDoubleClick. DisableToggleDoubleClick makes a ToggleButton flip and run Command on each
 * mouse press while swallowing its double-click. EnableVisiable, for DataGridRow and ListBoxItem
 * only, copies IsVisible into the wrapper when set and on each Loaded, stores the DataContext in
 * Tag, and clears the flag on Unloaded through that stored Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ValbeRia.Behaviors
{
    public static class ControlDoubleClickBehavior
    {
        public static readonly DependencyProperty DisableDoubleClickProperty = DependencyProperty.RegisterAttached("DisableDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnDisableDoubleClickChanged));

        /// <summary>
        /// Holds the DataContext captured when EnableVisiable is set and on each Loaded, so
        /// Unloaded reaches the item tagged then even if the row's DataContext has since changed.
        /// </summary>
        public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty EnableVisiableProperty = DependencyProperty.RegisterAttached("EnableVisiable", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnEnableVisiableChanged));

        public static readonly DependencyProperty EnableDoubleClickProperty = DependencyProperty.RegisterAttached("EnableDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnEnableDoubleClickChanged));

        /// <summary>
        /// Read at event time by both the double-click and toggle handlers, so it can be set before
        /// or after the switches that hook them.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ControlDoubleClickBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty DisableToggleDoubleClickProperty = DependencyProperty.RegisterAttached("DisableToggleDoubleClick", typeof(bool), typeof(ControlDoubleClickBehavior), new PropertyMetadata(false, OnDisableToggleDoubleClickChanged));

        public static bool GetDisableDoubleClick(DependencyObject obj) => (bool)obj.GetValue(DisableDoubleClickProperty);

        public static void SetDisableDoubleClick(DependencyObject obj, bool value) => obj.SetValue(DisableDoubleClickProperty, value);

        private static void OnDisableDoubleClickChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            if (ent is not Control ele)
                return;
            if ((bool)e.NewValue)
            {
                // Remove-then-add keeps a single subscription on any Control; other objects are
                // ignored.
                ele.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
                ele.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
            else
            {
                ele.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }
        }

        static void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling double-click handled keeps it from handlers further along its
            // route that skip handled events; the toggle path reuses this handler.
            e.Handled = true;
        }

        public static object GetTag(DependencyObject obj) => obj.GetValue(TagProperty);

        public static void SetTag(DependencyObject obj, object value) => obj.SetValue(TagProperty, value);

        public static bool GetEnableVisiable(DependencyObject obj) => (bool)obj.GetValue(EnableVisiableProperty);

        public static void SetEnableVisiable(DependencyObject obj, bool value) => obj.SetValue(EnableVisiableProperty, value);

        public static bool GetEnableDoubleClick(DependencyObject obj) => (bool)obj.GetValue(EnableDoubleClickProperty);

        public static void SetEnableDoubleClick(DependencyObject obj, bool value) => obj.SetValue(EnableDoubleClickProperty, value);

        static void OnEnableVisiableChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            if (ent is not Control ele)
                return;
            try
            {
                if ((bool)e.NewValue)
                {
                    // Only rows and list items are hooked; other Controls set to true get nothing,
                    // though setting false still unhooks any Control.
                    if (ele is DataGridRow || ele is ListBoxItem)
                    {
                        // Reading IsVisible here covers an element that is already loaded when the
                        // property is set, since Loaded would not fire for it again until it is
                        // reloaded.
                        if (ele.DataContext is SytaRel.Models.DiskBaseWrapper dbw)
                        {
                            dbw.IsVisiable = ele.IsVisible;
                        }
                        var tag = ele.DataContext;
                        SetTag(ele, tag);
                        // Removing first means a second true never doubles the Loaded and Unloaded
                        // handlers.
                        ele.Loaded -= OnLoaded;
                        ele.Unloaded -= OnUnloaded;
                        ele.Loaded += OnLoaded;
                        ele.Unloaded += OnUnloaded;
                    }
                }
                else
                {
                    // Turning the property off unhooks both handlers but leaves Tag and the
                    // wrapper's last IsVisiable value as they are.
                    ele.Loaded -= OnLoaded;
                    ele.Unloaded -= OnUnloaded;
                }
            }
            catch { }
        }

        static void OnEnableDoubleClickChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            if (ent is not Control ele)
                return;
            if ((bool)e.NewValue)
            {
                ele.MouseDoubleClick -= OnMouseDoubleClick;
                ele.MouseDoubleClick += OnMouseDoubleClick;
            }
            else
            {
                ele.MouseDoubleClick -= OnMouseDoubleClick;
            }
        }

        public static ICommand GetCommand(DependencyObject obj) => (ICommand)obj.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject obj, ICommand value) => obj.SetValue(CommandProperty, value);

        public static object GetCommandParameter(DependencyObject obj) => obj.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(DependencyObject obj, object value) => obj.SetValue(CommandParameterProperty, value);

        /// <summary>
        /// Runs on every load, so a row loaded with a different DataContext reports for and tags
        /// the new item rather than the old one.
        /// </summary>
        static void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not Control ele)
                    return;
                if (ele.DataContext is SytaRel.Models.DiskBaseWrapper dbw)
                {
                    dbw.IsVisiable = ele.IsVisible;
                }
                var tag = ele.DataContext;
                SetTag(ele, tag);
            }
            catch { }
        }
        static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not Control ele)
                    return;
                // The handlers stay hooked, so a row loaded again reports itself visible and keeps
                // its double-click.
                if (GetTag(ele) is SytaRel.Models.DiskBaseWrapper dbw)
                {
                    // Clears the wrapper tagged at the last load or set, not whatever DataContext
                    // the row holds now.
                    dbw.IsVisiable = false;
                };

            }
            catch { }
        }

        static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Control ele)
                return;
            var command = GetCommand(ele);
            // A missing command is skipped, yet the double-click is still marked handled and stops
            // bubbling, unlike the ButtonBase click path, which leaves it unhandled.
            command?.Execute(GetCommandParameter(ele));
            e.Handled = true;
        }

        public static bool GetDisableToggleDoubleClick(DependencyObject obj) => (bool)obj.GetValue(DisableToggleDoubleClickProperty);

        public static void SetDisableToggleDoubleClick(DependencyObject obj, bool value) => obj.SetValue(DisableToggleDoubleClickProperty, value);

        /// <summary>
        /// Accepts only ToggleButton; the press handler flips the state and runs the command
        /// itself, while the shared handler swallows the double-click.
        /// </summary>
        private static void OnDisableToggleDoubleClickChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            if (ent is not ToggleButton ele)
                return;
            if ((bool)e.NewValue)
            {
                ele.PreviewMouseDown -= OnPreviewMouseDown;
                // Both handlers are removed before adding so repeated true values never stack
                // them.
                ele.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
                ele.PreviewMouseDown += OnPreviewMouseDown;
                ele.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
            else
            {
                ele.PreviewMouseDown -= OnPreviewMouseDown;
                ele.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }
        }        

        static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not ToggleButton ele)
                return;
            // Every press of any mouse button flips IsChecked once, e.g. false to true, then true
            // to false; a null IsChecked stays null, because ! on a null bool? yields null.
            ele.IsChecked = !ele.IsChecked;
            var command = GetCommand(ele);
            command?.Execute(GetCommandParameter(ele));
            // The press is marked handled after the command runs, so later handlers along its
            // route that skip handled events do not see it.
            e.Handled = true;
        }
    }
}
