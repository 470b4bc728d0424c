/*
 * Plays a preview of a repair file inside a user control and limits playback to a trial length
 * unless PurchaseFlow.HasEntitlement() returns true. Setting Source, after PreviewFile is set,
 * resets the control, hides it and loads either the repaired path or the original path into
 * MediaPlayer. The player's open event then shows the control, starts playback and the per-second
 * timer, and raises MediaOpened. The trial limit is checked two ways, by the timer counting
 * playing seconds and by position changes past mPreviewPostion, and both pause playback and set
 * PreviewFile.DisplayBuy. A checked PlayPauseToggle means not playing.
 */
using ValbeRia.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace App
{
    /// <summary>
    /// Interaction logic for PreviewPlayer2.xaml
    /// </summary>
    public sealed partial class PreviewPlayer2 : UserControl
    {
        /// <summary>
        /// Ticks once per second while playing. It stays null until InitPlayerTimer runs without
        /// entitlement, so the tamer?.Start() calls do nothing in that case.
        /// </summary>
        private DispatcherTimer tamer;
        /// <summary>
        /// Seconds counted by Tamer_Tick since the last restart from position zero; shared by the
        /// tick, open, play and source-change paths.
        /// </summary>
        private int elapsedSecond;

        public PreviewPlayer2()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PreviewFileProperty = DependencyProperty.Register("PreviewFile", typeof(PreviewRepairFile), typeof(PreviewPlayer2), new PropertyMetadata(null));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(PreviewPlayer2), new PropertyMetadata(null, new PropertyChangedCallback(OnSourceChanged)));
        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewPlayer2));
        /// <summary>
        /// Compared both with MediaPlayer.Position and with elapsedSecond * 1000, so it is in the
        /// same units as Position.
        /// </summary>
        private static readonly double mPreviewPostion = 15000d;//15秒预览 

        public PreviewRepairFile PreviewFile
        {
            get => (PreviewRepairFile)GetValue(PreviewFileProperty);
            set => SetValue(PreviewFileProperty, value);
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public event RoutedEventHandler MediaOpened
        {
            add => AddHandler(MediaOpenedEvent, value);
            remove => RemoveHandler(MediaOpenedEvent, value);
        }

        /// <summary>
        /// Raised after a failed load as well as a successful one, so listeners hear about failures
        /// too.
        /// </summary>
        private void OnPreviewOpened()//触发预览文件打开事件
        {
            var routedEvent = new RoutedEventArgs(MediaOpenedEvent);
            RaiseEvent(routedEvent);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)//修复文件资源发生改变时，把资源传给MediaElement
        {
            if (e.Property == SourceProperty)
            {
                // The property is registered only on this sealed type, so d is always a
                // PreviewPlayer2 here.
                PreviewPlayer2 control = d as PreviewPlayer2;
                control.OnPreviewSourceChanged();
            }
        }

        /// <summary>
        /// The new Source value itself is not read; the URI comes from PreviewFile.File, so
        /// PreviewFile must be set before Source or the change is ignored.
        /// </summary>
        private void OnPreviewSourceChanged()
        {
            if (PreviewFile == null) return;
            try
            {
                // Stays hidden until PreviewElementMedia_MediaOpened reports success.
                Visibility = System.Windows.Visibility.Hidden;
                MediaPlayer.IsPosDraging = false;
                MediaPlayer.NaturalDuration = 0;
                PreviewFile.DisplayBuy = false;
                PlayPauseToggle.IsChecked = false;
                // Stopping the timer and zeroing the counter keeps a previous file's trial time
                // from carrying over to this one.
                tamer?.Stop();
                elapsedSecond = 0;

                Visibility = System.Windows.Visibility.Hidden;
                MediaPlayer.IsPosDraging = false;
                MediaPlayer.NaturalDuration = 0;
                PlayPauseToggle.IsChecked = false;
                // Example: a file with Status Success plays from RepairPath; any other status
                // plays from the unrepaired FilePath.
                if (PreviewFile.File.Status == RepairStatus.Success)//使用修复完成文件进行预览
                {
                    MediaPlayer.Source = new Uri(PreviewFile.File.RepairPath);
                }
                else//使用待修复文件进行预览
                {
                    MediaPlayer.Source = new Uri(PreviewFile.File.FilePath);
                }
            }
            catch (Exception)
            {
                // new Uri throws on a null or malformed path, so the failure is recorded here and
                // MediaOpened is still raised.
                PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                OnPreviewOpened();
            }
        }

        private void MediaPlayer_Unloaded(object sender, RoutedEventArgs e)
        {
            //回收媒体资源
            try
            {
                // The timer is stopped before the player is released so that no later tick touches
                // it.
                tamer?.Stop();
                elapsedSecond = 0;
                MediaPlayer.Source = null;
                MediaPlayer?.Dispose();//释放掉使用的资源
            }
            catch
            {
            }
        }

        /// <summary>
        /// An opened file shows and plays from the start with the trial timer running; a file that
        /// fails to open marks the preview failed. Either way MediaOpened tells the listeners.
        /// </summary>
        private void PreviewElementMedia_MediaOpened(object sender, TS.Media.MediaOpenedEventArgs e)
        {
            try
            {
                if (e.IsSucceed)
                {
                    Visibility = System.Windows.Visibility.Visible;
                    MediaPlayer.IsPosDraging = true;
                    MediaPlayer.Position = 0;
                    MediaPlayer.IsPosDraging = false;
                    PlayPauseToggle.IsChecked = false;
                    elapsedSecond = 0;
                    MediaPlayer.Play();
                    // InitPlayerTimer replaces any earlier timer, so reopening never leaves two
                    // timers counting.
                    InitPlayerTimer();
                }
                else
                {
                    PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
                }
            }
            catch
            {
                PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
            }
            finally
            {
                OnPreviewOpened();
            }
        }

        /// <summary>
        /// Each call builds a fresh timer, so the old one must be stopped first or it would keep
        /// ticking and double-count elapsedSecond.
        /// </summary>
        private void InitPlayerTimer()
        {
            tamer?.Stop();
            // With entitlement no timer is created, and tamer keeps its earlier stopped instance
            // or null.
            if (PurchaseFlow.HasEntitlement()) return;//注册过不用初始化了
            tamer = new DispatcherTimer();
            tamer.Interval = TimeSpan.FromSeconds(1);
            tamer.Tick += Tamer_Tick;
            tamer.Start();
        }

        /// <summary>
        /// Example: after 15 ticks, 15 * 1000 &gt;= 15000, so the timer stops, DisplayBuy turns on
        /// and a running player is paused with the toggle checked.
        /// </summary>
        private void Tamer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (PreviewFile == null)
                {
                    tamer?.Stop();
                    return;
                }

                ++elapsedSecond;
                // Checked on every tick, so an entitlement gained mid-preview stops the countdown
                // and hides the buy prompt.
                if (PurchaseFlow.HasEntitlement())//注册过不需要倒计时
                {
                    tamer?.Stop();
                    PreviewFile.DisplayBuy = false;
                    return;
                }

                //播放超过15秒买断
                if (elapsedSecond * 1000 >= mPreviewPostion)
                {
                    tamer?.Stop();
                    PreviewFile.DisplayBuy = true;
                    if (MediaPlayer.PlayState == TS.Media.FilterState.Running)
                    {
                        PlayPauseToggle.IsChecked = true;
                        MediaPlayer.Pause();
                    }
                }
            }
            catch
            {
                tamer?.Stop();
            }
        }

        private void PreviewElementMedia_MediaCompleted(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: a 10-second clip ends at Position 10000, below the limit, so DisplayBuy
                // stays false; without entitlement, a clip ending at or past 15000 shows it.
                PreviewFile.DisplayBuy = PurchaseFlow.HasEntitlement() ? false : MediaPlayer.Position >= mPreviewPostion;//播放完毕展示购买按钮
                PlayPauseToggle.IsChecked = true;
                tamer?.Stop();
            }
            catch
            {
            }
        }

        private void PreviewArea_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The icon handler is reused; it never reads the null arguments.
            RepairPlaybackIcon_Click(null, null);
        }

        private void RepairPlaybackIcon_Click(object sender, RoutedEventArgs e)
        {
            PlayPauseMedia();
        }

        /// <summary>
        /// Chooses the action by current PlayState: Stopped restarts from zero, Paused resumes, and
        /// Running pauses and stops the timer. Exceptions are swallowed.
        /// </summary>
        private void PlayPauseMedia()
        {
            try
            {
                switch (MediaPlayer.PlayState)
                {
                    case TS.Media.FilterState.Stopped:
                        {
                            PreviewFile.DisplayBuy = false;
                            PlayPauseToggle.IsChecked = false;
                            MediaPlayer.IsPosDraging = true;
                            MediaPlayer.Position = 0;
                            MediaPlayer.IsPosDraging = false;

                            MediaPlayer.Play();

                            // A restart from zero also restarts the trial count.
                            elapsedSecond = 0;
                            tamer?.Start();
                            break;
                        }
                    case TS.Media.FilterState.Paused:
                        PlayPauseToggle.IsChecked = false;
                        // Example: paused at 8000, playback resumes in place with the prompt
                        // hidden; paused at 15000 without entitlement, it jumps back to 0 with
                        // elapsedSecond cleared. With entitlement, neither branch runs and it just
                        // resumes.
                        if (MediaPlayer.Position < mPreviewPostion)//不足15秒，不显示购买
                        {
                            PreviewFile.DisplayBuy = false;
                        }
                        else if (!PurchaseFlow.HasEntitlement() && MediaPlayer.Position >= mPreviewPostion)
                        {//已够时长从0开始播放
                            PreviewFile.DisplayBuy = false;
                            MediaPlayer.IsPosDraging = true;
                            MediaPlayer.Position = 0;
                            elapsedSecond = 0;
                        }

                        MediaPlayer.Play();
                        // Clears the drag flag set on the restart path.
                        MediaPlayer.IsPosDraging = false;
                        tamer?.Start();
                        break;
                    case TS.Media.FilterState.Running:
                        PlayPauseToggle.IsChecked = true;
                        MediaPlayer.Pause();
                        tamer?.Stop();
                        break;
                }
            }
            catch
            {
            }
        }

        private void pbMousePositionPreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks a seek drag as started; the mouse-up handler clears it.
            MediaPlayer.IsPosDraging = true;
        }

        private void pbMousePositionPreview_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MediaPlayer.IsPosDraging = false;

                if (PurchaseFlow.HasEntitlement())
                {
                    return;
                }

                // Dragging back below the limit after the prompt appeared hides it and resumes
                // playback; a drag past the limit is handled by ElementMedia_PositionChanged.
                if (MediaPlayer.Position < mPreviewPostion)//不足15秒，不显示购买
                {
                    //拖动进度后还原
                    if (PreviewFile.DisplayBuy)
                    {
                        PreviewFile.DisplayBuy = false;
                        PlayPauseToggle.IsChecked = false;
                        MediaPlayer.Play();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enforces the limit by position: the first update at or past 15000 without entitlement
        /// sets DisplayBuy and pauses a running player, and the !DisplayBuy check keeps later
        /// updates from pausing again.
        /// </summary>
        private void ElementMedia_PositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (PurchaseFlow.HasEntitlement()) return;

                if (e.NewValue >= mPreviewPostion)
                {
                    if (!PurchaseFlow.HasEntitlement() && !PreviewFile.DisplayBuy)
                    {
                        PreviewFile.DisplayBuy = true;
                        if (MediaPlayer.PlayState == TS.Media.FilterState.Running)
                        {
                            PlayPauseToggle.IsChecked = true;
                            MediaPlayer.Pause();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
