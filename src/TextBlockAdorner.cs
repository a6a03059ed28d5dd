using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// The hint WatermarkService lays over an empty control: its watermark shown as faint text that
/// lets clicks through to the control.
/// </summary>
public class TextBlockAdorner : Adorner
{
    private readonly TextBlock text;

    public TextBlockAdorner(UIElement adornedElement, object watermark) : base(adornedElement)
    {
        IsHitTestVisible = false;
        text = new TextBlock
        {
            Text = watermark?.ToString(),
            Foreground = Brushes.Gray,
            Margin = new Thickness(4, 2, 4, 2),
            VerticalAlignment = VerticalAlignment.Center
        };
        AddVisualChild(text);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => text;

    protected override Size MeasureOverride(Size constraint)
    {
        text.Measure(AdornedElement.RenderSize);
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        text.Arrange(new Rect(finalSize));
        return finalSize;
    }
}
