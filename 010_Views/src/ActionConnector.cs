/*
 * Draws a dashed connector from a source table to one action tile on a target table. CreateVisuals
 * reads both tables' canvas positions and, when the host tile's Tag is an action, shifts the
 * target X by GetConnectorOffset. It then builds a three-segment line with a down arrow at its
 * end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Actions;
using Morph.Workflow.Workspace;

/// <summary>
/// A dashed connector with an arrow from one table to an action of another table.
/// </summary>
internal sealed class ActionConnector : ConnectorSelectorBase {
    private readonly WorkspaceTableControl _sourceTable;
    private readonly WorkspaceTableControl _targetTable;
    private readonly SelectableImageTile _host;

    /// <summary>
    /// The 2 passed to the base matches the two paths used below: index 0 holds the dashed line and
    /// index 1 the arrow.
    /// </summary>
    public ActionConnector(WorkspaceTableControl sourceTable, WorkspaceTableControl targetTable, SelectableImageTile host) : base(2) {
        _sourceTable = sourceTable;
        _targetTable = targetTable;
        _host = host;
    }

    public WorkspaceTableControl GetSourceTable() {
        return _sourceTable;
    }

    public WorkspaceTableControl GetTargetTable() {
        return _targetTable;
    }

    public SelectableImageTile GetHost() {
        return _host;
    }

    public override void CreateVisuals() {
        int sourceLeft = (int)Canvas.GetLeft(GetSourceTable());
        int sourceTop = (int)Canvas.GetTop(GetSourceTable());
        int targetLeft = (int)Canvas.GetLeft(GetTargetTable());
        if (GetHost().Tag is ActionBase action) {
            targetLeft += GetConnectorOffset(GetTargetTable(), action);
        }
        int targetTop = (int)Canvas.GetTop(GetTargetTable());

        // The line leaves the source table's right edge, halfway down its minimum content area
        // below the title.
        Point start = new(sourceLeft + GetSourceTable().Width, sourceTop + GetSourceTable().TitleHeight + GetSourceTable().MinContentHeight / 2 - 0.5);
        // The path runs 25 units right, then diagonally to 25 units above the target point, then
        // straight down, so the arrow meets the target table's top edge.
        Point firstBend = new(start.X + 25, start.Y);
        Point secondBend = new(targetLeft - 0.5, targetTop - 25);
        Point end = new(secondBend.X, targetTop);

        PathFigure figure = new() { StartPoint = start };
        figure.Segments.Add(new LineSegment(firstBend, true));
        figure.Segments.Add(new LineSegment(secondBend, true));
        figure.Segments.Add(new LineSegment(end, true));

        PathGeometry lineGeometry = new();
        lineGeometry.Figures.Add(figure);
        GetPaths()[0].Data = lineGeometry;
        GetPaths()[0].StrokeDashArray = new DoubleCollection { 2, 2 };

        PathGeometry arrowGeometry = new();
        arrowGeometry.Figures.Add(CreateDownArrowFigure(end));
        GetPaths()[1].Data = arrowGeometry;
    }

    /// <summary>
    /// Gets the horizontal offset of the action's tile within the table, limited to the visible tiles.
    /// </summary>
    public static int GetConnectorOffset(WorkspaceTableControl tableControl, ActionBase action) {
        int index = tableControl.Table.Actions.IndexOf(action);
        // For example, index 5 in a table 200 wide gives tileRight 236 against availableWidth 186,
        // so visibleTiles is floor(171 / 37) = 4 and the offset is 5 + 148 + 9 = 162, which pins
        // the connector past the last visible tile. Index 2 gives 125, which fits, and returns 5 +
        // 74 + 18 = 97.
        double tileRight = 10 + 37 * (index + 1) + 4;
        double availableWidth = tableControl.ActualWidth - 10 - 4;
        if (tileRight > availableWidth) {
            int visibleTiles = (int)Math.Floor((availableWidth - 12 - 3) / 37);
            return 5 + 37 * visibleTiles + 3 + 6;
        }
        return 5 + 37 * index + 18;
    }
}
