/*
 * Attached property that, when true, marks each RequestBringIntoView raised on or bubbling through
 * a FrameworkElement as handled, so ancestors that skip handled events, such as a ScrollViewer, do
 * not scroll to it.
 */
using System.Windows;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 处理页面横向滚动后阻止纵向滚动无反应问题
    /// </summary>
    public static class BringIntoViewBehavior
    {
        public static readonly DependencyProperty DisabledProperty = DependencyProperty.RegisterAttached("Disabled", typeof(bool), typeof(BringIntoViewBehavior), new PropertyMetadata(false, OnDisabledChanged));

        public static bool GetDisabled(DependencyObject obj) => (bool)obj.GetValue(DisabledProperty);

        public static void SetDisabled(DependencyObject obj, bool value) => obj.SetValue(DisabledProperty, value);

        static void OnDisabledChanged(DependencyObject ent, DependencyPropertyChangedEventArgs e)
        {
            if (ent is not FrameworkElement ele)
                return;
            if ((bool)e.NewValue)
            {
                // Removing before adding leaves exactly one subscription even if the handler is
                // already hooked; removing a handler that is not there is harmless.
                ele.RequestBringIntoView -= OnRequestBringIntoView;
                ele.RequestBringIntoView += OnRequestBringIntoView;
            }
            else
            {
                ele.RequestBringIntoView -= OnRequestBringIntoView;
            }
        }

        static void OnRequestBringIntoView(object? sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the event handled stops its bubbling at this element.
            e.Handled = true;
        }

    }
}
