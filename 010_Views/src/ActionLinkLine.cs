/*
 * Draws a dashed connector from a source table to one action inside a target table, with an
 * arrowhead at the target end. The constructor attaches the line to the source table's group
 * canvas and stores both tables and the action. Render then reads the tables' current positions
 * and rebuilds the geometry of two base-class paths: index 0 holds the route and index 1 the
 * arrowhead. It has to run again whenever a table moves.
 */
using Morph.CSContracts.Actions;
using Morph.Workflow.ModuleDiagram;
using System.Windows;
using System.Windows.Media;

internal sealed class ActionLinkLine : ArrowShapeBase
{
    private TableControl _sourceTable = null!;
    private TableControl _targetTable = null!;
    private ActionBase _action = null!;

    public ActionLinkLine(TableControl sourceTable, TableControl targetTable, ActionBase action, SizeProfile sizeProfile)
        : base(sourceTable.GroupControl.canvas, sizeProfile, 2)
    {
        SetSourceTable(sourceTable);
        SetTargetTable(targetTable);
        Action = action;
    }

    public TableControl GetSourceTable()
    {
        return _sourceTable;
    }

    private void SetSourceTable(TableControl table)
    {
        _sourceTable = table;
    }

    public TableControl GetTargetTable()
    {
        return _targetTable;
    }

    private void SetTargetTable(TableControl table)
    {
        _targetTable = table;
    }

    public ActionBase Action
    {
        get { return _action; }
        private set { _action = value; }
    }

    public override void Render()
    {
        var sourceLeft = (int)GetSourceTable().Left;
        var sourceTop = (int)GetSourceTable().Top;
        // Table left edges are truncated to int before widths are added. The action's horizontal
        // offset inside the target table is added before truncation, so 300.0 plus 20.7 gives 320.
        var targetLeft = (int)(GetTargetTable().Left + GetTargetTable().GetActionLeft(Action));
        var targetTop = (int)GetTargetTable().Top;

        // Example: a source at (100, 50) sized 80×40 with a gap of 10 starts at (180, 70.5) and
        // bends at (190, 70.5). A target with left 320, top 200 and padding 8 gives (319.5, 192)
        // and then ends at (319.5, 200).
        var start = new Point(sourceLeft + GetSourceTable().ActualWidth, sourceTop + GetSourceTable().ActualHeight / 2 + 0.5);
        var afterGap = new Point(start.X + GetMetrics().GetGap(), start.Y);
        var aboveTarget = new Point(targetLeft - 0.5, targetTop - GetMetrics().GetPadding());
        var end = new Point(aboveTarget.X, targetTop);

        var figure = new PathFigure { StartPoint = start };
        figure.Segments.Add(new LineSegment(afterGap, true));
        figure.Segments.Add(new LineSegment(aboveTarget, true));
        figure.Segments.Add(new LineSegment(end, true));

        var lineGeometry = new PathGeometry();
        lineGeometry.Figures.Add(figure);
        GetPaths()[0].Data = lineGeometry;
        // WPF dash lengths are multiples of the stroke thickness, so {2, 2} gives dashes and gaps
        // of equal length.
        GetPaths()[0].StrokeDashArray = new DoubleCollection { 2, 2 };

        var arrowGeometry = new PathGeometry();
        arrowGeometry.Figures.Add(CreateUpArrowhead(end, GetMetrics()));
        GetPaths()[1].Data = arrowGeometry;
    }
}
