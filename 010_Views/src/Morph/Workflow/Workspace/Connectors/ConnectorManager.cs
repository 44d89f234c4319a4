using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.Workflow.WorkArea;

namespace Morph.Workflow.Workspace.Connectors;

/// <summary>
/// Connector button manager class
/// </summary>
internal class ConnectorManager
{
    #region private fields
    private readonly WorkspaceControl _workspace = null;
    private readonly Canvas _canvas = null;
    private readonly WorkAreaControl _workArea;
    #endregion
    /// <summary>
    /// Gets the connectors.
    /// </summary>
    /// <value>The connectors.</value>
    public List<ConnectorSelectorBase> Connectors { get; private set; } = [];
    #region ctors
    /// <summary>
    /// Returns a new instance of this class
    /// </summary>
    /// <param name="workspace">The workspace.</param>
    /// <param name="canvas">The canvas for drawing.</param>
    /// <param name="workArea">The work area.</param>
    public ConnectorManager(WorkspaceControl workspace, Canvas canvas, WorkAreaControl workArea)
    {
        this._workspace = workspace;
        this._canvas = canvas;
        this._workArea = workArea;
    }
    #endregion
    /// <summary>
    /// Creates the connectors.
    /// </summary>
    public void CreateConnectors()
    {
        try
        {
            // Old lines are removed first, or each rebuild would stack duplicate paths and
            // handlers on the canvas.
            ClearConnectors();
            // The layout pass comes before drawing so connector geometry is computed from current
            // control positions.
            this._workspace.UpdateLayout();
            foreach (WorkspaceTableControl targetTblCtl in this._workspace.WorkspaceTableControls)
            {
                if (targetTblCtl.Table.SourceAction is DeriveTableAction deriveAction && deriveAction.SourceTable != null)
                {
                    // source table in same workspace
                    WorkspaceTableControl consumedTblCtl = this._workspace.FindTableControlByTable(deriveAction.SourceTable);
                    if (consumedTblCtl != null)
                    {
                        this.AddConnector(new TableConnector(consumedTblCtl, targetTblCtl));
                    }

                    // source table in different workspace
                    else
                    {
                        // The source is not in this workspace, so the search widens to the whole
                        // work area; if no workspace holds it, no connector is drawn.
                        WorkspaceControl otherWorkspace = this._workArea.FindWorkspaceByTable(deriveAction.SourceTable);
                        consumedTblCtl = otherWorkspace?.FindTableControlByTable(deriveAction.SourceTable);

                        if (consumedTblCtl != null)
                        {
                            this.AddConnector(new ConnectorDrawing(consumedTblCtl, targetTblCtl, otherWorkspace));
                        }
                    }
                }

                // second input (lookup/compare)
                foreach (ActionBase action in targetTblCtl.Table.Actions)
                {
                    if ((action.SecondInput != null) && (action.SecondInput.Table != null))
                    {
                        // second input in same workspace
                        WorkspaceTableControl consumedTblCtl = this._workspace.FindTableControlByTable(action.SecondInput.Table);
                        if (consumedTblCtl != null)
                        {
                            var sourceActionButton = targetTblCtl.FindActionButton(action);
                            if (sourceActionButton != null)
                            {
                                this.AddConnector(new ActionConnector(consumedTblCtl, targetTblCtl, sourceActionButton));
                            }
                        }
                    }
                }

                // output connectors (left side of connected tables)
                this.CreateOutputConnectorForTable(targetTblCtl);

                // action input connectors (right side of connected tables)
                this.CreateActionInputConnectorsForTable(targetTblCtl, removeExistingConnectors: false);
            }
            // Runs after all connectors are added, so every path is pushed beneath the table
            // controls already on the canvas.
            this.ZOrderConnectors();
        }
        catch (System.ArgumentException) { }
    }

