/*
 * Lets the user scroll a ListBox sideways by dragging with the left mouse button, and passes mouse
 * wheel input to a ScrollViewer that encloses the list. Mouse down captures the mouse and records
 * the start point and offset. Mouse move scrolls once the pointer has moved far enough. Mouse up
 * or lost capture ends the drag. The capture and drag flags are the state these handlers share.
 * The two viewers are found on load, cleared on unload and looked up again when needed. Every
 * handler catches and logs its own exceptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TS.MvvmLight.Interactivity;

namespace App
{
    public sealed partial class ListBoxScrollBehavior2 : Behavior<ListBox>
    {
        private ScrollViewer _horizontalScrollViewer;
        private ScrollViewer _wheelScrollViewer;
        /// <summary>
        /// Pointer position relative to the list and horizontal offset at mouse down. Each move
        /// scrolls from these values, not from the previous move.
        /// </summary>
        private Point _dragStartPoint;
        private double _dragStartOffset;
        /// <summary>
        /// _isMouseCaptured means a press is being tracked. _isDragging becomes true once the
        /// threshold is passed and stays true until the drag ends.
        /// </summary>
        private bool _isMouseCaptured;
        private bool _isDragging;

        protected override void OnAttached()
        {
            try
            {
                base.OnAttached();
                AssociatedObject.Loaded += OnLoaded;
                AssociatedObject.Unloaded += OnUnloaded;
                AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
                AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                AssociatedObject.PreviewMouseMove += OnPreviewMouseMove;
                AssociatedObject.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
                AssociatedObject.LostMouseCapture += OnLostMouseCapture;
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033763), false);
            }
        }

        protected override void OnDetaching()
        {
            // Each step has its own try block, so a failure in ending the drag or in unhooking
            // events does not skip the steps after it.
            try
            {
                EndDrag();
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033778), true);
            }
            try
            {
                AssociatedObject.Loaded -= OnLoaded;
                AssociatedObject.Unloaded -= OnUnloaded;
                AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
                AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;
                AssociatedObject.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033745), false);
            }
            try
            {
                base.OnDetaching();
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033725), false);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ResolveScrollViewers();
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033674), false);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Releases any capture before the viewers are dropped. With both fields null, the
                // next mouse event looks the viewers up again.
                EndDrag();
                _horizontalScrollViewer = null;
                _wheelScrollViewer = null;
            }
            catch (Exception ex)
            {
                _horizontalScrollViewer = null;
                _wheelScrollViewer = null;
                HandleError(ex, StringTable.dpy(2051033691), true);
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                HandleMouseWheel(e);
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033642), false);
            }
        }

        private void HandleMouseWheel(MouseWheelEventArgs e)
        {
            EnsureScrollViewers();
            if (_wheelScrollViewer == null)
            {
                return;
            }
            // Marking the preview event handled stops the list's own viewer from scrolling. A
            // fresh MouseWheel event with the same device, time and delta is then raised on the
            // outer viewer.
            e.Handled = true;
            MouseWheelEventArgs forwarded = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            _wheelScrollViewer.RaiseEvent(forwarded);
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleMouseDown(e);
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051033612), true);
            }
        }

        private void HandleMouseDown(MouseButtonEventArgs e)
        {
            EnsureScrollViewers();
            // No drag starts when there is no inner viewer, nothing to scroll sideways, or the
            // press lands on a scroll bar, thumb, button or list item. Those elements keep their
            // normal clicks.
            if (_horizontalScrollViewer == null || _horizontalScrollViewer.ScrollableWidth <= 0d || IsInteractiveElement(e.OriginalSource as DependencyObject))
            {
                return;
            }
            _dragStartPoint = e.GetPosition(AssociatedObject);
            _dragStartOffset = _horizontalScrollViewer.HorizontalOffset;
            // The event is consumed only if capture succeeds. Otherwise the press passes on, and
            // no later move will scroll.
            _isMouseCaptured = AssociatedObject.CaptureMouse();
            _isDragging = false;
            e.Handled = _isMouseCaptured;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                HandleMouseMove(e);
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051034089), true);
            }
        }

        private void HandleMouseMove(MouseEventArgs e)
        {
            if (!_isMouseCaptured || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point position = e.GetPosition(AssociatedObject);
            double deltaX = position.X - _dragStartPoint.X;
            // Until a drag starts, moves shorter than the system's minimum horizontal drag
            // distance are ignored, so a small jitter during a click does not scroll. After that,
            // every move scrolls.
            if (!_isDragging)
            {
                if (Math.Abs(deltaX) < SystemParameters.MinimumHorizontalDragDistance)
                {
                    return;
                }
            }
            _isDragging = true;
            // The content follows the pointer. With a start offset of 50 and the pointer 30 units
            // right of where it was pressed, the offset becomes 50 - 30 = 20.
            _horizontalScrollViewer.ScrollToHorizontalOffset(_dragStartOffset - deltaX);
            e.Handled = true;
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleMouseUp(e);
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051034048), true);
            }
        }

        private void HandleMouseUp(MouseButtonEventArgs e)
        {
            if (!_isMouseCaptured)
            {
                return;
            }
            // Read before EndDrag clears it. A press that never became a drag is left unhandled,
            // so a normal click still reaches the list.
            bool wasDragging = _isDragging;
            EndDrag();
            e.Handled = wasDragging;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            try
            {
                // Capture can end without a mouse up; clearing the flags stops later moves from
                // scrolling.
                ResetDragState();
            }
            catch (Exception ex)
            {
                HandleError(ex, StringTable.dpy(2051034019), true);
            }
        }

        private void EnsureScrollViewers()
        {
            // If either viewer is missing, both are searched again. A list with no outer viewer
            // therefore repeats the search on every wheel turn and press.
            if (_horizontalScrollViewer == null || _wheelScrollViewer == null)
            {
                ResolveScrollViewers();
            }
        }

        /// <summary>
        /// The list's own viewer is dragged; the viewer around the list takes the wheel.
        /// </summary>
        private void ResolveScrollViewers()
        {
            _horizontalScrollViewer = AssociatedObject.FindVisualDescendant<ScrollViewer>();
            _wheelScrollViewer = AssociatedObject.FindVisualAncestor<ScrollViewer>();
        }

        private void EndDrag()
        {
            // The flags are cleared before capture is released, so the LostMouseCapture handler
            // that the release raises finds nothing left to reset.
            ResetDragState();
            if (Mouse.Captured == AssociatedObject)
            {
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void ResetDragState()
        {
            _isMouseCaptured = false;
            _isDragging = false;
        }

        private void HandleError(Exception ex, string context, bool recover)
        {
            // Logs the error with a prefix from StringTable plus the caller's context. Recovery
            // runs only where a failure could leave drag state or capture behind: the pointer
            // handlers, unload, and the EndDrag step of detaching.
            ProcessHelper.LogError(ex, StringTable.dpy(2051034042) + context);
            if (recover)
            {
                Recover(context);
            }
        }

        private void Recover(string context)
        {
            ResetDragState();
            try
            {
                // Capture is released only if this list holds it. A failed release is logged with
                // an extra suffix and is not rethrown.
                if (AssociatedObject != null && Mouse.Captured == AssociatedObject)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex, StringTable.dpy(2051034042) + context + StringTable.dpy(2051033959));
            }
        }

        private bool IsInteractiveElement(DependencyObject element)
        {
            DependencyObject current = element;
            // Walks the visual parents from the pressed element up to the list. The walk stops at
            // the list itself, so the list never counts as interactive. A non-visual source, such
            // as a text run, ends the walk with false.
            while (current != null && current != AssociatedObject)
            {
                if (current is ScrollBar || current is Thumb || current is ButtonBase || current is ListBoxItem)
                {
                    return true;
                }
                current = current is Visual ? VisualTreeHelper.GetParent(current) : null;
            }
            return false;
        }
    }
}
