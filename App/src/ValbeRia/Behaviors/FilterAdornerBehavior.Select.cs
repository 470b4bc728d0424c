using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ValbeRia.Behaviors
{
    public static partial class FilterAdornerBehavior
    {
        /// <summary>
        /// A selected element shows its Content in an adorner; deselecting removes it.
        /// </summary>
        static void IsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = obj as FrameworkElement;
            AdornerLayer layer = element == null ? null : AdornerLayer.GetAdornerLayer(element);
            if (layer == null) return;

            var shown = (layer.GetAdorners(element) ?? new Adorner[0]).OfType<ContentAdorner2>().ToList();
            if ((bool)e.NewValue)
            {
                HasSelected = true;
                var content = GetContent(element);
                if (content != null && shown.Count == 0)
                {
                    layer.Add(new ContentAdorner2(element, content));
                }
            }
            else
            {
                shown.ForEach(layer.Remove);
            }
        }

        /// <summary>
        /// A press anywhere but on a selected element or its shown content deselects it.
        /// </summary>
        static void ClearSelect(object source)
        {
            DependencyObject hit = source as DependencyObject;
            foreach (var element in eventList.Where(GetIsSelected).ToList())
            {
                if (!IsInside(hit, element) && !IsInside(hit, GetContent(element)))
                {
                    SetIsSelected(element, false);
                }
            }
            HasSelected = eventList.Any(GetIsSelected);
        }

        static bool IsInside(DependencyObject hit, DependencyObject parent)
        {
            for (var current = hit; current != null && parent != null; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                if (current == parent) return true;
            }
            return false;
        }
    }
}
