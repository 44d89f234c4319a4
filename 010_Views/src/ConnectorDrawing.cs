/*
 * Draws a connector that ends at the target table's left edge: a 25-unit horizontal line, a
 * right-pointing arrow at its end, and an icon for the source table placed to the left, filled
 * into the three paths the base class creates (the 3 passed to it). The source, target and
 * workspace controls come from the primary constructor. The connector can be selected, and any
 * link resolves to the source table.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Workflow.Workspace;

internal sealed class ConnectorDrawing(
  WorkspaceTableControl wtc1,
  WorkspaceTableControl wtc2,
  WorkspaceControl wpc) : ConnectorSelectorBase(3)
{
  private WorkspaceTableControl iWTC1 = wtc1;

  public WorkspaceTableControl GetSourceTable() => iWTC1;

  private void SetSourceTable(WorkspaceTableControl value)
  {
    iWTC1 = value;
  }
  private WorkspaceTableControl iWTC2 = wtc2;

  public WorkspaceTableControl GetTargetTable() => iWTC2;

  private void SetTargetTable(WorkspaceTableControl value)
  {
    iWTC2 = value;
  }
  private WorkspaceControl iWorkspaceControl = wpc;

  public WorkspaceControl GetWorkspace() => iWorkspaceControl;

  private void SetWorkspace(WorkspaceControl value)
  {
    iWorkspaceControl = value;
  }

  public override void CreateVisuals()
  {
    // The canvas coordinates are truncated to whole units before the offsets are applied.
    var x = (int)Canvas.GetLeft(GetTargetTable());
    var y = (int)Canvas.GetTop(GetTargetTable());
    // +0.5 for 1 pixel line
    var c1 = new Point(x - 25, y + GetTargetTable().TitleHeight + GetTargetTable().ConnectorTop - 0.5);
    var c2 = new Point(x, c1.Y);
    var pathFigure = new PathFigure { StartPoint = c1 };
    pathFigure.Segments.Add(new LineSegment(c2, true));
    var pathgeometry = new PathGeometry();
    pathgeometry.Figures.Add(pathFigure);
    GetPaths()[0].Data = pathgeometry;

    var p1 = new PathGeometry();
    p1.Figures.Add(ConnectorSelectorBase.CreateRightArrowFigure(c2));
    GetPaths()[1].Data = p1;
    // Continuing the example, the icon anchor is (155.5,124.5).
    var p3 = new Point(c1.X - 20 + 0.5, c1.Y - 10); // +0.5 for 1 pixel line
    ApplyCollapsedIconWithTable(GetPaths()[2], p3, GetSourceTable().Table);
  }

  public override bool SupportsSelection() => true;

  /// <summary>
  /// The link argument is ignored.
  /// </summary>
  public override WorkspaceTableControl CreateTableControl(object link)
  {
    return GetSourceTable();
  }
}
