/*
 * Builds and keeps the arrow shapes that link tables in a module diagram. BuildLayout removes the
 * old shapes, then walks every table of every group. A derive table or an action whose source
 * table sits in the same group gets a direct shape. A source in another group is gathered into one
 * ConnectionAdorner per pair of source table and destination group, and each table feeding another
 * group gets one ConnectorView. The views and adorners are then added, joined by ConnectorLines on
 * the diagram canvas, and given per-destination adorners. _segments lists every added shape for
 * RefreshLayout, BringShapesToFront and ClearShapes.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.Workflow.ModuleDiagram;

internal sealed class DiagramLayoutBuilder (ModuleDiagramControl diagram)
{
    #region New Code

    /// <summary>
    /// Filled only by AddShape and AddCanvasShape; GetLayoutItems returns this same list, so
    /// callers share it.
    /// </summary>
    private List<ArrowShapeBase> _segments    = [];
    /// <summary>
    /// Handed to each shape when it is built, so SetLayoutSettings affects only shapes made by a
    /// later BuildLayout.
    /// </summary>
    private SizeProfile          _sizeProfile = SizeProfile.GetNormalProfile();

    public List<ArrowShapeBase> GetLayoutItems () {
        return _segments;
    }

    public SizeProfile GetLayoutSettings () {
        return _sizeProfile;
    }

    public void SetLayoutSettings (SizeProfile input) {
        _sizeProfile = input;
    }

    public void BuildLayout () {
        ClearShapes();
        // Positions must be current before any shape renders against them.
        diagram.UpdateLayout();

        List<ConnectorView>      connectorViews = [];
        List<ConnectionAdorner>  connections    = [];

        // Both loops run over snapshots taken by ToList.
        foreach (var group in diagram.GroupControls.ToList()) {
            foreach (var tableControl in group.TableControls.ToList()) {
                // If it's a derive table
                if (tableControl.Table.SourceAction is DeriveTableAction) {
                    if (tableControl.Table.SourceAction.FirstInput?.Table is not null) {
                        var srcTableControl = diagram.FindTableControl(tableControl.Table.SourceAction.FirstInput.Table);
                        if (srcTableControl is not null) {
                            // A source table in another group joins the ConnectionAdorner for that
                            // table and this group. Example: A in group 1 feeds B and C in group
                            // 2; B creates adorner (B, A) and C is added to it.
                            if (srcTableControl.GroupControl == group) {
                                AddShape(new TableConnector2(srcTableControl, tableControl, GetLayoutSettings()));
                            }
                            else {
                                // At most one adorner can match, since one is added only when none
                                // is found. Derive links and action links share this list, so one
                                // adorner can carry both kinds.
                                var derivedConnection = connections
                                    .SingleOrDefault(connection => connection.GetEndTable() == srcTableControl && connection.GetGroupControl() == group);
                                if (derivedConnection is null) {
                                    connections.Add(new ConnectionAdorner(tableControl, srcTableControl, GetLayoutSettings()));
                                }
                                else {
                                    derivedConnection.AddTableConnection(tableControl);
                                }
                            }
                        }
                    }
                }

                foreach (var sourceAction in tableControl.Table.Actions) {
                    if (sourceAction.SecondTable is not null) {
                        var srcTableControl = diagram.FindTableControl(sourceAction.SecondTable);
                        if (srcTableControl is not null) {
                            if (srcTableControl.GroupControl == group) {
                                AddShape(new ActionLinkLine(srcTableControl, tableControl, sourceAction, GetLayoutSettings()));
                            }
                            else {
                                var actionConnection = connections
                                    .SingleOrDefault(connection => connection.GetEndTable() == srcTableControl && connection.GetGroupControl() == group);
                                if (actionConnection is null) {
                                    connections.Add(new ConnectionAdorner(tableControl, sourceAction, srcTableControl, GetLayoutSettings()));
                                }
                                else {
                                    actionConnection.AddActionConnection(tableControl, sourceAction);
                                }
                            }
                        }
                    }
                }

                foreach (var destTable in TableActions.GetDerivedTables(tableControl.Table)) {
                    // The Any check keeps one ConnectorView per table, however many tables or
                    // actions in other groups use it.
                    if (destTable.Group != tableControl.Table.Group && !connectorViews.Any(view => view.Table == tableControl)) {
                        connectorViews.Add(new ConnectorView(tableControl, GetLayoutSettings()));
                    }
                }

                foreach (var destAction in TableActions.GetActionsReferencingTable(tableControl.Table)) {
                    if (destAction.Table.Group != tableControl.Table.Group && !connectorViews.Any(view => view.Table == tableControl)) {
                        connectorViews.Add(new ConnectorView(tableControl, GetLayoutSettings()));
                    }
                }
            }
        }

        // Views and adorners are added before the lines that join them, so both ends exist when a
        // ConnectorLine renders.
        foreach (var connectorView in connectorViews) {
            AddShape(connectorView);
        }

        foreach (var connection in connections) {
            AddShape(connection);
        }

        foreach (var connectorView in connectorViews) {
            var matchingConnections = connections.Where(connection => connection.GetEndTable() == connectorView.Table);
            foreach (var connection in matchingConnections) {
                // Joining lines cross group boundaries, so they go on the diagram canvas rather
                // than on a shape's own canvas.
                AddCanvasShape(new ConnectorLine(connectorView, connection, diagram.canvas, GetLayoutSettings()));
            }
        }

        foreach (var connection in connections) {
            foreach (var (destTableControl, action) in connection.Connections) {
                // A null action marks an entry from a derive table; any other entry came from an
                // action.
                if (action is null) {
                    AddShape(new TableConnectorAdorner(destTableControl, connection, GetLayoutSettings()));
                }
                else {
                    AddShape(new ActionConnectorAdorner(destTableControl, action, connection, GetLayoutSettings()));
                }
            }
        }

        BringShapesToFront();
    }

    private void AddShape (ArrowShapeBase shape) {
        // Rendering first makes GetPaths return the finished paths that are then attached.
        shape.Render();

        // Add all Path UIElements of the shape into its container
        foreach (var path in shape.GetPaths()) {
            shape.GetCanvas().Children.Add(path);
        }

        GetLayoutItems().Add(shape);
    }

    private void AddCanvasShape (ArrowShapeBase shape) {
        shape.Render();

        // Add all Path UIElements of the shape into the diagram canvas
        foreach (var path in shape.GetPaths()) {
            diagram.canvas.Children.Add(path);
        }

        GetLayoutItems().Add(shape);
    }

    public void RefreshLayout () {
        // Layout is brought up to date so every shape renders against the current table positions.
        diagram.UpdateLayout();

        // Update all segments
        foreach (var segment in GetLayoutItems()) {
            segment.Render();
        }

        BringShapesToFront();
    }

    /// <summary>
    /// The connectors drawn again after a table of a group moved (the group control calls it): every shape renders
    /// against the new positions.
    /// </summary>
    public void RefreshConnectors () => RefreshLayout();

    /// <summary>
    /// The connectors drawn again after the selected table changed; rendering every shape also renders those of
    /// the selected table.
    /// </summary>
    public void RefreshSelectedConnectors () => RefreshLayout();

    public void BringShapesToFront () {
        foreach (var segment in GetLayoutItems()) {
            foreach (var path in segment.GetPaths()) {
                segment.GetCanvas().Children.Remove(path);
                // Each path is removed and reinserted at index 0; paths later in the list end up
                // at lower indexes.
                segment.GetCanvas().Children.Insert(0, path);
            }
        }
    }

    public void ClearShapes () {
        foreach (var segment in GetLayoutItems()) {
            foreach (var path in segment.GetPaths()) {
                segment.GetCanvas().Children.Remove(path);
            }
        }

        // Paths leave the canvases before the list is emptied, because the list is the only record
        // of which paths to remove.
        GetLayoutItems().Clear();
    }

    #endregion
}
