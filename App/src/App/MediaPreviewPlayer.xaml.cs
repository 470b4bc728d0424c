/*
 * Plays a preview of a disk file through the Engine control and limits playback to a trial window
 * for users without an entitlement from PurchaseFlow. A change of Source, bound to the file's
 * PreviewContent, runs LoadSource, which resets playback state, configures Engine from the file
 * and registers PauseIfRunning as a disk-operation completion callback. For enhanced video, a
 * one-second timer counts played seconds; for other media, the progress bar's value check applies
 * the limit. Either path shows the buy prompt through DisplayBuy and pauses at the limit. Seeks
 * set IsPosDraging, and the flag is cleared on the dispatcher when the engine reports that the
 * seek completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ValbeRia.Controls;
using ValbeRia.Manages;
using ValbeRia.Models;

namespace App
{
	/// <summary>
	/// Interaction logic for MediaPreviewPlayer.xaml
	/// </summary>
	public sealed partial class MediaPreviewPlayer : UserControl
	{
		/// <summary>
		/// Null until StartPreviewTimer creates it, so every use checks for null first;
		/// previewSeconds counts ticks since the last reset.
		/// </summary>
		private DispatcherTimer previewTimer = null;
		private int previewSeconds = 0;
		/// <summary>
		/// 15 * 1000 = 15000; it is compared with previewSeconds * 1000 and directly with
		/// Engine.Position and progress values.
		/// </summary>
		private static readonly double PreviewLimitMs = 15 * 1000;//播放试看时间

		#region 播放器需要用到的属性和依赖属性
		public static readonly DependencyProperty PreviewFileProperty =
		   DependencyProperty.Register(StringTable.dpy(2051034677), typeof(PreviewDiskFile), typeof(MediaPreviewPlayer), new PropertyMetadata(null));

		public PreviewDiskFile PreviewFile
		{
			get { return (PreviewDiskFile)GetValue(PreviewFileProperty); }
			set { SetValue(PreviewFileProperty, value); }
		}

		//播放地址
		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register(StringTable.dpy(2051032361), typeof(string), typeof(MediaPreviewPlayer),
				new PropertyMetadata(null, OnSourceChanged));

		public static readonly RoutedEvent MediaOpenedEvent =
			EventManager.RegisterRoutedEvent(StringTable.dpy(2051034631), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MediaPreviewPlayer));

		public string Source
		{
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}
		// 常规CLR事件包装器
		public event RoutedEventHandler MediaOpened
		{
			add { AddHandler(MediaOpenedEvent, value); }
			remove { RemoveHandler(MediaOpenedEvent, value); }
		}

		private void RaiseMediaOpened()
		{
			var args = new RoutedEventArgs(MediaOpenedEvent);
			RaiseEvent(args);
		}
		#endregion
		public MediaPreviewPlayer()
		{
			InitializeComponent();
			// PreviewFile and Source are registered under hidden names, which a XAML Binding can't
			// reach: they are bound here to the preview's file, PreviewFile first.
			SetBinding(PreviewFileProperty, new Binding());
			SetBinding(SourceProperty, new Binding(nameof(PreviewDiskFile.PreviewContent)));
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MediaPreviewPlayer player;
			if ((player = d as MediaPreviewPlayer) != null && e.Property == SourceProperty)
			{
				// This runs on every Source change, including a change to null, in which case
				// LoadSource returns early.
				player.LoadSource();
			}
		}

		private void LoadSource()
		{
			// Returns without touching any state when either value is null.
			if (PreviewFile == null || Source == null)
				return;
			try
			{
				// Resets the player for the new file: visible, no drag in progress, zero duration,
				// buy prompt hidden, toggle in its playing look, trial count zeroed and any timer
				// stopped.
				Visibility = Visibility.Visible;
				Engine.IsPosDraging = false;
				Engine.NaturalDuration = 0;
				PreviewFile.DisplayBuy = false;
				PlayPauseToggle.IsChecked = false;
				previewSeconds = 0;
				if (previewTimer != null) previewTimer.Stop();

				// DeviceId is cleared first and set last, after the media type, storage and source
				// path are applied.
				Engine.DeviceId = string.Empty;
				Engine.MediaType = PreviewFile.DiskFile.ScanType == SytaRel.Models.FileScanType.MultiScan
					? MediaType.EnhancedVideo
					: MediaType.Video;
				Engine.SetStorageInfos(PreviewFile.DiskFile.Storage);
				Engine.SetSourcePath(PreviewFile.DiskFile.SourcePath);
				// DeviceId becomes Source with every occurrence of a string formatted from the
				// file Id removed.
				Engine.DeviceId = Source.Replace(
					string.Format(StringTable.dpy(2051034641),
						PreviewFile.DiskFile.Id), string.Empty);

				// Clears all registered callbacks, then removes and re-adds PauseIfRunning, so it
				// is registered once for this file.
				DiskFileOperations.RemoveAllCompletionCallbacks();
				DiskFileOperations.RemoveCompletionCallback(PauseIfRunning);
				DiskFileOperations.AddCompletionCallback(PauseIfRunning);
			}
			catch
			{
				// Any setup failure marks the preview as failed; MediaOpened is raised only here.
				PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
				RaiseMediaOpened();
			}
		}

		/// <summary>
		/// Undoes LoadSource's callback registration, stops trial counting and releases the engine;
		/// the catch swallows every exception.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				DiskFileOperations.RemoveCompletionCallback(PauseIfRunning);
				if (previewTimer != null) previewTimer.Stop();
				previewSeconds = 0;
				Engine.Source = null;
				Engine?.Release();//强制清理内存里控件BitmapImage的缓存或引用
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called by DiskFileOperations on completion. It pauses only while playing, by reusing the
		/// Running branch of OnPlayPauseClick.
		/// </summary>
		private void PauseIfRunning()
		{
			try
			{
				if (Engine == null || Engine.PlayState != PlayState.Running)
				{
					return;
				}
				OnPlayPauseClick(null, null);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Stops any earlier timer first. A new timer is created only for enhanced video without an
		/// entitlement; otherwise previewTimer keeps the stopped instance, or null.
		/// </summary>
		private void StartPreviewTimer()
		{

			if (previewTimer != null) previewTimer.Stop();
			if (PurchaseFlow.HasEntitlement() || Engine.MediaType != MediaType.EnhancedVideo) return;
			previewTimer = new DispatcherTimer();
			previewTimer.Interval = TimeSpan.FromSeconds(1);
			previewTimer.Tick += OnPreviewTimerTick;
			previewTimer.Start();
		}
		private void OnPreviewTimerTick(object sender, EventArgs e)
		{
			try
			{
				if (PreviewFile == null)
				{
					if (previewTimer != null) previewTimer.Stop();
					return;
				}
				// Each tick adds one second. For example, the 15th tick gives 15 * 1000 = 15000 >=
				// PreviewLimitMs, which stops the timer and shows the buy prompt.
				previewSeconds++;
				// An entitlement gained during the preview hides the prompt and ends the count.
				if (PurchaseFlow.HasEntitlement())
				{
					PreviewFile.DisplayBuy = false;
					if (previewTimer != null) { previewTimer.Stop(); }
					return;
				}
				if ((previewSeconds * 1000) >= PreviewLimitMs)
				{
					if (previewTimer != null) previewTimer.Stop();
					PreviewFile.DisplayBuy = true;

					if (Engine.PlayState == PlayState.Running)
					{
						// IsChecked true is the paused look, matching the Running branch of
						// OnPlayPauseClick.
						PlayPauseToggle.IsChecked = true;
						Engine?.ChangePlayState(true);
					}
				}
			}
			catch
			{
				if (previewTimer != null) previewTimer.Stop();
			}
		}

		private void OnMediaEnded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Playback ending shows the buy prompt only for users without an entitlement whose
				// position reached 15000; the toggle switches to its paused look either way.
				PreviewFile.DisplayBuy = (!PurchaseFlow.HasEntitlement()) ? Engine.Position >= PreviewLimitMs : false;
				PlayPauseToggle.IsChecked = true;
				if (previewTimer != null) previewTimer.Stop();
			}
			catch { }
		}

		private void OnVideoAreaMouseUp(object sender, MouseButtonEventArgs e)
		{
			OnPlayPauseClick(null, null);
		}
		private void OnPlayPauseClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Stopped restarts from 0, Paused resumes, and Running pauses and stops the count.
				switch (Engine.PlayState)
				{
					case PlayState.Stopped:
						PreviewFile.DisplayBuy = false;
						PlayPauseToggle.IsChecked = false;
						// Stays true until OnRestartSeekCompleted clears it on the dispatcher.
						Engine.IsPosDraging = true;
						Engine.Position = 0;
						Engine.SeekTo(0, () => OnRestartSeekCompleted());
						Engine.ChangePlayState(false);
						previewSeconds = 0;
						// Restarts only an existing timer; the count was just zeroed, so the trial
						// starts over.
						if (previewTimer != null) { previewTimer.Start(); }
						break;
					case PlayState.Paused:
						PlayPauseToggle.IsChecked = false;
						if (Engine.Position < PreviewLimitMs)
						{
							PreviewFile.DisplayBuy = false;
						}
						else if (!PurchaseFlow.HasEntitlement() && Engine.Position >= PreviewLimitMs)//条件加上免费会员区分非免费会员
						{
							// A user without an entitlement at or past the limit is rewound to 0
							// with a fresh count, while users below the limit resume where they
							// are.
							PreviewFile.DisplayBuy = false;
							Engine.IsPosDraging = true;
							Engine.Position = 0;
							Engine.SeekTo(0, () => OnResumeSeekCompleted());
							previewSeconds = 0;
						}
						Engine.ChangePlayState(false);
						// Cleared at once, even if the rewind seek is still pending; EndResumeDrag
						// clears it again when that seek completes.
						Engine.IsPosDraging = false;
						previewTimer?.Start();
						break;
					case PlayState.Running:
						PlayPauseToggle.IsChecked = true;
						Engine.ChangePlayState(true);
						if (previewTimer != null) previewTimer.Stop();
						break;
				}

			}
			catch
			{
			}
		}

		private void OnProgressMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The seek to the chosen position happens in OnProgressMouseUp.
			Engine.IsPosDraging = true;
		}

		private void OnProgressMouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Seeks to the floored position, so 12345.7 becomes 12345; entitled users stop
				// after this seek.
				Engine?.SeekTo((ulong)Math.Floor(Engine.Position), () => OnProgressSeekCompleted());
				if (PurchaseFlow.HasEntitlement()) return;
				// Dragging back below the limit while the prompt shows hides it and resumes play.
				if (Engine.Position < PreviewLimitMs && PreviewFile.DisplayBuy)
				{
					PreviewFile.DisplayBuy = false; PlayPauseToggle.IsChecked = false;
					Engine.ChangePlayState(false);
				}
			}
			catch { }
		}

		private void OnProgressValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				// Applies only to non-enhanced media for users without an entitlement, because the
				// timer handles enhanced video.
				if (PurchaseFlow.HasEntitlement() || (Engine.MediaType == MediaType.EnhancedVideo)) return;
				if ((e.NewValue >= PreviewLimitMs) && !PurchaseFlow.HasEntitlement())
				{
					{
						// Crossing 15000 shows the prompt once and pauses only if the media is
						// running.
						if (!PreviewFile.DisplayBuy)
						{
							PreviewFile.DisplayBuy = true;
							if (Engine.PlayState == PlayState.Running)
							{
								PlayPauseToggle.IsChecked = true; Engine.ChangePlayState(true);
							}
						}
					}

				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Seek callbacks clear IsPosDraging through a synchronous Invoke on Engine's Dispatcher;
		/// if Engine or its Dispatcher is null, the flag stays as it is.
		/// </summary>
		private void OnRestartSeekCompleted() {
			if (this.Engine?.Dispatcher != null)
				this.Engine.Dispatcher.Invoke(EndRestartDrag);
		}
		private void EndRestartDrag() { this.Engine.IsPosDraging = false; }
		private void OnResumeSeekCompleted() {
			if (this.Engine?.Dispatcher != null)
				this.Engine.Dispatcher.Invoke(EndResumeDrag);
		}
		private void EndResumeDrag() { this.Engine.IsPosDraging = false; }
		private void OnProgressSeekCompleted() {
			if (this.Engine?.Dispatcher != null)
				this.Engine.Dispatcher.Invoke(EndProgressDrag);
		}
		private void EndProgressDrag() { this.Engine.IsPosDraging = false; }
	}
}
