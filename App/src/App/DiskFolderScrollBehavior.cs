/*
 * Keeps a selector's scroll viewer scrolled to its right end. It does this by calling
 * ScrollToRightEnd whenever the hosting window changes state or the bound folder collection
 * changes. Subscriptions are made on Loaded, when the window, the first ScrollViewer descendant
 * and the items source can be found. They are removed on Unloaded or on detach. Unloaded reuses
 * OnDetaching and then re-adds the Loaded handler, so everything is rebuilt if the list loads
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TS.MvvmLight.Interactivity;
using SytaRel.Models;

namespace App
{
	public sealed partial class DiskFolderScrollBehavior : Behavior<Selector>
	{
		protected override void OnAttached()
		{
			base.AssociatedObject.Loaded += new RoutedEventHandler(this.OnLoaded);
			base.AssociatedObject.Unloaded += new RoutedEventHandler(this.OnUnloaded);
		}

		protected override void OnDetaching()
		{
			// Window and collection are null until the first Loaded, so detaching before then only
			// removes the Loaded handler.
			if (this.window != null)
			{
				this.window.StateChanged -= new EventHandler(this.OnWindowStateChanged);
			}
			if (this.folders != null)
			{
				this.folders.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnCollectionChanged);
			}
			base.AssociatedObject.Loaded -= new RoutedEventHandler(this.OnLoaded);
		}

		/// <summary>
		/// Takes the window, the list's scroll viewer and its folder collection once the list is
		/// in the tree.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.window = Window.GetWindow(base.AssociatedObject);
			if (this.window != null)
			{
				this.window.StateChanged += new EventHandler(this.OnWindowStateChanged);
			}
			this.scrollViewer = base.AssociatedObject.FindVisualDescendant<ScrollViewer>();
			// An items source of any other type leaves folders null, and collection changes then
			// cause no scrolling.
			this.folders = base.AssociatedObject.ItemsSource as ObservableCollection<DiskFolder>;
			if (this.folders != null)
			{
				this.folders.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnCollectionChanged);
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			this.OnDetaching();
			// OnDetaching removed the Loaded handler, so it is added back here; the Unloaded
			// handler was never removed and stays subscribed.
			base.AssociatedObject.Loaded += new RoutedEventHandler(this.OnLoaded);
		}

		private void OnWindowStateChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.scrollViewer != null)
				{
					this.scrollViewer.ScrollToRightEnd();
				}
			}
			catch
			{
			}
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				if (this.scrollViewer != null)
				{
					this.scrollViewer.ScrollToRightEnd();
				}
			}
			catch
			{
			}
		}

		private ObservableCollection<DiskFolder> folders;

		private ScrollViewer scrollViewer;

		private Window window;
	}
}
