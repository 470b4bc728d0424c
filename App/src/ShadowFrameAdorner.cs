/*
 * Adorner that draws a rounded frame with a soft blue drop shadow plus a given ContentControl just
 * below the adorned element, holding both in a VisualCollection so WPF measures, arranges and
 * renders them as its children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

/// <summary>
/// 在元素下方显示带阴影边框的内容
/// </summary>
public sealed class ShadowFrameAdorner : Adorner
{
    private readonly Border frame;
    private readonly ContentControl content;
    private readonly VisualCollection visuals;

    public ShadowFrameAdorner(FrameworkElement adornedElement, ContentControl content)
        : base(adornedElement)
    {
        this.content = content;
        frame = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 16, 16),
            BorderThickness = new Thickness(1),
            IsHitTestVisible = false,
            Effect = new DropShadowEffect
            {
                Color = Color.FromRgb(35, 75, 212),
                BlurRadius = 12,
                ShadowDepth = 4,
                Opacity = 0.16
            }
        };
        // Brushes are bound by resource reference, so they update when the referenced resources
        // change.
        frame.SetResourceReference(Border.BackgroundProperty, RuntimeGuard.GetString(2051032276));
        frame.SetResourceReference(Border.BorderBrushProperty, RuntimeGuard.GetString(2051032255));
        visuals = new VisualCollection(this);
        // The frame is added first and so renders beneath the content.
        visuals.Add(frame);
        visuals.Add(this.content);
    }

    protected override int VisualChildrenCount
    {
        get { return visuals.Count; }
    }

    protected override Visual GetVisualChild(int index)
    {
        return visuals[index];
    }

    protected override Size MeasureOverride(Size constraint)
    {
        var size = AdornedElement.RenderSize;
        frame.Measure(new Size(size.Width + 10, 36));
        content.Measure(new Size(size.Width + 10, 40));
        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Both start 5 left of the element and are 10 wider; for a 200 by 30 element the content
        // spans y 30 to 70 and the frame y 34 to 70, so their bottoms line up.
        frame.Arrange(new Rect(-5, finalSize.Height + 4, finalSize.Width + 10, 36));
        content.Arrange(new Rect(-5, finalSize.Height, finalSize.Width + 10, 40));
        return finalSize;
    }
}
