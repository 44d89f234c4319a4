/*
 * Draws a horizontal connector from a table's right edge to the right edge of its group control,
 * ending in a round knob. It records that end point as the anchor. Render fills two paths: the
 * first with the line, the second with the ellipse.
 */
using System.Windows;
using System.Windows.Media;
using Morph.Workflow.ModuleDiagram;

internal sealed class ConnectorView : ArrowShapeBase
{
    private TableControl table;
    private Point anchor;

    public ConnectorView(TableControl table, SizeProfile profile)
        : base(table.GroupControl.canvas, profile, 2)
    {
        Table = table;
    }

    public TableControl Table
    {
        get { return table; }
        set { table = value; }
    }

    public Point GetAnchor()
    {
        return anchor;
    }

    private void SetAnchor(Point value)
    {
        anchor = value;
    }

    public override void Render()
    {
        // Each term is truncated to int before adding. For example, Left 10.7 and width 100 give
        // 110, and Top 20 with height 41 gives a middle of 20 + 20 = 40, so the line runs at y
        // 40.5.
        int tableRight = (int)Table.Left + (int)Table.ActualWidth;
        int groupRight = (int)Table.GroupControl.ActualWidth;
        int middle = (int)Table.Top + (int)Table.ActualHeight / 2;

        Point start = new Point(tableRight, middle + 0.5);
        Point end = new Point(groupRight, start.Y);
        Point lineEnd = new Point(end.X - GetMetrics().GetRows(), end.Y);

        PathFigure figure = new PathFigure { StartPoint = start };
        figure.Segments.Add(new LineSegment(lineEnd, true));

        PathGeometry line = new PathGeometry();
        line.Figures.Add(figure);
        GetPaths()[0].Data = line;

        EllipseGeometry knob = new EllipseGeometry(new Rect(
            end.X - GetMetrics().GetRows(),
            end.Y - GetMetrics().GetRows(),
            GetMetrics().GetMaxIndex(),
            GetMetrics().GetMaxIndex()));
        GetPaths()[1].Data = knob;
        GetPaths()[1].Fill = ArrowShapeBase.GetSecondaryBrush();

        SetAnchor(end);
    }
}
