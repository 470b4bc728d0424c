/*
 * Shows one ContentControl in the adorner layer of an element, held in a VisualCollection that
 * supplies the child count and child lookup WPF uses for rendering and hit testing. When the
 * element is arranged, the control is placed at its right edge, using toolBarLeft as the vertical
 * offset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// 在装饰层上显示内容控件
/// </summary>
public sealed class ContentAdorner3 : Adorner
{
    #region Private Member Variables
    private VisualCollection m_VisualChildCollection;
    private ContentControl m_ContentAdorner;
    private double m_ToolBarLeft;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the ContentAdorner3 class.
    /// </summary>        
    public ContentAdorner3(UIElement adornedElement, ContentControl contentControl, double toolBarLeft)
        : base(adornedElement)
    {
        m_ToolBarLeft = toolBarLeft;
        m_ContentAdorner = contentControl;           
        // Creating the collection with this adorner as parent makes the added control a visual
        // child of the adorner.
        m_VisualChildCollection = new VisualCollection(this);
        m_VisualChildCollection.Add(m_ContentAdorner);
    }
    #endregion

    #region Protected Members

    // 描述允许可视子项个数
    protected override int VisualChildrenCount => m_VisualChildCollection.Count;

    /// <summary>
    /// 获得可视子项
    /// </summary>
    protected override Visual GetVisualChild(int index)
    {
        return m_VisualChildCollection[index];
    }


    /// <summary>
    /// 重写布局效果
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        try
        {
            //布局显示区域
            if (finalSize.Width >= 8
                && m_ToolBarLeft >= 0
                && m_ContentAdorner.Width > 0
                && m_ContentAdorner.MaxHeight > 0)
                m_ContentAdorner.Arrange(new Rect(finalSize.Width, m_ToolBarLeft, m_ContentAdorner.Width, m_ContentAdorner.MaxHeight));
        }
        catch { }
        return finalSize;
    }
    #endregion Protected Members
    #region Public Members
    public void ClearChildren()
    {
        // After clearing, VisualChildrenCount reports 0, so WPF no longer asks for or renders the
        // control.
        m_VisualChildCollection.Clear();

    }
    #endregion Public Members
}
