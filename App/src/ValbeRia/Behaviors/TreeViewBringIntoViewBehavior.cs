/*
 * Walks a tree (any ItemsControl) down a path of child indices and selects the item at the end.
 * Setting the attached Indexs on the control starts the walk, and each level expands its item
 * before going deeper. When the walk must wait for an Expanded or Loaded event, it stores the path
 * and the next level on that item in TempIndexs and CurrentIndex so the static handlers can
 * resume. For example, [1, 2] expands the second root item, then selects and focuses its third
 * child.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRia.Behaviors
{
    public partial class TreeViewBringIntoViewBehavior
    {
        /// <summary>
        /// The callback fires only for a different value, and List compares by reference. So
        /// mutating the same list and setting it again does not restart the walk; a new list
        /// instance is needed.
        /// </summary>
        public static readonly DependencyProperty IndexsProperty =
            DependencyProperty.RegisterAttached(DependencyNames.Get(2051033494),
            typeof(List<int>), typeof(TreeViewBringIntoViewBehavior), new PropertyMetadata(null,
            new PropertyChangedCallback(BringIntoView)));
        public static List<int> GetIndexs(DependencyObject obj)
        {
            return (List<int>)obj.GetValue(IndexsProperty);
        }
        public static void SetIndexs(DependencyObject obj, List<int> value)
        {
            obj.SetValue(IndexsProperty, value);
        }

        public static readonly DependencyProperty CurrentIndexProperty =
            DependencyProperty.RegisterAttached(DependencyNames.Get(2051033445),
            typeof(int), typeof(TreeViewBringIntoViewBehavior), new PropertyMetadata(0));
        public static int GetCurrentIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(CurrentIndexProperty);
        }
        public static void SetCurrentIndex(DependencyObject obj, int value)
        {
            obj.SetValue(CurrentIndexProperty, value);
        }

        public static readonly DependencyProperty TempIndexsProperty =
            DependencyProperty.RegisterAttached(DependencyNames.Get(2051033462),
            typeof(List<int>), typeof(TreeViewBringIntoViewBehavior), new PropertyMetadata(null));
        public static List<int> GetTempIndexs(DependencyObject obj)
        {
            return (List<int>)obj.GetValue(TempIndexsProperty);
        }
        public static void SetTempIndexs(DependencyObject obj, List<int> value)
        {
            obj.SetValue(TempIndexsProperty, value);
        }

        static void BringIntoView(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;

            try
            {
                List<int> indexs = e.NewValue as List<int>;
                if (indexs == null) return;

                var items = d as ItemsControl;

                if (items == null) return;

                items.Focus();

                BringIntoView(indexs, 0, items);
                return;
            }
            catch
            { }
        }

        /// <summary>
        /// Takes the item at indexs[level] under items: the last level is selected and shown;
        /// any other is expanded first (or waited for until loaded), then the walk goes on below
        /// it.
        /// </summary>
        static void BringIntoView(List<int> indexs, int level, ItemsControl items)
        {
            // Stops silently on an empty path, on a path that is already finished, or on an index
            // outside the item count at this level.
            if (level >= indexs.Count || indexs[level] < 0 || indexs[level] >= items.Items.Count) return;

            // Forces layout so containers for this level exist. ContainerFromIndex yields no
            // TreeViewItem for an item without a container, such as one virtualized away, and the
            // walk ends there.
            items.UpdateLayout();
            var item = items.ItemContainerGenerator.ContainerFromIndex(indexs[level]) as TreeViewItem;
            if (item == null) return;

            item.BringIntoView();
            if (level == indexs.Count - 1)
            {
                item.IsSelected = true;
                item.Focus();
                return;
            }

            // Stored on the item so the Expanded or Loaded handler can continue at level + 1 with
            // the same path.
            SetTempIndexs(item, indexs);
            SetCurrentIndex(item, level + 1);
            if (!item.IsExpanded)
            {
                // Subscribed before expanding so the Expanded event raised by setting IsExpanded
                // reaches the handler, which then unsubscribes itself.
                item.Expanded += BringIntoView;
                item.IsExpanded = true;
            }
            else if (!item.IsLoaded)
            {
                // The item is already expanded but not yet loaded, so the walk waits for Loaded
                // instead.
                item.Loaded += BringIntoView_Load;
            }
            else
            {
                BringIntoView(indexs, level + 1, item);
            }
        }

        /// <summary>
        /// Resumes the walk below the expanded item. The sender is the item whose handler runs, so
        /// the stored path and level are read from it.
        /// </summary>
        static void BringIntoView(object s, RoutedEventArgs e)
        {
            try
            {
                var item = s as TreeViewItem;
                if (item == null) return;

                item.Expanded -= BringIntoView;

                var tempIndexs = GetTempIndexs(item);
                int index = GetCurrentIndex(item);

                BringIntoView(tempIndexs, index, item);
                return;
            }
            catch
            { }
        }

        static void BringIntoView_Load(object s, RoutedEventArgs e)
        {
            try
            {
                var item = s as TreeViewItem;
                if (item == null) return;

                item.Loaded -= BringIntoView_Load;

                var tempIndexs = GetTempIndexs(item);
                int index = GetCurrentIndex(item);

                BringIntoView(tempIndexs, index, item);
                return;
            }
            catch
            { }
        }
    }
}
