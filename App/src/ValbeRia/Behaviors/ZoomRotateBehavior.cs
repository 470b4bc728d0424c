/*
 * Adds pan, zoom and rotation to a WPF element by giving it a scale, rotate and translate
 * transform group and changing those transforms in response to input. Input arrives in three ways:
 * toggling the bool trigger properties, whose change callbacks each apply one step; mouse wheel,
 * drag and double click on the element's parent; and Ctrl shortcuts and arrow keys caught on the
 * hosting window. Each zoom or rotation first recentres the pan, then ComputerSize measures the
 * transformed element against the parent and sets _isScaleBorder, which is what enables dragging
 * and arrow-key panning. Handlers are hooked on Loaded and unhooked on Unloaded, and Reset
 * rebuilds the transforms on attach and whenever IsReset changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TS.MvvmLight.Interactivity;


namespace ValbeRia.Behaviors
{
    /// <summary>
    /// ZoomRotateBehavior - 缩放旋转行为实现，提供图片的旋转、缩放、复位等功能
    /// </summary>
    public class ZoomRotateBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// ZoomInFactor - 放大比例
        /// </summary>
        public static readonly DependencyProperty ZoomInFactorProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051033426), typeof(double), typeof(ZoomRotateBehavior), new PropertyMetadata(1.2));

        /// <summary>
        /// ZoomOutFactor - 缩小比例
        /// </summary>
        public static readonly DependencyProperty ZoomOutFactorProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051033391), typeof(double), typeof(ZoomRotateBehavior), new PropertyMetadata(0.8));

        /// <summary>
        /// RotateAngle - 旋转角度
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051033403), typeof(double), typeof(ZoomRotateBehavior), new PropertyMetadata(90.0));

        /// <summary>
        /// MinScale - 最小缩放比例
        /// </summary>
        public static readonly DependencyProperty MinScaleProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051033365), typeof(double), typeof(ZoomRotateBehavior), new PropertyMetadata(0.5));

        /// <summary>
        /// MaxScale - 最大缩放比例
        /// </summary>
        public static readonly DependencyProperty MaxScaleProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051033370), typeof(double), typeof(ZoomRotateBehavior), new PropertyMetadata(3.0));

        /// <summary>
        /// IsLeftRotate - 左旋转触发器
        /// </summary>
        public static readonly DependencyProperty IsLeftRotateProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034859), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false, OnIsLeftRotateChanged));

        /// <summary>
        /// IsRightRotate - 右旋转触发器
        /// </summary>
        public static readonly DependencyProperty IsRightRotateProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034820), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false, OnIsRightRotateChanged));

        /// <summary>
        /// IsZoomIn - 放大触发器
        /// </summary>
        public static readonly DependencyProperty IsZoomInProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034832), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false, OnIsZoomInChanged));

        /// <summary>
        /// IsZoomOut - 缩小触发器
        /// </summary>
        public static readonly DependencyProperty IsZoomOutProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034785), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false, OnIsZoomOutChanged));

        /// <summary>
        /// IsReset - 重置触发器
        /// </summary>
        public static readonly DependencyProperty IsResetProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051032841), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false, OnIsResetChanged));

        /// <summary>
        /// Extension - 扩展名（用于日志上报）
        /// </summary>
        public static readonly DependencyProperty ExtensionProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034801), typeof(string), typeof(ZoomRotateBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// IsSimilar - 是否是相似付费
        /// </summary>
        public static readonly DependencyProperty IsSimilarProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051034753), typeof(bool), typeof(ZoomRotateBehavior), new PropertyMetadata(false));

        /// <summary>
        /// 放大比例
        /// </summary>
        public double ZoomInFactor
        {
            // Multiplies the current scale once per zoom-in step; with the default 1.2, a scale of
            // 1.0 becomes 1.2, then 1.44, and so on.
            get { return (double)GetValue(ZoomInFactorProperty); }
            set { SetValue(ZoomInFactorProperty, value); }
        }

        /// <summary>
        /// 缩小比例
        /// </summary>
        public double ZoomOutFactor
        {
            // Multiplies the current scale once per zoom-out step; with the default 0.8, a scale
            // of 1.0 becomes 0.8, then 0.64.
            get { return (double)GetValue(ZoomOutFactorProperty); }
            set { SetValue(ZoomOutFactorProperty, value); }
        }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public double RotateAngle
        {
            // Added to the accumulated rotation for a left rotate and subtracted for a right
            // rotate, so rotations build on each other rather than replacing the angle.
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        /// <summary>
        /// 最小缩放比例
        /// </summary>
        public double MinScale
        {
            // Exclusive lower bound: a zoom step whose result is less than or equal to this value
            // is rejected outright rather than clamped.
            get { return (double)GetValue(MinScaleProperty); }
            set { SetValue(MinScaleProperty, value); }
        }

        /// <summary>
        /// 最大缩放比例
        /// </summary>
        public double MaxScale
        {
            // Exclusive upper bound: with the defaults, zooming in from 1.0 is accepted up to
            // 2.985984, and the next step (about 3.58) is rejected, leaving the scale where it
            // was.
            get { return (double)GetValue(MaxScaleProperty); }
            set { SetValue(MaxScaleProperty, value); }
        }

        /// <summary>
        /// 左旋转触发器
        /// </summary>
        public bool IsLeftRotate
        {
            // The trigger's value carries no meaning; its change callback fires on every change,
            // true to false as well as false to true, so each flip applies exactly one rotation.
            get { return (bool)GetValue(IsLeftRotateProperty); }
            set { SetValue(IsLeftRotateProperty, value); }
        }

        /// <summary>
        /// 右旋转触发器
        /// </summary>
        public bool IsRightRotate
        {
            get { return (bool)GetValue(IsRightRotateProperty); }
            set { SetValue(IsRightRotateProperty, value); }
        }

        /// <summary>
        /// 放大触发器
        /// </summary>
        public bool IsZoomIn
        {
            // As with the rotate triggers, any change of this value applies one zoom-in step, so a
            // binding must flip it to repeat the action.
            get { return (bool)GetValue(IsZoomInProperty); }
            set { SetValue(IsZoomInProperty, value); }
        }

        /// <summary>
        /// 缩小触发器
        /// </summary>
        public bool IsZoomOut
        {
            get { return (bool)GetValue(IsZoomOutProperty); }
            set { SetValue(IsZoomOutProperty, value); }
        }

        /// <summary>
        /// 重置触发器
        /// </summary>
        public bool IsReset
        {
            // Any change runs Reset, which is why the keyboard and double-click paths simply
            // negate the current value.
            get { return (bool)GetValue(IsResetProperty); }
            set { SetValue(IsResetProperty, value); }
        }

        /// <summary>
        /// 扩展名（用于日志上报）
        /// </summary>
        public string Extension
        {
            // Only forwarded, together with IsSimilar, to the analytics reports sent for keyboard
            // shortcuts; it has no effect on the transforms.
            get { return (string)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }

        /// <summary>
        /// 是否是相似付费
        /// </summary>
        public bool IsSimilar
        {
            get { return (bool)GetValue(IsSimilarProperty); }
            set { SetValue(IsSimilarProperty, value); }
        }

        /// <summary>
        /// Callbacks are static, so each one checks that the sender is this behavior before acting
        /// on its instance state.
        /// </summary>
        private static void OnIsLeftRotateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ZoomRotateBehavior instance)
            {
                instance.ApplyRotateAngle(instance.RotateAngle);
            }
        }

        private static void OnIsRightRotateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ZoomRotateBehavior instance)
            {
                // Right rotation passes the negated angle, so with the default 90 the rotation
                // moves by -90 degrees.
                instance.ApplyRotateAngle(-1 * instance.RotateAngle);
            }
        }

        private static void OnIsZoomInChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ZoomRotateBehavior instance)
            {
                instance.ApplyZoomFactor(instance.ZoomInFactor);
            }
        }

        private static void OnIsZoomOutChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ZoomRotateBehavior instance)
            {
                instance.ApplyZoomFactor(instance.ZoomOutFactor);
            }
        }

        private static void OnIsResetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ZoomRotateBehavior instance)
            {
                instance.Reset();
            }
        }

        /// <summary>
        /// Bounds built from the transformed corners of the element in parent coordinates;
        /// ZoomTranslate derives the pan limits from its size.
        /// </summary>
        private Rect _zoomRect = new Rect(0, 0, 0, 0);
        private ScaleTransform _scaleTransform;
        private RotateTransform _rotateTransform;
        /// <summary>
        /// True while a left-button drag is in progress; set only when the press happened while the
        /// element exceeded its parent.
        /// </summary>
        private bool _hittingBox = false;
        /// <summary>
        /// True when the transformed element is larger than its parent in either dimension; gates
        /// dragging, arrow-key panning and the hand cursor.
        /// </summary>
        private bool _isScaleBorder = false;
        private TranslateTransform _translateTransform;
        /// <summary>
        /// Parent-relative position of the previous drag event, so each move translates only by the
        /// distance since the last one.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Remembers the window whose PreviewKeyDown was hooked, so Unloaded can unhook it even if
        /// the element is no longer in that window.
        /// </summary>
        private Window _keyWindow;

        /// <summary>
        /// OnAttached 方法
        /// </summary>
        protected override void OnAttached()
        {
            // Builds the transform group before any trigger or input can run, since the Apply
            // methods return early while the transforms are null.
            Reset();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
            base.OnAttached();
        }

        /// <summary>
        /// OnDetaching 方法
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            //对绑定事件进行检查
            AssociatedObject_Unloaded(null, null);

            // Mouse events are hooked on the parent, so wheel zooming and dragging work anywhere
            // in the container, not only over the element.
            if (AssociatedObject.Parent is FrameworkElement parent)
            {
                parent.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
                parent.MouseMove += AssociatedObject_MouseMove;
                // MouseUp fires for any button, so releasing any button ends a drag.
                parent.MouseUp += AssociatedObject_MouseLeftButtonUp;
                parent.MouseWheel += AssociatedObject_MouseWheel;
                //禁止拖动边界后停留在空白部分一直处于拖动状态
                parent.MouseLeave += AssociatedObject_MouseLeave;
            }

            Window win = Window.GetWindow(AssociatedObject);
            if (win != null)
            {
                // PreviewKeyDown tunnels from the window downward, so shortcuts are seen before
                // the focused control can consume the keys.
                win.PreviewKeyDown += OnWindow_PreviewKeyDown;
                _keyWindow = win;
            }
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.Parent is FrameworkElement parent)
            {
                parent.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
                parent.MouseMove -= AssociatedObject_MouseMove;
                parent.MouseUp -= AssociatedObject_MouseLeftButtonUp;
                parent.MouseWheel -= AssociatedObject_MouseWheel;
                //禁止拖动边界后停留在空白部分一直处于拖动状态
                parent.MouseLeave -= AssociatedObject_MouseLeave;
            }

            Window win = _keyWindow;
            if (win != null)
            {
                win.PreviewKeyDown -= OnWindow_PreviewKeyDown;
                _keyWindow = null;
            }
        }

        /// <summary>
        /// Discards all accumulated scale, rotation and pan by creating fresh transforms, then
        /// clears the border state and restores the arrow cursor.
        /// </summary>
        private void Reset()
        {
            try
            {
                // Reset can be reached from the IsReset callback before the behavior is attached,
                // when there is no element to transform.
                if (AssociatedObject == null)
                {
                    return;
                }

                _scaleTransform = new ScaleTransform(1.0, 1.0);
                _rotateTransform = new RotateTransform(0);
                _translateTransform = new TranslateTransform(0, 0);

                TransformGroup transformGroup = new TransformGroup();
                transformGroup.Children.Add(_scaleTransform);
                // Order matters: scale and rotate apply about the element's centre, and the
                // translate comes last, so the pan is in parent pixels and is not scaled or
                // rotated.
                transformGroup.Children.Add(_rotateTransform);
                transformGroup.Children.Add(_translateTransform);

                AssociatedObject.RenderTransform = transformGroup;
                AssociatedObject.RenderTransformOrigin = new Point(0.5, 0.5);
                _isScaleBorder = false;
                if (AssociatedObject.Parent is FrameworkElement parent)
                    parent.Cursor = Cursors.Arrow;
            }
            catch
            {

            }
        }

        private void OnWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Modifiers is compared for equality, so Ctrl+L matches but Ctrl+Shift+L does not.
                if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.L)
                {
                    ApplyRotateAngle(RotateAngle);
                    AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_RotateLeft, DependencyNames.dpy(2051034769), Extension, IsSimilar);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.R)
                {
                    ApplyRotateAngle(-1 * RotateAngle);
                    AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_RotateRight, DependencyNames.dpy(2051034769), Extension, IsSimilar);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control &&
                    (e.Key == Key.Add || e.Key == Key.OemPlus))
                {
                    ApplyZoomFactor(ZoomInFactor);
                    AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_ZoomIn, DependencyNames.dpy(2051034769), Extension, IsSimilar);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control &&
                    (e.Key == Key.Subtract || e.Key == Key.OemMinus))
                {
                    ApplyZoomFactor(ZoomOutFactor);
                    AnalyticsReporter2.ReportRecoverEvent(AnalyticsEvent.Preview_Trigger_ZoomOut, DependencyNames.dpy(2051034769), Extension, IsSimilar);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control &&
                    e.Key == Key.D0)
                {
                    // Toggling the property rather than calling Reset directly routes the reset
                    // through the same change callback used by bindings.
                    IsReset = !IsReset;
                }
                else if (_isScaleBorder && e.Key == Key.Up)
                {
                    // Arrow keys pan only while the element overflows its parent. The point pair
                    // acts as a 40-pixel drag, so Up moves the image down by 40, revealing more of
                    // its top.
                    ZoomTranslate(new Point(0, 0), new Point(0, 40), AssociatedObject.Parent as FrameworkElement);
                    // Marks the key handled so the arrow is not processed further by the window or
                    // the focused control.
                    e.Handled = true;
                }
                else if (_isScaleBorder && e.Key == Key.Down)
                {
                    ZoomTranslate(new Point(0, 0), new Point(0, -40), AssociatedObject.Parent as FrameworkElement);
                    e.Handled = true;
                }
                else if (_isScaleBorder && e.Key == Key.Left)
                {
                    ZoomTranslate(new Point(0, 0), new Point(40, 0), AssociatedObject.Parent as FrameworkElement);
                    e.Handled = true;
                }
                else if (_isScaleBorder && e.Key == Key.Right)
                {
                    ZoomTranslate(new Point(0, 0), new Point(-40, 0), AssociatedObject.Parent as FrameworkElement);
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void ApplyRotateAngle(double angle)
        {
            // The transform is null until Reset has run on an attached element, so a trigger
            // arriving earlier is ignored.
            if (_rotateTransform == null)
            {
                return;
            }
            // The pan is recentred before the size changes, because the pan limits depend on the
            // new bounds that ComputerSize computes next.
            ClearTranslate();
            _rotateTransform.Angle = _rotateTransform.Angle + angle;
            ComputerSize();
        }

        private void ApplyZoomFactor(double factor)
        {
            if (_scaleTransform == null)
            {
                return;
            }
            // Scale X and Y always move together, so ScaleX alone stands for the current scale.
            double scaleXY = _scaleTransform.ScaleX * factor;
            // Out-of-range results are rejected rather than clamped: from 0.512 a zoom-out to
            // 0.4096 is refused, leaving 0.512 as the smallest reachable scale with the defaults.
            if (scaleXY >= MaxScale || scaleXY <= MinScale)
            {
                return;
            }

            ClearTranslate();

            _scaleTransform.ScaleX = scaleXY;
            _scaleTransform.ScaleY = scaleXY;
            ComputerSize();
        }

        /// <summary>
        /// AssociatedObject_MouseWheel 方法
        /// </summary>
        private void AssociatedObject_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up (positive delta) zooms in and wheel down zooms out, one step per event
            // whatever the delta's size.
            ApplyZoomFactor(e.Delta > 0 ? ZoomInFactor : ZoomOutFactor);
        }

        private void ClearTranslate()
        {
            if (_translateTransform == null)
            {
                return;
            }
            // Nothing is done when the pan is already zero.
            if (_translateTransform.X != 0 || _translateTransform.Y != 0)
            {
                TransformGroup transformGroup = AssociatedObject.RenderTransform as TransformGroup;
                if (transformGroup != null)
                {
                    transformGroup.Children.Remove(_translateTransform);
                    // A new zero translate is added at the end of the group, keeping it last so it
                    // stays in parent coordinates.
                    _translateTransform = new TranslateTransform(0, 0);
                    transformGroup.Children.Add(_translateTransform);
                }
            }
        }

        /// <summary>
        /// ComputerSize - 计算图片大小，是否超过了canvas父容器的大小
        /// </summary>
        private void ComputerSize()
        {
            FrameworkElement canvasToParent;
            if (!(AssociatedObject.Parent is FrameworkElement))
            {
                return;
            }
            canvasToParent = (FrameworkElement)AssociatedObject.Parent;
            try
            {
                // The transform to the parent includes the current RenderTransform, so the mapped
                // corners reflect the scale and rotation just applied.
                GeneralTransform elementToAncestor = AssociatedObject.TransformToAncestor(canvasToParent);

                Point[] pointArray = { new Point(0, 0),
                    new Point(AssociatedObject.ActualWidth, 0),
                    new Point(0, AssociatedObject.ActualHeight),
                    new Point(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight) };

                // Mapping all four corners covers rotation: after a 90-degree turn, the element's
                // width lies along the parent's vertical axis.
                Point[] toAncestorPointArray = pointArray.Select(z => elementToAncestor.Transform(z)).ToArray();

                _zoomRect = new Rect(toAncestorPointArray.Min(z => z.X), toAncestorPointArray.Min(z => z.Y),
                    toAncestorPointArray.Max(z => z.X),
                    toAncestorPointArray.Max(z => z.Y));

                _isScaleBorder = _zoomRect.Width > canvasToParent.ActualWidth || _zoomRect.Height > canvasToParent.ActualHeight;
                // The hand cursor signals that dragging is now possible.
                canvasToParent.Cursor = _isScaleBorder ? Cursors.Hand : Cursors.Arrow;
            }
            catch
            {

            }
        }

        /// <summary>
        /// AssociatedObject_MouseLeftButtonDown 方法
        /// </summary>
        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every left press is consumed, including those that start no drag.
            e.Handled = true;

            // The second click of a double click toggles IsReset, which resets all transforms; the
            // first click has already been processed as an ordinary press.
            if (e.ClickCount == 2)
            {
                IsReset = !IsReset;
                return;
            }

            if (!_isScaleBorder)
            {
                return;
            }

            FrameworkElement canvasToParent = AssociatedObject.Parent as FrameworkElement;
            if (canvasToParent == null)
            {
                return;
            }
            _startPoint = e.GetPosition(canvasToParent);

            // Capture keeps move and up events coming while the pointer leaves the element during
            // the drag.
            AssociatedObject.CaptureMouse();

            _hittingBox = true;
        }

        /// <summary>
        /// AssociatedObject_MouseMove 方法
        /// </summary>
        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (!_hittingBox)
            {
                return;
            }

            FrameworkElement canvasToParent = AssociatedObject.Parent as FrameworkElement;
            if (canvasToParent == null)
            {
                return;
            }

            Point endPoint = e.GetPosition(canvasToParent);
            
            ZoomTranslate(_startPoint, endPoint, canvasToParent);
            // The start point moves forward each time, so the next event passes only the movement
            // since this one.
            _startPoint = endPoint;
        }
        
        private void ZoomTranslate(Point startPoint, Point endPoint, FrameworkElement parent)
        {
            try
            {
                double offsetX = endPoint.X - startPoint.X;
                double offsetY = endPoint.Y - startPoint.Y;
                
                // Pan room along each axis: how far _zoomRect's size exceeds the parent's; panning
                // on an axis happens only when this is positive.
                double offsetOfWidth = _zoomRect.Width - parent.ActualWidth;
                double offsetOfHeight = _zoomRect.Height - parent.ActualHeight;

                if (offsetOfWidth > 0)
                {
                    // A move is taken whole while the pan's magnitude stays below the room;
                    // otherwise the next branch clamps it to the edge.
                    if (offsetOfWidth - Math.Abs(_translateTransform.X + offsetX) > 0)
                    {
                        _translateTransform.X += offsetX;
                    }
                    else if (offsetOfWidth - Math.Abs(_translateTransform.X) > 0)
                    {
                        // Clamps to the edge in the move's direction. Example: room 100, X at 90,
                        // move +20; 110 is too far, so X gains 10 and stops at 100. A further +5
                        // does nothing, while -5 is accepted. offsetX cannot be zero here, since
                        // with zero the first branch would already have taken the move.
                        _translateTransform.X += (offsetX / Math.Abs(offsetX) * (offsetOfWidth - Math.Abs(_translateTransform.X)));
                    }
                }

                if (offsetOfHeight > 0)
                {
                    if (offsetOfHeight - Math.Abs(_translateTransform.Y + offsetY) > 0)
                    {
                        _translateTransform.Y += offsetY;
                    }
                    else if (offsetOfHeight - Math.Abs(_translateTransform.Y) > 0)
                    {
                        // Same clamp as for X, applied vertically using the height room.
                        _translateTransform.Y += (offsetY / Math.Abs(offsetY) * (offsetOfHeight - Math.Abs(_translateTransform.Y)));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// AssociatedObject_MouseLeftButtonUp 方法
        /// </summary>
        private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture taken on the left press and ends the drag.
            AssociatedObject.ReleaseMouseCapture();
            _hittingBox = false;

            e.Handled = true;
        }

        /// <summary>
        /// AssociatedObject_MouseLeave 方法
        /// </summary>
        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ends the drag when the pointer leaves the parent, so moving back in with the button
            // already released does not resume panning.
            AssociatedObject.ReleaseMouseCapture();
            _hittingBox = false;
        }
    }
}
