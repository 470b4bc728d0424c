/*
 * Lets the user drag a window by an element: while attached, a mouse move with the left button
 * down calls the window's DragMove.
 */
using System.Windows;
using System.Windows.Input;
using TS.MvvmLight.Interactivity;

namespace App
{
	public sealed partial class MouseMoveBehavior : Behavior<FrameworkElement>
	{
		protected override void OnAttached()
		{
			base.AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
		}

		protected override void OnDetaching()
		{
			base.AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
		}

		/// <summary>
		/// Dragging the element with the left button held moves its window.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The null check skips elements not hosted in a window.
				Window.GetWindow(base.AssociatedObject)?.DragMove();
			}
		}
	}
}
