/*
 * A tag-entry control built on a rich text editor. Each committed tag becomes an InlineUIContainer
 * in the editor's paragraph, and the Run holding the typed text is kept as the last inline. The
 * tagInlines dictionary is kept in step with the bound Items collection both ways: AddTag appends
 * to Items, changes to Items add or remove containers, and tags deleted inside the editor are
 * found in OnEditorTextChanged and removed from Items. Keyboard handling limits input to letters
 * and digits up to TextMaxLength, and Return commits the text as a tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.IO;
using TS.Info;
using TS.Reg.QQ;
using System.Windows.Input;
using TS.Reg.WeChat;
using TS.Reg;
using System.Windows.Documents;
using System.Collections.Specialized;

namespace App
{
    public sealed partial class TagInputBox : UserControl
    {
        /// <summary>
        /// Keys compare case-insensitively, so "abc" and "ABC" count as one tag, while Items holds
        /// the upper-invariant form. Together with inputRun, the paragraph is expected to hold
        /// Count + 1 inlines.
        /// </summary>
        private readonly Dictionary<string, Inline> tagInlines = new Dictionary<string, Inline>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Receives typed text and is moved back to the end of the paragraph whenever a tag is
        /// inserted or other content lands after it.
        /// </summary>
        private Run inputRun;

        public TagInputBox()
        {
            InitializeComponent();

            // Drops whatever the XAML put in the paragraph, so it starts with only inputRun.
            paragraph.Inlines.Clear();
            this.inputRun = new Run()
            {
                BaselineAlignment = BaselineAlignment.Center
            };
            this.paragraph.Inlines.Add(this.inputRun);

            // The two-way binding keeps Text in step with the typed Run. The path uses the same
            // StringTable.dpy argument that registers TextProperty.
            this.SetBinding(TextProperty, new Binding()
            {
                Source = this.inputRun,
                Path = new PropertyPath(StringTable.dpy(2051034294)),
                Mode = BindingMode.TwoWay,
            });

            this.DataContext = this;
        }

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(StringTable.dpy(2051034299),
                                        typeof(bool),
                                        typeof(TagInputBox),
                                        new PropertyMetadata(false));
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }
        public static readonly DependencyProperty DropDownVisiableProperty =
            DependencyProperty.Register(StringTable.dpy(2051034262),
                                        typeof(Visibility),
                                        typeof(TagInputBox),
                                        new PropertyMetadata(Visibility.Visible));
        public Visibility DropDownVisiable
        {
            get { return (Visibility)GetValue(DropDownVisiableProperty); }
            set { SetValue(DropDownVisiableProperty, value); }
        }
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(StringTable.dpy(2051034223), typeof(ObservableCollection<string>), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsChanged)));
        public ObservableCollection<string> Items
        {
            get { return (ObservableCollection<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty HasItemProperty =
            DependencyProperty.Register(StringTable.dpy(2051034227), typeof(bool), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(false));
        public bool HasItem
        {
            get { return (bool)GetValue(HasItemProperty); }
            set { SetValue(HasItemProperty, value); }
        }

        public static readonly DependencyProperty HasTextProperty =
            DependencyProperty.Register(StringTable.dpy(2051034177), typeof(bool), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(false));
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set { SetValue(HasTextProperty, value); }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(StringTable.dpy(2051034199), typeof(ControlTemplate), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(null));
        public ControlTemplate ItemTemplate
        {
            get { return (ControlTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ItemsNumLimitProperty =
            DependencyProperty.Register(StringTable.dpy(2051034144), typeof(int), typeof(TagInputBox),
                                        new PropertyMetadata(10));
        public int ItemsNumLimit
        {
            get { return (int)GetValue(ItemsNumLimitProperty); }
            set { SetValue(ItemsNumLimitProperty, value); }
        }

        /// <summary>
        /// The default limit of 8 characters is enforced both on key press and after each text
        /// change.
        /// </summary>
        public static readonly DependencyProperty TextMaxLengthProperty =
            DependencyProperty.Register(StringTable.dpy(2051034172), typeof(int), typeof(TagInputBox),
                                        new PropertyMetadata(8));
        public int TextMaxLength
        {
            get { return (int)GetValue(TextMaxLengthProperty); }
            set { SetValue(TextMaxLengthProperty, value); }
        }

        public static readonly DependencyProperty IsOutOfRangeProperty =
            DependencyProperty.Register(StringTable.dpy(2051034120), typeof(bool), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(false));
        public bool IsOutOfRange
        {
            get { return (bool)GetValue(IsOutOfRangeProperty); }
            set { SetValue(IsOutOfRangeProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(StringTable.dpy(2051034294), typeof(string), typeof(TagInputBox),
                                        new FrameworkPropertyMetadata(string.Empty));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Runs when Items is replaced: it hooks the new collection, refreshes HasItem and creates
        /// a tag for each existing entry. A null new value does nothing, and exceptions are
        /// swallowed.
        /// </summary>
        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TagInputBox)d;
            try
            {
                if (e.NewValue is ObservableCollection<string>)
                {
                    box.SubscribeItems();
                    box.HasItem = box.Items.Count > 0;
                    // Iterates over a copy because AddTag may append to Items, which would break
                    // an enumerator over the live collection.
                    foreach (var item in box.Items.ToList())
                    {
                        box.AddTag(item);
                    }
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Detaching first keeps the handler attached at most once, even if this runs again for the
        /// same collection.
        /// </summary>
        private void SubscribeItems()
        {
            this.Items.CollectionChanged -= this.OnItemsCollectionChanged;
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
        }

        /// <summary>
        /// Only the first element of NewItems or OldItems is read, and Move and Replace actions are
        /// ignored.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.HasItem = this.Items.Count > 0;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var added = e.NewItems[0].ToString();
                        // Skips tags already shown. This includes the Add raised by AddTag itself,
                        // because AddTag registers the key before appending to Items.
                        if (!tagInlines.ContainsKey(added))
                        {
                            this.AddTag(added);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var removed = e.OldItems[0].ToString();
                        // The key may already be gone when OnEditorTextChanged removed it before
                        // calling Items.Remove.
                        if (!this.tagInlines.ContainsKey(removed))
                        {
                            break;
                        }
                        try
                        {
                            this.paragraph.Inlines.Remove(this.tagInlines[removed]);
                        }
                        catch
                        {
                        }
                        this.IsOutOfRange = false;
                        this.tagInlines.Remove(removed);
                        break;
                    // Clearing Items removes every tag container and also wipes the half-typed
                    // text.
                    case NotifyCollectionChangedAction.Reset:
                        try
                        {
                            this.IsOutOfRange = false;
                            var keys = this.tagInlines.Keys.ToList();
                            foreach (var key in keys)
                            {
                                try
                                {
                                    this.paragraph.Inlines.Remove(this.tagInlines[key]);
                                }
                                catch
                                {
                                }
                            }
                            this.inputRun.Text = string.Empty;
                            this.tagInlines.Clear();
                        }
                        catch
                        {
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Silently ignores blank text, a tag already present (case-insensitive) and a full set.
        /// Otherwise it builds the visual, records it and appends the upper-invariant form to Items
        /// if it is missing.
        /// </summary>
        private void AddTag(string tag)
        {
            // Computed before adding. With the default limit of 10, nine tags leave the flag false
            // and the tenth is added. With ten tags present, the flag turns true and the call
            // returns.
            this.IsOutOfRange = this.tagInlines.Count == this.ItemsNumLimit;
            if (string.IsNullOrWhiteSpace(tag) || tagInlines.ContainsKey(tag) || this.IsOutOfRange)
            {
                return;
            }
            ContentControl tagControl = new ContentControl();
            {
                tagControl.FocusVisualStyle = null;
                tagControl.Background = null;
                tagControl.HorizontalAlignment = HorizontalAlignment.Left;
                tagControl.VerticalAlignment = VerticalAlignment.Center;

                tagControl.DataContext = tag;
                tagControl.Template = this.ItemTemplate;
            }
            InlineUIContainer container = new InlineUIContainer();
            {
                container.Child = tagControl;
                container.BaselineAlignment = BaselineAlignment.Center;
            }
            // Removing and re-adding inputRun places the new container before it, keeping the
            // typed text last.
            this.paragraph.Inlines.Remove(this.inputRun);
            this.paragraph.Inlines.Add(container);
            this.paragraph.Inlines.Add(this.inputRun);
            var caret = this.editor.CaretPosition;
            caret = caret.DocumentEnd;
            this.editor.CaretPosition = caret.DocumentEnd;
            // Registered before Items.Add, so the resulting collection-changed Add finds the key
            // and builds no second container.
            this.tagInlines.Add(tag, container);
            if (!this.Items.Contains(tag.ToUpperInvariant()))
            {
                this.Items.Add(tag.ToUpperInvariant());
            }
        }

        /// <summary>
        /// Any command routed here is reported as unavailable and marked handled, so the editor
        /// does not run it.
        /// </summary>
        private void OnCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }
        /// <summary>
        /// Return commits the typed text as a tag and clears the input. The key is handled so no
        /// line break enters the document.
        /// </summary>
        private void OnEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    var text = this.inputRun.Text;
                    this.inputRun.Text = string.Empty;
                    this.AddTag(text);
                }
                catch
                {
                }
                e.Handled = true;
                return;
            }
            // Backspace always passes. Any other key is blocked when a modifier is held, when it
            // is not a letter, top-row digit or numpad digit, or when the input is full. For
            // example, with limit 8 and "abcdefgh" typed, A is blocked. Arrows, Delete and Shift
            // combinations are blocked too.
            var key = e.Key;
            if (key != Key.Back
                && (Keyboard.Modifiers != ModifierKeys.None
                    || ((key < Key.D0 || key > Key.D9) && (key < Key.A || key > Key.Z) && (key < Key.NumPad0 || key > Key.NumPad9))
                    || this.inputRun.Text.Length >= this.TextMaxLength))
            {
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Runs after every edit. It drops tags whose containers were deleted in the editor, forces
        /// inputRun back to the end and cuts the typed text to TextMaxLength.
        /// </summary>
        private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            // inputRun is assigned only after InitializeComponent and the Inlines.Clear in the
            // constructor, so a text change raised before then finds it null.
            if (this.inputRun == null)
            {
                return;
            }
            this.HasText = this.inputRun.Text.Length > 0;
            try
            {
                // A count other than tags + 1 means an inline was deleted or added; for example, 3
                // tags but only 3 inlines means a container is gone.
                if (this.paragraph.Inlines.Count != this.tagInlines.Count + 1)
                {
                    var keys = this.tagInlines.Keys.ToList();
                    foreach (var key in keys)
                    {
                        if (this.paragraph.Inlines.Contains(this.tagInlines[key]))
                        {
                            continue;
                        }
                        // The key is removed before Items.Remove, so the Remove handler finds no
                        // key and leaves the paragraph alone.
                        this.tagInlines.Remove(key);
                        this.IsOutOfRange = false;
                        try
                        {
                            this.Items.Remove(key.ToUpperInvariant());
                        }
                        catch
                        {
                        }
                    }
                }
                if (this.paragraph.Inlines.LastInline != this.inputRun)
                {
                    if (this.paragraph.Inlines.Contains(this.inputRun))
                    {
                        this.paragraph.Inlines.Remove(this.inputRun);
                    }
                    this.paragraph.Inlines.Add(this.inputRun);
                }
                // For example, with limit 8 and 11 characters in the run, 3 characters are deleted
                // from offset 8 and the caret is placed at offset 8.
                if (this.inputRun.Text.Length > this.TextMaxLength)
                {
                    this.inputRun.ContentStart.GetPositionAtOffset(this.TextMaxLength).DeleteTextInRun(this.inputRun.Text.Length - this.TextMaxLength);
                    this.editor.CaretPosition = this.inputRun.ContentStart.GetPositionAtOffset(this.TextMaxLength);
                }
            }
            catch
            {
            }
        }
    }
}
