using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace App
{
public sealed partial class ListBoxScrollBehavior : Behavior<ListBox>
{
    private ScrollViewer scrollViewer;

	protected override void OnAttached()
	{
		base.AssociatedObject.Loaded += OnLoaded;
		base.AssociatedObject.Unloaded += OnUnloaded;
		base.AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
		base.OnAttached();
	}

	protected override void OnDetaching()
	{
		base.AssociatedObject.Loaded -= OnLoaded;
		base.AssociatedObject.Unloaded -= OnUnloaded;
		base.AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
		base.OnDetaching();
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Hooks again after an unload; removing first keeps each handler once.
		OnDetaching();
		OnAttached();
		scrollViewer = base.AssociatedObject.FindVisualDescendant<ScrollViewer>();
	}

	private void OnUnloaded(object sender, RoutedEventArgs e)
	{
		// Detaches on unload, so handlers do not keep the list alive after it leaves the tree;
		// Loaded attaches them again when the list comes back.
		OnDetaching();
		base.AssociatedObject.Loaded += OnLoaded;
	}

	private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
	{
		if (scrollViewer != null)
		{
			// Integer division first: a wheel step of 120 moves 40 units, and upward rolls
			// (positive delta) scroll left.
			double value = scrollViewer.HorizontalOffset - (double)(e.Delta / 3);
			scrollViewer.ScrollToHorizontalOffset(value);
			// Marking the event handled stops the list's own vertical scrolling.
			e.Handled = true;
		}
	}
}
}
