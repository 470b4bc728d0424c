/*
 * Marks every SelectionChanged event from the attached selector as handled, so handlers higher in
 * the tree that skip handled events never receive it.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TS.MvvmLight.Interactivity;

namespace App
{
	public sealed class SelectionChangedBehavior : Behavior<Selector>
	{
		protected override void OnAttached()
		{
			base.AssociatedObject.SelectionChanged += OnSelectionChanged;
		}

		protected override void OnDetaching()
		{
			base.AssociatedObject.SelectionChanged -= OnSelectionChanged;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}
	}
}
