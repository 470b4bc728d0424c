/*
 * Plays an audio preview of a disk file and stops free listening at a preview limit. Setting
 * Source (bound to the file's preview content) triggers LoadSource, which resets the player and
 * registers a completion callback. The handlers for toggle clicks, seeking and position changes
 * then keep the play toggle, the player state and the file's DisplayBuy flag in step. Whenever the
 * position reaches previewLimit without an entitlement, DisplayBuy turns on; seeking back below it
 * or restarting turns it off.
 */
using ValbeRia.Controls;
using ValbeRia.Manages;
using ValbeRia.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SytaRel;
using SytaRel.Models;

namespace App
{
	public sealed partial class PreviewPlayer3 : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Cover shown for every audio preview; it is created once per control and reassigned on
		/// each load.
		/// </summary>
		private readonly BitmapImage audioCover = new BitmapImage(new Uri(StringTable.Get(2051034726)));
		public PreviewPlayer3()
		{
			// The bindings below need the DataContext of the named parts set up by
			// InitializeComponent.
			InitializeComponent();
			// PreviewFile and Source are registered under hidden names, which a XAML Binding can't
			// reach: they are bound here to the preview's file, PreviewFile first.
			base.SetBinding(PreviewFileProperty, new Binding());
			base.SetBinding(SourceProperty, new Binding(nameof(PreviewDiskFile.PreviewContent)));
		}
		public PreviewDiskFile PreviewFile
		{
			get
			{
				object result;
				result = this.GetValue(PreviewFileProperty);
				return (PreviewDiskFile)result;
			}
			set
			{
				base.SetValue(PreviewFileProperty, value);
			}
		}
		public string Source
		{
			get
			{
				object result;
				result = this.GetValue(SourceProperty);
				return (string)result;
			}
			set
			{
				base.SetValue(SourceProperty, value);
			}
		}
		public event RoutedEventHandler MediaOpened
		{
			add
			{
				base.AddHandler(MediaOpenedEvent, value);
			}
			remove
			{
				base.RemoveHandler(MediaOpenedEvent, value);
			}
		}
		private void RaiseMediaOpened()
		{
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(MediaOpenedEvent);
			base.RaiseEvent(routedEventArgs);
		}
		/// <summary>
		/// Has no change callback, so a new PreviewFile is only picked up on the next Source
		/// change.
		/// </summary>
		public static readonly DependencyProperty PreviewFileProperty = DependencyProperty.Register(StringTable.Get(2051034677), typeof(PreviewDiskFile), typeof(PreviewPlayer3), new PropertyMetadata(null));
		/// <summary>
		/// Each Source change reloads the player through OnSourceChanged.
		/// </summary>
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(StringTable.Get(2051032361), typeof(string), typeof(PreviewPlayer3), new PropertyMetadata(null, new PropertyChangedCallback(OnSourceChanged)));
		/// <summary>
		/// Direct routing means only handlers attached to this control receive the event.
		/// </summary>
		public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent(StringTable.Get(2051034631), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewPlayer3));
		private static readonly double previewLimit = 15000.0;
		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var previewPlayer = d as PreviewPlayer3;
			if (e.Property == SourceProperty)
			{
				previewPlayer.LoadSource();
			}
		}
		private void LoadSource()
		{
			var previewFile = this.PreviewFile;
			// Both are needed: DiskFile, the Id and the device id all come from them.
			if (previewFile == null || this.Source == null)
			{
				return;
			}
			try
			{
				// Player position, drag flag, buy prompt and toggle are reset so no state from the
				// previous file carries over.
				base.Visibility = Visibility.Hidden;
				player.NaturalDuration = 0.0;
				player.IsPosDraging = false;
				this.PreviewFile.DisplayBuy = false;
				playToggle.IsChecked = new bool?(false);
				player.SetStorageInfos(this.PreviewFile.DiskFile.Storage);
				player.SetSourcePath(this.PreviewFile.DiskFile.SourcePath);
				coverImage.Source = audioCover;
				this.player.DeviceId = string.Empty;
				this.player.MediaType = MediaType.Audio;
				// Device id is the Source text with the file-specific, Id-based prefix removed.
				this.player.DeviceId = this.Source.Replace(string.Format(StringTable.Get(2051034641), this.PreviewFile.DiskFile.Id), string.Empty);
				// Drops every registered completion callback, not just this control's, so only
				// OnOperationCompleted remains; delegate equality by target and method lets the
				// fresh Action match an earlier one.
				DiskFileOperations.RemoveAllCompletionCallbacks();
				DiskFileOperations.RemoveCompletionCallback(new Action(this.OnOperationCompleted));
				DiskFileOperations.AddCompletionCallback(new Action(this.OnOperationCompleted));
			}
			catch
			{
				// On failure listeners still get MediaOpened, with the status telling them loading
				// failed.
				this.PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
				this.RaiseMediaOpened();
			}
		}
		private void OnOperationCompleted()
		{
			try
			{
				// Acts only while Running, so OnPlayToggleClick always takes its Running branch
				// here.
				if (this.player == null || this.player.PlayState != PlayState.Running)
				{
					return;
				}
				this.OnPlayToggleClick(null, null);
			}
			catch
			{
			}
		}
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Matches the Action added in LoadSource by target and method, so this instance's
				// callback is removed.
				DiskFileOperations.RemoveCompletionCallback(new Action(this.OnOperationCompleted));
				this.player.Source = null;
				this.player?.Release();
				ImageExtensions.ReleaseImageStream(this.coverImage.Source);
			}
			catch
			{
			}
		}
		private void OnMediaOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				var previewFile = this.PreviewFile;
				// Example: with no entitlement and Position at or past previewLimit, the buy
				// prompt shows as soon as media opens.
				previewFile.DisplayBuy = (!PurchaseFlow.HasEntitlement() && player.Position >= PreviewPlayer3.previewLimit);
				playToggle.IsChecked = new bool?(true);
			}
			catch
			{
			}
		}
		private void OnVideoAreaClick(object sender, MouseButtonEventArgs e)
		{
			this.OnPlayToggleClick(null, null);
		}
		private void OnPlayToggleClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The toggle's IsChecked is always set to the same value passed to
				// ChangePlayState.
				switch (this.player.PlayState)
				{
					case PlayState.Stopped:
						this.PreviewFile.DisplayBuy = false;
						playToggle.IsChecked = new bool?(false);
						// IsPosDraging stays true until the seek callback clears it on the UI
						// thread.
						player.IsPosDraging = true;
						player.Position = 0.0;
						player.SeekTo(0UL, delegate ()
						{
							this.player?.Dispatcher?.Invoke(delegate ()
							{
								player.IsPosDraging = false;
							});
						});
						player.ChangePlayState(false);
						player.IsPosDraging = false;
						break;
					case PlayState.Paused:
						playToggle.IsChecked = new bool?(false);
						// Below the limit, resume from the current position; past it without
						// entitlement, rewind to the start first.
						if (player.Position < PreviewPlayer3.previewLimit)
						{
							this.PreviewFile.DisplayBuy = false;
						}
						else if (!PurchaseFlow.HasEntitlement() && player.Position >= PreviewPlayer3.previewLimit)
						{
							this.PreviewFile.DisplayBuy = false;
							player.IsPosDraging = true;
							player.Position = 0.0;
							player.SeekTo(0UL, delegate ()
							{
								this.player?.Dispatcher?.Invoke(delegate ()
								{
									player.IsPosDraging = false;
								});
							});
						}
						player.ChangePlayState(false);
						player.IsPosDraging = false;
						break;
					case PlayState.Running:
						playToggle.IsChecked = new bool?(true);
						player.ChangePlayState(true);
						break;
				}
			}
			catch
			{
			}
		}
		private void OnSeekMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.player.IsPosDraging = true;
		}
		private void OnSeekMouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var previewPlayer = this;
				// Seeks to the whole part of Position, e.g. 12345.7 becomes 12345.
				previewPlayer.player.SeekTo((ulong)Math.Floor(this.player.Position), delegate ()
				{
					this.player?.Dispatcher?.Invoke(delegate ()
					{
						player.IsPosDraging = false;
					});
				});
				if (PurchaseFlow.HasEntitlement())
				{
					return;
				}
				// Dragging back under the limit while the buy prompt is up hides the prompt and
				// changes play state as a Paused toggle does.
				if (this.player.Position < previewLimit && this.PreviewFile.DisplayBuy)
				{
					this.PreviewFile.DisplayBuy = false;
					this.playToggle.IsChecked = new bool?(false);
					this.player.ChangePlayState(false);
				}
			}
			catch
			{
			}
		}
		private void OnPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				if (PurchaseFlow.HasEntitlement())
				{
					return;
				}
				// The DisplayBuy check makes this act once per crossing of the limit rather than
				// on every position tick.
				if (e.NewValue >= previewLimit && !PurchaseFlow.HasEntitlement() && !this.PreviewFile.DisplayBuy)
				{
					this.PreviewFile.DisplayBuy = true;
					if (this.player.PlayState == PlayState.Running)
					{
						this.playToggle.IsChecked = new bool?(true);
						this.player.ChangePlayState(true);
					}
				}
			}
			catch
			{
			}
		}
	}
}
