/*
 * Attached property that, while true, keeps the Space key from an element: it hooks the tunnelling
 * PreviewKeyDown and PreviewKeyUp events and marks each Space event handled, so the element and
 * its descendants never see that keystroke.
 */
using System.Windows;
using System.Windows.Input;

namespace ValbeRia.Behaviors {
	/// <summary>
	/// 按空格键禁用按钮的Click事件
	/// </summary>
	public static class DisableSpaceBehavior {
		public static readonly DependencyProperty DisableProperty =
			DependencyProperty.RegisterAttached("Disable", typeof(bool), typeof(DisableSpaceBehavior), new PropertyMetadata(false, OnDisablePropertyChanged));

		public static bool GetDisable(DependencyObject obj) {
			return (bool)obj.GetValue(DisableProperty);
		}

		public static void SetDisable(DependencyObject obj, bool value) {
			obj.SetValue(DisableProperty, value);
		}
		/// <summary>
		/// Disable属性在运行时发生更改时，调用此方法
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnDisablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(d)) {
				return;
			}

			FrameworkElement element = d as FrameworkElement;
			if (element == null) {
				return;
			}

			if ((bool)e.NewValue) {
				// Removing before adding keeps at most one copy of each handler attached; removal
				// works with a new delegate because delegates to the same static method compare
				// equal.
				element.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
				element.PreviewKeyUp -= new KeyEventHandler(OnPreviewKeyUp);
				element.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
				element.PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);
			} else {
				element.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
				element.PreviewKeyUp -= new KeyEventHandler(OnPreviewKeyUp);
			}
		}
		private static void OnPreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Space) {
				e.Handled = true;
			}
		}
		private static void OnPreviewKeyUp(object sender, KeyEventArgs e) {
			// Both phases are swallowed because a button can react to Space on press as well as on
			// release.
			if (e.Key == Key.Space) {
				e.Handled = true;
			}
		}
	}
}
