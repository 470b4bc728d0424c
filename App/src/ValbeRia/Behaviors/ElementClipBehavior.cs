/*
 * Cuts a rounded-corner hole out of a WPF element by setting its Clip to the element's full bounds
 * minus a rectangle with 8-pixel corner radii, so nothing inside that rectangle is drawn. The
 * rectangle comes from the attached ClipRect property. The two attached alignment properties
 * decide whether it is first resized or moved against the element's edges. Setting ClipRect hooks
 * the element's Loaded event and tries to apply the clip at once, and element_Loaded computes the
 * geometry from the element's current ActualWidth and ActualHeight. Changing an alignment property
 * alone does not recompute the clip, so set the alignments before ClipRect or before the element
 * loads.
 */
using System.Windows;
using System.Windows.Media;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 元素剪切行为
    /// </summary>
    public class ElementClipBehavior
    {
        #region 依赖属性

        /// <summary>
        /// 激活剪切依赖属性
        /// </summary>
        public static readonly DependencyProperty ClipRectProperty =
            DependencyProperty.RegisterAttached("ClipRect", typeof(Rect), typeof(ElementClipBehavior),
                new PropertyMetadata(new Rect(),(obj, e) =>
                {
                   //设计时不展现剪切
                   if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(obj))
                   {
                       // Returning here also skips hooking Loaded, so no clip is ever applied in
                       // the designer.
                       return;
                   }

                   var element = obj as FrameworkElement;
                   if (element == null) return;
                   // Removing before adding keeps exactly one Loaded handler per element, even
                   // when ClipRect is set many times.
                   element.Loaded -= element_Loaded;
                   element.Loaded += element_Loaded;
                   // Applies the clip now if the element is already laid out; if it has no width
                   // yet, element_Loaded returns early and the Loaded handler applies the clip
                   // later.
                   element_Loaded(element, null);
               }));

        /// <summary>
        /// 获取激活剪切值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Rect GetClipRect(DependencyObject obj)
        {
            return (Rect)obj.GetValue(ClipRectProperty);
        }

        /// <summary>
        /// 设置激活剪切值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetClipRect(DependencyObject obj, Rect value)
        {
            obj.SetValue(ClipRectProperty, value);
        }

        /// <summary>
        /// Horizontal对齐依赖属性
        /// </summary>
        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("HorizontalAlignment", typeof(HorizontalAlignment), typeof(ElementClipBehavior),
                new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// 获取Horizontal对齐值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static HorizontalAlignment GetHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(HorizontalAlignmentProperty);
        }

        /// <summary>
        /// 设置Horizontal对齐值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(HorizontalAlignmentProperty, value);
        }

        /// <summary>
        /// Vertical对齐依赖属性
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.RegisterAttached("VerticalAlignment", typeof(VerticalAlignment), typeof(ElementClipBehavior),
                new PropertyMetadata(VerticalAlignment.Top));

        /// <summary>
        /// 获取Vertical对齐值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static VerticalAlignment GetVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(VerticalAlignmentProperty);
        }

        /// <summary>
        /// 设置Vertical对齐值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(VerticalAlignmentProperty, value);
        }
        #endregion 依赖属性

        #region 私有方法
        /// <summary>
        /// 元素加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement ui = sender as FrameworkElement;
            // An ActualWidth of zero means the element has not been measured yet, so a clip is not
            // computed from it; the Loaded hook retries later.
            if (ui == null || ui.ActualWidth <= 0)
            {
                return;
            }

            // Any exception from building the geometry or from the Rect setters is swallowed, and
            // the element keeps its previous Clip.
            try
            {
                //Stretch对齐方式则重新计算矩形长度
                if (GetHorizontalAlignment(ui) == HorizontalAlignment.Stretch)
                {
                    // Rect is a value type, so this is a copy; the edits below never change the
                    // stored ClipRect, and each recompute starts from the value the caller set.
                    var rect = GetClipRect(ui);
                    // The hole spans the width minus an 8-pixel margin and keeps the given X, Y
                    // and height; for an ActualWidth of 200 the width becomes 192.
                    var originX = ui.ActualWidth - 8;
                    // Clamping keeps Width non-negative, because the Rect setter rejects negative
                    // widths; an element narrower than 8 gets a zero-width hole.
                    if (originX < 0)
                    {
                        originX = 0;
                    }

                    rect.Width = originX;
                    ui.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, ui.ActualWidth, ui.ActualHeight)),
                                        new RectangleGeometry(rect, 8, 8));
                }
                else if (GetHorizontalAlignment(ui) == HorizontalAlignment.Right)
                {
                    // Horizontal alignment is tested first, so Right wins over any vertical
                    // setting, and the Bottom branch is only reached for Left or Center.
                    var rect = GetClipRect(ui);
                    // Pins the hole's right edge 8 pixels inside the element; for an ActualWidth
                    // of 200 and a rect width of 50, X becomes 142.
                    double x = ui.ActualWidth - rect.Width - 8;
                    if (x < 0)
                    {
                        x = 0;
                    }

                    rect.X = x;
                    ui.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, ui.ActualWidth, ui.ActualHeight)),
                                        new RectangleGeometry(rect, 8, 8));
                }
                else if (GetVerticalAlignment(ui) == VerticalAlignment.Bottom)
                {
                    var rect = GetClipRect(ui);
                    // Moves the hole down so its bottom meets the element's bottom; for an
                    // ActualHeight of 100 and a rect height of 30, Y becomes 70, and it becomes 0
                    // if the rect is taller than the element.
                    double y = ui.ActualHeight - rect.Height;
                    rect.Y = y < 0 ? 0 : y;
                    // Widens the hole from its X to the element's right edge; for an ActualWidth
                    // of 200 and an X of 20, the width becomes 180.
                    double width = ui.ActualWidth - rect.X;
                    rect.Width = width < 0 ? 0 : width;

                    ui.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, ui.ActualWidth, ui.ActualHeight)),
                                        new RectangleGeometry(rect, 8, 8));
                }
                else
                {
                    // Left or Center combined with a Top, Center or Stretch vertical alignment
                    // uses ClipRect exactly as stored.
                    var rect = GetClipRect(ui);
                    ui.Clip = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, ui.ActualWidth, ui.ActualHeight)),
                                        new RectangleGeometry(rect, 8, 8));
                }
            }
            catch
            {
                //不需要做处理
            }
        }
        #endregion
    }
}
