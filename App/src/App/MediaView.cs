/*
 * Shows a video stream on an Image by driving one DownloadManager at a time. Setting DeviceId
 * releases any current manager and, for a non-blank id, creates a new one, registers opened,
 * position, completion and frame callbacks, and queues the open with the storage list, source path
 * and MediaType read at that moment. Those callbacks are marshalled through the Dispatcher, where
 * they update the dependency properties, draw into a WriteableBitmap that becomes Source, and
 * raise the bubbling MediaOpened, MediaPosition and MediaCompleted events. Play, pause, stop and
 * seek go to the current manager when one exists, and Release, also run on Unloaded, detaches and
 * disposes it.
 */
using System.Windows;
using System.ComponentModel;
using ValbeRia.Controls;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using SytaRel.Models;
using ValbeRia.Models;
using TS.Media;
using ValbeRia.Manages;
using System.Windows.Media.Imaging;
using System.ComponentModel.Design;

namespace App
{
    public sealed class MediaView : Image
    {
        #region Dependency Property

        /// <summary>
        /// Volume reaches the engine only through the change callback; Open does not post it, so a
        /// newly opened stream gets a volume only when this property next changes from its current
        /// value (default 100).
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(MediaView), new PropertyMetadata((double)100, OnPropertyChanged));

        /// <summary>
        /// Has no change callback: setting it, for example from a bound slider, does not seek;
        /// seeking goes through SeekTo, and OnPosition writes engine positions here.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(double), typeof(MediaView), new PropertyMetadata((double)0));

        /// <summary>
        /// While true, OnPosition leaves Position alone so a dragged slider is not pulled back, but
        /// MediaPosition is still raised.
        /// </summary>
        public static readonly DependencyProperty IsPosDragingProperty = DependencyProperty.Register("IsPosDraging", typeof(bool), typeof(MediaView), new PropertyMetadata(false));

        /// <summary>
        /// Reset to 0 by Open and set to the engine's reported duration once the open succeeds, in
        /// whatever unit GetDuration returns.
        /// </summary>
        public static readonly DependencyProperty NaturalDurationProperty = DependencyProperty.Register("NaturalDuration", typeof(double), typeof(MediaView), new PropertyMetadata((double)0));

        /// <summary>
        /// Tracks the requested state: Play, ChangePlayState and Stop set it even when no manager
        /// exists, and completion or Release resets it to Stopped.
        /// </summary>
        public static readonly DependencyProperty PlayStateProperty = DependencyProperty.Register("PlayState", typeof(PlayState), typeof(MediaView), new PropertyMetadata(PlayState.Stopped));

        /// <summary>
        /// Has no callback and is read only when Open runs, so changing it after DeviceId is set
        /// does not affect the current stream.
        /// </summary>
        public static readonly DependencyProperty MediaTypeProperty = DependencyProperty.Register("MediaType", typeof(MediaType), typeof(MediaView), new PropertyMetadata(MediaType.Video));

        /// <summary>
        /// Any change triggers a release; only a non-blank new value also reopens.
        /// </summary>
        public static readonly DependencyProperty DeviceIdProperty = DependencyProperty.Register("DeviceId", typeof(string), typeof(MediaView), new PropertyMetadata(null, OnPropertyChanged));

        #endregion

        /// <summary>
        /// A plain field, not a dependency property: it must be set through SetStorageInfos before
        /// DeviceId changes, because Open reads it once when queueing.
        /// </summary>
        private List<StorageInfo> storageInfos;

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool IsPosDraging
        {
            get { return (bool)GetValue(IsPosDragingProperty); }
            set { SetValue(IsPosDragingProperty, value); }
        }

        public double NaturalDuration
        {
            get { return (double)GetValue(NaturalDurationProperty); }
            set { SetValue(NaturalDurationProperty, value); }
        }

        public PlayState PlayState
        {
            get { return (PlayState)GetValue(PlayStateProperty); }
            set { SetValue(PlayStateProperty, value); }
        }

        public List<StorageInfo> GetStorageInfos()
        {
            return storageInfos;
        }

        public void SetStorageInfos(List<StorageInfo> infos)
        {
            storageInfos = infos;
        }

        /// <summary>
        /// Like storageInfos, read only by Open, so it must be in place before DeviceId is set;
        /// null is passed through unchanged.
        /// </summary>
        private string sourcePath = null;

        public string GetSourcePath()
        {
            return sourcePath;
        }

        public void SetSourcePath(string path)
        {
            sourcePath = path;
        }

