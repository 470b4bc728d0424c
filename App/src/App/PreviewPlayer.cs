/*
 * Previews a media file in a UserControl. For users without an entitlement from PurchaseFlow, it
 * stops playback at PreviewLimit and sets PreviewFile.DisplayBuy. Setting Source loads the file,
 * choosing the repaired path when the repair succeeded. The player's open result arrives in
 * OnPlayerMediaOpened, which starts playback and a one-second trial timer. The timer, the seek
 * handlers and the play toggle all check the limit and share elapsedSeconds, trialTimer and
 * DisplayBuy. PreviewFile must be set before Source, because loading does nothing without it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ValbeRia.Models;
using TS.Media;

namespace App;

public sealed partial class PreviewPlayer : UserControl
	{
		public static readonly DependencyProperty PreviewFileProperty = DependencyProperty.Register(StringTable.Get(2051034677), typeof(PreviewRepairFile), typeof(PreviewPlayer), new PropertyMetadata());

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(StringTable.Get(2051032361), typeof(string), typeof(PreviewPlayer), new PropertyMetadata(null, OnSourceChanged));

		public static readonly RoutedEvent MediaOpenedEvent = EventManager.RegisterRoutedEvent(StringTable.Get(2051034631), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewPlayer));

		/// <summary>
		/// Compared both with elapsedSeconds * 1000 and with player.Position. The timer reaches it
		/// on its 15th tick, since 15 * 1000 = 15000.
		/// </summary>
		private static readonly double PreviewLimit = 15000.0;

		/// <summary>
		/// Created only by StartTrialTimer and never created for entitled users, so every use goes
		/// through ?.; the play toggle's Start calls do nothing until a file has opened without an
		/// entitlement.
		/// </summary>
		private DispatcherTimer? trialTimer;

		/// <summary>
		/// Counts timer ticks since playback last began from the start. It is reset on load, on a
		/// restart from Stopped, and on a rewind past the limit.
		/// </summary>
		private int elapsedSeconds;

		public PreviewPlayer()
		{
			InitializeComponent();
		}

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

		private void RaiseMediaOpened()
		{
			RoutedEventArgs e = new (MediaOpenedEvent);
			RaiseEvent(e);
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == SourceProperty)
			{
				(d as PreviewPlayer)!.LoadSource();
			}
		}

		private void LoadSource()
		{
			// A Source set while PreviewFile is still null loads nothing and is not retried later.
			if (PreviewFile == null)
			{
				return;
			}

			try
			{
				Visibility = Visibility.Hidden;
				player.IsPosDraging = false;
				player.NaturalDuration = 0.0;
				PreviewFile.DisplayBuy = false;
				playToggle.IsChecked = false;
				elapsedSeconds = 0;
				trialTimer?.Stop();
				Visibility = Visibility.Hidden;
				player.IsPosDraging = false;
				player.NaturalDuration = 0.0;
				playToggle.IsChecked = false;
				// If building the Uri fails, the catch marks the preview failed and still raises
				// MediaOpened so listeners learn the outcome. A successful open reports through
				// OnPlayerMediaOpened instead.
				player.Source = new Uri((PreviewFile.File.Status == RepairStatus.Success) ? PreviewFile.File.RepairPath : PreviewFile.File.FilePath);
			}
			catch (Exception)
			{
				PreviewFile.PreviewStatus = PreviewStatus.PreviewFailed;
				RaiseMediaOpened();
			}
		}

		/// <summary>
		/// Stops the timer, clears the source and disposes the player; any error during this
		/// teardown is swallowed.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				trialTimer?.Stop();
				elapsedSeconds = 0;
				player.Source = null;
				player.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// An opened file shows and plays from the start with the trial timer running; a file that
		/// fails to open marks the preview failed. Either way MediaOpened tells the listeners.
		/// </summary>
		private void OnPlayerMediaOpened(object sender, MediaOpenedEventArgs e)
		{
			try
			{
				if (e.IsSucceed)
				{
					Visibility = Visibility.Visible;
					player.IsPosDraging = true;
					player.Position = 0.0;
					player.IsPosDraging = false;
					playToggle.IsChecked = false;
					player.Play();
					StartTrialTimer();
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
				RaiseMediaOpened();
			}
		}

		/// <summary>
		/// Stops any earlier timer before replacing it. Entitled users get no timer, so no time
		/// limit is enforced for them.
		/// </summary>
		private void StartTrialTimer()
		{
			trialTimer?.Stop();
			if (PurchaseFlow.HasEntitlement())
			{
				return;
			}

			trialTimer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(1.0)
			};
			trialTimer.Tick += OnTrialTick;
			trialTimer.Start();
		}

		private void OnTrialTick(object? sender, EventArgs e)
		{
			try
			{
				if (PreviewFile == null)
				{
					trialTimer?.Stop();
					return;
				}

				// Once PurchaseFlow reports an entitlement, the next tick clears DisplayBuy and
				// stops the timer. Otherwise, on the 15th tick the timer stops, DisplayBuy is set,
				// and a playing file is paused.
				elapsedSeconds++;
				if (PurchaseFlow.HasEntitlement())
				{
					PreviewFile.DisplayBuy = false;
					trialTimer?.Stop();
				}
				else if ((double)(elapsedSeconds * 1000) >= PreviewLimit)
				{
					trialTimer?.Stop();
					PreviewFile.DisplayBuy = true;
					if (player.PlayState == FilterState.Playing)
					{
						playToggle.IsChecked = true;
						player.Pause();
					}
				}
			}
			catch
			{
				trialTimer?.Stop();
			}
		}

		private void OnMediaCompleted(object? sender, RoutedEventArgs e)
		{
			try
			{
				// DisplayBuy becomes true only when the file ran to or past the limit without an
				// entitlement. IsChecked true is the state this control sets whenever playback is
				// not running.
				PreviewFile.DisplayBuy = !PurchaseFlow.HasEntitlement() && player.Position >= PreviewLimit;
				playToggle.IsChecked = true;
				trialTimer?.Stop();
			}
			catch
			{
			}
		}

		private void OnSurfaceMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the video surface goes through the same toggle; the null arguments are
			// never read.
			OnPlayToggleClick(null, null);
		}

		/// <summary>
		/// Acts on the current FilterState. Stopped restarts from zero with a fresh count, and
		/// Paused resumes, first rewinding to zero when past the limit without an entitlement.
		/// Playing pauses and stops the timer, and any other state does nothing.
		/// </summary>
		private void OnPlayToggleClick(object? sender, RoutedEventArgs? e)
		{
			try
			{
				FilterState playState = player.PlayState;
				switch (playState)
				{
					default:
						return;
					case FilterState.Stopped:
						PreviewFile.DisplayBuy = false;
						playToggle.IsChecked = false;
						player.IsPosDraging = true;
						player.Position = 0.0;
						player.IsPosDraging = false;
						player.Play();
						elapsedSeconds = 0;
						trialTimer?.Start();
						break;
					case FilterState.Paused:
						playToggle.IsChecked = false;
						if (player.Position >= PreviewLimit)
						{
							if (!PurchaseFlow.HasEntitlement())
							{
								PreviewFile.DisplayBuy = false;
								player.IsPosDraging = true;
								player.Position = 0.0;
								elapsedSeconds = 0;
							}
						}
						else
						{
							PreviewFile.DisplayBuy = false;
						}

						player.Play();
						player.IsPosDraging = false;
						trialTimer?.Start();
						break;
					case FilterState.Playing:
						playToggle.IsChecked = true;
						player.Pause();
						trialTimer?.Stop();
						break;
				}
			}
			catch
			{
			}
		}

		private void OnSeekMouseDown(object sender, MouseButtonEventArgs e)
		{
			player.IsPosDraging = true;
		}

		private void OnSeekMouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				player.IsPosDraging = false;
				// Dragging back under the limit while DisplayBuy is showing clears it and resumes
				// playback.
				if (!PurchaseFlow.HasEntitlement() && player.Position < PreviewLimit && PreviewFile.DisplayBuy)
				{
					PreviewFile.DisplayBuy = false;
					playToggle.IsChecked = false;
					player.Play();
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
				// Moving the seek value to or past the limit without an entitlement sets
				// DisplayBuy once and pauses a playing file. Later moves while it is already set
				// change nothing.
				if (PurchaseFlow.HasEntitlement() || e.NewValue < PreviewLimit)
				{
					return;
				}

				if (!PreviewFile.DisplayBuy)
				{
					PreviewFile.DisplayBuy = true;
					if (player.PlayState == FilterState.Playing)
					{
						playToggle.IsChecked = true;
						player.Pause();
					}
				}
			}
			catch
			{
			}
		}
	}
