/*
 * Animates a ProgressBar's Value from 0 to 99 over Duration while Status is Repairing. Any other
 * status removes the animation. Attaching and every Status change call UpdateAnimation, and
 * detaching stops it.
 */
using ValbeRia.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using TS.MvvmLight.Interactivity;

namespace ValbeRia.Behaviors
{
	public class ProgressBarBehavior : Behavior<ProgressBar>
	{
		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(RuntimeGuard.dpy(2051033858), typeof(Duration), typeof(ProgressBarBehavior), new PropertyMetadata(default(Duration)));

		public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(RuntimeGuard.dpy(2051033875), typeof(RepairStatus), typeof(ProgressBarBehavior), new PropertyMetadata(RepairStatus.Wait, OnStatusChanged));

		public Duration Duration
		{
			get
			{
				return (Duration)GetValue(DurationProperty);
			}
			set
			{
				SetValue(DurationProperty, value);
			}
		}

		public RepairStatus Status
		{
			get
			{
				return (RepairStatus)GetValue(StatusProperty);
			}
			set
			{
				SetValue(StatusProperty, value);
			}
		}

		private static void OnStatusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
            // Changes before the behavior is attached are ignored; OnAttached applies whatever
            // Status holds by then.
            if (sender is ProgressBarBehavior progressBarBehavior && progressBarBehavior.AssociatedObject != null)
			{
				progressBarBehavior.UpdateAnimation();
			}
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			UpdateAnimation();
		}

		protected override void OnDetaching()
		{
			StopAnimation();
			base.OnDetaching();
		}

		private void UpdateAnimation()
		{
			ProgressBar associatedObject = base.AssociatedObject;
			if (associatedObject == null)
			{
				return;
			}
			// Stopping first means each call restarts from 0, and a status other than Repairing
			// leaves Value at its non-animated value.
			StopAnimation();
			if (Status == RepairStatus.Repairing)
			{
				// It stops at 99, and HoldEnd keeps it there after Duration until Status changes
				// and the animation is removed.
				DoubleAnimation from = new DoubleAnimation
				{
					BeginTime = TimeSpan.Zero,
					Duration = Duration,
					From = 0.0,
					To = 99.0,
					FillBehavior = FillBehavior.HoldEnd
				};
				associatedObject.BeginAnimation(RangeBase.ValueProperty, from, HandoffBehavior.SnapshotAndReplace);
			}
		}

		private void StopAnimation()
		{
			if (base.AssociatedObject != null)
			{
				// Passing null removes the animation from Value.
				base.AssociatedObject.BeginAnimation(RangeBase.ValueProperty, null);
			}
		}
	}
}
