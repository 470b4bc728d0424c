/*
 * Makes elements turn selected when the pointer passes over them while a shared selection mode is
 * on. Elements opt in through the attached IsEnableMouseOver property. Its change callback hooks
 * MouseEnter, Loaded and Unloaded and records the element in a static list, so that Clear can
 * later unhook all listed elements at once. One static flag, exposed as HasSelected, is shared by
 * every hooked element: while it is true, entering any hooked element sets that element's attached
 * IsSelected to true. The static constructor registers the attached properties and listens for
 * every mouse or touch press in the main window, passing the pressed element to ClearSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 悬浮名称行为
    /// </summary>
    public static partial class FilterAdornerBehavior
    {
        #region 私有
        /// <summary>
        /// 是否已选择
        /// </summary>
        private static bool isSelected = false;

        /// <summary>
        /// 已激活事件的元素集合
        /// </summary>
        private static readonly List<FrameworkElement> eventList = new List<FrameworkElement>();
        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        static FilterAdornerBehavior()
        {
            // Registration happens in the static constructor, which runs once, before any static
            // member of the class is first used.
            IsEnableMouseOverProperty = DependencyProperty.RegisterAttached("IsEnableMouseOver", typeof(bool), typeof(FilterAdornerBehavior),
                new PropertyMetadata(false,
                    new PropertyChangedCallback(IsEnableMouseOverChanged)));
            IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(FilterAdornerBehavior),
                new PropertyMetadata(false, new PropertyChangedCallback(IsSelectedChanged)));
            ContentProperty = DependencyProperty.RegisterAttached("Content", typeof(ContentControl), typeof(FilterAdornerBehavior),
                new PropertyMetadata(null));
            // ContentProperty and ClearSearchProperty have no change callback, so setting them
            // only stores a value on the element.
            ClearSearchProperty = DependencyProperty.RegisterAttached("ClearSearch", typeof(ICommand), typeof(FilterAdornerBehavior), new PropertyMetadata(null));

            //注册全局鼠标按下,清除对已选中的标签
            try
            {
                // Application.Current.MainWindow must already exist when the class is first used.
                // If it does not, the exception is caught and no press ever reaches ClearSelect
                // for the rest of the process, because a static constructor runs only once.
                Application.Current.MainWindow.PreviewMouseDown -= Window_PreviewMouseDown;
                // Preview events tunnel from the window down to the target, so these handlers see
                // every press in the window before any element beneath can handle it.
                Application.Current.MainWindow.PreviewMouseDown += Window_PreviewMouseDown;
                Application.Current.MainWindow.PreviewTouchDown -= Window_PreviewTouchDown;
                Application.Current.MainWindow.PreviewTouchDown += Window_PreviewTouchDown;
            }
            catch
            {
                //处于设计器模式是不影响
            }
        }

        /// <summary>
        /// 窗体预览鼠标按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // OriginalSource is the innermost element actually hit, not the window, so
                // ClearSelect receives the element under the pointer.
                Object obj = e.OriginalSource;

                ClearSelect(obj);
            }
            catch
            {
                //不需要处理
            }
        }

        /// <summary>
        /// 窗体预览触摸按下事件,兼容Win8
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            try
            {
                // Touch presses take the same path as mouse presses, so taps reach ClearSelect
                // too.
                Object obj = e.OriginalSource;

                ClearSelect(obj);
            }
            catch
            {
                //不需要处理
            }
        }


        #endregion

        #region 公开方法
        /// <summary>
        /// 是否已选择
        /// </summary>
        public static bool HasSelected
        {
            // The flag is static, so there is one value for the whole application rather than one
            // per element.
            get { return isSelected; }
            set
            {
                // Setting the flag does not touch any element's IsSelected; it only changes what
                // the next MouseEnter on a hooked element does.
                isSelected = value;
            }
        }

        /// <summary>
        /// 全部清除
        /// </summary>
        public static void Clear()
        {
            try
            {
                // Only elements still in the list are unhooked. An element that element_Unloaded
                // removed from the list keeps its Loaded handler, and it is hooked and listed
                // again if it loads later.
                foreach (var item in eventList)
                {
                    item.MouseEnter -= new MouseEventHandler(element_MouseEnter);
                    item.Unloaded -= new RoutedEventHandler(element_Unloaded);
                    item.Loaded -= new RoutedEventHandler(element_Loaded);
                }
                // After Clear, the listed elements react to nothing until their IsEnableMouseOver
                // changes again, because the change callback is the only place that adds the
                // Loaded hook.
                eventList.Clear();
            }
            catch
            {
                //处于设计器时不需要做处理
            }
        }
        #endregion

        #region 依赖属性
        /// <summary>
        /// 激活鼠标悬浮事件
        /// </summary>
        public static readonly DependencyProperty IsEnableMouseOverProperty;
        /// <summary>
        /// 获取激活鼠标悬浮事件
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsEnableMouseOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnableMouseOverProperty);
        }

        /// <summary>
        /// 设置激活鼠标悬浮事件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsEnableMouseOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnableMouseOverProperty, value);
        }

        /// <summary>
        /// 是否已选择
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;
        /// <summary>
        /// 获取是否已选择
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }

        /// <summary>
        /// 设置是否已选择
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// 提示框内容
        /// </summary>
        public static readonly DependencyProperty ContentProperty;
        /// <summary>
        /// 获取提示框内容
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ContentControl GetContent(DependencyObject obj)
        {
            return (ContentControl)obj.GetValue(ContentProperty);
        }

        /// <summary>
        /// 设置提示框内容
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetContent(DependencyObject obj, ContentControl value)
        {
            obj.SetValue(ContentProperty, value);
        }

        /// <summary>
        /// 清除搜索条件命令
        /// </summary>
        public static readonly DependencyProperty ClearSearchProperty;
        /// <summary>
        /// 获取清除搜索条件命令
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ICommand GetClearSearch(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClearSearchProperty);
        }

        /// <summary>
        /// 设置清除搜索条件命令
        /// </summary>
        public static void SetClearSearch(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClearSearchProperty, value);
        }
        #endregion

        #region 事件方法
        /// <summary>
        /// 行为发生改变
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void IsEnableMouseOverChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Setting IsEnableMouseOver to true hooks the element; setting it to false unhooks it.
            FrameworkElement element = null;
            //设计时不激活事件
            try
            {
                // In the designer the element is neither listed nor hooked.
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(obj))
                {
                    return;
                }

                element = obj as FrameworkElement;
                if (element == null) return;

                // The Contains check keeps the list free of duplicates when the property changes
                // several times.
                if (!eventList.Contains(element))
                {
                    eventList.Add(element);
                }

                // All three handlers are removed before the new value is checked, so repeated
                // changes never stack handlers and a false value leaves none behind.
                element.MouseEnter -= new MouseEventHandler(element_MouseEnter);
                element.Unloaded -= new RoutedEventHandler(element_Unloaded);
                element.Loaded -= new RoutedEventHandler(element_Loaded);

                if (!(bool)e.NewValue)
                {
                    // Removing here undoes the Add above, so a disabled element is never left in
                    // the list.
                    eventList.Remove(element);
                    return;
                }

                element.MouseEnter += new MouseEventHandler(element_MouseEnter);
                element.Unloaded += new RoutedEventHandler(element_Unloaded);
                // Loaded stays hooked across unloads, so an element that leaves and re-enters the
                // visual tree gets its MouseEnter and Unloaded handlers back.
                element.Loaded += new RoutedEventHandler(element_Loaded);
            }
            catch
            {
                //处于设计器时不需要做处理
            }
        }

        /// <summary>
        /// 元素清除时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void element_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement element = sender as FrameworkElement;
                if (element == null) return;

                // Unhooking on unload lets a removed element be released; if it loads again it
                // is hooked again by element_Loaded.
                element.MouseEnter -= new MouseEventHandler(element_MouseEnter);
                element.Unloaded -= new RoutedEventHandler(element_Unloaded);

                // While the element is unloaded it is off the list, so Clear does not reach it.
                eventList.Remove(element);
            }
            catch
            {
                //处于设计器时不需要做处理
            }
        }

        private static void element_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement element = sender as FrameworkElement;
                // Rechecking the property keeps an element whose IsEnableMouseOver is now false
                // from being hooked again.
                if (element == null || !GetIsEnableMouseOver(element)) return;

                if (!eventList.Contains(element))
                {
                    eventList.Add(element);
                }

                // Remove-then-add keeps one MouseEnter handler and one Unloaded handler, even if
                // Loaded fires several times.
                element.MouseEnter -= new MouseEventHandler(element_MouseEnter);
                element.Unloaded -= new RoutedEventHandler(element_Unloaded);

                element.MouseEnter += new MouseEventHandler(element_MouseEnter);
                element.Unloaded += new RoutedEventHandler(element_Unloaded);
            }
            catch
            {
                //处于设计器时不需要做处理
            }
        }

        /// <summary>
        /// 鼠标进入时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void element_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // While selection mode is off, entering an element does nothing.
                if (HasSelected)
                {
                    var obj = sender as DependencyObject;
                    // IsSelectedChanged runs only if the value was false before, and nothing here
                    // sets it back to false when the pointer leaves.
                    SetIsSelected(obj, true);
                }
            }
            catch
            {
                //处于设计器时不需要做处理
            }
        }
        #endregion
    }
}
