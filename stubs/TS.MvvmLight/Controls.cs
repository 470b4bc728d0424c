// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: a text block
// whose keyword is a link, and a tray icon element over the Windows Forms one (icon, menu, double click).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TS.MvvmLight.Common.Controls
{
    public class KeywordRoutedEventArgs : RoutedEventArgs
    {
        public KeywordRoutedEventArgs(RoutedEvent routedEvent, string keyword) : base(routedEvent)
        {
            Keyword = keyword;
        }

        public string Keyword { get; }
    }

    /// <summary>
    /// Shows Text; each occurrence of Keyword in it is a link that raises KeywordClick.
    /// </summary>
    public class KeywordTextBlock : TextBlock
    {
        public static readonly RoutedEvent KeywordClickEvent = EventManager.RegisterRoutedEvent(
            nameof(KeywordClick), RoutingStrategy.Bubble, typeof(EventHandler<KeywordRoutedEventArgs>), typeof(KeywordTextBlock));

        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.Register(
            nameof(ContentText), typeof(string), typeof(KeywordTextBlock), new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty KeywordProperty = DependencyProperty.Register(
            nameof(Keyword), typeof(string), typeof(KeywordTextBlock), new PropertyMetadata(null, OnTextChanged));

        public event EventHandler<KeywordRoutedEventArgs> KeywordClick
        {
            add { AddHandler(KeywordClickEvent, value); }
            remove { RemoveHandler(KeywordClickEvent, value); }
        }

        public string ContentText
        {
            get => (string)GetValue(ContentTextProperty);
            set => SetValue(ContentTextProperty, value);
        }

        public string Keyword
        {
            get => (string)GetValue(KeywordProperty);
            set => SetValue(KeywordProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((KeywordTextBlock)d).Build();
        }

        private void Build()
        {
            Inlines.Clear();
            string text = ContentText ?? string.Empty;
            string keyword = Keyword;
            int start = 0;
            while (!string.IsNullOrEmpty(keyword))
            {
                int index = text.IndexOf(keyword, start, StringComparison.Ordinal);
                if (index < 0)
                {
                    break;
                }
                Inlines.Add(new Run(text.Substring(start, index - start)));
                var link = new Hyperlink(new Run(keyword));
                link.Click += (s, e) => RaiseEvent(new KeywordRoutedEventArgs(KeywordClickEvent, keyword));
                Inlines.Add(link);
                start = index + keyword.Length;
            }
            Inlines.Add(new Run(text.Substring(start)));
        }
    }

    /// <summary>
    /// The tray icon placed in a view; hands on to the Windows Forms NotifyIcon. It shows the
    /// program's icon while loaded; a right click opens its ContextMenu, a double click runs
    /// DoubleClickCommand.
    /// </summary>
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(
            nameof(DoubleClickCommand), typeof(System.Windows.Input.ICommand), typeof(NotifyIcon));

        private readonly System.Windows.Forms.NotifyIcon _icon = new System.Windows.Forms.NotifyIcon();

        public NotifyIcon()
        {
            Loaded += (s, e) =>
            {
                _icon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath);
                _icon.Visible = true;
            };
            _icon.MouseClick += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.DataContext = DataContext;
                    ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
            _icon.MouseDoubleClick += (s, e) => DoubleClickCommand?.Execute(null);
        }

        public System.Windows.Input.ICommand DoubleClickCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        public string Text
        {
            get => _icon.Text;
            set => _icon.Text = value;
        }

        public void Dispose()
        {
            _icon.Visible = false;
            _icon.Dispose();
        }
    }
}
