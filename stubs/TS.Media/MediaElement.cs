// Stand-in for the maker's TS.Media media element (assembly TS.Media, named by XAML): a control
// that plays a file and reports its state, position and length in milliseconds. Playback is
// handed on to WPF's own MediaElement; written from the app's callers only.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TS.Media
{
    /// <summary>Playback state, named as DirectShow names a filter graph's state.</summary>
    public enum FilterState
    {
        Stopped,
        Paused,
        Running,
        Playing = Running
    }

    public delegate void MediaOpenedEventHandler(object sender, MediaOpenedEventArgs e);

    public delegate void MediaPositionEventHandler(object sender, MediaPositionEventArgs e);

    public class MediaOpenedEventArgs : RoutedEventArgs
    {
        public MediaOpenedEventArgs(RoutedEvent routedEvent, bool isSucceed, Exception error)
            : base(routedEvent)
        {
            IsSucceed = isSucceed;
            Error = error;
        }

        public bool IsSucceed { get; }

        public Exception Error { get; }
    }

    public class MediaPositionEventArgs : RoutedEventArgs
    {
        public MediaPositionEventArgs(RoutedEvent routedEvent, double position)
            : base(routedEvent)
        {
            Position = position;
        }

        /// <summary>Milliseconds from the start.</summary>
        public double Position { get; }
    }

    /// <summary>
    /// Position and NaturalDuration are in milliseconds. While IsPosDraging is set, a new Position
    /// is a seek; otherwise a timer keeps Position at the playing position.
    /// </summary>
    public class MediaElement : ContentControl, IDisposable
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(double), typeof(MediaElement), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPositionChanged));

        public static readonly DependencyProperty NaturalDurationProperty = DependencyProperty.Register("NaturalDuration", typeof(double), typeof(MediaElement), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IsPosDragingProperty = DependencyProperty.Register("IsPosDraging", typeof(bool), typeof(MediaElement), new PropertyMetadata(false));

        public static readonly DependencyProperty PlayStateProperty = DependencyProperty.Register("PlayState", typeof(FilterState), typeof(MediaElement), new PropertyMetadata(FilterState.Stopped));

        public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent("MediaOpened", RoutingStrategy.Bubble, typeof(MediaOpenedEventHandler), typeof(MediaElement));

        public static readonly RoutedEvent MediaCompletedEvent = EventManager.RegisterRoutedEvent("MediaCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElement));

        private readonly System.Windows.Controls.MediaElement inner;
        private readonly DispatcherTimer positionTimer;
        private bool updatingPosition;

        public MediaElement()
        {
            inner = new System.Windows.Controls.MediaElement
            {
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Manual,
                ScrubbingEnabled = true
            };
            inner.MediaOpened += OnInnerOpened;
            inner.MediaFailed += OnInnerFailed;
            inner.MediaEnded += OnInnerEnded;
            Content = inner;
            positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            positionTimer.Tick += OnPositionTick;
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public double NaturalDuration
        {
            get { return (double)GetValue(NaturalDurationProperty); }
            set { SetValue(NaturalDurationProperty, value); }
        }

        public bool IsPosDraging
        {
            get { return (bool)GetValue(IsPosDragingProperty); }
            set { SetValue(IsPosDragingProperty, value); }
        }

        public FilterState PlayState
        {
            get { return (FilterState)GetValue(PlayStateProperty); }
            private set { SetValue(PlayStateProperty, value); }
        }

        public event MediaOpenedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        public event RoutedEventHandler MediaCompleted
        {
            add { AddHandler(MediaCompletedEvent, value); }
            remove { RemoveHandler(MediaCompletedEvent, value); }
        }

        public void Play()
        {
            if (inner.Source == null)
                return;
            inner.Play();
            PlayState = FilterState.Running;
            positionTimer.Start();
        }

        public void Pause()
        {
            if (inner.Source == null)
                return;
            inner.Pause();
            PlayState = FilterState.Paused;
            positionTimer.Stop();
        }

        private void Stop()
        {
            inner.Stop();
            PlayState = FilterState.Stopped;
            positionTimer.Stop();
        }

        public void Dispose()
        {
            Stop();
            inner.Close();
            inner.Source = null;
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MediaElement)d;
            element.Stop();
            element.inner.Close();
            element.NaturalDuration = 0;
            element.SetPosition(0);
            // Opening starts on the new source; Play is left to the MediaOpened handler. Pausing
            // right away makes the first frame show.
            element.inner.Source = (Uri)e.NewValue;
            if (e.NewValue != null)
                element.inner.Pause();
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MediaElement)d;
            if (element.updatingPosition || !element.IsPosDraging || element.inner.Source == null)
                return;
            element.inner.Position = TimeSpan.FromMilliseconds(Math.Max(0, (double)e.NewValue));
        }

        private void SetPosition(double milliseconds)
        {
            updatingPosition = true;
            try
            {
                Position = milliseconds;
            }
            finally
            {
                updatingPosition = false;
            }
        }

        private void OnPositionTick(object sender, EventArgs e)
        {
            if (!IsPosDraging)
                SetPosition(inner.Position.TotalMilliseconds);
        }

        private void OnInnerOpened(object sender, RoutedEventArgs e)
        {
            NaturalDuration = inner.NaturalDuration.HasTimeSpan ? inner.NaturalDuration.TimeSpan.TotalMilliseconds : 0;
            PlayState = FilterState.Paused;
            RaiseEvent(new MediaOpenedEventArgs(MediaOpenedEvent, true, null));
        }

        private void OnInnerFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PlayState = FilterState.Stopped;
            positionTimer.Stop();
            RaiseEvent(new MediaOpenedEventArgs(MediaOpenedEvent, false, e.ErrorException));
        }

        private void OnInnerEnded(object sender, RoutedEventArgs e)
        {
            positionTimer.Stop();
            SetPosition(NaturalDuration);
            inner.Stop();
            PlayState = FilterState.Stopped;
            RaiseEvent(new RoutedEventArgs(MediaCompletedEvent));
        }
    }
}
