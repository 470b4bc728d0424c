/*
 * Plays a Storyboard on the element the behavior is attached to. On Loaded, the storyboard is
 * targeted at the element and begun if EnableAnmaition is true and the element is Visible. After
 * that, changes to EnableAnmaition and to the element's IsVisible both go through
 * OnEnableAnimationPropertyChanged, which starts a stopped storyboard or stops it. Unloaded stops
 * the storyboard and clears the property.
 */
using System;
using System.Windows;
using TS.MvvmLight.Interactivity;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace ValbeRia.Behaviors
{
    public class AnimationAutoBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Set by Loaded and cleared by Unloaded. Changes arriving while it is false are ignored,
        /// so a value set before loading takes effect only through the check in Loaded.
        /// </summary>
        private bool isLoaded = false;
        public static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051032634), typeof(Storyboard), typeof(AnimationAutoBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty EnableAnmaitionProperty =
            DependencyProperty.Register(DependencyNames.dpy(2051032597), typeof(Boolean), typeof(AnimationAutoBehavior),
                        new PropertyMetadata(false, StatusPropertyCallback));

        public Storyboard Storyboard
        {
            get { return (Storyboard)GetValue(StoryboardProperty); }
            set { SetValue(StoryboardProperty, value); }
        }

        public bool EnableAnmaition
        {
            get { return (bool)GetValue(EnableAnmaitionProperty); }
            set { SetValue(EnableAnmaitionProperty, value); }
        }

        /// <summary>
        /// 绑定相关事件
        /// </summary>
        protected override void OnAttached()
        {
            this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            this.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
            // Visibility changes share the property handler, so NewValue there is the element's
            // new IsVisible value, not the EnableAnmaition value.
            this.AssociatedObject.IsVisibleChanged += OnEnableAnimationPropertyChanged;
        }

        /// <summary>
        /// 移除相关事件
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
            this.AssociatedObject.IsVisibleChanged -= OnEnableAnimationPropertyChanged;
        }

        /// <summary>
        /// 元素被呈装入visual 的逻辑树，就开始动画
        /// </summary>
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded = true;
                // 关联动画到元素
                if (this.Storyboard != null)
                    Storyboard.SetTarget(Storyboard, AssociatedObject); 

                //如果自动播放
                if (this.EnableAnmaition && AssociatedObject.Visibility == Visibility.Visible)
                    Storyboard?.Begin();
            }
            catch
            {
            }
        }


        /// <summary>
        /// 绑定属性状态回调，关联到元素，就开始动画
        /// </summary>
        private static void StatusPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            //如果是在设计器模式就退出
            if (DesignerProperties.GetIsInDesignMode(dependencyObject))
                return;

            var behavior = dependencyObject as AnimationAutoBehavior;

            if (behavior == null)
                return;

            //属性变动状态回调
            behavior.OnEnableAnimationPropertyChanged(null, e);
        }

        /// <summary>
        /// A true NewValue starts the storyboard only if EnableAnmaition is set and the storyboard
        /// is Stopped, so a running or paused one is not restarted. A false value always stops it.
        /// </summary>
        private void OnEnableAnimationPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before Loaded, for example when the property is first set from XAML, nothing happens
            // here.
            if (!isLoaded)
                return;
            try
            {
                //如果是true就开始动画
                if ((bool)e.NewValue)
                {
                    // 检查是否可以开始动画， 可以的话，就开始
                    if (this.EnableAnmaition)
                    {
                        if (this.Storyboard != null &&
                            (this.Storyboard.GetCurrentState() == ClockState.Stopped))
                        {
                            this.Storyboard?.Begin();
                        }
                    }
                    else
                    {
                        this.Storyboard?.Stop();
                    }
                }
                else
                {
                    Storyboard?.Stop();
                }
            }
            catch
            {
            }
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded = false;
                this.Storyboard?.Stop();
                // With the property cleared, a later Loaded has nothing to play unless a
                // storyboard is assigned again.
                this.Storyboard = null;
            }
            catch
            {
            }
        }
    }
}
