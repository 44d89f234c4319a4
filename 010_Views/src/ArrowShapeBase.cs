using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using PathFigure = System.Windows.Media.PathFigure;
using Brush = System.Windows.Media.Brush;
using Canvas = System.Windows.Controls.Canvas;
using Application = System.Windows.Application;
using LineSegment = System.Windows.Media.LineSegment;

/// <summary>
/// Represents the base class for arrow shapes drawn on a canvas.
/// </summary>
internal abstract class ArrowShapeBase {

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="ArrowShapeBase"/> class.
    /// </summary>
    /// <param name="canvas">The canvas.</param>
    /// <param name="metrics">The size profile.</param>
    /// <param name="pathCount">The number of paths.</param>
    public ArrowShapeBase(Canvas canvas, SizeProfile metrics, int pathCount = 1) {
        SetCanvas(canvas);
        SetMetrics(metrics);
        SetPaths(new Path[pathCount]);
        // Each path starts with the primary brush and thickness 1. A pathCount of 0 gives an empty
        // array, and a negative count throws when the array is created.
        for (int i = 0; i <= pathCount - 1; i++)
            GetPaths()[i] = ControlFactory.CreatePath(GetPrimaryBrush(), 1.0, null);
    }

    /// <summary>
    /// Initializes the brushes.
    /// </summary>
    static ArrowShapeBase() {
        // Runs once, before the type is first used. Application.Current must exist and hold all
        // three resources; otherwise FindResource throws and the type fails to initialize.
        SetPrimaryBrush((Brush)Application.Current.FindResource("HighlightStroke")!);
        SetSecondaryBrush((Brush)Application.Current.FindResource("BlueBrush")!);
        SetTertiaryBrush((Brush)Application.Current.FindResource("OrangeBrush")!);
    }

    #endregion Constructors

    #region Fields (6)

    private Canvas _canvas;
    private Path[] _paths;
    private SizeProfile _metrics;
    private static Brush _primaryBrush;
    private static Brush _secondaryBrush;
    private static Brush _tertiaryBrush;

    #endregion Fields

    #region Methods (16)

    /// <summary>
    /// Renders the shape.
    /// </summary>
    public abstract void Render();

    /// <summary>
    /// Gets the canvas.
    /// </summary>
    public Canvas GetCanvas() {
        return _canvas;
    }

    private void SetCanvas(Canvas value) {
        _canvas = value;
    }

    /// <summary>
    /// Gets the paths.
    /// </summary>
    public Path[] GetPaths() {
        return _paths;
    }

    private void SetPaths(Path[] value) {
        _paths = value;
    }

    /// <summary>
    /// Gets the size profile.
    /// </summary>
    protected SizeProfile GetMetrics() {
        return _metrics;
    }

    private void SetMetrics(SizeProfile value) {
        _metrics = value;
    }

    /// <summary>
    /// Creates an arrowhead that points to the right, ending at the specified point.
    /// </summary>
    public PathFigure CreateLeftArrowhead(Point tip, SizeProfile size) {
        PathFigure figure = new PathFigure();
        // Both wing points sit GetColumns to the left of the tip, GetHalfColumns above and below
        // it. With columns 8 and half columns 4, a tip at (100, 50) gives wings at (92, 46) and
        // (92, 54).
        Point start = new Point(tip.X - size.GetColumns(), tip.Y - size.GetHalfColumns());
        Point end = new Point(tip.X - size.GetColumns(), tip.Y + size.GetHalfColumns());
        figure.StartPoint = start;
        // The figure stays open, since IsClosed defaults to false, so a stroke draws a V from wing
        // to tip to wing with no back edge.
        figure.Segments.Add(new LineSegment(tip, true));
        figure.Segments.Add(new LineSegment(end, true));
        return figure;
    }

    /// <summary>
    /// Creates an arrowhead that points down, ending at the specified point.
    /// </summary>
    public PathFigure CreateUpArrowhead(Point tip, SizeProfile size) {
        PathFigure figure = new PathFigure();
        // The wing points sit GetColumns above the tip. With a tip at (100, 50), columns 8 and
        // half columns 4, the wings are at (96, 42) and (104, 42).
        Point start = new Point(tip.X - size.GetHalfColumns(), tip.Y - size.GetColumns());
        Point end = new Point(tip.X + size.GetHalfColumns(), tip.Y - size.GetColumns());
        figure.StartPoint = start;
        figure.Segments.Add(new LineSegment(tip, true));
        figure.Segments.Add(new LineSegment(end, true));
        return figure;
    }

    protected static Brush GetPrimaryBrush() {
        return _primaryBrush;
    }

    private static void SetPrimaryBrush(Brush value) {
        _primaryBrush = value;
    }

    protected static Brush GetSecondaryBrush() {
        return _secondaryBrush;
    }

    private static void SetSecondaryBrush(Brush value) {
        _secondaryBrush = value;
    }

    protected static Brush GetTertiaryBrush() {
        return _tertiaryBrush;
    }

    private static void SetTertiaryBrush(Brush value) {
        _tertiaryBrush = value;
    }
    #endregion Methods
}
