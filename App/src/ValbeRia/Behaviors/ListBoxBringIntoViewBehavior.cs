/*
 * Attached properties scroll a ListBox to a data item and give keyboard focus to that item's
 * container. Each change handler ignores the designer, null values and targets that are not
 * ListBoxes. It then focuses the list, calls ScrollIntoView, and focuses the ListBoxItem generated
 * for the item if one exists. Item acts only once per ListBox, guarded by the IsLoaded flag, while
 * ScrollItem and the Item of ListBoxBringIntoViewBehaviorEx act on every change. Exceptions in the
 * handlers are swallowed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRia.Behaviors
{
    public static class ListBoxBringIntoViewBehavior
    {
        /// <summary>
        /// Set by OnItemChanged the first time Item receives a non-null value; while it is true,
        /// later Item changes do nothing. Nothing in this class resets it.
        /// </summary>
        public static readonly DependencyProperty IsLoadedProperty =
            DependencyProperty.RegisterAttached(DependencyNames.dpy(2051033828),
                                                typeof(bool),
                                                typeof(ListBoxBringIntoViewBehavior),
                                                new PropertyMetadata(false));

        /// <summary>
        /// Callbacks fire only on an actual change of value, so setting the same item again does
        /// not scroll.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.RegisterAttached(DependencyNames.dpy(2051033845),
                                                typeof(object),
                                                typeof(ListBoxBringIntoViewBehavior),
                                                new PropertyMetadata(null, OnItemChanged));

        /// <summary>
        /// Works like Item but without the one-time guard, so it scrolls each time the bound item
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ScrollItemProperty =
            DependencyProperty.RegisterAttached(DependencyNames.dpy(2051033854),
                                                typeof(object),
                                                typeof(ListBoxBringIntoViewBehavior),
                                                new PropertyMetadata(null, OnScrollItemChanged));

        public static bool GetIsLoaded(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLoadedProperty);
        }

        public static void SetIsLoaded(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLoadedProperty, value);
        }

        public static object GetItem(DependencyObject obj)
        {
            return obj.GetValue(ItemProperty);
        }

        public static void SetItem(DependencyObject obj, object value)
        {
            obj.SetValue(ItemProperty, value);
        }

        public static object GetScrollItem(DependencyObject obj)
        {
            return obj.GetValue(ScrollItemProperty);
        }

        public static void SetScrollItem(DependencyObject obj, object value)
        {
            obj.SetValue(ScrollItemProperty, value);
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;
            try
            {
                // Clearing the item does not count as the first use, so IsLoaded stays false until
                // a real item arrives.
                if (e.NewValue == null) return;

                if (!GetIsLoaded(d))
                {
                    // The flag is set before the ListBox check, so a target that is not a ListBox
                    // is also marked and never tried again.
                    SetIsLoaded(d, true); // 激活
                    var listbox = d as ListBox;
                    if (listbox == null) return;

                    listbox.Focus();
                    listbox.ScrollIntoView(e.NewValue);
                    // ContainerFromItem returns null when no container has been generated for the
                    // item; in that case only the list itself keeps focus.
                    var item = listbox.ItemContainerGenerator.ContainerFromItem(e.NewValue) as ListBoxItem;
                    if (item != null) item.Focus();
                }
            }
            catch { }
        }

        private static void OnScrollItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;
            try
            {
                // A null value is skipped, so setting ScrollItem back to null does not move the
                // view.
                if (e.NewValue == null) return;

                var listbox = d as ListBox;
                if (listbox == null) return;

                listbox.Focus();
                listbox.ScrollIntoView(e.NewValue);
                var item = listbox.ItemContainerGenerator.ContainerFromItem(e.NewValue) as ListBoxItem;
                if (item != null) item.Focus();
            }
            catch { }
        }
    }

    /// <summary>
    /// Reacts to every non-null change of Item, unlike the one-shot Item of
    /// ListBoxBringIntoViewBehavior. It is registered with the same name argument but a different
    /// owner type, so the two are distinct properties.
    /// </summary>
    public static class ListBoxBringIntoViewBehaviorEx
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.RegisterAttached(DependencyNames.dpy(2051033845),
                                                typeof(object),
                                                typeof(ListBoxBringIntoViewBehaviorEx),
                                                new PropertyMetadata(null, OnItemChanged));

        public static object GetItem(DependencyObject obj)
        {
            return obj.GetValue(ItemProperty);
        }

        public static void SetItem(DependencyObject obj, object value)
        {
            obj.SetValue(ItemProperty, value);
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d)) return;
            try
            {
                if (e.NewValue == null) return;

                var listbox = d as ListBox;
                if (listbox == null) return;

                // Focusing the list first means focus still lands on the ListBox even when no item
                // container is found.
                listbox.Focus();
                listbox.ScrollIntoView(e.NewValue);
                var item = listbox.ItemContainerGenerator.ContainerFromItem(e.NewValue) as ListBoxItem;
                if (item != null) item.Focus();
            }
            catch (Exception) { }
        }
    }
}
