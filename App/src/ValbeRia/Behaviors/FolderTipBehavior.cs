/*
 * Shows a tip adorner over a target element while the pointer is over a trigger element. Setting
 * the attached IsDisplayTip on the trigger hooks the trigger's MouseEnter and MouseLeave, and the
 * trigger's attached Source names the target, which must be a FrameworkElement. On enter, a
 * ContentAdorner2 wrapping a new ContentControl is added to the target's adorner layer. The
 * ContentControl takes its style and tooltip from the target's own TipContentStyle and
 * ToolTipText, not from the trigger's. On leave the adorner is removed again, unless the pointer
 * is over the adorner itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 文件夹提示行为
    /// </summary>
    public static class FolderTipBehavior
    {
        #region 依赖属性
        /// <summary>
        /// 提示框样式
        /// </summary>
        public static readonly DependencyProperty TipContentStyleProperty =
            DependencyProperty.RegisterAttached("TipContentStyle", typeof(Style), typeof(FolderTipBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// 获取提示框样式
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Style GetTipContentStyle(DependencyObject obj)
        {
            return (Style)obj.GetValue(TipContentStyleProperty);
        }

        /// <summary>
        /// 设置提示框样式
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetTipContentStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(TipContentStyleProperty, value);
        }

        /// <summary>
        /// 提示框显示内容
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.RegisterAttached("ToolTipText", typeof(object), typeof(FolderTipBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// 获取提示框显示内容
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object GetToolTipText(DependencyObject obj)
        {
            return obj.GetValue(ToolTipTextProperty);
        }

        /// <summary>
        /// 设置提示框显示内容
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetToolTipText(DependencyObject obj, object value)
        {
            obj.SetValue(ToolTipTextProperty, value);
        }

        /// <summary>
        /// 提示框显示配置来源
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(object), typeof(FolderTipBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// 获取提示框显示配置来源
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static object GetSource(DependencyObject obj)
        {
            return obj.GetValue(SourceProperty);
        }

        /// <summary>
        /// 设置提示框显示配置来源
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetSource(DependencyObject obj, object value)
        {
            obj.SetValue(SourceProperty, value);
        }

        /// <summary>
        /// 提示框显示或关闭
        /// </summary>
        public static readonly DependencyProperty IsDisplayTipProperty =
            DependencyProperty.RegisterAttached("IsDisplayTip", typeof(bool), typeof(FolderTipBehavior),
                new PropertyMetadata(false, (obj, e) =>
                {
                    FrameworkElement element = null;
                    try
                    {
                        //设计时暂时不激活事件
                        if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(obj))
                        {
                            // Nothing is hooked in the designer, so no tip ever shows there.
                            return;
                        }

                        element = obj as FrameworkElement;
                        if (element == null) return;

                        // Remove-then-add keeps one pair of handlers per element. Setting the
                        // value to false only removes them and closes a tip shown now.
                        element.MouseEnter -= new MouseEventHandler(element_MouseEnter);
                        element.MouseLeave -= new MouseEventHandler(element_MouseLeave);

                        // The leave handler ignores its event argument, so passing null works,
                        // and, as on a real leave, a tip under the pointer stays.
                        if (!(bool)e.NewValue) { element_MouseLeave(element, null); return; }

                        element.MouseEnter += new MouseEventHandler(element_MouseEnter);
                        element.MouseLeave += new MouseEventHandler(element_MouseLeave);
                    }
                    catch
                    {
                        //不需要处理
                    }
                }));

        /// <summary>
        /// 获取提示框显示或关闭
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsDisplayTip(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDisplayTipProperty);
        }

        /// <summary>
        /// 设置提示框显示或关闭
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsDisplayTip(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDisplayTipProperty, value);
        }
        #endregion

        #region 事件方法
        /// <summary>
        /// 元素进入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void element_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement element = null;
            try
            {
                // Source is read from the trigger, while the style and text are read from the
                // target. If Source is unset or is not a FrameworkElement, nothing is shown.
                FrameworkElement source = GetSource(sender as FrameworkElement) as FrameworkElement;
                element = source;

                if (element == null) return;

                //获取提示框层
                AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(element as Visual);
                // GetAdornerLayer returns null when no adorner decorator sits above the target,
                // for example before the target is in a window's visual tree; no tip can be shown
                // then.
                if (myAdornerLayer == null)
                {
                    return;
                }

                // GetAdorners returns null when the target has no adorners at all, so it is
                // checked before filtering.
                var adorners = myAdornerLayer.GetAdorners(element);
                var adorner = adorners == null ? null : adorners.Where(l => l is ContentAdorner2).FirstOrDefault();
                // Each target gets only one tip: entering again while a tip is shown, or entering
                // a second trigger with the same Source, adds nothing.
                if (adorner == null)
                {
                    // A new ContentControl is built for each display, so it reflects the target's
                    // values at this moment; later changes do not reach a tip already shown.
                    myAdornerLayer.Add(new ContentAdorner2(element, new ContentControl()
                    {
                        Style = GetTipContentStyle(element),
                        ToolTip = GetToolTipText(element)
                    }));
                }
            }
            catch
            {
                //不需要处理
            }
        }
        /// <summary>
        ///  元素离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void element_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement element = null;
            try
            {
                // This looks up the same target that the enter handler used, so removal finds the
                // adorner that was added there.
                FrameworkElement source = GetSource(sender as FrameworkElement) as FrameworkElement;
                element = source;
                if (element == null) return;

                //获取提示框层
                AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(element as Visual);
                if (myAdornerLayer == null)
                {
                    return;
                }

                var adorners = myAdornerLayer.GetAdorners(element);
                var adorner = adorners == null ? null : adorners.Where(l => l is ContentAdorner2).FirstOrDefault();
                // Removal is skipped while the pointer is over the adorner, so the user can move
                // from the trigger onto the tip without it closing.
                if (adorner != null && !adorner.IsMouseOver)
                {
                    // Once the adorner is removed, the next enter builds a new one.
                    myAdornerLayer.Remove(adorner);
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
