/*
 * Plays a preview of the file at Source for a PreviewFile and, unless PurchaseFlow reports an
 * entitlement, holds playback below PreviewLimit and sets DisplayBuy to show a purchase prompt.
 * LoadMedia runs on Loaded and when either dependency property changes while loaded. It resets
 * state and assigns mediaElement.Source, and OnMediaOpened then starts playback and a one-second
 * timer. The timer tick, the seek handlers and the slider send positions through
 * EnforcePreviewLimit, which pauses, clamps and flags the prompt. MediaOpened is raised when
 * OnMediaOpened gets past its guards and when LoadMedia throws.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ValbeRia.Models;
using TS.Media;

namespace App
{
  /// <summary>
  /// MediaPlayerControl.xaml 的交互逻辑
  /// </summary>
  public sealed partial class MediaPlayerControl
  {
    /// <summary>
    /// A change to either property reloads the media, but only once the control is loaded.
    /// </summary>
    public static readonly DependencyProperty PreviewFileProperty = DependencyProperty.Register(StringTable.Get(2051034677), typeof(PreviewDiskFile), typeof(MediaPlayerControl),
                                                                          new PropertyMetadata(null, OnPlaybackPropertyChanged));
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(StringTable.Get(2051032361), typeof(String), typeof(MediaPlayerControl),
                                                                          new PropertyMetadata(null, OnPlaybackPropertyChanged));
    /// <summary>
    /// Direct routing: the event reaches only handlers on this control.
    /// </summary>
    public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent(StringTable.Get(2051034631), RoutingStrategy.Direct, typeof(RoutedEventHandler),
                                                                                              typeof(MediaPlayerControl));

    /// <summary>
    /// Compared directly with mediaElement.Position and slider values. Without entitlement,
    /// playback is not allowed at or past this value.
    /// </summary>
    private static readonly double PreviewLimit = 15000;

    /// <summary>
    /// Stays null until an open succeeds without entitlement, and until then the ?. calls do
    /// nothing.
    /// </summary>
    private DispatcherTimer previewTimer;

    public PreviewDiskFile PreviewFile
    {
      get => (PreviewDiskFile) GetValue(PreviewFileProperty);

      set => SetValue(PreviewFileProperty, value);
    }

    public String Source
    {
      get => (String) GetValue(SourceProperty);

      set => SetValue(SourceProperty, value);
    }

    public event RoutedEventHandler MediaOpened
    {
      add => AddHandler(MediaOpenedEvent, value);

      remove => RemoveHandler(MediaOpenedEvent, value);
    }


    private void RaiseMediaOpened()
    {
      var arg = new RoutedEventArgs(MediaOpenedEvent);

      RaiseEvent(arg);
    }

    private static void OnPlaybackPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var mediaPlaybackControl = (MediaPlayerControl) sender;
      // Before load nothing happens here; OnLoaded calls LoadMedia and picks up the values then.
      if (mediaPlaybackControl.IsLoaded)
      {
        mediaPlaybackControl.LoadMedia();
      }
    }


    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      LoadMedia();
    }

    private void LoadMedia()
    {
      try
      {
        // The same path is already assigned and a file is present, so reloading would only restart
        // playback.
        if (mediaElement.Source?.LocalPath == Source && null != PreviewFile) return;
        // Hide, detach the callback, stop the timer and clear the source first, so a missing file
        // leaves nothing of the previous media playing.
        Visibility = Visibility.Hidden;
        DiskFileOperations.RemoveCompletionCallback(PausePlayback);
        previewTimer?.Stop();

        mediaElement.Source = null;
        // With no file the control stays hidden and no MediaOpened is raised.
        if (PreviewFile == null || !File.Exists(Source)) return;

        // PausePlayback stays registered until the next reload or unload.
        DiskFileOperations.AddCompletionCallback(PausePlayback);
        mediaElement.IsPosDraging = false;
        mediaElement.NaturalDuration = 0;
        PreviewFile.DisplayBuy = false;
        // Throughout this control, IsChecked true marks the not-playing state.
        playToggle.IsChecked = true;
        mediaElement.Source = new Uri(Source, UriKind.Absolute);
      }
      catch (Exception e)
      {
        Visibility = Visibility.Hidden;
        ProcessHelper.LogError(e, StringTable.Get(2051044059)+Source);
        // Listeners still learn that the open attempt ended.
        RaiseMediaOpened();
      }
    }

   
    private void PausePlayback()
    {
      try
      {
        previewTimer?.Stop();
        if (mediaElement.PlayState == FilterState.Running)
        {
          mediaElement.Pause();
          playToggle.IsChecked = true;
        }
      }
      catch (Exception e)
      {
        ProcessHelper.LogError(e, StringTable.Get(2051043972));
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        DiskFileOperations.RemoveCompletionCallback(PausePlayback);
        previewTimer?.Stop();
        
        mediaElement.Source = null;
        mediaElement?.Dispose();
      }
      catch
      {
      }
    }

    
    private void OnMediaOpened(object sender, MediaOpenedEventArgs e)
    {
      // These guards return before the finally block, so MediaOpened is not raised for a stale or
      // cancelled preview.
      if (PreviewFile == null || PreviewFile.IsCanceled || !IsLoaded || string.IsNullOrWhiteSpace(Source)) return;
      try
      {
        if (e.IsSucceed)
        {
          Visibility = Visibility.Visible;
          // Code assigns Position only with IsPosDraging held true, as it does here and in the
          // other position resets.
          mediaElement.IsPosDraging = true;
          mediaElement.Position = 0;
          mediaElement.IsPosDraging = false;
          playToggle.IsChecked = false;
          // The timer is created before Play and started after it.
          InitPreviewTimer();
          mediaElement.Play();
          previewTimer?.Start();
        }
        else
        {
          Visibility = Visibility.Hidden;
          PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
        }
      }
      catch (Exception)
      {
        Visibility = Visibility.Hidden;
        PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
      }
      finally
      {
        RaiseMediaOpened();
      }
    }


    private void InitPreviewTimer()
    {
      previewTimer?.Stop();
      // Entitled users get no new timer, so no limit is checked by ticks.
      if (PurchaseFlow.HasEntitlement()) return;
      previewTimer = new DispatcherTimer();
      previewTimer.Interval = TimeSpan.FromSeconds(1);
      previewTimer.Tick += OnPreviewTimerTick;
    }

    private void OnPreviewTimerTick(object sender, EventArgs e)
    {
      try
      {
        if (PreviewFile == null)
        {
          previewTimer?.Stop();
          return;
        }

        // An entitlement gained during playback clears the prompt and ends limit checks.
        if (PurchaseFlow.HasEntitlement())
        {
          PreviewFile.DisplayBuy = false;
          previewTimer?.Stop();
          return;
        }

        EnforcePreviewLimit(mediaElement.Position);
      }
      catch
      {
        previewTimer?.Stop();
      }
    }

    private void OnMediaCompleted(object sender, RoutedEventArgs e)
    {
      try
      {
        if (PreviewFile != null)
        {
          // The prompt shows at the end only when the position reached the limit. For example, a
          // clip that ends before PreviewLimit finishes with DisplayBuy false.
          PreviewFile.DisplayBuy = !PurchaseFlow.HasEntitlement() && mediaElement.Position >= PreviewLimit;
          playToggle.IsChecked = true;
          previewTimer?.Stop();
        }
      }
      catch
      {
      }
    }


    private void OnVideoAreaMouseUp(object sender, MouseButtonEventArgs e)
    {
      OnPlayToggleClick(null, null);
    }
    
    private void OnPlayToggleClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Without entitlement, a visible prompt or a position at or past the limit is treated as
        // Stopped, so the toggle restarts from 0 instead of resuming. For example, if the player
        // is paused exactly at the limit, the Stopped branch runs and Position becomes 0.
        var state = !PurchaseFlow.HasEntitlement() && (PreviewFile.DisplayBuy || mediaElement.Position >= PreviewLimit) ? FilterState.Stopped : mediaElement.PlayState;
        switch (state)
        {
          case FilterState.Stopped:
            PreviewFile.DisplayBuy = false;
            playToggle.IsChecked = false;
            mediaElement.IsPosDraging = true;
            mediaElement.Position = 0;
            mediaElement.IsPosDraging = false;
            mediaElement.Play();
            previewTimer?.Start();
            break;
          case FilterState.Paused:
            PreviewFile.DisplayBuy = false;
            playToggle.IsChecked = false;
            mediaElement.IsPosDraging = false;
            mediaElement.Play();
            previewTimer?.Start();
            break;
          case FilterState.Running:
            playToggle.IsChecked = true;
            mediaElement.Pause();
            previewTimer?.Stop();
            break;
        }
      }
      catch
      {
      }
    }

    private void OnSeekMouseDown(object sender, MouseButtonEventArgs e)
    {
      mediaElement.IsPosDraging = true;
    }

    private void OnSeekMouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var canPlayed = EnforcePreviewLimit(mediaElement.Position);

        mediaElement.IsPosDraging = false;
        if (canPlayed || PurchaseFlow.HasEntitlement()) return;

        // The user dragged back below the limit while the prompt was up, so hide it and resume.
        if (mediaElement.Position < PreviewLimit && PreviewFile.DisplayBuy)
        {
          PreviewFile.DisplayBuy = false;
          playToggle.IsChecked = false;
          mediaElement.Play();
        }
      }
      catch
      {
      }
    }


    private void OnSeekValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      try
      {
        // Pulls the slider back to the limit so its thumb can't sit beyond it.
        if (EnforcePreviewLimit(e.NewValue) && e.NewValue > PreviewLimit)
        {
          (sender as Slider)?.SetCurrentValue(RangeBase.ValueProperty, PreviewLimit);
        }
      }
      catch (Exception ex)
      {
        ProcessHelper.LogError(ex, StringTable.Get(2051043942));
      }
    }


    /// <summary>
    /// Returns false when there is no file, when an entitlement exists, or when the value is below
    /// the limit. Otherwise it stops the timer, pauses, moves the position to the limit if it is
    /// beyond it, sets DisplayBuy and returns true. A value exactly at the limit leaves Position
    /// unchanged.
    /// </summary>
    private bool EnforcePreviewLimit(double value)
    {
      if (PreviewFile == null || PurchaseFlow.HasEntitlement() || value < PreviewLimit)
      {
        return false;
      }

      previewTimer?.Stop();
      playToggle.IsChecked = true;
      if (mediaElement.PlayState == FilterState.Running)
      {
        mediaElement.Pause();
      }

      if (value > PreviewLimit)
      {
        // The caller's drag flag is restored, so a drag still in progress stays marked.
        var isPosDraging = mediaElement.IsPosDraging;
        mediaElement.IsPosDraging = true;
        mediaElement.Position = PreviewLimit;
        mediaElement.IsPosDraging = isPosDraging;

      }

      PreviewFile.DisplayBuy = true;
      return true;
    }
  }
}
