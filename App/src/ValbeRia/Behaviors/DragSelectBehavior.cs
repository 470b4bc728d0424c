/*
 * Turns left-button drags over a Selector's rows into a rubber-band selection and reports each
 * selection change to SyncCommand as a SelectionCommandArgs payload. Hook attaches the input
 * handlers once the control has loaded. A plain left press only records a pending click; movement
 * past the system drag distance starts a drag that captures the mouse, draws a SelectionAdorner
 * and runs an auto-scroll timer, and the release either sends the rows inside the band or restores
 * the item selected before the drag. Ctrl, Shift, right presses and presses on buttons inside a
 * row send their operations at once, and unmodified arrow keys forward the resulting selection
 * change. Writes to the control's own SelectedItem are wrapped in suppressSelectionChanged so they
 * don't re-enter the selection handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TS.MvvmLight.Interactivity;

namespace ValbeRia.Behaviors
{
    public partial class DragSelectBehavior : Behavior<Selector>
    {
        /// <summary>
        /// Receives every SelectionCommandArgs payload; while it is null, SyncSelection sends
        /// nothing, though the drag band is still drawn.
        /// </summary>
        public static readonly DependencyProperty SyncCommandProperty =
            DependencyProperty.Register(nameof(SyncCommand), typeof(ICommand), typeof(DragSelectBehavior), new PropertyMetadata(null));

        /// <summary>
        /// When true, ShouldBlockUpDownKey marks the arrow keys and W, A, S and D as handled on
        /// both key-down and key-up, so the control never acts on them.
        /// </summary>
        public static readonly DependencyProperty DisableUpDownKeyProperty =
            DependencyProperty.Register(nameof(DisableUpDownKey), typeof(bool), typeof(DragSelectBehavior), new PropertyMetadata(false));

        public ICommand SyncCommand
        {
            get => (ICommand)GetValue(SyncCommandProperty);
            set => SetValue(SyncCommandProperty, value);
        }

        public bool DisableUpDownKey
        {
            get => (bool)GetValue(DisableUpDownKeyProperty);
            set => SetValue(DisableUpDownKeyProperty, value);
        }

        /// <summary>
        /// Found by FindScrollViewer on each load; while it is null, the mouse handlers return
        /// early and no drag can start.
        /// </summary>
        private ScrollViewer scrollViewer;
        private bool isDragging;
        /// <summary>
        /// Set by a plain left press and cleared when the press turns into a drag, a double click
        /// or a release; OnMouseUp reads it to tell a click from a drag.
        /// </summary>
        private bool isMouseDownPending;
        /// <summary>
        /// Stored in scroll viewer coordinates at the press; with dragStartVerticalOffset it lets
        /// UpdateDragSelection move the start point along with the content while the list scrolls.
        /// </summary>
        private Point dragStartPoint;
        private double dragStartVerticalOffset;
        private Point currentPoint;
        /// <summary>
        /// Data items currently inside the band; it is null outside a drag, and both
        /// UpdateDragSelection and EndDrag check for that.
        /// </summary>
        private HashSet<object> dragSelectedItems;
        private SelectionAdorner selectionAdorner;
        private AdornerLayer adornerLayer;
        private DispatcherTimer autoScrollTimer;
        /// <summary>
        /// From a press on a button inside a row until the release, buttonClickSelection holds the
        /// SelectedItem to put back.
        /// </summary>
        private bool isButtonClick;
        private bool suppressSelectionChanged;
        /// <summary>
        /// Index in Items of the last plainly, Ctrl- or right-clicked row; -1 means no anchor, and
        /// a Shift range then starts at the clicked row itself.
        /// </summary>
        private int anchorIndex = -1;
        /// <summary>
        /// True from an unmodified arrow key-down until the selection change it causes, the key-up,
        /// focus leaving, or the queued ClearUpdateFlag, whichever comes first.
        /// </summary>
        private bool isArrowKeyNavigation;
        private List<object> buttonClickSelection;
        private object pendingClickItem;
        /// <summary>
        /// SelectedItem at the moment a drag starts; EndDrag writes it back when the drag is not
        /// applied.
        /// </summary>
        private object dragStartSelectedItem;

        protected override void OnAttached()
        {
            // The drag adds vertical offsets to pixel positions, so the list scrolls by pixels,
            // not by items.
            VirtualizingPanel.SetScrollUnit(AssociatedObject, ScrollUnit.Pixel);
            AssociatedObject.Loaded += Hook;
            AssociatedObject.Unloaded += OnUnloaded;
            base.OnAttached();
        }

        /// <summary>
        /// Unhook also ends any drag in progress, so the timer, adorner and mouse capture don't
        /// outlive the behavior.
        /// </summary>
        protected override void OnDetaching()
        {
            Unhook();
            AssociatedObject.Loaded -= Hook;
            AssociatedObject.Unloaded -= OnUnloaded;
            base.OnDetaching();
        }

        /// <summary>
        /// Only the handlers are removed here; Loaded stays attached, so a control that loads again
        /// is hooked again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try { Unhook(); } catch (Exception ex) { ProcessHelper.LogError(ex); }
        }

        /// <summary>
        /// Once the control is loaded its scroll viewer exists: the mouse, key, focus and
        /// selection handlers are attached (Unhook first, so a second load attaches them once).
        /// </summary>
        private void Hook(object sender, RoutedEventArgs e)
        {
            // Unhook runs first because removing a handler that was never added does nothing, and
            // this keeps a second Loaded from attaching each handler twice.
            try
            {
                Unhook();
                scrollViewer = FindScrollViewer(AssociatedObject);
                AssociatedObject.PreviewMouseLeftButtonDown += OnMouseDown;
                AssociatedObject.PreviewMouseMove += OnMouseMove;
                AssociatedObject.PreviewMouseLeftButtonUp += OnMouseUp;
                AssociatedObject.PreviewMouseRightButtonDown += OnRightOrMiddleMouseDown;
                AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
                AssociatedObject.PreviewKeyUp += OnPreviewKeyUp;
                AssociatedObject.LostKeyboardFocus += OnLostKeyboardFocus;
                AssociatedObject.SelectionChanged += OnAssociatedObjectSelectionChanged;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first ScrollViewer found; null when the template has none or hasn't been applied yet.
        /// </summary>
        private static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                ScrollViewer found = child as ScrollViewer ?? FindScrollViewer(child);
                if (found != null) return found;
            }
            return null;
        }

        private void Unhook()
        {
            try
            {
                isArrowKeyNavigation = false;
                // EndDrag runs before the null check so drag state is reset even when no control
                // is attached.
                EndDrag(false);
                if (AssociatedObject == null) return;

                AssociatedObject.PreviewMouseLeftButtonDown -= OnMouseDown;
                AssociatedObject.PreviewMouseMove -= OnMouseMove;
                AssociatedObject.PreviewMouseLeftButtonUp -= OnMouseUp;
                AssociatedObject.PreviewMouseRightButtonDown -= OnRightOrMiddleMouseDown;

                AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
                AssociatedObject.PreviewKeyUp -= OnPreviewKeyUp;
                AssociatedObject.LostKeyboardFocus -= OnLostKeyboardFocus;
                AssociatedObject.SelectionChanged -= OnAssociatedObjectSelectionChanged;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try { HandleMouseDown(e); } catch (Exception ex) { ProcessHelper.LogError(ex); }
        }

        private void HandleMouseDown(MouseButtonEventArgs e)
        {
            // Presses on a scroll bar reset the drag state and are left to the scroll bar.
            if (ShouldIgnoreSource(e.OriginalSource as DependencyObject)) return;
            if (scrollViewer == null) return;

            // IsDescendantOfT stops at the row container, so this matches a button inside a row,
            // not a press on the row's own area.
            if (IsDescendantOfT<ToggleButton>(e.OriginalSource as DependencyObject) ||
                IsDescendantOfT<ButtonBase>(e.OriginalSource as DependencyObject))
            {
                int targetIndex = GetItemIndexFromDependencyObject(e.OriginalSource as DependencyObject, out object targetItem);
                if (targetItem != null)
                {
                    anchorIndex = targetIndex;
                    // The row holding the button is sent as an Update and becomes the anchor; the
                    // control's SelectedItem is then recorded so the release and the selection
                    // handler can restore it.
                    SyncSelection(SelectionOperation.Update, new List<object> { targetItem }, selectedItem: targetItem);
                }

                isButtonClick = true;
                buttonClickSelection = AssociatedObject.SelectedItem == null ? new List<object>() : new List<object> { AssociatedObject.SelectedItem };
                isMouseDownPending = false;
                pendingClickItem = null;
                return;
            }

            bool isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            int rowIndex = GetItemIndexFromDependencyObject(e.OriginalSource as DependencyObject, out object clickedItem);

            // Ctrl+click sends a Toggle of the one row and marks the event handled, so the
            // control's own click selection doesn't run; the row becomes the new anchor.
            if (isCtrl && clickedItem != null)
            {
                e.Handled = true;
                anchorIndex = rowIndex;
                SyncSelection(SelectionOperation.Toggle, new List<object> { clickedItem }, new List<object> { clickedItem }, selectedItem: clickedItem);
                return;
            }

            // Shift+click sends the rows from the anchor to the clicked row as a Range: anchor 2
            // and a click on row 5 send items 2, 3, 4 and 5. The anchor is not moved, so later
            // Shift clicks extend from the same row.
            if (isShift && clickedItem != null)
            {
                e.Handled = true;
                var range = GetRangeItems(anchorIndex, rowIndex);
                SyncSelection(SelectionOperation.Range, range, range, selectedItem: clickedItem);
                return;
            }

            // The second press of a double click cancels the pending single click, so its release
            // sends nothing.
            if (e.ClickCount >= 2)
            {
                isMouseDownPending = false;
                pendingClickItem = null;
                return;
            }

            // A plain press sends nothing yet: the row, or null for empty space, waits for
            // OnMouseUp, and the press point is kept to measure the drag distance.
            if (clickedItem != null)
            {
                anchorIndex = rowIndex;
                pendingClickItem = clickedItem;
            }
            else
            {
                pendingClickItem = null;
            }

            isMouseDownPending = true;
            dragStartPoint = e.GetPosition(scrollViewer);
            currentPoint = dragStartPoint;
        }

        /// <summary>
        /// The row under a right press is sent as ContextSelect and becomes the anchor; a press on
        /// empty space sends Clear. The event is left unhandled.
        /// </summary>
        private void OnRightOrMiddleMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (scrollViewer == null) return;
                int index = GetItemIndexFromDependencyObject(e.OriginalSource as DependencyObject, out object item);
                if (item != null)
                {
                    anchorIndex = index;
                    SyncSelection(SelectionOperation.ContextSelect, new List<object> { item }, selectedItem: item);
                }
                else
                {
                    SyncSelection(SelectionOperation.Clear, new List<object>());
                }
            }
            catch (Exception ex) { ProcessHelper.LogError(ex); }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Any failure during a move ends the drag without applying it, so capture and the
            // timer don't stay active.
            try { HandleMouseMove(e); } catch (Exception ex) { ProcessHelper.LogError(ex); EndDrag(false); }
        }

        private void HandleMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            if (scrollViewer == null) return;
            if (ShouldIgnoreSource(e.OriginalSource as DependencyObject)) return;

            Point position = e.GetPosition(scrollViewer);
            currentPoint = position;

            if (!isDragging)
            {
                // A drag needs a pending press and movement of at least the system minimum drag
                // distance on either axis; below both it stays a click.
                if (!isMouseDownPending) return;
                if (Math.Abs(position.X - dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(position.Y - dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                StartBoltonStyleDrag();
            }

            UpdateDragSelection();
        }

        /// <summary>
        /// Returns true for sources inside a ScrollBar reached before any row container, and in
        /// that case also cancels the drag, the button click and the pending click.
        /// </summary>
        private bool ShouldIgnoreSource(DependencyObject source)
        {
            if (!IsDescendantOfT<ScrollBar>(source)) return false;

            EndDrag(false);
            isButtonClick = false;
            buttonClickSelection = null;
            pendingClickItem = null;
            return true;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Ends a button press by writing the recorded item back to SelectedItem, undoing
                // any change the button click made to the control.
                if (isButtonClick)
                {
                    SyncSelectionToItems(buttonClickSelection ?? new List<object>());
                    isButtonClick = false;
                    buttonClickSelection = null;
                    return;
                }

                bool wasSingleClick = isMouseDownPending;
                isMouseDownPending = false;

                if (isDragging)
                {
                    // The drag is applied only if the pointer moved far enough vertically in
                    // viewport coordinates, scrolling not counted: 20 for a DataGrid, 60
                    // otherwise. Press at Y 100 and release at Y 150 in a ListBox gives 50, below
                    // 60, so the rows are not sent and the earlier item is restored.
                    double threshold = AssociatedObject is DataGrid ? 20 : 60;
                    bool applySelection = Math.Abs(currentPoint.Y - dragStartPoint.Y) >= threshold;
                    EndDrag(applySelection);
                    e.Handled = true;
                }
                else if (wasSingleClick)
                {
                    // A press and release without a drag sends Set with the clicked row, or Clear
                    // when the press was on empty space.
                    if (pendingClickItem != null)
                        SyncSelection(SelectionOperation.Set, new List<object> { pendingClickItem }, selectedItem: pendingClickItem);
                    else
                        SyncSelection(SelectionOperation.Clear, new List<object>());
                }

                pendingClickItem = null;
                dragStartPoint = new Point();
                currentPoint = new Point();
                dragStartVerticalOffset = 0;
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
                EndDrag(false);
                pendingClickItem = null;
            }
        }

        /// <summary>
        /// Captures the mouse so moves and the release keep arriving outside the control, clears
        /// SelectedItem, adds the adorner when an adorner layer exists, and starts a 60 ms timer
        /// that drives AutoScroll.
        /// </summary>
        private void StartBoltonStyleDrag()
        {
            isDragging = true;
            isMouseDownPending = false;
            pendingClickItem = null;
            dragStartVerticalOffset = scrollViewer.VerticalOffset;
            dragSelectedItems = new HashSet<object>();
            
            AssociatedObject.CaptureMouse();
            
            dragStartSelectedItem = AssociatedObject.SelectedItem;
            // The flag makes OnAssociatedObjectSelectionChanged ignore this write; the finally
            // keeps it from staying set if the setter throws.
            suppressSelectionChanged = true;
            try
            {
                AssociatedObject.SelectedItem = null;
            }
            finally
            {
                suppressSelectionChanged = false;
            }

            adornerLayer = AdornerLayer.GetAdornerLayer(scrollViewer);
            if (adornerLayer != null)
            {
                selectionAdorner = new SelectionAdorner(scrollViewer);
                adornerLayer.Add(selectionAdorner);
            }

            autoScrollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            autoScrollTimer.Tick += OnTick;
            autoScrollTimer.Start();
        }

        /// <summary>
        /// Tears down the timer, adorner and capture; when no drag is active it only resets the
        /// fields and sends nothing.
        /// </summary>
        private void EndDrag(bool applySelection)
        {
            try
            {
                if (autoScrollTimer != null)
                {
                    autoScrollTimer.Stop();
                    autoScrollTimer.Tick -= OnTick;
                }
            }
            catch (Exception ex) { ProcessHelper.LogError(ex); }
            autoScrollTimer = null;

            try
            {
                if (selectionAdorner != null && adornerLayer != null)
                {
                    adornerLayer.Remove(selectionAdorner);
                }
            }
            catch (Exception ex) { ProcessHelper.LogError(ex); }
            selectionAdorner = null;
            adornerLayer = null;

            // The set is read before the field is cleared so the rows found so far can still be
            // sent.
            HashSet<object> foundItems = dragSelectedItems;

            bool wasDragging = isDragging;
            isDragging = false;
            isMouseDownPending = false;
            dragSelectedItems = null;

            if (wasDragging)
            {
                try
                {
                    if (AssociatedObject != null && AssociatedObject.IsMouseCaptured)
                    {
                        AssociatedObject.ReleaseMouseCapture();
                    }
                }
                catch (Exception ex) { ProcessHelper.LogError(ex); }

                // An applied drag sends the band's rows as Set, with the same list as added items
                // and the last one as selected item; otherwise the starting item is written back
                // to SelectedItem without calling SyncCommand.
                if (applySelection && foundItems != null && foundItems.Count > 0)
                {
                    var items = foundItems.ToList();
                    SyncSelection(SelectionOperation.Set, items, items, selectedItem: items.LastOrDefault());
                }
                else if (AssociatedObject != null)
                {
                    SyncSelectionToItems(new List<object> { dragStartSelectedItem });
                }
            }
            dragStartSelectedItem = null;

            dragStartPoint = new Point();
            currentPoint = new Point();
            dragStartVerticalOffset = 0;
        }

        private void OnTick(object sender, EventArgs e)
        {
            try { AutoScroll(); } catch (Exception ex) { ProcessHelper.LogError(ex); }
        }

        /// <summary>
        /// Within 24 units of the top or bottom edge the list scrolls by the distance into that
        /// strip, at most 18 per tick: pointer at Y 10 scrolls by -14, at Y -20 by -18; with a 400
        /// high viewport, Y 390 scrolls by 14. The offset is kept within 0 and ScrollableHeight,
        /// and the band is recomputed because the pointer may not have moved.
        /// </summary>
        private void AutoScroll()
        {
            if (!isDragging || scrollViewer == null) return;

            double mouseY = currentPoint.Y;
            double viewportH = scrollViewer.ActualHeight;
            double scrollDelta = 0;

            if (mouseY < 24)
            {
                scrollDelta = -Math.Min(18, 24 - mouseY);
            }
            else if (mouseY > viewportH - 24)
            {
                scrollDelta = Math.Min(18, mouseY - (viewportH - 24));
            }

            if (scrollDelta != 0)
            {
                double newOffset = scrollViewer.VerticalOffset + scrollDelta;
                if (newOffset < 0) newOffset = 0;
                else if (newOffset > scrollViewer.ScrollableHeight) newOffset = scrollViewer.ScrollableHeight;

                scrollViewer.ScrollToVerticalOffset(newOffset);
                UpdateDragSelection();
            }
        }

        /// <summary>
        /// Builds two rectangles: the band in viewport coordinates, clamped to the viewport, for
        /// the adorner, and cv in content coordinates for hit testing. Press at Y 100 with offset
        /// 0, then scroll to offset 50 with the pointer at Y 300: visualDownY is 50, so the drawn
        /// band spans 50 to 300 while cv spans 100 to 350.
        /// </summary>
        private void UpdateDragSelection()
        {
            if (!isDragging || scrollViewer == null) return;

            double currentVerticalOffset = scrollViewer.VerticalOffset;
            double visualDownY = dragStartPoint.Y - (currentVerticalOffset - dragStartVerticalOffset);

            double vcLeft = Math.Min(dragStartPoint.X, currentPoint.X);
            double vcRight = Math.Max(dragStartPoint.X, currentPoint.X);
            double vcTop = Math.Min(visualDownY, currentPoint.Y);
            double vcBottom = Math.Max(visualDownY, currentPoint.Y);

            double localTop = vcTop;
            double localBottom = vcBottom;
            double localLeft = vcLeft;
            double localRight = vcRight;

            // Each point gets the offset in effect when it was taken, giving positions in content
            // coordinates.
            double canvasTop = dragStartPoint.Y + dragStartVerticalOffset;
            double canvasBottom = currentPoint.Y + scrollViewer.VerticalOffset;

            double canvasA = Math.Min(canvasTop, canvasBottom);
            double canvasB = Math.Max(canvasTop, canvasBottom);

            Rect cv = new Rect(localLeft, canvasA, Math.Max(0, localRight - localLeft), Math.Max(0, canvasB - canvasA));

            double vw = scrollViewer.ActualWidth;
            double vh = scrollViewer.ActualHeight;

            // Only the drawn rectangle is clamped; cv keeps its full height.
            localLeft = Clamp(localLeft, 0, vw);
            localRight = Clamp(localRight, 0, vw);
            localTop = Clamp(localTop, 0, vh);
            localBottom = Clamp(localBottom, 0, vh);

            Rect visualRect = new Rect(localLeft, localTop, Math.Max(0, localRight - localLeft), Math.Max(0, localBottom - localTop));

            selectionAdorner?.SetRect(visualRect);

            if (dragSelectedItems == null) return;

            List<FrameworkElement> visibleItems = new List<FrameworkElement>();
            CollectVisibleItems(scrollViewer, visibleItems);

            // Only visible containers are tested, so a row that has scrolled out of view keeps
            // whatever membership it last had; the set is keyed on DataContext, so each data item
            // counts once.
            foreach (FrameworkElement item in visibleItems)
            {
                object data = item.DataContext;
                if (data == null) continue;

                Rect itemRectInWindow;
                try
                {
                    // TransformToAncestor throws when the scroll viewer is not an ancestor of the
                    // container, and such a container is skipped.
                    GeneralTransform transform = item.TransformToAncestor(scrollViewer);
                    itemRectInWindow = transform.TransformBounds(new Rect(0, 0, item.ActualWidth, item.ActualHeight));
                }
                catch
                {
                    continue;
                }

                // The current offset moves the row into content coordinates so it can be compared
                // with cv.
                Rect itemRect = new Rect(
                    itemRectInWindow.X,
                    itemRectInWindow.Y + scrollViewer.VerticalOffset,
                    itemRectInWindow.Width,
                    itemRectInWindow.Height
                );

                if (cv.IntersectsWith(itemRect))
                {
                    dragSelectedItems.Add(data);
                }
                else
                {
                    dragSelectedItems.Remove(data);
                }
            }
        }

        /// <summary>
        /// Collects ListBoxItem and DataGridRow containers whose IsVisible is true and doesn't
        /// descend into them, so containers nested inside a row are not collected.
        /// </summary>
        private static void CollectVisibleItems(DependencyObject parent, List<FrameworkElement> result)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is ListBoxItem || child is DataGridRow)
                {
                    if (child is FrameworkElement fe && fe.IsVisible)
                    {
                        result.Add(fe);
                    }
                }
                else
                {
                    CollectVisibleItems(child, result);
                }
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                bool isArrow = IsArrowKey(e);
                // Only unmodified arrows set the flag; the queued ClearUpdateFlag clears it on a
                // later dispatcher pass if no selection change has used it.
                isArrowKeyNavigation = isArrow && Keyboard.Modifiers == ModifierKeys.None;
                if (isArrowKeyNavigation)
                {
                    AssociatedObject.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)ClearUpdateFlag);
                }

                // In a DataGrid, Left and Right move the row instead, and the key stops here.
                if (HandleDataGridHorizontalArrow(e))
                {
                    e.Handled = true;
                    return;
                }

                if (ShouldBlockUpDownKey(e))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                isArrowKeyNavigation = false;
                ProcessHelper.LogError(ex);
            }
        }

        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (ShouldBlockUpDownKey(e)) e.Handled = true;
                if (IsArrowKey(e)) isArrowKeyNavigation = false;
            }
            catch (Exception ex) { isArrowKeyNavigation = false; ProcessHelper.LogError(ex); }
        }

        /// <summary>
        /// With no modifiers, Left and Right in a non-empty DataGrid move the selected row by one:
        /// index 4 with Left gives 3, index -1 gives 0, and Right on the last row stays there. It
        /// returns true whenever it applies, even when the index doesn't change.
        /// </summary>
        private bool HandleDataGridHorizontalArrow(KeyEventArgs e)
        {
            if (!(AssociatedObject is DataGrid grid) || e == null || Keyboard.Modifiers != ModifierKeys.None || (e.Key != Key.Left && e.Key != Key.Right) || grid.Items.Count == 0)
                return false;

            int delta = e.Key == Key.Left ? -1 : 1;
            int current = grid.SelectedIndex;
            int next = current < 0 ? 0 : current + delta;
            next = Math.Max(0, Math.Min(grid.Items.Count - 1, next));

            if (next != current)
            {
                grid.SelectedIndex = next;
                // Keeps the current column, or the first one if none is set, so the current cell
                // and scroll target follow the new row.
                DataGridColumn column = grid.CurrentCell.Column ?? grid.Columns.FirstOrDefault();
                if (column != null)
                {
                    grid.CurrentCell = new DataGridCellInfo(grid.SelectedItem, column);
                    grid.ScrollIntoView(grid.SelectedItem, column);
                }
                else
                {
                    grid.ScrollIntoView(grid.SelectedItem);
                }
            }

            return true;
        }

        private static bool IsArrowKey(KeyEventArgs e)
        {
            return e != null && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right);
        }

        private bool ShouldBlockUpDownKey(KeyEventArgs e)
        {
            if (!DisableUpDownKey || e == null)
                return false;
            switch (e.Key)
            {
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.W:
                case Key.S:
                case Key.D:
                case Key.A:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Focus moving between elements inside the control keeps the flag; only leaving the
        /// control clears it.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!AssociatedObject.IsKeyboardFocusWithin) isArrowKeyNavigation = false;
        }

        /// <summary>
        /// Order matters: suppressed writes are ignored, a pending button click restores its item,
        /// and only arrow-key changes outside a press or drag are sent as Set; the flag is cleared
        /// so one key press sends one Set.
        /// </summary>
        private void OnAssociatedObjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (suppressSelectionChanged) return;

                if (isButtonClick)
                {
                    SyncSelectionToItems(buttonClickSelection ?? new List<object>());
                    return;
                }

                if (!isArrowKeyNavigation || isMouseDownPending || isDragging) return;

                object selected = AssociatedObject.SelectedItem;
                List<object> updateItems = selected != null ? new List<object> { selected } : new List<object>();
                isArrowKeyNavigation = false;
                SyncSelection(SelectionOperation.Set, updateItems, selectedItem: selected);
            }
            catch (Exception ex) { ProcessHelper.LogError(ex); }
        }

        /// <summary>
        /// Wraps the lists in SelectionCommandArgs and executes SyncCommand when CanExecute allows;
        /// a None operation with no items and no selected item is dropped, and a failing command is
        /// logged, not rethrown.
        /// </summary>
        private void SyncSelection(SelectionOperation mode, IList updateItems, IList addItems = null, IList removeItems = null, IList clearItems = null, object selectedItem = null)
        {
            if (SyncCommand == null) return;

            int count = (updateItems?.Count ?? 0) + (addItems?.Count ?? 0) +
                        (removeItems?.Count ?? 0) + (clearItems?.Count ?? 0);
            if (mode == SelectionOperation.None && count == 0 && selectedItem == null) return;

            SelectionCommandArgs payload = new SelectionCommandArgs(mode, updateItems, addItems, removeItems, clearItems, selectedItem);
            try
            {
                if (SyncCommand.CanExecute(payload))
                    SyncCommand.Execute(payload);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Climbs from the hit element to the first ListBoxItem or DataGridRow and returns its
        /// DataContext with its index in Items; gives -1 and a null item when there is no container
        /// or its DataContext is null, and -1 with a non-null item when Items doesn't contain it.
        /// </summary>
        private int GetItemIndexFromDependencyObject(DependencyObject source, out object item)
        {
            item = null;
            for (DependencyObject current = source; current != null; current = GetParentObject(current))
            {
                if (!(current is FrameworkElement element)) continue;

                if (current is ListBoxItem || current is DataGridRow)
                {
                    object dataContext = element.DataContext;
                    if (dataContext == null) return -1;

                    item = dataContext;
                    return AssociatedObject.Items.IndexOf(dataContext);
                }
            }

            return -1;
        }

        /// <summary>
        /// Inclusive range from the anchor, or from the target when there is no anchor, clipped to
        /// Items: anchor 7 and target 3 give items 3 to 7; a target of -1 gives an empty list.
        /// </summary>
        private List<object> GetRangeItems(int anchorIndex, int targetIndex)
        {
            List<object> items = new List<object>();
            if (targetIndex < 0) return items;

            int start = anchorIndex < 0 ? targetIndex : anchorIndex;
            int min = Math.Min(start, targetIndex);
            int max = Math.Max(start, targetIndex);

            for (int i = min; i <= max && i < AssociatedObject.Items.Count; i++)
            {
                if (i >= 0) items.Add(AssociatedObject.Items[i]);
            }

            return items;
        }

        /// <summary>
        /// Writes only the first item, or null when there is none, to SelectedItem under
        /// suppression; SyncCommand is not called.
        /// </summary>
        private void SyncSelectionToItems(IEnumerable items)
        {
            object first = null;
            if (items != null)
            {
                foreach (object item in items)
                {
                    first = item;
                    break;
                }
            }

            suppressSelectionChanged = true;
            try
            {
                AssociatedObject.SelectedItem = first;
            }
            finally
            {
                suppressSelectionChanged = false;
            }
        }

        private static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// The row container ends the climb, so ancestors above the row never count; the row itself
        /// matches only when T is its own type.
        /// </summary>
        private static bool IsDescendantOfT<T>(DependencyObject start) where T : DependencyObject
        {
            for (DependencyObject current = start; current != null; current = GetParentObject(current))
            {
                if (current is T) return true;
                if (current is ListBoxItem || current is DataGridRow) return false;
            }
            return false;
        }

        /// <summary>
        /// Looks up a public property named HasItems by reflection; true only when it exists, is of
        /// type bool and is true.
        /// </summary>
        private static bool GetHasItemsBoolProperty(object dataContext)
        {
            if (dataContext == null) return false;

            PropertyInfo p = dataContext.GetType().GetProperty("HasItems");
            if (p == null || p.PropertyType != typeof(bool)) return false;

            object value = p.GetValue(dataContext, null);
            return value is bool boolValue && boolValue;
        }

        /// <summary>
        /// Visuals follow their visual parent; content elements such as text runs use
        /// ContentOperations and then the logical parent, so a press on text inside a row still
        /// climbs to the row.
        /// </summary>
        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;

            if (child is Visual)
            {
                return VisualTreeHelper.GetParent(child);
            }

            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject contentParent = ContentOperations.GetParent(contentElement);
                if (contentParent != null) return contentParent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }

            FrameworkElement fe = child as FrameworkElement;
            return fe?.Parent;
        }

        private void ClearUpdateFlag() => isArrowKeyNavigation = false;

        private sealed partial class SelectionAdorner : Adorner
        {
            /// <summary>
            /// Frozen brushes shared by every adorner; the fill alpha of 40 is fainter than the
            /// border's 160.
            /// </summary>
            private static readonly Brush FillBrush;
            private static readonly Pen BorderPen;

            private Rect rect;

            static SelectionAdorner()
            {
                FillBrush = new SolidColorBrush(Color.FromArgb(40, 47, 105, 255));
                BorderPen = new Pen(new SolidColorBrush(Color.FromArgb(160, 47, 105, 255)), 1);
                FillBrush.Freeze();
                BorderPen.Freeze();
            }

            public void SetRect(Rect value)
            {
                rect = value;
                InvalidateVisual();
            }

            public SelectionAdorner(UIElement child) : base(child)
            {
                // Keeps the band from taking mouse input meant for the rows and the scroll viewer
                // under it.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                // An empty rectangle draws nothing, for example when clamping to the viewport
                // collapses the band.
                if (rect.Width > 0 && rect.Height > 0)
                {
                    dc.DrawRectangle(FillBrush, BorderPen, rect);
                }
            }
        }
    }
}