        public MediaType MediaType
        {
            get { return (MediaType)GetValue(MediaTypeProperty); }
            set { SetValue(MediaTypeProperty, value); }
        }

        public string DeviceId
        {
            get { return (string)GetValue(DeviceIdProperty); }
            set { SetValue(DeviceIdProperty, value); }
        }

        /// <summary>
        /// Its args carry whether the open succeeded; OnOpened raises it on the UI thread.
        /// </summary>
        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(MediaOpenedEventHandler), typeof(MediaView));

        public event MediaOpenedEventHandler MediaOpened
        {
            add
            {
                this.AddHandler(MediaOpenedEvent, value);
            }
            remove
            {
                this.RemoveHandler(MediaOpenedEvent, value);
            }
        }

        private void RaiseMediaOpened(bool opened)
        {
            MediaOpenedEventArgs args = new MediaOpenedEventArgs(MediaOpenedEvent, opened, null);
            this.RaiseEvent(args);
        }

        public static readonly RoutedEvent MediaCompletedEvent = EventManager.RegisterRoutedEvent("MediaCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaView));

        public event RoutedEventHandler MediaCompleted
        {
            add
            {
                this.AddHandler(MediaCompletedEvent, value);
            }
            remove
            {
                this.RemoveHandler(MediaCompletedEvent, value);
            }
        }

        private void RaiseMediaCompleted()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MediaCompletedEvent);
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Raised for every position the engine reports, including while the user is dragging.
        /// </summary>
        public static readonly RoutedEvent MediaPositionEvent = EventManager.RegisterRoutedEvent("MediaPosition", RoutingStrategy.Bubble, typeof(MediaPositionEventHandler), typeof(MediaView));

        public event MediaPositionEventHandler MediaPosition
        {
            add
            {
                this.AddHandler(MediaPositionEvent, value);
            }
            remove
            {
                this.RemoveHandler(MediaPositionEvent, value);
            }
        }

        private void RaiseMediaPosition(double position)
        {
            MediaPositionEventArgs args = new MediaPositionEventArgs(MediaPositionEvent, position);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Shared by Volume and DeviceId; in the designer it returns at once, so no engine is
        /// created at design time.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaView view = d as MediaView;

            if (DesignerProperties.GetIsInDesignMode(view))
                return;

            if (e.Property == DeviceIdProperty)
            {
                view.Release();

                // A whitespace-only id such as "  " only releases, while a real id releases the
                // old manager first and then opens the new one.
                if (e.NewValue != null && !string.IsNullOrWhiteSpace(e.NewValue.ToString()))
                {
                    view.Open(e.NewValue.ToString());
                }

                return;
            }

            if (e.Property == VolumeProperty)
            {
                // Math.Round uses banker's rounding, so 45.6 becomes 46 and 2.5 becomes 2 before
                // the cast to UInt32; with no manager the change is dropped.
                view.downloadManager?.PostVolume((UInt32)Math.Round((double)e.NewValue));
            }
        }

        #region 逻辑部分
        /// <summary>
        /// The single live engine, replaced in Open and nulled in Release; every public command
        /// does nothing to the engine while it is null.
        /// </summary>
        private DownloadManager downloadManager = null;

        /// <summary>
        /// Created on the UI thread once an open succeeds and nulled by Open and Release; frames
        /// are drawn only while it exists.
        /// </summary>
        private WriteableBitmap frameBitmap;
        public WriteableBitmap GetFrameBitmap()
        {
            return frameBitmap;
        }

        /// <summary>
        /// 播放。参考URI Like TS.Media 集成的播放器说明
        /// </summary>
        /// <param name="uri"></param>
        private void Open(string uri)
        {
            // Clears the previous stream's position, duration, state and bitmap before the new
            // manager exists, so stale values are not shown.
            Position = 0;

            NaturalDuration = 0;

            PlayState = ValbeRia.Controls.PlayState.Stopped;

            frameBitmap = null;

            // No release happens here; the DeviceId callback has already called Release, so the
            // old manager is disposed before this one replaces it.
            downloadManager = new DownloadManager();

            downloadManager.AddOpenedListener(new Action<bool>(OnOpened));

            downloadManager.AddPositionListener(new Action<ulong>(OnPosition));

            // 播放完成事件
            downloadManager.AddCompletedListener(new Action(OnCompleted));
            downloadManager.AddFrameListener(new Action<byte[]>(OnFrame));

            // Registration precedes the queue call, so any callback the open triggers already has
            // a listener.
            downloadManager.QueueOpen(uri, GetStorageInfos(), GetSourcePath(), MediaType);
        }

        public void Play()
        {
            PlayState = ValbeRia.Controls.PlayState.Running;

            // Also called automatically after a successful open.
            downloadManager?.StartReadPump();
        }

        /// <summary>
        /// 暂停/继续
        /// </summary>
        public void ChangePlayState(bool pause)
        {
            PlayState = pause ? ValbeRia.Controls.PlayState.Paused : ValbeRia.Controls.PlayState.Running;

            // True pauses, false resumes; PlayState is updated even when no reader exists.
            downloadManager?.PostPause(pause);
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            PlayState = ValbeRia.Controls.PlayState.Stopped;

            downloadManager?.PostStop();
        }

        /// <summary>
        /// The callback goes to the manager; with no manager it is never invoked.
        /// </summary>
        public void SeekTo(ulong position, Action callback)
        {
            downloadManager?.PostSeek(position, callback);
        }

        /// <summary>
        /// Failure is reported asynchronously, but success uses a blocking Invoke at Background
        /// priority, so the calling thread waits until the bitmap, duration, MediaOpened handlers
        /// and Play have all run.
        /// </summary>
        private void OnOpened(bool opened)
        {
            if (!opened)
            {
                this.Dispatcher?.InvokeAsync(() =>
                {
                    RaiseMediaOpened(false);
                });
            }
            else
            {
                this.Dispatcher?.Invoke(() =>
                {
                    // The frames are drawn into a bitmap of the size the engine reported, and
                    // the length it reported is the duration.
                    int width = downloadManager?.GetFrameWidth() ?? 0;
                    int height = downloadManager?.GetFrameHeight() ?? 0;
                    // Bgr32 takes 4 bytes per pixel, so 1920x1080 needs a 7680-byte stride and
                    // 8294400 bytes per frame; a zero size leaves frameBitmap null and every frame
                    // is then dropped.
                    if (width > 0 && height > 0)
                        frameBitmap = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
                    NaturalDuration = downloadManager?.GetDuration() ?? 0;
                    RaiseMediaOpened(true);
                    Play();
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Queued without blocking the reporting thread.
        /// </summary>
        private void OnPosition(ulong position)
        {
            this.Dispatcher?.InvokeAsync(() =>
            {
                // While the user drags the slider, the engine's position does not overwrite it.
                if (!IsPosDraging)
                    Position = position;
                RaiseMediaPosition(position);
            });
        }

        /// <summary>
        /// PlayState becomes Stopped before MediaCompleted is raised, so handlers see the stopped
        /// state.
        /// </summary>
        private void OnCompleted()
        {
            this.Dispatcher?.InvokeAsync(() =>
            {
                PlayState = ValbeRia.Controls.PlayState.Stopped;

                RaiseMediaCompleted();
            });
        }

        private void OnFrame(byte[] frame)
        {
            // Checked before dispatching to avoid queueing work with no target, and again inside
            // because Release or Open may null the bitmap before the queued action runs.
            if (frameBitmap == null)
                return;

            this.Dispatcher?.InvokeAsync(() =>
            {
                if (frameBitmap != null)
                {
                    // The whole frame is copied with stride PixelWidth * 4, so the buffer must
                    // hold stride times height bytes; assigning Source each time makes the first
                    // frame show the bitmap, later ones reassign the same object.
                    frameBitmap.WritePixels(new Int32Rect(0, 0, frameBitmap.PixelWidth, frameBitmap.PixelHeight), frame, frameBitmap.PixelWidth * 4, 0);
                    Source = frameBitmap;
                }
            });
        }

        // 最后释放
        public void Release()
        {
            // Can be called repeatedly: once the manager is null, only PlayState is reset.
            PlayState = ValbeRia.Controls.PlayState.Stopped;

            if (downloadManager != null)
            {
                Source = null;

                // Listeners are removed and the manager disposed before the field is nulled, so
                // later commands find no manager and skip the engine.
                downloadManager.RemoveFrameListener(new Action<byte[]>(OnFrame));
                downloadManager.RemoveOpenedListener(new Action<bool>(OnOpened));
                downloadManager.RemovePositionListener(new Action<ulong>(OnPosition));
                downloadManager.RemoveCompletedListener(new Action(OnCompleted));
                downloadManager.Dispose();
                downloadManager = null;
                frameBitmap = null;
            }
        }

        /// <summary>
        /// Unloaded releases the engine, but nothing reopens it on reload; the view stays blank
        /// until DeviceId changes to another value.
        /// </summary>
        public MediaView()
        {
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Release();
        }
        #endregion
    }
}
