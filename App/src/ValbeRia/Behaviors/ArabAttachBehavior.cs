/*
 * An attached bool property. When it is set to true on a FrameworkElement, its FlowDirection
 * becomes RightToLeft if LanguageSettings.Instance.IsArab is true and LeftToRight otherwise. The
 * language is read only at that moment, and setting the property back to false leaves
 * FlowDirection unchanged.
 */
using System.ComponentModel;
using System.Windows;
using App;

namespace ValbeRia.Behaviors
{
    public static class ArabAttachBehavior
    {
        public static readonly DependencyProperty AttachArabProperty =
            DependencyProperty.RegisterAttached(DependencyNames.dpy(2051033059), typeof(bool), typeof(ArabAttachBehavior),
                new PropertyMetadata(false, AttachPropertyPanelCallback));

        public static bool GetAttachArab(DependencyObject obj)
        {
            return (bool)obj.GetValue(AttachArabProperty);
        }
        public static void SetAttachArab(DependencyObject obj, bool value)
        {
            obj.SetValue(AttachArabProperty, value);
        }
        private static void AttachPropertyPanelCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (DesignerProperties.GetIsInDesignMode(dependencyObject))
                    return;
                if ((bool)e.NewValue)
                {
                    // A target that is not a FrameworkElement fails this cast, and the exception
                    // is swallowed, leaving the target unchanged.
                    FrameworkElement panel = (FrameworkElement)dependencyObject;

                    panel.FlowDirection = LanguageSettings.Instance.IsArab
                        ? FlowDirection.RightToLeft
                        : FlowDirection.LeftToRight;

                }
            }
            catch
            {
            }
        }
    }
}
