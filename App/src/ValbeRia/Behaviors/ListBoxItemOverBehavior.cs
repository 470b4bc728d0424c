/*
 * Shows one shared flyout beside a list box when an item is hovered for 350 ms or selected.
 * Setting IsEnabled to true on a ListBoxItem hooks its mouse enter, mouse leave and selection.
 * Mouse enter restarts a shared DispatcherTimer that carries the hovered item in its Tag, and
 * mouse leave stops it. The timer tick or a selection calls ShowFlyout, which removes the current
 * adorner and, if the item's filter has items, adds a new one on the list box's adorner layer.
 * Clear, ClearSearch and setting IsHide to true remove the current adorner, and all this state is
 * static, so every list box shares it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using SytaRel.Models;
using SytaRel.Models.Filter;

namespace ValbeRia.Behaviors
{
	public static partial class ListBoxItemOverBehavior
	{
		/// <summary>
		/// Created in the static constructor, so it is null only if that creation threw; Clear and
		/// ClearSearch allow for that with the null-conditional call.
		/// </summary>
		private static DispatcherTimer _flyoutShow = null;

		private static readonly List<ChildFilterBase> _toolTips = new List<ChildFilterBase>();

		private static readonly List<ChildFilterBase> _searchToolTip = new List<ChildFilterBase>();

		/// <summary>
		/// The adorner most recently added, kept so that the next ShowFlyout, Clear, ClearSearch or
		/// IsHide change can remove it from whichever adorner layer holds it.
		/// </summary>
		private static ContentAdorner3 _flyout = null;

		/// <summary>
		/// The body of the flyout, read from the item in ShowFlyout; an enabled item without it
		/// makes ShowFlyout throw, and the calling handler swallows the exception, so nothing is
		/// shown.
		/// </summary>
		public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051032462), typeof(ContentControl), typeof(ListBoxItemOverBehavior), new PropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// Only a change to true removes the flyout; a change to false does nothing, and the next
		/// hover or selection shows a flyout again.
		/// </summary>
		public static readonly DependencyProperty IsHideProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051033801), typeof(bool), typeof(ListBoxItemOverBehavior), new PropertyMetadata(false, new PropertyChangedCallback(OnIsHideChanged)));

		/// <summary>
		/// Only a change to true hooks the item's events; setting it back to false leaves them
		/// attached.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(RuntimeGuard.dpy(2051032169), typeof(bool), typeof(ListBoxItemOverBehavior), new PropertyMetadata(false, new PropertyChangedCallback(OnIsEnabledChanged)));

		static ListBoxItemOverBehavior()
		{
            try
            {
                DispatcherTimer flyoutShow = new DispatcherTimer();
                _flyoutShow = flyoutShow;
                // The hover delay: an item must stay under the mouse this long before its flyout
                // is built.
                _flyoutShow.Interval = TimeSpan.FromMilliseconds(350.0);
                _flyoutShow.Tick += new EventHandler(OnFlyoutTimerTick);
            }
            catch
            {
            }
        }

		public static ContentControl GetContent(DependencyObject obj)
		{
			return (ContentControl)obj.GetValue(ContentProperty);
		}

		public static void SetContent(DependencyObject obj, ContentControl value)
		{
			obj.SetValue(ContentProperty, value);
		}

		public static void Clear()
		{
			try
			{
				// Stopping the timer first keeps a pending tick from showing a flyout again right
				// after it is removed.
				_flyoutShow?.Stop();
				_toolTips.Clear();
				if (_flyout != null)
				{
					_flyout.ClearChildren();
					AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(_flyout.AdornedElement);
					if (adornerLayer != null)
					{
						adornerLayer.Remove(_flyout);
					}
				}
			}
			catch
			{
			}
		}

		public static void ClearSearch()
		{
			try
			{
				_flyoutShow?.Stop();
				// Same steps as Clear, but it empties the search list and leaves _toolTips alone.
				_searchToolTip.Clear();
				if (_flyout != null)
				{
					_flyout.ClearChildren();
					AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(_flyout.AdornedElement);
					if (adornerLayer != null)
					{
						adornerLayer.Remove(_flyout);
					}
				}
			}
			catch
			{
			}
		}

		public static bool GetIsHide(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsHideProperty);
		}

		public static void SetIsHide(DependencyObject obj, bool value)
		{
			obj.SetValue(IsHideProperty, value);
		}

		private static void OnIsHideChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				if (DesignerProperties.GetIsInDesignMode(o))
				{
					return;
				}
				// The flyout is only detached from its layer; _flyout still points at it, and the
				// next ShowFlyout removes it again before building a new one.
				if ((bool)e.NewValue && _flyout != null)
				{
					_flyout.ClearChildren();
					AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(_flyout.AdornedElement);
					if (adornerLayer != null)
					{
						adornerLayer.Remove(_flyout);
					}
				}
			}
			catch
			{
			}
		}

		public static bool GetIsEnabled(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject obj, bool value)
		{
			obj.SetValue(IsEnabledProperty, value);
		}

		private static void OnIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
            try
            {
                if (DesignerProperties.GetIsInDesignMode(o))
				{
					return;
				}
				if ((bool)e.NewValue)
				{
					// On anything other than a ListBoxItem the cast gives null, the exception is
					// caught and nothing is hooked.
					ListBoxItem listBoxItem = o as ListBoxItem;
					// Removing before adding keeps repeated true assignments from attaching a
					// handler twice, which would build the flyout twice per event.
					listBoxItem.MouseEnter -= new MouseEventHandler(OnItemMouseEnter);
					listBoxItem.MouseLeave -= new MouseEventHandler(OnItemMouseLeave);
					listBoxItem.Selected -= new RoutedEventHandler(OnItemSelected);
					listBoxItem.MouseEnter += new MouseEventHandler(OnItemMouseEnter);
					listBoxItem.MouseLeave += new MouseEventHandler(OnItemMouseLeave);
					listBoxItem.Selected += new RoutedEventHandler(OnItemSelected);
				}
			}
			catch
			{
			}
		}

		private static void OnItemSelected(object sender, RoutedEventArgs e)
		{
			try
			{
				// A selection shows the flyout at once and cancels any pending hover, so a queued
				// tick cannot rebuild it a moment later.
				_flyoutShow.Stop();
				FrameworkElement element = sender as FrameworkElement;
				ShowFlyout(element, element?.DataContext as ChildFilterBase, element.FindVisualAncestor<ListBox>());
			}
			catch
			{
			}
		}

		private static void OnItemMouseEnter(object sender, MouseEventArgs e)
		{
			try
			{
                // Stop then Start restarts the 350 ms countdown, so moving across several items
                // shows only the last one's flyout, 350 ms after entering it.
                _flyoutShow.Stop();
                _flyoutShow.Tag = sender;
                _flyoutShow.Start();
			}
			catch
			{
			}
        }

		private static void OnItemMouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
                // Leaving before the delay cancels the flyout; leaving after it is shown does not
                // remove it.
                _flyoutShow.Stop();
			}
			catch
			{
			}
        }

		private static void OnFlyoutTimerTick(object sender, EventArgs e)
		{
            try
            {
                // DispatcherTimer repeats until stopped, so stopping here makes each hover fire
                // once.
                _flyoutShow.Stop();
				FrameworkElement element = _flyoutShow.Tag as FrameworkElement;
				ShowFlyout(element, element?.DataContext as ChildFilterBase, element.FindVisualAncestor<ListBox>());
			}
			catch
			{
			}
		}

		/// <summary>
		/// The old adorner is removed before the HasItems check, so hovering an item whose filter
		/// has no items also clears the previous flyout.
		/// </summary>
		private static void ShowFlyout(FrameworkElement item, ChildFilterBase filter, ListBox listBox)
		{
			AdornerLayer adornerLayer = null;
			if (_flyout != null)
			{
				_flyout.ClearChildren();
				adornerLayer = AdornerLayer.GetAdornerLayer(_flyout.AdornedElement);
				if (adornerLayer != null)
				{
					adornerLayer.Remove(_flyout);
				}
			}
			if (!filter.HasItems)
			{
				return;
			}
			adornerLayer = AdornerLayer.GetAdornerLayer(listBox);
			if (adornerLayer != null)
			{
				ContentControl content = GetContent(item);
				// Each visible row adds 32 to a base of 54: a VisiableCount of 5 gives 214, which
				// becomes MaxHeight when MaxHeight is smaller, such as 200.
				double popupHeight = 32.0 * (double)filter.VisiableCount + 54.0;
				content.Height = ((popupHeight > content.MaxHeight) ? content.MaxHeight : popupHeight);
				// The content takes the list box's DataContext and Tag, not the item's.
				content.DataContext = listBox.DataContext;
				content.Tag = listBox.Tag;
				// Measuring and arranging here gives the content its size before the adorner is
				// added.
				content.Measure(new Size(content.Width, content.Height));
				content.Arrange(new Rect(new Size(content.Width, content.Height)));
				// The item's offset from the top of the list box, so the flyout lines up with the
				// item's row.
				double top = item.TranslatePoint(new Point(0.0, 0.0), listBox).Y;
                FileTypeFilter fileTypeFilter = filter as FileTypeFilter;
                // For example an IOther item at Y = 40 moves to -20 and is then clamped to 0.
                if (fileTypeFilter != null && fileTypeFilter.Name == FolderType.IOther)
				{
					// The IOther entry is shifted up 60 units; the result is then clamped so
					// the popup never starts above the list box.
					top -= 60.0;
				}
				if (top < 0.0)
				{
					top = 0.0;
				}
				// The adorner is placed on the list box, not on the item, so top is the only link
				// to the item's position.
				_flyout = new ContentAdorner3(listBox, content, top);
				adornerLayer.Add(_flyout);
			}
		}
	}
}
