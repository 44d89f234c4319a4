using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// Marks where a dragged item will land: a line along the top edge (above) or the bottom edge (below) of the
/// item it is drawn on. It ignores hit testing, so the drag keeps reaching the item.
/// </summary>
internal sealed class DropIndicatorAdorner : Adorner
{
    private readonly bool isAbove;

    public DropIndicatorAdorner(UIElement adornedElement, bool isAbove) : base(adornedElement)
    {
        this.isAbove = isAbove;
        IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        Size size = AdornedElement.RenderSize;
        double y = isAbove ? 0 : size.Height;
        drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, y), new Point(size.Width, y));
    }
}
