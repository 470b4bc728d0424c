/*
 * Behavior that clips a FrameworkElement to a rounded rectangle the size of the element, with
 * Radius as both corner radii. The clip is rebuilt on each SizeChanged between attach and detach,
 * so changing Radius alone leaves the current clip until the next size change.
 */
using System.Windows;
using System.Windows.Media;
using TS.MvvmLight.Interactivity;

namespace ValbeRia.Behaviors
{
    public class ClipBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(ClipBehavior), new PropertyMetadata(0.0d));

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += SizeChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= SizeChanged;
        }

        void SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Actual sizes come from layout. If either is 0, explicit Width and Height are
                // tried; NaN fails the > 0 test, so unset sizes keep the old clip. E.g. 200 by 100
                // with Radius 8 gives a 200x100 rect with 8-unit corners.
                if (AssociatedObject.ActualWidth > 0 && AssociatedObject.ActualHeight > 0)
                {
                    AssociatedObject.Clip = new RectangleGeometry { Rect = new Rect(0, 0, AssociatedObject.ActualWidth, AssociatedObject.ActualHeight), RadiusX = Radius, RadiusY = Radius };
                }
                else if (AssociatedObject.Width > 0 && AssociatedObject.Height > 0)
                {
                    AssociatedObject.Clip = new RectangleGeometry { Rect = new Rect(0, 0, AssociatedObject.Width, AssociatedObject.Height), RadiusX = Radius, RadiusY = Radius };
                }
            }
            catch { }
        }
    }
}
