/*
 * A ComboBox whose template holds three ListBoxes named PART_Artist, PART_Editor and PART_Camera.
 * It keeps SelectCount equal to the total number of items selected across them. OnApplyTemplate
 * finds the parts, creates select-all and unselect-all commands bound to handlers, and hooks
 * Loaded and Unloaded so that each list box reports selection changes only while it is loaded.
 * Changing any items-source property clears that list's selection and recounts. When SelectCount
 * becomes 0, the UnselectAll event is raised.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

/// <summary>
/// MultiListComboBox: 多选值的ComboBox控件
/// </summary>
[TemplatePart(Name = "PART_Artist", Type = typeof(ListBox))]
[TemplatePart(Name = "PART_Editor", Type = typeof(ListBox))]
[TemplatePart(Name = "PART_Camera", Type = typeof(ListBox))]
public sealed class MultiListComboBox : ComboBox {
	#region Members
	/// <summary>
	/// These stay null until OnApplyTemplate finds a part of type ListBox. Every use below
	/// null-checks them, so a template that lacks a part simply counts it as zero.
	/// </summary>
	private ListBox artistListBox;
	private ListBox editorListBox;
	private ListBox cameraListBox;

	//The DependencyProperties of ArtistItemsSource, EditorItemsSource, and CameraItemsSource,
	//which are equivalent to the ItemsSource of the standard combox's ItemsSource.
	//设置Artist、Editor、Camera的源数据。
	public static readonly DependencyProperty ArtistItemsSourceProperty;
	public static readonly DependencyProperty EditorItemsSourceProperty;
	public static readonly DependencyProperty CameraItemsSourceProperty;

	/// <summary>
	/// Both commands are replaced with new instances whenever the template is applied with all
	/// three parts present, so a command assigned from outside does not survive a template reapply.
	/// </summary>
	public static readonly DependencyProperty SelectAllCommandProperty;
	public static readonly DependencyProperty UnselectAllCommandProperty;

	/// <summary>
	/// SelectCount holds the sum of the three lists' selected items. Its change callback raises
	/// UnselectAll on reaching 0.
	/// </summary>
	public static readonly DependencyProperty SelectCountProperty;
	public static readonly DependencyProperty PopupAnimationProperty;
	/// <summary>
	/// The popup settings default to Slide, an offset of -10 on each axis and Bottom placement.
	/// This class only stores these values.
	/// </summary>
	public static readonly DependencyProperty VerticalOffsetProperty;
	public static readonly DependencyProperty HorizontalOffsetProperty;
	public static readonly DependencyProperty PlacementProperty;

	//Routed events & external dependency properties exposed by the control
	//The UnselectAll event occurs when the control clears all selected items and SelectedItems is empty.
	//当控件清除所有选中项后，选中项为空，会产生UnselectAll事件
	public static readonly RoutedEvent SelectionStateChangedEvent;
	/// <summary>
	/// UnselectAll and SelectAll use Direct routing, so only handlers on this control receive them,
	/// while SelectionStateChanged bubbles.
	/// </summary>
	public static readonly RoutedEvent UnselectAllEvent;
	public static readonly RoutedEvent SelectAllEvent;
	#endregion
	#region Methods

	/// <summary>
	/// The three items-source properties share OnItemsSourceChanged, which tells them apart by
	/// e.Property.
	/// </summary>
	static MultiListComboBox() {
		//Dependency Properties, which bind the ItemSource property to external use.
		ArtistItemsSourceProperty = DependencyProperty.Register("ArtistItemsSource", typeof(IEnumerable), typeof(MultiListComboBox), new PropertyMetadata(null, OnItemsSourceChanged));
		EditorItemsSourceProperty = DependencyProperty.Register("EditorItemsSource", typeof(IEnumerable), typeof(MultiListComboBox), new PropertyMetadata(null, OnItemsSourceChanged));
		CameraItemsSourceProperty = DependencyProperty.Register("CameraItemsSource", typeof(IEnumerable), typeof(MultiListComboBox), new PropertyMetadata(null, OnItemsSourceChanged));
		//Dependency properties to which the SelectAllCommand and UnselectAllCommand properties are bound to external use.
		SelectAllCommandProperty = DependencyProperty.Register("SelectAllCommand", typeof(RoutedUICommand), typeof(MultiListComboBox), new PropertyMetadata(null));
		UnselectAllCommandProperty = DependencyProperty.Register("UnselectAllCommand", typeof(RoutedUICommand), typeof(MultiListComboBox), new PropertyMetadata(null));
		//Dependency Properties
		SelectCountProperty = DependencyProperty.Register("SelectCount", typeof(int), typeof(MultiListComboBox), new PropertyMetadata(0, SelectCountChanged));
		PopupAnimationProperty = DependencyProperty.Register("PopupAnimation", typeof(PopupAnimation), typeof(MultiListComboBox), new PropertyMetadata(PopupAnimation.Slide));
		VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(MultiListComboBox), new PropertyMetadata(-10d));
		HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(MultiListComboBox), new PropertyMetadata(-10d));
		PlacementProperty = DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(MultiListComboBox), new PropertyMetadata(PlacementMode.Bottom));
		//Routing Event
		SelectionStateChangedEvent = EventManager.RegisterRoutedEvent("SelectionStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiListComboBox));
		UnselectAllEvent = EventManager.RegisterRoutedEvent("UnselectAll", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MultiListComboBox));
		SelectAllEvent = EventManager.RegisterRoutedEvent("SelectAll", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MultiListComboBox));
	}

	public override void OnApplyTemplate() {
		base.OnApplyTemplate();
		artistListBox = Template.FindName("PART_Artist", this) as ListBox;
		editorListBox = Template.FindName("PART_Editor", this) as ListBox;
		cameraListBox = Template.FindName("PART_Camera", this) as ListBox;
		// If any part is missing, no commands are created and no Loaded or Unloaded handlers are
		// attached, but the fields still keep the parts that were found.
		if (artistListBox != null && editorListBox != null && cameraListBox != null) {
			SelectAllCommand = new RoutedUICommand();
			UnselectAllCommand = new RoutedUICommand();
			this.CommandBindings.Add(new CommandBinding(SelectAllCommand, OnSelectAllExecuted));
			this.CommandBindings.Add(new CommandBinding(UnselectAllCommand, OnUnselectAllExecuted));
			// Removing each handler before adding it keeps a repeated template application from
			// subscribing twice.
			artistListBox.Loaded -= OnListBoxLoaded;
			artistListBox.Loaded += OnListBoxLoaded;
			artistListBox.Unloaded -= OnListBoxUnloaded;
			artistListBox.Unloaded += OnListBoxUnloaded;

			editorListBox.Loaded -= OnListBoxLoaded;
			editorListBox.Loaded += OnListBoxLoaded;
			editorListBox.Unloaded -= OnListBoxUnloaded;
			editorListBox.Unloaded += OnListBoxUnloaded;

			cameraListBox.Loaded -= OnListBoxLoaded;
			cameraListBox.Loaded += OnListBoxLoaded;
			cameraListBox.Unloaded -= OnListBoxUnloaded;
			cameraListBox.Unloaded += OnListBoxUnloaded;
		}
	}

	#region CallBack
	//If the source has changed, change the controls SelectedItems
	private static void OnItemsSourceChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
		MultiListComboBox ctl = (MultiListComboBox)target;
		// Before the template is applied the list box is null, so only the recount below runs.
		if (e.Property == ArtistItemsSourceProperty) {
			ctl.artistListBox?.UnselectAll();
		} else if (e.Property == EditorItemsSourceProperty) {
			ctl.editorListBox?.UnselectAll();
		} else if (e.Property == CameraItemsSourceProperty) {
			ctl.cameraListBox?.UnselectAll();
		}
		// The recount reads the list boxes directly and ignores both arguments, so null is
		// acceptable here.
		ctl.OnListBoxSelectionChanged(null, null);
	}
	//If the value of the select change, trigger the event provide for external use.
	//值改变了，需要出发控件对外的事件
	private static void SelectCountChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
		MultiListComboBox ctl = (MultiListComboBox)target;
		// WPF calls this only when the value actually changes. For example, clearing three
		// selections raises UnselectAll once, and clearing again at 0 raises nothing.
		if (e.NewValue is int && (int)e.NewValue == 0) {
			ctl.RaiseEvent(new RoutedEventArgs(UnselectAllEvent));
		}
	}

	#endregion

	#region Event Handle
	/// <summary>
	/// Detaching on Unloaded stops an unloaded list from updating the count. OnListBoxLoaded
	/// reattaches, removing first so the handler is never attached twice.
	/// </summary>
	private void OnListBoxUnloaded(object sender, RoutedEventArgs e) {
		(sender as ListBox).SelectionChanged -= OnListBoxSelectionChanged;
	}
	private void OnListBoxLoaded(object sender, RoutedEventArgs e) {
		(sender as ListBox).SelectionChanged -= OnListBoxSelectionChanged;
		(sender as ListBox).SelectionChanged += OnListBoxSelectionChanged;
	}
	#endregion

	#region Command Handling
	/// <summary>
	/// The count is recomputed explicitly because a list box's SelectionChanged handler may be
	/// detached. SelectCount is updated before SelectAll is raised, so handlers of that event see
	/// the new total.
	/// </summary>
	private void OnSelectAllExecuted(object sender, ExecutedRoutedEventArgs e) {
		artistListBox?.SelectAll();
		editorListBox?.SelectAll();
		cameraListBox?.SelectAll();
		OnListBoxSelectionChanged(null, null);
		RaiseEvent(new RoutedEventArgs(SelectAllEvent));
	}
	/// <summary>
	/// No event is raised here directly. UnselectAll comes from SelectCountChanged when the recount
	/// drops the total from a nonzero value to 0.
	/// </summary>
	private void OnUnselectAllExecuted(object sender, ExecutedRoutedEventArgs e) {
		artistListBox?.UnselectAll();
		editorListBox?.UnselectAll();
		cameraListBox?.UnselectAll();
		OnListBoxSelectionChanged(null, null);
	}

	/// <summary>
	/// A missing part counts as 0. For example, 2 artists, 0 editors and 1 camera selected give
	/// SelectCount 3.
	/// </summary>
	private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
		int siArtist = artistListBox != null && artistListBox.SelectedItems != null ? artistListBox.SelectedItems.Count : 0;
		int siEditor = editorListBox != null && editorListBox.SelectedItems != null ? editorListBox.SelectedItems.Count : 0;
		int siCamera = cameraListBox != null && cameraListBox.SelectedItems != null ? cameraListBox.SelectedItems.Count : 0;
		SelectCount = siArtist + siEditor + siCamera;
	}
	#endregion
	#endregion
	#region Properties
	public IEnumerable ArtistItemsSource {
		get => (IEnumerable)GetValue(ArtistItemsSourceProperty);
		set => SetValue(ArtistItemsSourceProperty, value);
	}
	public IEnumerable EditorItemsSource {
		get => (IEnumerable)GetValue(EditorItemsSourceProperty);
		set => SetValue(EditorItemsSourceProperty, value);
	}
	public IEnumerable CameraItemsSource {
		get => (IEnumerable)GetValue(CameraItemsSourceProperty);
		set => SetValue(CameraItemsSourceProperty, value);
	}

	public RoutedUICommand SelectAllCommand {
		get => (RoutedUICommand)GetValue(SelectAllCommandProperty);
		set => SetValue(SelectAllCommandProperty, value);
	}
	public RoutedUICommand UnselectAllCommand {
		get => (RoutedUICommand)GetValue(UnselectAllCommandProperty);
		set => SetValue(UnselectAllCommandProperty, value);
	}

	public int SelectCount {
		get => (int)GetValue(SelectCountProperty);
		set => SetValue(SelectCountProperty, value);
	}
	public PopupAnimation PopupAnimation {
		get => (PopupAnimation)GetValue(PopupAnimationProperty);
		set => SetValue(PopupAnimationProperty, value);
	}
	public double VerticalOffset {
		get => (double)GetValue(VerticalOffsetProperty);
		set => SetValue(VerticalOffsetProperty, value);
	}
	public double HorizontalOffset {
		get => (double)GetValue(HorizontalOffsetProperty);
		set => SetValue(HorizontalOffsetProperty, value);
	}
	public PlacementMode Placement {
		get => (PlacementMode)GetValue(PlacementProperty);
		set => SetValue(PlacementProperty, value);
	}
	#endregion
	#region Events

	/// <summary>
	/// Direct routed events, so handlers must be attached to this control itself.
	/// </summary>
	public event RoutedEventHandler UnselectAll {
		add => AddHandler(UnselectAllEvent, value);
		remove => RemoveHandler(UnselectAllEvent, value);
	}
	public event RoutedEventHandler SelectAll {
		add => AddHandler(SelectAllEvent, value);
		remove => RemoveHandler(SelectAllEvent, value);
	}

	#endregion
}
