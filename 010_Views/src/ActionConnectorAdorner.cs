/*
 * Draws a dashed connector from a connection adorner's end point to an action in a table on the
 * group canvas, with an upward arrowhead at the action. The constructor sets the table, the action
 * and the connection point. Each call to Render rebuilds both path geometries from their current
 * positions.
 */
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Actions;
using Morph.Workflow.ModuleDiagram;

internal sealed class ActionConnectorAdorner : ArrowShapeBase
{
    private TableControl _tableControl = null!;
    private ActionBase _action = null!;
    private ConnectionAdorner _component = null!;

    public ActionConnectorAdorner(TableControl fromTableControl, ActionBase action, ConnectionAdorner component,
        SizeProfile sizeProfile)
        : base(fromTableControl.GroupControl.canvas, sizeProfile, 2)
    {
        Table = fromTableControl;
        Action = action;
        SetConnectionPoint(component);
    }

    public TableControl Table
    {
        get => _tableControl;
        private set => _tableControl = value;
    }

    public ActionBase Action
    {
        get => _action;
        private set => _action = value;
    }

    public ConnectionAdorner GetConnectionPoint()
    {
        return _component;
    }

    public void SetConnectionPoint(ConnectionAdorner value)
    {
        _component = value;
    }

    /// <summary>
    /// The line runs from the connection end point to a point one padding above the action's left
    /// edge, then straight down to the table top. With Table.Left 100, action left 40, Top 50 and
    /// padding 8, the bend is at (139.5, 42) and the arrow tip is at (139.5, 50).
    /// </summary>
    public override void Render()
    {
        var left = (int)(Table.Left + Table.GetActionLeft(Action));
        var top = (int)Table.Top;

        var startPoint = GetConnectionPoint().GetEndPoint();
        var componentPoint = new Point(left - 0.5, top - GetMetrics().GetPadding());
        var actionPoint = new Point(componentPoint.X, top);

        var figure = new PathFigure
        {
            StartPoint = startPoint
        };
        figure.Segments.Add(new LineSegment(componentPoint, true));
        figure.Segments.Add(new LineSegment(actionPoint, true));

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        GetPaths()[0].Data = geometry;
        GetPaths()[0].StrokeDashArray = [2, 2];

        var arrowGeometry = new PathGeometry();
        arrowGeometry.Figures.Add(CreateUpArrowhead(actionPoint, GetMetrics()));

        GetPaths()[1].Data = arrowGeometry;
    }
}
