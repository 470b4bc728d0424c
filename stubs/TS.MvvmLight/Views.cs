// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: page navigation
// of the main window's Frame by key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TS.MvvmLight.Views
{
    public class NavigationService<TKey>
    {
        private readonly Dictionary<TKey, Uri> _pages = new Dictionary<TKey, Uri>();

        public event Action<TKey> NavigationPageChanged;

        public TKey CurrentPageKey { get; private set; }

        public void Configure(TKey key, Uri pageUri)
        {
            lock (_pages)
            {
                _pages[key] = pageUri;
            }
        }

        public void NavigateTo(TKey key)
        {
            Uri uri;
            lock (_pages)
            {
                if (!_pages.TryGetValue(key, out uri))
                {
                    throw new ArgumentException("No page is configured for " + key, nameof(key));
                }
            }
            var frame = FindFrame(Application.Current?.MainWindow);
            if (frame == null)
            {
                return;
            }
            frame.Navigate(uri);
            CurrentPageKey = key;
            NavigationPageChanged?.Invoke(key);
        }

        /// <summary>
        /// Drops the back entries of the frame's journal.
        /// </summary>
        public void ClearHistory()
        {
            var frame = FindFrame(Application.Current?.MainWindow);
            while (frame != null && frame.CanGoBack)
            {
                frame.RemoveBackEntry();
            }
        }

        /// <summary>
        /// The window's outermost Frame (breadth first), not one nested inside a page or template.
        /// </summary>
        private static Frame FindFrame(DependencyObject root)
        {
            var queue = new Queue<DependencyObject>();
            if (root != null)
            {
                queue.Enqueue(root);
            }
            while (queue.Count > 0)
            {
                DependencyObject parent = queue.Dequeue();
                if (parent is Frame frame)
                {
                    return frame;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(parent, i));
                }
            }
            return null;
        }
    }
}
