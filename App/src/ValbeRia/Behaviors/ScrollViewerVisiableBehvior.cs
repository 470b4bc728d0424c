/*
 * Sets a scroll viewer's bar visibility from two attached Visibility values. Any change to
 * EnableVisiable subscribes the element to SizeChanged. On each size change, when EnableVisiable
 * is true, the element itself if it is a ScrollViewer, or else a ScrollViewer below it, gets Auto
 * or Hidden for each bar. Both values default to Collapsed, so bars stay hidden unless set to
 * Visible.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRia.Behaviors
{
	public static partial class ScrollViewerVisiableBehvior
	{
		public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033318), typeof(Visibility), typeof(ScrollViewerVisiableBehvior), new PropertyMetadata(Visibility.Collapsed));

		public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033282), typeof(Visibility), typeof(ScrollViewerVisiableBehvior), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Any change, including to false, subscribes the handler; it checks the current value, so
		/// false leaves the bars as last set.
		/// </summary>
		public static readonly DependencyProperty EnableVisiableProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051032951), typeof(bool), typeof(ScrollViewerVisiableBehvior), new PropertyMetadata(false, new PropertyChangedCallback(OnEnableVisiableChanged)));

		public static Visibility GetHorizontalScrollBarVisibility(DependencyObject obj)
		{
			return (Visibility)obj.GetValue(HorizontalScrollBarVisibilityProperty);
		}

		public static void SetHorizontalScrollBarVisibility(DependencyObject obj, Visibility value)
		{
			obj.SetValue(HorizontalScrollBarVisibilityProperty, value);
		}

		public static Visibility GetVerticalScrollBarVisibility(DependencyObject obj)
		{
			return (Visibility)obj.GetValue(VerticalScrollBarVisibilityProperty);
		}

		public static void SetVerticalScrollBarVisibility(DependencyObject obj, Visibility value)
		{
			obj.SetValue(VerticalScrollBarVisibilityProperty, value);
		}

		public static bool GetEnableVisiable(DependencyObject obj)
		{
			return (bool)obj.GetValue(EnableVisiableProperty);
		}

		public static void SetEnableVisiable(DependencyObject obj, bool value)
		{
			obj.SetValue(EnableVisiableProperty, value);
		}

		/// <summary>
		/// Gives the element's scroll viewer the bar visibilities set on the element: Visible
		/// shows a bar when the content overflows, anything else hides it.
		/// </summary>
		private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (sender is FrameworkElement element && GetEnableVisiable(element))
			{
				// When no ScrollViewer is found, nothing changes.
				ScrollViewer viewer = element as ScrollViewer ?? element.FindVisualDescendant<ScrollViewer>();
				if (viewer != null)
				{
					// Hidden still lets the content scroll, unlike Disabled. The values are read
					// only on a size change, so changing them alone has no effect until the next
					// resize.
					viewer.HorizontalScrollBarVisibility = GetHorizontalScrollBarVisibility(element) == Visibility.Visible ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
					viewer.VerticalScrollBarVisibility = GetVerticalScrollBarVisibility(element) == Visibility.Visible ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
				}
			}
		}

		private static void OnEnableVisiableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!DesignerProperties.GetIsInDesignMode(sender) && sender is FrameworkElement frameworkElement)
			{
				// Removing first keeps repeated changes from adding the handler more than once.
				frameworkElement.SizeChanged -= OnSizeChanged;
				frameworkElement.SizeChanged += OnSizeChanged;
			}
		}
	}
}
