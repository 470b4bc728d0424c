using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValbeRia.Behaviors {
	public static partial class DiskHoverAdornerBehavior {
		private sealed partial class HoverAdorner {
			/// <summary>
			/// Shows the element's content template in a ShadowFrameAdorner under it while the
			/// pointer is over the element or the shown content; a click on the content runs the
			/// element's Command with its data.
			/// </summary>
			private void OnElementMousedOver(object sender, RoutedEventArgs e) {
				OnElementMousedOver();
			}

			private void OnElementMousedOver() {
				if (_disposed || !_element.IsMouseOver || _hoverAdorner != null) {
					return;
				}
				_adornerLayer = AdornerLayer.GetAdornerLayer(_element);
				if (_adornerLayer == null) {
					return;
				}
				_contentControl = new ContentControl {
					Content = _element.DataContext,
					ContentTemplate = GetContentTemplate(_element)
				};
				_contentControl.MouseLeave += OnElementMouseLeave;
				_contentControl.MouseLeftButtonUp += OnContentClick;
				_hoverAdorner = new ShadowFrameAdorner(_element, _contentControl);
				_adornerLayer.Add(_hoverAdorner);
				_scrollViewer = _element.FindVisualAncestor<ScrollViewer>();
				if (_scrollViewer != null) {
					_scrollViewer.ScrollChanged += OnScrollChanged;
				}
				SetIsHovering(_element, true);
			}

			private void OnElementMouseLeave(object sender, RoutedEventArgs e) {
				OnElementMouseLeave();
			}

			/// <summary>
			/// Moving from the element onto the shown content keeps it.
			/// </summary>
			private void OnElementMouseLeave() {
				if (!_disposed && _element.IsLoaded && (_element.IsMouseOver || _contentControl?.IsMouseOver == true)) {
					return;
				}
				ClearAdornerIfAny();
				SetIsHovering(_element, false);
			}

			private void OnScrollChanged(object sender, ScrollChangedEventArgs e) {
				ClearAdornerIfAny();
				SetIsHovering(_element, false);
			}

			private void OnContentClick(object sender, MouseButtonEventArgs e) {
				ICommand command = GetCommand(_element);
				object parameter = _element.DataContext;
				if (command != null && command.CanExecute(parameter)) {
					command.Execute(parameter);
				}
			}

			private void ClearAdornerIfAny() {
				if (_scrollViewer != null) {
					_scrollViewer.ScrollChanged -= OnScrollChanged;
					_scrollViewer = null;
				}
				if (_hoverAdorner != null) {
					_adornerLayer?.Remove(_hoverAdorner);
					_hoverAdorner = null;
				}
				if (_contentControl != null) {
					_contentControl.MouseLeave -= OnElementMouseLeave;
					_contentControl.MouseLeftButtonUp -= OnContentClick;
					_contentControl = null;
				}
			}
		}
	}
}