    /// <summary>
    /// Creates the output connector for table.
    /// </summary>
    /// <param name="tblCtl">The TBL ctl.</param>
    private void CreateOutputConnectorForTable(WorkspaceTableControl tblCtl)
    {
        // One panel per source table: the first cross-workspace consumer creates it, and each
        // later one, whether derived or lookup, is added as an item and the visuals are redrawn.
        ConnectorPanel connector = null;

        // derive linked tables
        foreach (Table lnkdTbl in TableActions.GetDerivedTables(tblCtl.Table))
        {
            WorkspaceControl lnkdWs = this._workArea.FindWorkspaceByTable(lnkdTbl);
            // Tables in this workspace are skipped because the loop in CreateConnectors already
            // links them with direct lines; only consumers in other workspaces go into the panel.
            if (lnkdWs != null && lnkdWs != this._workspace)
            {
                WorkspaceTableControl lnkdTblCtl = lnkdWs.FindTableControlByTable(lnkdTbl);

                if (connector == null)
                {
                    connector = new ConnectorPanel(tblCtl, lnkdTblCtl, lnkdWs, null);
                    this.AddConnector(connector);
                }
                else
                {
                    connector.GetConnectorItems().Add(new OutputConnectorItem2(lnkdTblCtl, lnkdWs, null));
                    connector.CreateVisuals();
                }
            }
        }

        // action tables (second input)
        foreach (Table lnkdTbl in TableActions.GetDependentTables(tblCtl.Table))
        {
            WorkspaceControl lnkdWs = this._workArea.FindWorkspaceByTable(lnkdTbl);
            if (lnkdWs != null && lnkdWs != this._workspace)
            {
                WorkspaceTableControl lnkdTblCtl = lnkdWs.FindTableControlByTable(lnkdTbl);

                // a table may have multiple input actions for the same connected table
                // iterate through all actions of lnkdTblCtl to see which ones are connected
                foreach (var action in lnkdTblCtl.Table.Actions)
                {
                    // Every action of the consuming table that reads this table as its second
                    // input gets its own item, so two lookups on the same table make two choices.
                    if ((action.SecondInput != null) && (action.SecondInput.Table == tblCtl.Table))
                    {
                        var actBtn = lnkdTblCtl.FindActionButton(action);

                        if (connector == null)
                        {
                            connector = new ConnectorPanel(tblCtl, lnkdTblCtl, lnkdWs, actBtn);
                            this.AddConnector(connector);
                        }
                        else
                        {
                            connector.GetConnectorItems().Add(new OutputConnectorItem2(lnkdTblCtl, lnkdWs, actBtn));
                            connector.CreateVisuals();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the action input connectors for table.
    /// </summary>
    /// <param name="tblCtl">The TBL ctl.</param>
    /// <param name="removeExistingConnectors">if set to <c>true</c> [remove existing connectors].</param>
    public void CreateActionInputConnectorsForTable(WorkspaceTableControl tblCtl, bool removeExistingConnectors)
    {
        try
        {
            if (removeExistingConnectors)
            {
                // Only connectors tied to this table are rebuilt: in-button adorners whose target
                // is tblCtl and the overflow adorner owned by tblCtl. Other tables' connectors
                // stay on the canvas.
                var connectors = (from b in this.Connectors where ((b is ConnectorAdorner con1 && con1.GetTargetTable() == tblCtl)) || ((b is OverflowConnectorAdorner con2 && con2.GetOwnerTable() == tblCtl)) select b).ToList();
                for (int i = connectors.Count - 1; i >= 0; i--)
                {
                    ConnectorSelectorBase conn = connectors[i];
                    // Each removed connector is unhooked and its paths taken off the canvas before
                    // it leaves the list, so no stale line keeps firing navigation.
                    conn.RemoveMouseDownHandler(this.connector_MouseDown);

                    foreach (var arrow in conn.GetPaths())
                    {
                        this._canvas.Children.Remove(arrow);
                    }

                    this.Connectors.Remove(conn);
                }
            }

            // At most one overflow adorner is made per table per call; every further
            // cross-workspace input whose button sits in the toolbar overflow is added as an item
            // to that adorner and its visuals are rebuilt.
            OverflowConnectorAdorner overflowConnector = null;
            foreach (var action in tblCtl.Table.Actions)
            {
                if ((action.SecondInput != null) && (action.SecondInput.Table != null))
                {
                    // linked workspace in same workspace area
                    WorkspaceTableControl lnkdWsTableCtl = this._workspace.FindTableControlByTable(action.SecondInput.Table);

                    // linked workspace in other workspace area
                    if (lnkdWsTableCtl == null)
                    {
                        var lnkdWorkspace = this._workArea.FindWorkspaceByTable(action.SecondInput.Table);
                        if (lnkdWorkspace != null)
                        {
                            // we have found a workspace that contains the second input for this table control's action
                            lnkdWsTableCtl = lnkdWorkspace.FindTableControlByTable(action.SecondInput.Table);
                            var tblActionButton = tblCtl.FindActionButton(action);
                            if (tblActionButton == null)
                            {
                                continue;
                            }
                            // An action button moved into the toolbar overflow has no on-screen
                            // spot to anchor a line, so such inputs are gathered on the single
                            // overflow adorner instead of getting one adorner each.
                            if (ToolBar.GetIsOverflowItem(tblActionButton))
                            {
                                if (overflowConnector == null)
                                {
                                    overflowConnector = new OverflowConnectorAdorner(tblCtl, lnkdWsTableCtl, lnkdWorkspace, action.DisplayName);
                                    this.AddConnector(overflowConnector);
                                }
                                else
                                {
                                    overflowConnector.GetOverflowItems().Add(new ActionOverflowInputConnectorItem1(lnkdWsTableCtl, lnkdWorkspace, action.DisplayName));
                                    overflowConnector.CreateVisuals();
                                }
                            }
                            else
                            {
                                ConnectorSelectorBase conn = new ConnectorAdorner(lnkdWsTableCtl, lnkdWorkspace, tblCtl, tblActionButton);
                                this.AddConnector(conn);
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Global.HandleException(ex, Localizer.Localize("Creating action input connectors for workspace"), null);
        }
    }

    /// <summary>
    /// Adds the connector.
    /// </summary>
    /// <param name="connector">The connector.</param>
    private void AddConnector(ConnectorSelectorBase connector)
    {
        // add connector to collection
        connector.CreateVisuals();
        // The handler is attached before the paths go on the canvas; ClearConnectors and the
        // per-table rebuild detach it with the same delegate.
        connector.AddMouseDownHandler(this.connector_MouseDown);
        foreach (Path p in connector.GetPaths())
        {
            this._canvas.Children.Add(p);
        }
        this.Connectors.Add(connector);
    }

    /// <summary>
    /// Handles the MouseDown event of the connector control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
    private void connector_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The sender is cast to ConnectorSelectorBase, so any handler source must be a connector,
        // not one of its paths.
        this.Navigate((ConnectorSelectorBase)sender);

        // set to handled so that the event doesn't bubble up further
        e.Handled = true;
    }

    /// <summary>
    /// Updates the connectors.
    /// </summary>
    public void UpdateConnectors()
    {
        try
        {
            foreach (ConnectorSelectorBase conn in this.Connectors)
            {
                conn.CreateVisuals();
            }
        }
        catch (System.Exception ex)
        {
            Global.HandleException(ex, Localizer.Localize("Updating connectors for workspace"), null);
        }
    }

    /// <summary>
    /// Zs the order connectors.
    /// </summary>
    public void ZOrderConnectors()
    {
        try
        {
            foreach (ConnectorSelectorBase conn in this.Connectors)
            {
                foreach (Path p in conn.GetPaths())
                {
                    this._canvas.Children.Remove(p);
                    // Re-inserting at index 0 puts the path at the back of the canvas, so lines
                    // draw under tables and do not cover them. With several connectors the ones
                    // visited last end up furthest back.
                    this._canvas.Children.Insert(0, p);
                }
            }
        }
        catch (System.Exception ex)
        {
            Global.HandleException(ex, Localizer.Localize("Z-ordering connectors for workspace"), null);
        }
    }

    public void Navigate(ConnectorSelectorBase connector)
    {
        try
        {
            // Figure out if we can navigate
            if (!connector.SupportsSelection())
            {
                return;
            }

            // destination target
            object dest = null;

            // determine whether we need to show a menu of choices
            if (connector.IsSelectable())
            {
                var choices = connector.GetItems();

                // get first in list
                dest = choices.Cast<object>().First();

                // show menu
                if (!Views.SelectFromItemsWindow.ShowPicker(choices, ref dest, null, Localizer.Localize("Navigating to destination in from connector"), null))
                {
                    // if cancelled, stop here
                    return;
                }
            }

            // get the table for the selected target or just standard destination
            WorkspaceTableControl destTableControl = connector.CreateTableControl(dest);

            // navigate to it
            Loggers.Ui.Debug("Navigating to {TableName}, {GroupName}, {ModuleName}", destTableControl.Table.Name, destTableControl.Table.Group.Name, destTableControl.Table.Module.DisplayName);
            this._workArea.SelectedTableControl = destTableControl;
            // CreateEditor may return null, for example when the target is a table with no action;
            // only then is no action opened.
            var action = connector.CreateEditor(dest);

            // open action if needed
            if (action != null)
            {
                // The returned element's Tag is cast to ActionBase, so the editor must carry its
                // action there.
                this._workArea.SetActiveAction((ActionBase)action.Tag, true);
            }

            // scroll table control into view
            this._workArea.SelectedTableControl.BringIntoView();
        }
        catch (System.Exception ex)
        {
            Global.HandleException(ex, Localizer.Localize("Navigating to destination in from connector"), null);
        }
    }

    /// <summary>
    /// A utility function for finding a connector line given a mouse location.
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    public ConnectorSelectorBase ConnectorFromPoint(Point pt)
    {
        // Hit testing is done on this canvas only; the point has to be in canvas coordinates.
        HitTestResult hitTest = VisualTreeHelper.HitTest(this._canvas, pt);
        if (hitTest != null)
        {
            var hitPath = hitTest.VisualHit as Path;
            if (hitPath != null)
            {
                // get the whole a->b Connector object (arrow) from the from the Path->Tag object (Connector)
                if (hitPath.Tag is ConnectorSelectorBase connector)
                {
                    return connector;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the connectors.
    /// </summary>
    public void ClearConnectors()
    {
        try
        {
            // Handlers are detached before the list is cleared so that connectors dropped from the
            // list no longer route clicks here.
            foreach (ConnectorSelectorBase conn in this.Connectors)
            {
                conn.RemoveMouseDownHandler(this.connector_MouseDown);
                foreach (var path in conn.GetPaths())
                {
                    this._canvas.Children.Remove(path);
                }
            }
            this.Connectors.Clear();
        }
        catch (System.Exception ex)
        {
            Global.HandleException(ex, Localizer.Localize("Clearing the connectors for workspace"), null);
        }
    }
}

internal class OutputConnectorItem2
{
    public OutputConnectorItem2(WorkspaceTableControl table2, WorkspaceControl workspace2, SelectableImageTile actionButton = null)
    {
        this.Table2 = table2;
        this.Workspace2 = workspace2;
        this.ActionButton = actionButton;
    }

    public WorkspaceTableControl Table2 { get; private set; }
    public WorkspaceControl Workspace2 { get; private set; }
    public SelectableImageTile ActionButton { get; private set; }

    public override string ToString()
    {
        string locStr = string.Format(Localizer.Localize("Table {0} in workspace {1}"), this.Table2.Title, this.Workspace2.Title);
        if (this.ActionButton != null)
        {
            // When there is an action button, the table text is wrapped, giving "Action X in Table
            // Y in workspace Z" in the picker.
            locStr = string.Format(Localizer.Localize("Action {0} in {1}"), ((ActionBase)this.ActionButton.Tag).DisplayName, locStr);
        }
        return locStr;
    }
}
