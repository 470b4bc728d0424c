/// <summary>
/// Shows a ContentControl on the adorner layer of another element as its only visual child, exposed
/// to layout through VisualChildrenCount and GetVisualChild. ClearVisuals removes it.
/// </summary>
public sealed class ContentAdorner2 : System.Windows.Documents.Adorner {
  private System.Windows.Media.VisualCollection visuals;
  private System.Windows.Controls.ContentControl content;
  public ContentAdorner2(System.Windows.UIElement adornedElement, System.Windows.Controls.ContentControl content) : base(adornedElement) {
    this.content = content;
    visuals = new System.Windows.Media.VisualCollection(this);
    visuals.Add(this.content);
  }

  protected override int VisualChildrenCount {
    get {
      return visuals.Count;
    }
  }

  protected override System.Windows.Media.Visual GetVisualChild(int index) {
    return visuals[index];
  }

  protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
    try {
      // Content is arranged at the origin only when both explicit sizes are positive, so an unset
      // Width or Height (NaN) skips arranging. Errors are ignored.
      if (content.Width > 0 && content.Height > 0) {
        content.Arrange(new System.Windows.Rect(0, 0, content.Width, content.Height));
      }
    } catch {}

    return finalSize;
  }

  public void ClearVisuals() {
    visuals.Clear();
  }
}
