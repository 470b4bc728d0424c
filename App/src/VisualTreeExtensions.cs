/*
 * Extension methods that search a WPF element's visual or logical tree for the nearest ancestor or
 * first descendant of a FrameworkElement type, optionally matched by Name ignoring case. Ancestor
 * searches climb parent links and never test the starting node; descendant searches go
 * breadth-first and test the starting node first. All return null when nothing matches, and a
 * search stops at or skips any object that is not a Visual.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

public static class VisualTreeExtensions
{
    /// <summary>
    /// E.g. from a TextBlock inside a Button inside a Grid, FindVisualAncestor&lt;Grid&gt; passes
    /// the Button and returns the Grid; a node that is not a DependencyObject returns null at once.
    /// </summary>
    public static T FindVisualAncestor<T>(this object node) where T : FrameworkElement
    {
        DependencyObject dependencyObject = node as DependencyObject;
        while (dependencyObject != null)
        {
            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so any other node,
            // including a Visual3D, ends the search with null.
            if (!(dependencyObject is Visual))
            {
                return default(T);
            }
            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            T t = dependencyObject as T;
            if (t != null)
            {
                return t;
            }
        }
        return default(T);
    }

    public static T FindNamedVisualAncestor<T>(this object node, string name) where T : FrameworkElement
    {
        // Unlike FindVisualAncestor, the start node itself must be a Visual, or the result is null
        // immediately.
        DependencyObject dependencyObject = node as Visual;
        while (dependencyObject != null)
        {
            if (!(dependencyObject is Visual))
            {
                return default(T);
            }
            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            T t = dependencyObject as T;
            // Name matching ignores case, so "okButton" finds an element named OKButton; T
            // elements with other names are passed over and the climb continues.
            if (t != null && t.Name != null && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return t;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Breadth-first, so a shallower match beats a deeper one even when the deeper one comes
    /// earlier in child order.
    /// </summary>
    public static T FindVisualDescendant<T>(this object node) where T : FrameworkElement
    {
        T t = default(T);
        Queue<object> queue = new Queue<object>();
        queue.Enqueue(node);
        while (queue.Count > 0)
        {
            object obj = queue.Dequeue();
            // A dequeued object that is not a Visual is dropped together with everything below it.
            if (obj is Visual)
            {
                t = (obj as T);
                if (t != null)
                {
                    return t;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj as DependencyObject); i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(obj as DependencyObject, i));
                }
            }
        }
        return default(T);
    }

    public static T FindNamedVisualDescendant<T>(this object node, string name) where T : FrameworkElement
    {
        T t = default(T);
        Queue<object> queue = new Queue<object>();
        queue.Enqueue(node);
        while (queue.Count > 0)
        {
            object obj = queue.Dequeue();
            if (obj is Visual)
            {
                t = (obj as T);
                // Same case-insensitive match as FindNamedVisualAncestor; a matching element
                // higher in the tree wins over deeper ones.
                if (t != null && t.Name != null && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
                int childrenCount = VisualTreeHelper.GetChildrenCount(obj as DependencyObject);
                for (int i = 0; i < childrenCount; i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(obj as DependencyObject, i));
                }
            }
        }
        return default(T);
    }

    /// <summary>
    /// LogicalTreeHelper parents follow element composition, such as a panel's children or a
    /// control's Content, rather than template parts, so this can skip ancestors that
    /// FindVisualAncestor would find.
    /// </summary>
    public static T FindLogicalAncestor<T>(this object node) where T : FrameworkElement
    {
        DependencyObject dependencyObject = node as DependencyObject;
        while (dependencyObject != null)
        {
            if (!(dependencyObject is Visual))
            {
                return default(T);
            }
            dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
            T t = dependencyObject as T;
            if (t != null)
            {
                return t;
            }
        }
        return default(T);
    }

    public static T FindLogicalDescendant<T>(this object node) where T : FrameworkElement
    {
        T t = default(T);
        Queue<object> queue = new Queue<object>();
        queue.Enqueue(node);
        while (queue.Count > 0)
        {
            object obj = queue.Dequeue();
            if (obj is Visual)
            {
                t = (obj as T);
                if (t != null)
                {
                    return t;
                }
                // GetChildren can yield plain objects such as string content; they are queued but
                // dropped when dequeued because they are not Visuals.
                foreach (object item in LogicalTreeHelper.GetChildren(obj as DependencyObject))
                {
                    queue.Enqueue(item);
                }
            }
        }
        return default(T);
    }

    public static T FindNamedLogicalDescendant<T>(this object node, string name) where T : FrameworkElement
    {
        T t = default(T);
        Queue<object> queue = new Queue<object>();
        queue.Enqueue(node);
        while (queue.Count > 0)
        {
            object obj = queue.Dequeue();
            if (obj is Visual)
            {
                t = (obj as T);
                // Only elements of type T whose Name matches case-insensitively end the search;
                // other elements are still expanded.
                if (t != null && t.Name != null && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
                foreach (object item in LogicalTreeHelper.GetChildren(obj as DependencyObject))
                {
                    queue.Enqueue(item);
                }
            }
        }
        return default(T);
    }
}
