/*
 * Scrolls the attached ScrollViewer back to its start whenever UpdateObject changes. It goes to
 * the top when Orientation is Vertical, which is the default, and to the left end otherwise.
 * Binding UpdateObject to changing data lets the view reset scrolling each time the value is
 * replaced.
 */
using TS.MvvmLight.Interactivity;
using System.Windows.Controls;
using System.Windows;

namespace ValbeRia.Behaviors
{
    public class UpdateScrollBehavior : Behavior<ScrollViewer>
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(DependencyNames.Get(2051033232),
            typeof(System.Windows.Controls.Orientation), typeof(UpdateScrollBehavior),
            new PropertyMetadata(Orientation.Vertical));
        public System.Windows.Controls.Orientation Orientation
        {
            get
            { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public static readonly DependencyProperty UpdateObjectProperty =
            DependencyProperty.Register(DependencyNames.Get(2051033409),
            typeof(object),
            typeof(UpdateScrollBehavior),
            new PropertyMetadata(null, UpdateScrollBehavior.UpdateObject_PropertyChanged));
        public object UpdateObject
        {
            get { return GetValue(UpdateObjectProperty); }
            set { SetValue(UpdateObjectProperty, value); }
        }

        /// <summary>
        /// Runs only when the new value differs from the old one, so assigning the same object
        /// again does not scroll. Nothing happens while no ScrollViewer is attached.
        /// </summary>
        static void UpdateObject_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var obj = d as UpdateScrollBehavior;
                if (obj == null) return;

                if (obj.Orientation == Orientation.Vertical)
                {
                    obj.AssociatedObject?.ScrollToTop();
                }
                else
                {
                    obj.AssociatedObject?.ScrollToLeftEnd();
                }
            }
            catch
            { }
        }
    }
}
