/*
 * Keeps a TextBox's caret at the end of its text and tracks, through the attached IsClick flag on
 * the box, whether the latest press landed on it. IsFocused and IsResetCaret share one change
 * callback that focuses the box or moves the caret, and GotFocus moves the caret as well. Press
 * events from the box, and from the main window when IsMainWin is true, feed the Setsource
 * overloads that write IsClick. OnAttached and Setsource(RoutedEventArgs) unhook every handler
 * first. Unloaded leaves only Loaded hooked, and Loaded calls OnAttached again to rehook the rest.
 */
using System;
using TS.MvvmLight.Interactivity;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 文本框焦点行为：IsFocused 为 true 时获取焦点并把光标定位到文本最后；
    /// 获得焦点时光标总是定位到文本最后。
    /// </summary>
    public class TextBoxFocusBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Attached flag written on the text box itself, default false. It turns true after a press
        /// on the box and false after a press elsewhere in the main window, a text change or a loss
        /// of focus.
        /// </summary>
        public static readonly DependencyProperty IsClickProperty =
                    DependencyProperty.RegisterAttached(DependencyNames.Get(2051033511),
                    typeof(bool), typeof(TextBoxFocusBehavior), new PropertyMetadata(false));

        public static bool GetIsClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsClickProperty);
        }

        public static void SetIsClick(DependencyObject obj, bool value)
        {
            obj.SetValue(IsClickProperty, value);
        }



        /// <summary>
        /// 是否是主窗体
        /// </summary>
        public static readonly DependencyProperty IsMainWinProperty =
                    DependencyProperty.Register(DependencyNames.Get(2051033525),
                                                typeof(bool), typeof(TextBoxFocusBehavior), new PropertyMetadata(true));
        /// <summary>
        /// Read each time handlers are hooked or unhooked. When true, presses anywhere in the
        /// application's main window also reach the Setsource overloads.
        /// </summary>
        public bool IsMainWin
        {
            get
            { return (bool)GetValue(IsMainWinProperty); }
            set
            {
                SetValue(IsMainWinProperty, value);
            }
        }

        /// <summary>
        /// 控制焦点
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
                    DependencyProperty.Register(DependencyNames.Get(2051033903),
                                                typeof(bool), typeof(TextBoxFocusBehavior),
                    new PropertyMetadata(false, IndicatorValue_PropertyChanged));

        /// <summary>
        /// 控制焦点
        /// </summary>
        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            set
            {
                SetValue(IsFocusedProperty, value);
            }
        }

        /// <summary>
        /// 重置光标
        /// </summary>
        public static readonly DependencyProperty IsResetCaretProperty =
                    DependencyProperty.Register(DependencyNames.Get(2051033477),
                                                typeof(bool), typeof(TextBoxFocusBehavior),
                    new PropertyMetadata(false, IndicatorValue_PropertyChanged));

        /// <summary>
        /// 重置光标
        /// </summary>
        public bool IsResetCaret
        {
            get { return (bool)GetValue(IsResetCaretProperty); }
            set
            {
                SetValue(IsResetCaretProperty, value);
            }

        }

        /// <summary>
        /// Shared change callback for IsFocused and IsResetCaret. WPF calls it only when the value
        /// actually changes, and it returns early before the behavior is attached. For that reason
        /// Loaded re-applies IsFocused through Trytofocus.
        /// </summary>
        private static void IndicatorValue_PropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            TextBoxFocusBehavior _behavior = s as TextBoxFocusBehavior;
            if (_behavior == null)
                return;

            if (_behavior.AssociatedObject == null)
                return;


            try
            {
                //如果是设置光标焦点
                if (e.Property == IsFocusedProperty)
                {
                    // Only a change to true focuses the box; setting false leaves focus where it
                    // is. Afterwards the caret goes to the text length, for example 5 for the text
                    // "hello".
                    if (e.NewValue is bool && (bool)e.NewValue)
                    {
                        _behavior.AssociatedObject.Focus();            //获取焦点
                        _behavior.AssociatedObject.CaretIndex = _behavior.AssociatedObject.Text.Length;
                                                        //光标定位到文本框最后
                    }
                }

                // Any change of IsResetCaret, whether to true or to false, moves the caret. A view
                // model can therefore toggle it each time it wants the caret reset.
                if (e.Property == IsResetCaretProperty)
                {

                    _behavior.AssociatedObject.CaretIndex = _behavior.AssociatedObject.Text.Length;
                                                          //光标定位到文本框最后
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Also runs from the Loaded handler, so it can run many times over the box's life.
        /// </summary>
        protected override void OnAttached()
        {
            // Unhooks everything first so no handler is added twice. The null args keep Setsource
            // from re-adding Loaded, which is added just below.
            Setsource(null, (RoutedEventArgs)null);
            try
            {
                base.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);
                // Method group conversion picks the Setsource overload whose argument type matches
                // each event: RoutedEventArgs for Unloaded, and TextChangedEventArgs,
                // MouseButtonEventArgs or TouchEventArgs for the others.
                base.AssociatedObject.Unloaded += Setsource;
                base.AssociatedObject.GotFocus += AssociatedObject_GotFocus;
                base.AssociatedObject.LostFocus += AssociatedObject_LostFocus;
                base.AssociatedObject.TextChanged += Setsource;
                base.AssociatedObject.PreviewMouseDown += Setsource;
                base.AssociatedObject.PreviewTouchDown += Setsource;
                // Preview events tunnel from the window down to the box. So when the box sits in
                // the main window, a press on it first runs the window handler, which clears
                // IsClick, and then the box's own handler, which sets it again.
                if (IsMainWin)
                {
                    var mainWindow = Application.Current.MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.PreviewMouseDown += Setsource;
                        mainWindow.PreviewTouchDown += Setsource;
                    }
                }
            }
            catch (Exception)
            { }
        }

        protected override void OnDetaching()
        {
            // Passing null args unhooks everything and leaves Loaded unhooked as well.
            Setsource(null, (RoutedEventArgs)null);
        }

        /// <summary>
        /// Runs on attach, detach and the text box's Unloaded event, so after Unloaded only Loaded
        /// stays hooked and IsClick stops updating until the text box loads again.
        /// </summary>
        private void Setsource(object s, RoutedEventArgs e)
        {
            try
            {
                //移除事件绑定
                base.AssociatedObject.Loaded -= AssociatedObject_Loaded;
                base.AssociatedObject.Unloaded -= Setsource;
                base.AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
                base.AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
                base.AssociatedObject.TextChanged -= Setsource;
                base.AssociatedObject.PreviewMouseDown -= Setsource;
                base.AssociatedObject.PreviewTouchDown -= Setsource;
                if (IsMainWin)
                {
                    var mainWindow = Application.Current.MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.PreviewMouseDown -= Setsource;
                        mainWindow.PreviewTouchDown -= Setsource;
                    }
                }
                if (e != null)
                    base.AssociatedObject.Loaded += AssociatedObject_Loaded;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The sender decides the result: the text box's own handler sets IsClick and the main
        /// window's handler clears it. _isClick mirrors the attached value so it is written only on
        /// a change.
        /// </summary>
        private void Setsource(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (s == AssociatedObject)
            {
                if (!_isClick)
                {
                    _isClick = true;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
            else
            {
                if (_isClick)
                {
                    _isClick = false;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
        }

        /// <summary>
        /// Same rule as the mouse overload, applied to touch presses.
        /// </summary>
        private void Setsource(object s, System.Windows.Input.TouchEventArgs e)
        {
            if (s == AssociatedObject)
            {
                if (!_isClick)
                {
                    _isClick = true;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
            else
            {
                if (_isClick)
                {
                    _isClick = false;
                    SetIsClick(AssociatedObject, _isClick);
                }
            }
        }

        /// <summary>
        /// Typing, or any other change of the text, clears IsClick.
        /// </summary>
        private void Setsource(object s, TextChangedEventArgs e)
        {
            if (_isClick)
            {
                _isClick = false;
                SetIsClick(AssociatedObject, _isClick);
            }
        }
        private bool _isClick;
        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                //光标总是定位到文本框最后
                base.AssociatedObject.CaretIndex = base.AssociatedObject.Text.Length;
            }
            catch (Exception)
            {
                { return; }
            }
        }

        /// <summary>
        /// Writes false even when _isClick is already false, unlike the press handlers.
        /// </summary>
        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            _isClick = false;
            SetIsClick(AssociatedObject, _isClick);
        }

        private bool _isUnload;
        /// <summary>
        /// Rehooks the handlers that Unloaded removed, then focuses the box if IsFocused is already
        /// true. This covers a value set before attach or while the box was unloaded, when the
        /// change callback did nothing.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            OnAttached();
            _isUnload = true;
            Trytofocus();
        }
        /// <summary>
        /// 设置焦点
        /// </summary>
        private void Trytofocus()
        {
          if (_isUnload)
            if (IsFocused)
            {
                // Only takes focus here; the caret moves to the end through the GotFocus handler
                // that OnAttached hooked.
                base.AssociatedObject.Focus();
            }
        }
    }
}
