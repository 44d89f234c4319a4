/*
 * Draws one cubic Bezier curve on a canvas from a table connector's anchor to a connection
 * adorner's start point. Render maps both ends into canvas space, places the control points
 * according to whether the adorner has an Action, and writes the geometry, stroke width and brush
 * into the first base path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Draws a curved line from a table connector to a connection target.
/// </summary>
internal sealed class ConnectorLine : ArrowShapeBase
{
    /// <summary>
    /// Floor for control-point spacing, so close endpoints still bend visibly.
    /// </summary>
    private const double MinimumOffset = 150;

    private ConnectorView _Source;

    private ConnectionAdorner _Target;

    public ConnectorLine(ConnectorView source, ConnectionAdorner target, Canvas canvas, SizeProfile sizeProfile) : base(canvas, sizeProfile, 1)
    {
        SetSourceAnchor(source);
        SetTargetAnchor(target);
    }

    public ConnectorView GetSourceAnchor() => _Source;

    private void SetSourceAnchor(ConnectorView source) => _Source = source;

    public ConnectionAdorner GetTargetAnchor() => _Target;

    private void SetTargetAnchor(ConnectionAdorner target) => _Target = target;

    public override void Render()
    {
        // Both ends are converted from their own group controls into canvas coordinates.
        var start = GetSourceAnchor().Table.GroupControl.TransformToAncestor(GetCanvas()).Transform(GetSourceAnchor().GetAnchor());
        var end = GetTargetAnchor().GetGroupControl().TransformToAncestor(GetCanvas()).Transform(GetTargetAnchor().GetStartPoint());

        Point firstControl;
        Point secondControl;

        // Without an action, both ends leave horizontally. The offset is at least 150, so the
        // first control lands right of start and the second lands left of end. For example, start
        // (0,0) and end (100,50) give controls (75,0) and (25,50).
        if (GetTargetAnchor().Action is null)
        {
            var offset = Math.Abs(end.X - start.X);
            if (offset < MinimumOffset)
            {
                offset = MinimumOffset;
            }

            var firstX = start.X + offset / 2;
            var secondX = end.X + offset / 2;

            firstControl = firstX >= start.X ? new Point(firstX, start.Y) : new Point(start.X - offset / 2, start.Y);
            secondControl = secondX <= end.X ? new Point(secondX, end.Y) : new Point(end.X - offset / 2, end.Y);
        }
        else
        {
            var horizontalOffset = Math.Abs(end.X - start.X);
            if (horizontalOffset < MinimumOffset)
            {
                horizontalOffset = MinimumOffset;
            }

            var firstX = start.X + horizontalOffset / 2;
            firstControl = firstX >= start.X ? new Point(firstX, start.Y) : new Point(start.X - horizontalOffset / 2, start.Y);

            // The second control always sits above end, so the curve arrives vertically. For
            // example, start (0,0) and end (300,400) give controls (150,0) and (300,200).
            var verticalOffset = Math.Abs(end.Y - start.Y);
            if (verticalOffset < MinimumOffset)
            {
                verticalOffset = MinimumOffset;
            }

            var secondY = end.Y + verticalOffset / 2;
            secondControl = secondY <= end.Y ? new Point(end.X, secondY) : new Point(end.X, end.Y - verticalOffset / 2);
        }

        var segment = new BezierSegment(firstControl, secondControl, end, true)
        {
            IsSmoothJoin = true
        };

        var figure = new PathFigure { StartPoint = start };
        figure.Segments.Add(segment);

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);

        // Assigning Data replaces the previous curve, so repeated renders reuse one path.
        var path = GetPaths()[0];
        path.Data = geometry;
        path.StrokeThickness = GetMetrics().GetStroke();
        path.Stroke = GetTertiaryBrush();
    }
}
