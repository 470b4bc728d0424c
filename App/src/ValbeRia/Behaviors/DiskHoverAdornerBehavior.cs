/*
 * Attaches a hover adorner helper to a FrameworkElement when the IsEnabled attached property
 * becomes true, and tears it down when it turns false. The helper is kept per element in the
 * private _Adorner attached property, so each change disposes any existing helper before a new one
 * is made. The helper sends Loaded and MouseEnter to one show handler and Unloaded and MouseLeave
 * to one hide handler; its Dispose unhooks these events, runs the hide handler and clears the
 * adorner.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValbeRia.Behaviors {
	/// <summary>
	/// 为用户控件添加显示悬浮消息的行为特性
	/// </summary>
	public static partial class DiskHoverAdornerBehavior {
		/// <summary>
		/// Private per-element storage for the helper; registered without metadata, so it reads
		/// null until OnIsEnabledChanged sets it.
		/// </summary>
		private static readonly DependencyProperty _adornerProperty = DependencyProperty.RegisterAttached(
			 "_Adorner",
			 typeof(HoverAdorner),
			 typeof(DiskHoverAdornerBehavior));

		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
			 "IsEnabled",
			 typeof(bool),
			 typeof(DiskHoverAdornerBehavior),
			 new PropertyMetadata(false, OnIsEnabledChanged));

		public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.RegisterAttached(
			 "ContentTemplate",
			 typeof(DataTemplate),
			 typeof(DiskHoverAdornerBehavior));

		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
			 "Command",
			 typeof(ICommand),
			 typeof(DiskHoverAdornerBehavior));

		public static bool GetIsEnabled(
			 DependencyObject element) {
			return (bool)element.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(
			 DependencyObject element,
			 bool value) {
			element.SetValue(IsEnabledProperty, value);
		}

		public static DataTemplate GetContentTemplate(
			 DependencyObject element) {
			return (DataTemplate)element.GetValue(ContentTemplateProperty);
		}

		public static void SetContentTemplate(
			 DependencyObject element,
			 DataTemplate value) {
			element.SetValue(ContentTemplateProperty, value);
		}

		public static ICommand GetCommand(
			 DependencyObject element) {
			return (ICommand)element.GetValue(CommandProperty);
		}

		public static void SetCommand(
			 DependencyObject element,
			 ICommand value) {
			element.SetValue(CommandProperty, value);
		}

		public static readonly DependencyProperty IsHoveringProperty = DependencyProperty.RegisterAttached(
			 "IsHovering",
			 typeof(bool),
			 typeof(DiskHoverAdornerBehavior),
			 new PropertyMetadata(false));
		public static bool GetIsHovering(
			DependencyObject element) {
			return (bool)element.GetValue(IsHoveringProperty);
		}

		public static void SetIsHovering(
			 DependencyObject element,
			 bool value) {
			element.SetValue(IsHoveringProperty, value);
		}

		private static void OnIsEnabledChanged(
			 DependencyObject dependencyObject,
			 DependencyPropertyChangedEventArgs e) {
			var element = dependencyObject as FrameworkElement;
			if (element == null || DesignerProperties.GetIsInDesignMode(element)) {
				return;
			}

			// The existing helper is disposed and removed first so its event subscriptions and
			// adorner do not outlive the setting; on a change to false nothing replaces it.
			var adorner = (HoverAdorner)element.GetValue(_adornerProperty);
			if (adorner != null) {
				adorner.Dispose();
				element.ClearValue(_adornerProperty);
			}

			if ((bool)e.NewValue) {
				element.SetValue(_adornerProperty, new HoverAdorner(element));
			}
		}
		/// <summary>
		/// Hover触发Adorner
		/// </summary>
		private sealed partial class HoverAdorner : IDisposable {
			private readonly FrameworkElement _element;
			private ScrollViewer _scrollViewer;
			private AdornerLayer _adornerLayer;
			private ShadowFrameAdorner _hoverAdorner;
			private ContentControl _contentControl;
			private bool _disposed;

			public HoverAdorner(
				 FrameworkElement element) {
				_element = element;

				// Loaded shares the mouse-enter handler and Unloaded the mouse-leave handler, so
				// loading and unloading the element run the same show and hide paths as the
				// pointer entering and leaving.
				_element.Loaded += OnElementMousedOver;
				_element.Unloaded += OnElementMouseLeave;

				_element.MouseEnter += OnElementMousedOver;
				_element.MouseLeave += OnElementMouseLeave;

				// When enabled on an element that is already loaded, its Loaded event has already
				// passed, so the show path runs at once.
				if (_element.IsLoaded) {
					OnElementMousedOver();
				}
			}
			public void Dispose() {
				// Dispose may be called more than once; the flag makes every call after the first
				// do nothing.
				if (_disposed) {
					return;
				}

				_disposed = true;

				_element.Loaded -= OnElementMousedOver;
				_element.Unloaded -= OnElementMouseLeave;

				_element.MouseEnter -= OnElementMousedOver;
				_element.MouseLeave -= OnElementMouseLeave;

				OnElementMouseLeave();

				ClearAdornerIfAny();
			}
		}
	}
}
