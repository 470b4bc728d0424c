/*
 * Slides between two child elements of a panel by running one shared storyboard that moves the
 * outgoing element out and the incoming one in along X or Y, crossfades their opacity and
 * collapses the outgoing one at the end. The storyboard and its seven animations are built once,
 * when the panel first loads. Each transition then works out the translate distances from the
 * numeric Uids and the size of the old item, retargets the animations and restarts the storyboard.
 * A transition starts either from a left mouse-up inside the panel, when click handling was
 * enabled at attach time, or from any change of TwoItemSwap. Afterwards OldItem holds the element
 * now shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TS.MvvmLight.Interactivity;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 滑動行爲
    /// </summary>
    public class SlideBehavior : Behavior<Panel>
    {
        /// <summary>
        /// Shared by every transition: created once in Initialize, then stopped, retargeted and
        /// restarted by each Animation call.
        /// </summary>
        private Storyboard _storyboard;
        /// <summary>
        /// Translate key frames whose times are fixed in Initialize and whose values are rewritten
        /// by Animation for each transition, based on direction and distance.
        /// </summary>
        private DoubleAnimationUsingKeyFrames _oldTranslateAnimation;
        private DoubleAnimationUsingKeyFrames _newTranslateAnimation;
        /// <summary>
        /// Crossfade animations with fixed values that are only retargeted per transition.
        /// </summary>
        private DoubleAnimationUsingKeyFrames _oldOpacityAnimation;
        private DoubleAnimationUsingKeyFrames _newOpacityAnimation;
        /// <summary>
        /// Visibility animations on the old item: one keeps it visible during the slide, the other
        /// collapses it once the slide has ended.
        /// </summary>
        private ObjectAnimationUsingKeyFrames _oldShowAnimation;
        private ObjectAnimationUsingKeyFrames _oldHideAnimation;
        private ObjectAnimationUsingKeyFrames _newShowAnimation;

        #region DependencyProperty
        /// <summary>
        /// 用戶點擊的Item
        /// </summary>
        public static readonly DependencyProperty ClickItemProperty = DependencyProperty.Register(nameof(ClickItem), typeof(FrameworkElement), typeof(SlideBehavior), new PropertyMetadata(null));
        /// <summary>
        /// UI(ItemsControl.Items[Uid])將要被替換
        /// </summary>
        public static readonly DependencyProperty OldItemProperty = DependencyProperty.Register(nameof(OldItem), typeof(FrameworkElement), typeof(SlideBehavior), new PropertyMetadata(null));
        /// <summary>
        /// UI(ItemsControl.Items[Uid])將要顯示
        /// </summary>
        public static readonly DependencyProperty NewItemProperty = DependencyProperty.Register(nameof(NewItem), typeof(FrameworkElement), typeof(SlideBehavior), new PropertyMetadata(null));
        /// <summary>
        /// 方向
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(SlideBehavior), new PropertyMetadata(Orientation.Horizontal));
        /// <summary>
        /// Items 僅存在 2 個項，只對2項進行swap
        /// </summary>
        public static readonly DependencyProperty TwoItemSwapProperty = DependencyProperty.Register(nameof(TwoItemSwap), typeof(bool), typeof(SlideBehavior), new PropertyMetadata(false, OnTwoItemSwapChanged));
        /// <summary>
        /// 啓用點擊
        /// </summary>
        public static readonly DependencyProperty EnableClickProperty = DependencyProperty.Register(nameof(EnableClick), typeof(bool), typeof(SlideBehavior), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// 用戶點擊的Item
        /// </summary>
        public FrameworkElement ClickItem
        {
            get => (FrameworkElement)GetValue(ClickItemProperty);
            set => SetValue(ClickItemProperty, value);
        }

        /// <summary>
        /// UI(ItemsControl.Items[Uid])將要被替換
        /// </summary>
        public FrameworkElement OldItem
        {
            get => (FrameworkElement)GetValue(OldItemProperty);
            set => SetValue(OldItemProperty, value);
        }

        /// <summary>
        /// UI(ItemsControl.Items[Uid])將要顯示
        /// </summary>
        public FrameworkElement NewItem
        {
            get => (FrameworkElement)GetValue(NewItemProperty);
            set => SetValue(NewItemProperty, value);
        }
        /// <summary>
        /// 方向
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
        /// <summary>
        /// Items 僅存在 2 個項，只對2項進行swap
        /// </summary>
        public bool TwoItemSwap
        {
            get => (bool)GetValue(TwoItemSwapProperty);
            set => SetValue(TwoItemSwapProperty, value);
        }

        /// <summary>
        /// 啓用點擊
        /// </summary>
        public bool EnableClick
        {
            get => (bool)GetValue(EnableClickProperty);
            set => SetValue(EnableClickProperty, value);
        }

        /// <summary>
        /// EnableClick is read only here, so setting it after the behavior is attached does not add
        /// or remove the click handler.
        /// </summary>
        protected override void OnAttached()
        {
            base.AssociatedObject.Loaded += OnLoaded;
            if (EnableClick)
            {
                base.AssociatedObject.PreviewMouseUp += OnPreviewMouseUp;
            }
        }

        protected override void OnDetaching()
        {
            base.AssociatedObject.Loaded -= OnLoaded;
            if (EnableClick)
            {
                base.AssociatedObject.PreviewMouseUp -= OnPreviewMouseUp;
            }
        }

        /// <summary>
        /// Builds the animations on the first load and then unsubscribes, so loading the panel
        /// again does not rebuild them. Any exception from Initialize is swallowed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Initialize();
            }
            catch
            {
            }
            base.AssociatedObject.Loaded -= OnLoaded;
        }

        private void Initialize()
        {
            if (_storyboard == null)
            {
                // With FillBehavior.HoldEnd, every animated property keeps its final key frame
                // value once the storyboard ends. Translate, opacity and visibility are held
                // until the storyboard is stopped.
                _storyboard = new Storyboard
                {
                    FillBehavior = FillBehavior.HoldEnd
                };
            }

            // Length in seconds of the slide and of the show animations. It is also the time at
            // which the old item is collapsed.
            double duration = 0.4;

            #region Old item translate animation
            // The key frame values stay at their default of 0 here; Animation fills them in by
            // index, so the count and order of these five frames must match that code. With no
            // KeySpline the segments are linear, and each covers a quarter of the distance over
            // 0.05, 0.05, 0.1 and 0.2 seconds, so the slide slows toward its end.
            _oldTranslateAnimation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = new Duration(TimeSpan.FromSeconds(duration))
            };
            _oldTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))
            });
            _oldTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05))
            });
            _oldTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1))
            });
            _oldTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))
            });
            _oldTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.4))
            });
            _storyboard.Children.Add(_oldTranslateAnimation);
            #endregion

            #region New item translate animation
            // Same times as the old item's frames, so both elements move in step; Animation sets
            // the values so that the new item ends at 0.
            _newTranslateAnimation = new DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = new Duration(TimeSpan.FromSeconds(duration))
            };
            _newTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))
            });
            _newTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.05))
            });
            _newTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1))
            });
            _newTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))
            });
            _newTranslateAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.4))
            });
            _storyboard.Children.Add(_newTranslateAnimation);
            #endregion

            #region Old item opacity animation
            // No Duration is set, so the animation lasts until its last key frame at 0.3 seconds.
            // The held end value keeps the old item at half opacity until the storyboard is
            // stopped.
            _oldOpacityAnimation = new DoubleAnimationUsingKeyFrames();
            _oldOpacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 1.0
            });
            _oldOpacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3)),
                Value = 0.5
            });
            _storyboard.Children.Add(_oldOpacityAnimation);
            #endregion

            #region New item opacity animation
            // Mirrors the old item's fade, taking the incoming item from 0.5 to full opacity over
            // the same 0.3 seconds.
            _newOpacityAnimation = new DoubleAnimationUsingKeyFrames();
            _newOpacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                Value = 0.5
            });
            _newOpacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3)),
                Value = 1.0
            });
            _storyboard.Children.Add(_newOpacityAnimation);
            #endregion

            #region Old item show animation
            // Forces the outgoing item visible from the first moment, so it can be seen while
            // sliding out even if it was collapsed before.
            _oldShowAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = new Duration(TimeSpan.FromSeconds(duration))
            };
            _oldShowAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                Value = Visibility.Visible
            });
            _storyboard.Children.Add(_oldShowAnimation);
            #endregion

            #region Old item hide animation
            // Starts only when the 0.4 second slide has ended and sets Collapsed at once. Because
            // of HoldEnd, the old item stays collapsed until the storyboard is stopped.
            _oldHideAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromSeconds(duration),
                Duration = new Duration(TimeSpan.FromSeconds(0))
            };
            _oldHideAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                Value = Visibility.Collapsed
            });
            _storyboard.Children.Add(_oldHideAnimation);
            #endregion

            #region New item show animation
            // Makes the incoming item visible for the whole slide, even if it was collapsed
            // before.
            _newShowAnimation = new ObjectAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(0),
                Duration = new Duration(TimeSpan.FromSeconds(duration))
            };
            _newShowAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                Value = Visibility.Visible
            });
            _storyboard.Children.Add(_newShowAnimation);
            #endregion
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }
                // The element that raised the event provides the Uid to look for. It may be a
                // different element from the one that is then shown.
                var item = e.Source as FrameworkElement;
                // OldItem must already be set, normally by a binding, because the sibling search
                // runs through its parent.
                if (item == null || item.Uid == null || OldItem == null)
                {
                    return;
                }
                // Looks among OldItem's siblings in its parent panel for the first
                // FrameworkElement whose Uid equals the clicked element's Uid. The
                // null-conditional chain gives null when the parent is not a Panel.
                var old = (OldItem.Parent as Panel)?.Children?.OfType<UIElement>()?.FirstOrDefault(c => c is FrameworkElement fe && fe.Uid == item.Uid) as FrameworkElement;
                // A click that resolves to the item already shown does nothing.
                if (old == null || OldItem == old)
                {
                    return;
                }
                // NewItem must be set before Animation reads it. Afterwards OldItem moves to the
                // shown element, so the next click slides away from it.
                NewItem = old;
                Animation();
                OldItem = NewItem;
                ClickItem = item;
            }
            catch
            {
            }
        }

        private void Animation()
        {
            // The running storyboard is stopped before its animations are retargeted. This way, a
            // transition that is still playing ends before the next one starts. Stop drops the
            // held values, so the last transition's end visibility is kept as the items' own first.
            (Storyboard.GetTarget(_oldHideAnimation) as UIElement)?.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            (Storyboard.GetTarget(_newShowAnimation) as UIElement)?.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
            _storyboard.Stop();

            // The storyboard has already been stopped, so returning here leaves both items at
            // their own values with nothing animated.
            if (OldItem == null || NewItem == null || OldItem.Uid == null || NewItem.Uid == null)
            {
                return;
            }

            // A Uid that is not an integer leaves its parsed index at 0, so it is treated as index
            // 0.
            int.TryParse(OldItem.Uid, out int olduid);
            int.TryParse(NewItem.Uid, out int newuid);

            // Equal indices give no direction to slide in, and would also make the division below
            // divide by zero.
            if (Math.Abs(newuid - olduid) == 0)
            {
                return;
            }

            // The targeted elements need a RenderTransform of the transform type named in this
            // path, or the animation cannot resolve its target.
            string path = Orientation == Orientation.Vertical ? "(FrameworkElement.RenderTransform).(CompositeTransform.TranslateY)" : "(FrameworkElement.RenderTransform).(CompositeTransform.TranslateX)";

            double width, height;
            width = OldItem.ActualWidth;
            height = OldItem.ActualHeight;
            // An item that has not been measured, for example because it is collapsed, reports a
            // size of 0, so the parent's size is used as the slide distance instead.
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
            {
                width = (OldItem.Parent as FrameworkElement).ActualWidth;
                height = (OldItem.Parent as FrameworkElement).ActualHeight;
            }

            if (!(width > 0 && height > 0))
            {
                return;
            }

            // The integer division yields only the sign, +1 or -1. For example, with olduid 1,
            // newuid 3 and a width of 400: 2 / 2 = 1, so value = 400 and step = 100. The new item
            // moves 400, 300, 200, 100, 0 and the old item 0, -100, -200, -300, -400, so the new
            // one enters from the right while the old one leaves to the left. A lower new index
            // reverses both.
            double value = (newuid - olduid) / Math.Abs(newuid - olduid) * (Orientation == Orientation.Horizontal ? width : height);
            double step = value / 4;
            _newTranslateAnimation.KeyFrames[0].Value = value;
            _newTranslateAnimation.KeyFrames[1].Value = value - step;
            _newTranslateAnimation.KeyFrames[2].Value = value - 2 * step;
            _newTranslateAnimation.KeyFrames[3].Value = value - 3 * step;
            _newTranslateAnimation.KeyFrames[4].Value = 0;
            _oldTranslateAnimation.KeyFrames[0].Value = 0;
            _oldTranslateAnimation.KeyFrames[1].Value = -(value - 3 * step);
            _oldTranslateAnimation.KeyFrames[2].Value = -(value - 2 * step);
            _oldTranslateAnimation.KeyFrames[3].Value = -(value - step);
            _oldTranslateAnimation.KeyFrames[4].Value = -(value);

            // Targets are reassigned on every run because OldItem and NewItem change between
            // transitions. The Storyboard.GetTarget calls at the top of the next Animation depend
            // on these assignments.
            Storyboard.SetTarget(_oldShowAnimation, OldItem);
            Storyboard.SetTargetProperty(_oldShowAnimation, new PropertyPath("(UIElement.Visibility)"));

            Storyboard.SetTarget(_oldHideAnimation, OldItem);
            Storyboard.SetTargetProperty(_oldHideAnimation, new PropertyPath("(UIElement.Visibility)"));

            Storyboard.SetTarget(_oldOpacityAnimation, OldItem);
            Storyboard.SetTargetProperty(_oldOpacityAnimation, new PropertyPath("(UIElement.Opacity)"));

            Storyboard.SetTarget(_newOpacityAnimation, NewItem);
            Storyboard.SetTargetProperty(_newOpacityAnimation, new PropertyPath("(UIElement.Opacity)"));

            Storyboard.SetTarget(_oldTranslateAnimation, OldItem);
            Storyboard.SetTargetProperty(_oldTranslateAnimation, new PropertyPath(path));

            Storyboard.SetTarget(_newShowAnimation, NewItem);
            Storyboard.SetTargetProperty(_newShowAnimation, new PropertyPath("(UIElement.Visibility)"));

            Storyboard.SetTarget(_newTranslateAnimation, NewItem);
            Storyboard.SetTargetProperty(_newTranslateAnimation, new PropertyPath(path));

            // Restarts all seven animations from time 0 on the new targets.
            _storyboard.Begin();
        }

        /// <summary>
        /// Runs on every change of TwoItemSwap, from false to true and back alike. The new value
        /// itself is never read, and failures are swallowed.
        /// </summary>
        private static void OnTwoItemSwapChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                (sender as SlideBehavior).TwoItemSwap4();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Slides from OldItem to NewItem, then swaps the two, so the next toggle slides back. For
        /// example, with Uids 0 and 1, the first toggle brings in item 1 from the right, and the
        /// second brings back item 0 from the left.
        /// </summary>
        private void TwoItemSwap4()
        {
            if (OldItem == null || NewItem == null)
            {
                return;
            }
            Animation();
            var tmp = OldItem;
            OldItem = NewItem;
            NewItem = tmp;
        }
    }
}
