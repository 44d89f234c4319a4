internal sealed class TableConnectorAdorner : ArrowShapeBase {
    private Morph.Workflow.ModuleDiagram.TableControl table;
    private ConnectionAdorner connectorSource;
    public TableConnectorAdorner(Morph.Workflow.ModuleDiagram.TableControl table, ConnectionAdorner source, SizeProfile sizeProfile) : base(table.GroupControl.canvas, sizeProfile, 1) {
        Table = table;
        SetConnectorSource(source);
    }
    public Morph.Workflow.ModuleDiagram.TableControl Table {
        get {
            return table;
        }
        private set {
            table = value;
        }
    }
    public ConnectionAdorner GetConnectorSource() {
        return connectorSource;
    }
    public void SetConnectorSource(ConnectionAdorner source) {
        connectorSource = source;
    }
    public override void Render() {
        int left = (int)Table.Left;
        // The arrow enters the table at its vertical middle; both operands are truncated to int
        // before adding, so an odd height drops half a unit.
        int middle = (int)Table.Top + (int)Table.ActualHeight / 2;
        System.Windows.Point start = GetConnectorSource().GetEndPoint();
        // The bend sits one gap to the left of the table, so the path runs from the source end
        // point to the bend and then straight right into the table's left edge.
        System.Windows.Point bend = new System.Windows.Point(left - GetMetrics().GetGap(), middle - 0.5);
        System.Windows.Point end = new System.Windows.Point(left, bend.Y);
        System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure() { StartPoint = start };
        figure.Segments.Add(new System.Windows.Media.LineSegment(bend, true));
        figure.Segments.Add(new System.Windows.Media.LineSegment(end, true));
        System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry();
        geometry.Figures.Add(figure);
        // The arrowhead is a second figure in the same geometry, so one path draws both line and
        // head.
        geometry.Figures.Add(CreateLeftArrowhead(end, GetMetrics()));
        GetPaths()[0].Data = geometry;
    }
}
