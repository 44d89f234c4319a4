/*
 * Draws a connector leaving the right edge of a source table on the workspace canvas: a horizontal
 * line, an arrow head and an icon, in the three paths the base is created with. The connector
 * carries a list of output items, each with a destination table and an action button, and the
 * constructor starts that list with one item. The number of items decides both look and behaviour.
 * One item shows its table's icon and answers every table or editor request with itself. Several
 * items show a combined tooltip and make the connector selectable, so requests must pass the
 * chosen item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Workflow.Workspace;
using Morph.Workflow.Workspace.Connectors;

internal sealed class ConnectorPanel : ConnectorSelectorBase
{
    private WorkspaceTableControl m_sourceTable = null!;
    private List<OutputConnectorItem2> m_connectorItems = null!;

    public ConnectorPanel(WorkspaceTableControl sourceTable, WorkspaceTableControl destTable, WorkspaceControl owner, SelectableImageTile? actionButton = null) : base(3)
    {
        this.SetTableControl(sourceTable);
        SetConnectorItems(new List<OutputConnectorItem2>
        {
            new OutputConnectorItem2(destTable, owner, actionButton)
        });
    }

    public WorkspaceTableControl GetTableControl()
    {
        return m_sourceTable;
    }

    private void SetTableControl(WorkspaceTableControl value)
    {
        m_sourceTable = value;
    }

    public List<OutputConnectorItem2> GetConnectorItems()
    {
        return m_connectorItems;
    }

    private void SetConnectorItems(List<OutputConnectorItem2> value)
    {
        m_connectorItems = value;
    }

    public override void CreateVisuals()
    {
        // Worked example: a table at left 100, top 40, width 200, title height 24 and connector
        // top 10 gives a line from (300, 73.5) to (350, 73.5), with the icon anchored at (350.5,
        // 63.5).
        int left = (int)Canvas.GetLeft(GetTableControl());
        int top = (int)Canvas.GetTop(GetTableControl());
        Point point = new Point(left + GetTableControl().Width, top + GetTableControl().TitleHeight + GetTableControl().ConnectorTop - 0.5);
        Point point2 = new Point(point.X + 50.0, point.Y);

        var pathFigure = new PathFigure
        {
            StartPoint = point
        };
        pathFigure.Segments.Add(new LineSegment(point2, isStroked: true));
        PathGeometry pathGeometry = new PathGeometry();
        pathGeometry.Figures.Add(pathFigure);
        GetPaths()[0].Data = pathGeometry;
        // The line is dashed only when every item has an action button, otherwise any earlier dash
        // pattern is cleared.
        if (GetConnectorItems().All((OutputConnectorItem2 item) => item.ActionButton != null))
        {
            GetPaths()[0].StrokeDashArray = new DoubleCollection { 2.0, 2.0 };
        }
        else
        {
            GetPaths()[0].StrokeDashArray = null;
        }

        var pathGeometry2 = new PathGeometry();
        pathGeometry2.Figures.Add(ConnectorSelectorBase.CreateRightArrowFigure(point2));
        GetPaths()[1].Data = pathGeometry2;
        
        Point point3 = new Point(point2.X + 0.5, point2.Y - 10.0);
        // Several items get a tooltip listing each item's text. Otherwise the first item's table
        // is shown, so the list must hold at least one item.
        if (GetConnectorItems().Count > 1)
        {
            ApplyExpandedIconWithTooltip(GetPaths()[2], point3, string.Join(separator: ResourceStrings.ResolveString(548604065), value: GetConnectorItems().Select(item => item.ToString()).ToArray()));
        }
        else
        {
            ApplyCollapsedIconWithTable(GetPaths()[2], point3, GetConnectorItems()[0].Table2.Table);
        }
    }

    [SpecialName]
    public override bool SupportsSelection()
    {
        return true;
    }

    [SpecialName]
    public override bool IsSelectable()
    {
        return GetConnectorItems().Count > 1;
    }

    [SpecialName]
    public override IEnumerable GetItems()
    {
        return GetConnectorItems();
    }

    /// <summary>
    /// When the connector is not selectable, obj is ignored and the first item's table is returned.
    /// Otherwise obj must be one of the OutputConnectorItem2 values that GetItems yields, or the
    /// cast throws.
    /// </summary>
    public override WorkspaceTableControl CreateTableControl(object obj)
    {
        if (!IsSelectable())
        {
            return GetConnectorItems().First().Table2;
        }

        return ((OutputConnectorItem2)obj).Table2;
    }

    /// <summary>
    /// Follows the same rule as CreateTableControl, returning the button of the first item or of
    /// the chosen item. That button may be null when the item was built without one.
    /// </summary>
    public override SelectableImageTile CreateEditor(object obj)
    {
        if (!IsSelectable())
        {
            return GetConnectorItems().First().ActionButton;
        }

        return ((OutputConnectorItem2)obj).ActionButton;
    }
}
