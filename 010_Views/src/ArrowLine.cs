using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
/// A straight line from (X1, Y1) to (X2, Y2) with an arrow head at its end, drawn on a canvas: the merge zones
/// view joins a source zone bar to its target zone bar with it (LineConnector sets the four ends).
/// </summary>
internal sealed class ArrowLine : Shape
{
    /// <summary>Length of the head's two strokes along the line.</summary>
    private const double HeadLength = 8;

    /// <summary>Half the width of the head across the line.</summary>
    private const double HeadHalfWidth = 4;

    public static readonly DependencyProperty X1Property = DependencyProperty.Register(nameof(X1), typeof(double), typeof(ArrowLine),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty Y1Property = DependencyProperty.Register(nameof(Y1), typeof(double), typeof(ArrowLine),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty X2Property = DependencyProperty.Register(nameof(X2), typeof(double), typeof(ArrowLine),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty Y2Property = DependencyProperty.Register(nameof(Y2), typeof(double), typeof(ArrowLine),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Drawn with the highlight stroke the connector shapes beside it use (ArrowShapeBase, NotificationPopup).
    /// </summary>
    public ArrowLine()
    {
        SetResourceReference(StrokeProperty, "HighlightStroke");
        StrokeThickness = 1;
    }

    public double X1
    {
        get => (double)GetValue(X1Property);
        set => SetValue(X1Property, value);
    }

    public double Y1
    {
        get => (double)GetValue(Y1Property);
        set => SetValue(Y1Property, value);
    }

    public double X2
    {
        get => (double)GetValue(X2Property);
        set => SetValue(X2Property, value);
    }

    public double Y2
    {
        get => (double)GetValue(Y2Property);
        set => SetValue(Y2Property, value);
    }

    protected override Geometry DefiningGeometry
    {
        get
        {
            var start = new Point(X1, Y1);
            var end = new Point(X2, Y2);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(start, false, false);
                context.LineTo(end, true, false);

                // A line of no length has no direction, so it gets no head.
                Vector direction = end - start;
                if (direction.Length > 0)
                {
                    direction.Normalize();
                    var across = new Vector(-direction.Y, direction.X);
                    Point back = end - direction * HeadLength;
                    context.BeginFigure(back + across * HeadHalfWidth, false, false);
                    context.LineTo(end, true, true);
                    context.LineTo(back - across * HeadHalfWidth, true, true);
                }
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
