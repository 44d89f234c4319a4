/*
 * Draws a dashed horizontal guide line across an adorned element, with a small filled shape at
 * each end. The line sits at the top or the bottom edge of the element, moved by the horizontal
 * and vertical offsets, and spans either a given length or the element's rendered width. Hit
 * testing is off, so the guide never takes mouse input from the element beneath it.
 */
using Views;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// Displays a dashed horizontal guide line over the adorned element.
/// </summary>
internal sealed class ResizeGuideAdorner : Adorner
{
    /// <summary>
    /// When true the line is drawn on the element's bottom edge instead of its top.
    /// </summary>
    bool sizeAdorndedElement;
    double horizontalOffset;
    double verticalOffset;
    /// <summary>
    /// Line length; null means the adorned element's rendered width.
    /// </summary>
    double? width;

    public ResizeGuideAdorner(UIElement adornedElement, bool sizeAdorndedElement = false, double horizontalOffset = 0, double verticalOffset = 0, double? width = null)
        : base(adornedElement)
    {
        this.IsHitTestVisible = false;
        this.SetBottomAligned(sizeAdorndedElement);
        this.HorizontalOffset = horizontalOffset;
        this.VerticalOffset = verticalOffset;
        this.SetLineLength(width);
    }

    public bool GetBottomAligned() => this.sizeAdorndedElement;

    public void SetBottomAligned(bool value) =>
        this.sizeAdorndedElement = value;

    public double HorizontalOffset
    {
        get => this.horizontalOffset;
        set => this.horizontalOffset = value;
    }

    public double VerticalOffset
    {
        get => this.verticalOffset;
        set => this.verticalOffset = value;
    }

    public double? GetLineLength() => this.width;

    public void SetLineLength(double? value) =>
        this.width = value;

    protected override void OnRender(DrawingContext drawingContext)
    {
        // The variable named height holds the line's horizontal length.
        double height = this.GetLineLength() ?? this.AdornedElement.RenderSize.Width;
        double sizeOffset = this.AdornedElement.RenderSize.Height - 1d;
        double x = this.HorizontalOffset;
        // Example: a 200 by 40 element, bottom aligned, no offsets and no length gives a line from
        // (0, 39) to (200, 39).
        double y = (this.GetBottomAligned() ? sizeOffset : 0) + this.VerticalOffset;
        Point p1 = new Point(x, y);
        Point p2 = new Point((x + height), y);
        Brush stroke = (Brush)this.FindResource("MorphBlackStrokeBrush");

        // WPF dash lengths are in multiples of pen thickness, so the 2 and 2 pattern on a 2-wide
        // pen gives 4-unit dashes and gaps.
        var pen = new Pen(stroke, 2)
        {
            DashCap = PenLineCap.Square,
            DashStyle = new DashStyle(new[] { 2d, 2d }, 0)
        };

        drawingContext.DrawLine(pen, p1, p2);

        Geometry geometry1 = Geometry.Parse("F1M7.1,-429.1L7.1,-433.7 4.5,-433.7 8,-438.1 11.5,-433.7 8.9,-433.7 8.9,-429.1z").Clone();
        // Positions the first shape relative to the line's start point.
        geometry1.Transform = new TranslateTransform((x - 5), (y - 4));
        drawingContext.DrawGeometry(stroke, null, geometry1);
        Geometry geometry2 = Geometry.Parse("F1M0.9,-433.7L0.9,-438.3 3.5,-438.3 0,-442.7 -3.5,-438.3 -0.9,-438.3 -0.9,-433.7z").Clone();
        // Positions the second shape relative to the line's end point.
        geometry2.Transform = new TranslateTransform((x + height), (y - 4));
        drawingContext.DrawGeometry(stroke, null, geometry2);
    }
}
