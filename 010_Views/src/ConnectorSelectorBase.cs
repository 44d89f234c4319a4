/*
 * Base for selector visuals that own an array of WPF Path shapes and relay their mouse-downs
 * through a private event. Subclasses draw an icon into a path with ApplyCollapsedIconWithTable or
 * ApplyExpandedIconWithTooltip, which also hooks click and hover handlers. Those handlers drive
 * one static TableSummaryControl shared by all instances: hovering passes it this instance's
 * table, while leaving or clicking hides it. The virtual members return false or null until a
 * subclass overrides them.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

internal abstract class ConnectorSelectorBase
{
    /// <summary>
    /// Created in the constructor with length count. GetPaths returns this same array, so callers
    /// can replace its elements.
    /// </summary>
    private System.Windows.Shapes.Path[] pencilShapeForTable;
    /// <summary>
    /// Table handed to the active host on hover. It is set by ApplyCollapsedIconWithTable and
    /// cleared by ApplyExpandedIconWithTooltip, and one field serves every path of the instance, so
    /// the latest Apply call wins.
    /// </summary>
    private Morph.CSContracts.Table assocTable;
    private event System.Windows.Input.MouseButtonEventHandler mouseDown;

    public abstract void CreateVisuals();

    /// <summary>
    /// A count of 0 gives an empty array and skips the loop. A negative count throws
    /// OverflowException when the array is created.
    /// </summary>
    public ConnectorSelectorBase(int count = 1)
    {
        this.SetPaths(new System.Windows.Shapes.Path[count]);

        for (int i = 0; i <= count - 1; i++)
        {
            var pencilShape = ControlFactory.CreatePath(GetBaseBrush(), 1, null);
            // Every constructor-created path forwards its MouseDown to RaiseMouseDown, so
            // subscribers see this selector as the sender.
            pencilShape.MouseDown +=
                    new System.Windows.Input.MouseButtonEventHandler(OnPencilShapeMouseDown);

            this.GetPaths()[i] = pencilShape;
        }// next i
    }

    /// <summary>
    /// Static, so one host is shared by every selector. All handlers do nothing while it is null.
    /// </summary>
    private static TableSummaryControl activeHost;

    private static readonly Brush baseBrush;
    private static readonly Brush defaultFill;
    private static readonly Brush hoverFill;

    public System.Windows.Shapes.Path[] GetPaths()
    {
        return this.pencilShapeForTable;
    }

    private void SetPaths(System.Windows.Shapes.Path[] value)
    {
        this.pencilShapeForTable = value;
    }

    private static void DrawPencilShape(Path path, Point point)
    {
        // inner box
        var gg = new GeometryGroup();
        var boxGeo = new RectangleGeometry(new Rect(point.X, point.Y, 20, 20));
        Point line1p1 = new Point(point.X, point.Y + 5);
        Point line1p2 = new Point(point.X + 20, point.Y + 5);
        var line1 = new LineGeometry(line1p1, line1p2);

        gg.Children.Add(boxGeo);
        gg.Children.Add(line1);

        // assign the geometry and give it a style
        path.Data = gg;
        path.Cursor = Cursors.Hand;
        path.Fill = GetDefaultFill();
    }

    /// <summary>
    /// Builds the same box-and-line geometry as DrawPencilShape.
    /// </summary>
    private static void DrawEditPropertiesPencilShape(Path path, Point point)
    {
        // inner box
        var gg = new GeometryGroup();
        var boxGeo = new RectangleGeometry(new Rect(point.X, point.Y, 20, 20));
        Point line1p1 = new Point(point.X, point.Y + 5);
        Point line1p2 = new Point(point.X + 20, point.Y + 5);
        var line1 = new LineGeometry(line1p1, line1p2);

        gg.Children.Add(boxGeo);
        gg.Children.Add(line1);

        // assign the geometry and give it a style
        path.Data = gg;
        path.Cursor = Cursors.Hand;
        path.Fill = GetDefaultFill();
    }

    /// <summary>
    /// Clears assocTable, so hovering passes null to SetTableDeferred. Handlers are attached with
    /// +=, so applying twice to the same path attaches them twice.
    /// </summary>
    protected void ApplyExpandedIconWithTooltip(Path path, Point pt, string propertiesKey)
    {
        DrawEditPropertiesPencilShape(path, pt);
        this.assocTable = null;
        path.ToolTip = propertiesKey;
        path.PreviewMouseDown += this.UserClickedPencilShape;
        path.MouseEnter += this.MouseIsOverPencil;
        path.MouseLeave += this.MouseLeftPencil;
    }

    protected void ApplyCollapsedIconWithTable(Path path, Point pt, Morph.CSContracts.Table tbl)
    {
        DrawPencilShape(path, pt);
        this.assocTable = tbl;
        path.PreviewMouseDown += this.UserClickedPencilShape;
        path.MouseEnter += this.MouseIsOverPencil;
        path.MouseLeave += this.MouseLeftPencil;
    }

    /// <summary>
    /// Open chevron pointing right with its tip at pt. For pt (20,10), the figure runs (12,6) to
    /// (20,10) to (12,14).
    /// </summary>
    protected static PathFigure CreateRightArrowFigure(Point pt)
    {
        var pf = new PathFigure();
        Point pointStart = new Point(pt.X - 8, pt.Y - 4);
        Point lineEnd1 = new Point(pt.X - 8, pt.Y + 4);
        pf.StartPoint = pointStart;
        pf.Segments.Add(new LineSegment(pt, true));
        pf.Segments.Add(new LineSegment(lineEnd1, true));

        return pf;
    }

    /// <summary>
    /// Open chevron pointing down with its tip at pt. For pt (20,10), the figure runs (16,2) to
    /// (20,10) to (24,2).
    /// </summary>
    protected static PathFigure CreateDownArrowFigure(Point pt)
    {
        var pf = new PathFigure();
        Point pointStart = new Point(pt.X - 4, pt.Y - 8);
        Point lineEnd1 = new Point(pt.X + 4, pt.Y - 8);
        pf.StartPoint = pointStart;
        pf.Segments.Add(new LineSegment(pt, true));
        pf.Segments.Add(new LineSegment(lineEnd1, true));

        return pf;
    }

    public static TableSummaryControl GetActiveHost()
    {
        return activeHost;
    }

    public static void SetActiveHost(TableSummaryControl value)
    {
        activeHost = value;
    }

    /// <summary>
    /// Hides the host without setting e.Handled, so the click continues to route normally.
    /// </summary>
    private void UserClickedPencilShape(object sender, MouseButtonEventArgs e)
    {
        if (GetActiveHost() != null)
        {
            GetActiveHost().Hide();
        }
    }

    private void MouseIsOverPencil(object sender, MouseEventArgs e)
    {
        ((Path)sender).Fill = GetHoverFill();

        // also highlight things if this is the table edit pencil
        if (GetActiveHost() != null)
        {
            // The table may be null for an expanded icon.
            GetActiveHost().SetTableDeferred(this.assocTable);
        }
    }

    private void MouseLeftPencil(object sender, MouseEventArgs e)
    {
        ((Path)sender).Fill = GetDefaultFill();
        // also get rid of any highlights
        if (GetActiveHost() != null)
        {
            GetActiveHost().Hide();
        }
    }

    public virtual bool SupportsSelection()
    {
        // override me to implement
        return false;
    }

    public virtual bool IsSelectable()
    {
        // override me to implement
        return false;
    }

    public virtual System.Collections.IEnumerable GetItems()
    {
        // override me to implement
        return null;
    }

    public virtual Morph.Workflow.Workspace.WorkspaceTableControl CreateTableControl(object engineType)
    {
        // override me to implement
        return null;
    }

    public virtual SelectableImageTile CreateEditor(object engineType)
    {
        // override me to implement
        return null;
    }

    public void AddMouseDownHandler(MouseButtonEventHandler handler)
    {
        this.mouseDown += handler;
    }

    public void RemoveMouseDownHandler(MouseButtonEventHandler handler)
    {
        this.mouseDown -= handler;
    }

    protected virtual void RaiseMouseDown(MouseButtonEventArgs e)
    {
        // The delegate is null when nothing has subscribed.
        if (this.mouseDown != null)
        {
            this.mouseDown(this, e);
        }
    }

    public static Brush GetBaseBrush()
    {
        return ConnectorSelectorBase.baseBrush;
    }

    public static Brush GetDefaultFill()
    {
        return ConnectorSelectorBase.defaultFill;
    }

    public static Brush GetHoverFill()
    {
        return ConnectorSelectorBase.hoverFill;
    }

    private void OnPencilShapeMouseDown(object sender, MouseButtonEventArgs e)
    {
        this.RaiseMouseDown(e);
    }
}
