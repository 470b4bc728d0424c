/*
 * A content control that only adds two bindable dependency properties, IsBusy (default false) and
 * CornerRadius (default zero on every corner), for templates or triggers to use.
 */
using System.Windows;
using System.Windows.Controls;
namespace App
{
    public sealed class BusyContentControl :
        ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyContentControl),
                new PropertyMetadata(false));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BusyContentControl),
                new PropertyMetadata(default(CornerRadius)));
        public bool IsBusy
        {
            // The CLR wrappers just forward to GetValue/SetValue, because bindings and styles set
            // the dependency property directly and bypass them.
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
