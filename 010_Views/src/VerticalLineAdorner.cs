/*
 * Draws a one-unit-wide vertical line over an adorned element, starting at the given offsets and
 * running down for Height, with the brush fetched as a resource.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

internal sealed class VerticalLineAdorner : Adorner
{
    public VerticalLineAdorner(UIElement adornedElement, double horizontalOffset = 0d, double verticalOffset = 0d, double height = 10d)
        : base(adornedElement)
    {
        // Hit testing is off so mouse input passes through to the adorned element.
        IsHitTestVisible = false;
        HorizontalOffset = horizontalOffset;
        VerticalOffset = verticalOffset;
        Height = height;
    }

    /// <summary>
    /// These are plain properties, so changing them does not trigger a new render on its own.
    /// </summary>
    public double HorizontalOffset { get; set; }

    public double VerticalOffset { get; set; }

    protected override void OnRender(DrawingContext drawingContext)
    {
        double height = Height;
        double x = WpfHelpers.OffsetWholeNumber(HorizontalOffset);
        double y = VerticalOffset;
        var start = new Point(x, y);
        var end = new Point(x, y + height);
        // FindResource throws when the key cannot be resolved from this element's scope.
        var pen = new Pen((Brush)FindResource(ResourceStrings.GetString(548666390)), 1d);
        drawingContext.DrawLine(pen, start, end);
    }
}
