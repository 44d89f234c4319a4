/*
 * An adorner that draws a dashed 2-pixel vertical line over its element, at the left edge or right
 * edge shifted by HorizontalOffset. The line runs from the top to an optional fixed height, or
 * else to the element's height. Arrow shapes parsed from path strings mark its two ends.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

internal sealed partial class HorizontalLineAdorner : Adorner
{
    private bool drawAtEnd;
    private double horizontalOffset;
    private double? lineHeight;

    public HorizontalLineAdorner(UIElement adornedElement, bool atEnd = false, double offset = 0d, double? height = null)
        : base(adornedElement)
    {
        // Hit testing is off, so mouse input reaches the adorned element instead of the line.
        IsHitTestVisible = false;
        SetDrawAtEnd(atEnd);
        HorizontalOffset = offset;
        SetLineHeight(height);
    }

    public double HorizontalOffset
    {
        get { return horizontalOffset; }
        set { horizontalOffset = value; }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // With drawAtEnd on a 120-wide element and an offset of 2, x is 120 + 2 = 122; without
        // drawAtEnd it is 2.
        double start = GetDrawAtEnd() ? AdornedElement.RenderSize.Width : 0d;
        double x = start + HorizontalOffset;

        double? heightOverride = GetLineHeight();
        // A null height makes the line as tall as the element's rendered height.
        double height = heightOverride.HasValue ? heightOverride.GetValueOrDefault() : AdornedElement.RenderSize.Height;

        var top = new Point(x, 0d);
        var bottom = new Point(x, height);

        var brush = (Brush)FindResource(StringTable.Get(-1182742747));
        var pen = new Pen(brush, 2d)
        {
            DashCap = PenLineCap.Square,
            DashStyle = new DashStyle([2d, 2d], 0d)
        };
        drawingContext.DrawLine(pen, top, bottom);

        // Each arrow is a cloned copy with its own translation: 4 left of x, and either at the
        // line's bottom or 5 above its top.
        Geometry bottomArrow = Geometry.Parse(StringTable.Get(-1182742642)).Clone();
        bottomArrow.Transform = new TranslateTransform(x - 4d, height);
        drawingContext.DrawGeometry(brush, null, bottomArrow);

        Geometry topArrow = Geometry.Parse(StringTable.Get(-1182742553)).Clone();
        topArrow.Transform = new TranslateTransform(x - 4d, -5d);
        drawingContext.DrawGeometry(brush, null, topArrow);
    }
}
