/*
 * Builds, tracks and removes the connector shapes drawn on a workspace canvas that link tables to
 * their inputs and dependents, both within this workspace and across workspaces of the work area.
 * CreateConnectors clears everything, then walks every object control and adds input, action,
 * output and action input connectors as the model links require. Every connector is added through
 * AddConnector, which refreshes it, puts its paths on the canvas and hooks its mouse-down to
 * Navigate. The Connectors list and the canvas children are kept in step: each removal detaches
 * the handler, removes the paths, then drops the list entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Editors;
using Morph.Controls.Workspace;
using Morph.Controls.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Localization;

namespace Morph.Connectors
{
  internal class ConnectorManager
  {
    /// <summary>
    /// Each connector in this list has its paths on the canvas and connector_MouseDown attached;
    /// this class adds entries only through AddConnector.
    /// </summary>
    public List<Connector> Connectors { get; private set; } = new List<Connector>();
    private readonly WorkspaceControl _workspace;
    private readonly Canvas _canvas;
    private readonly WorkAreaControl _workArea;

    public ConnectorManager(WorkspaceControl workspace, Canvas canvas, WorkAreaControl workArea)
    {
      this._workspace = workspace;
      this._canvas = canvas;
      this._workArea = workArea;
    }

    /// <summary>
    /// Rebuilds every connector for this workspace from scratch; any exception is reported, and a
    /// failure leaves whatever connectors were added before it.
    /// </summary>
    public void CreateConnectors()
    {
      try
      {
        this.ClearConnectors();
        // Layout is brought up to date before any connector is built and drawn from the controls.
        this._workspace.UpdateLayout();

        foreach (var obj in this._workspace.WorkspaceObjectControls)
        {
          // Only these three action kinds get a connector from their first input table into the
          // object.
          if (obj.ModelObject.SourceAction is DeriveTableAction || obj.ModelObject.SourceAction is ChartAction || obj.ModelObject.SourceAction is CrossTableAction)
          {
            if (obj.ModelObject.SourceAction.FirstInput != null && obj.ModelObject.SourceAction.FirstInput.Table != null)
            {
              // A source on this workspace gets a direct TableInputConnector; otherwise the source
              // table is looked up across the work area and linked with a CrossWorkspaceConnector.
              var srcTableCtl = this._workspace.FindTableControlByTable(obj.ModelObject.SourceAction.FirstInput.Table);
              if (srcTableCtl != null)
              {
                this.AddConnector(new TableInputConnector(srcTableCtl, obj));
              }
              else
              {
                // Find the source workspace
                var srcWorkspace = this._workArea.FindWorkspaceByObject(obj.ModelObject.SourceAction.FirstInput.Table);
                // A table on no workspace gets no connector.
                if (srcWorkspace != null)
                {
                  srcTableCtl = srcWorkspace.FindTableControlByTable(obj.ModelObject.SourceAction.FirstInput.Table);

                  this.AddConnector(new CrossWorkspaceConnector(srcTableCtl, obj, srcWorkspace));
                }
              }
            }
          }

          var tableCtl = obj as WorkspaceTableControl;
          if (tableCtl != null)
          {
            var actions = tableCtl.Table.Actions;

            // Create the connectors for action inputs
            foreach (var original in actions)
            {
              // Only actions whose second input table sits on this same workspace and whose button
              // is found get an ActionTableConnector here; second inputs on other workspaces are
              // handled by CreateActionInputConnectorsForTable below.
              if (original.SecondInput != null && original.SecondInput.Table != null)
              {
                // Find the action's source
                var srcTableCtl = this._workspace.FindTableControlByTable(original.SecondInput.Table);
                if (srcTableCtl != null)
                {
                  // Find the action button
                  var srcButton = tableCtl.FindActionButton(original);
                  if (srcButton != null)
                  {
                    this.AddConnector(new ActionTableConnector(srcTableCtl, tableCtl, srcButton));
                  }
                }
              }
            }

            // Create the output connectors to other workspaces
            this.CreateOutputConnectorForTable(tableCtl);

            // Create a table connectors for action inputs
            this.CreateActionInputConnectorsForTable(tableCtl, false);
          }
        }

        // Run once after every connector is added, so all paths end up beneath the other canvas
        // children.
        this.ZOrderConnectors();
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, Localizer.Localize("Creating connectors"));
      }
    }

    /// <summary>
    /// Gathers every object on another workspace that depends on this table, plus every action on
    /// another workspace's table whose second input is this table, into a single OutputConnector.
    /// The first match creates and adds it; each later match is appended as an OutputConnectorItem2
    /// and the connector is refreshed. Example: two dependents on workspace B and one action on
    /// workspace C give one connector with three targets. A table with no such dependents gets no
    /// output connector.
    /// </summary>
    private void CreateOutputConnectorForTable(WorkspaceTableControl tblCtl)
    {
      OutputConnector outputConnector = null;

      // Find dependent objects on other workspaces
      foreach (var dependentObj in DataLinkQueries.FindDependentObjects(tblCtl.Table))
      {
        var wsCtl = this._workArea.FindWorkspaceByObject(dependentObj);
        // Dependents on this same workspace, or on no workspace, are skipped here.
        if (wsCtl != null && wsCtl != this._workspace)
        {
          var objCtl = wsCtl.FindObjectControlByModelObject(dependentObj);

          // Create the output connector
          if (outputConnector == null)
          {
            outputConnector = new OutputConnector(tblCtl, objCtl, wsCtl);
            this.AddConnector(outputConnector);
          }
          else
          {
            outputConnector.TablesOrActions2.Add(new OutputConnectorItem2(objCtl, wsCtl));
            outputConnector.UpdateInterface();
          }
        }
      }

      // Find dependent actions on other tables on other workspaces
      foreach (var tbl in DataLinkQueries.FindDependentTables(tblCtl.Table))
      {
        var wsCtl = this._workArea.FindWorkspaceByObject(tbl);
        if (wsCtl != null && wsCtl != this._workspace)
        {
          // Find the table control on the other workspace.
          var tblCtl2 = wsCtl.FindTableControlByTable(tbl);

          // Find the actions on the other workspace
          foreach (var action in tblCtl2.Table.Actions)
          {
            // If the action is dependent then create a connector at the exit point from the action.
            if (action.SecondInput != null && action.SecondInput.Table == tblCtl.Table)
            {
              var actionButton = tblCtl2.FindActionButton(action);

              // Create the output connector
              if (outputConnector == null)
              {
                outputConnector = new OutputConnector(tblCtl, tblCtl2, wsCtl, actionButton);
                this.AddConnector(outputConnector);
              }
              else
              {
                outputConnector.TablesOrActions2.Add(new OutputConnectorItem2(tblCtl2, wsCtl, actionButton));
                outputConnector.UpdateInterface();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws input connectors for this table's actions whose second input table lies on another
    /// workspace; sources on this workspace are left to the ActionTableConnector built in
    /// CreateConnectors. Each action whose button shows on the toolbar gets its own
    /// ActionInputConnector, while all actions whose buttons sit in the toolbar overflow share one
    /// ActionOverflowInputConnector. With removeExistingConnectors true, this table's earlier
    /// action input and overflow connectors are removed first so a rebuild does not duplicate them;
    /// CreateConnectors passes false because it has just cleared everything.
    /// </summary>
    public void CreateActionInputConnectorsForTable(WorkspaceTableControl tblCtl, bool removeExistingConnectors)
    {
      var tblCtl1 = tblCtl;
      try
      {
        if (removeExistingConnectors)
        {
          // Get a list of single and multiple action connectors attached to this table control that need to be deleted
          List<Connector> oldConnectors = (from connector in this.Connectors
                                          let connectorAsConnector = connector as ActionInputConnector
                                          where (connectorAsConnector != null && connectorAsConnector.Table1 == tblCtl1) || (connector as ActionOverflowInputConnector)?.Table1 == tblCtl1
                                          select connector).ToList();

          for (var index = oldConnectors.Count - 1; index >= 0; index--)
          {
            var oldConnector = oldConnectors[index];
            // Each old connector is taken apart in the same order as in ClearConnectors: handler,
            // canvas paths, then list entry.
            oldConnector.MouseDown -= this.connector_MouseDown;

            foreach (var path in oldConnector.Paths)
            {
              this._canvas.Children.Remove(path);
            }

            this.Connectors.Remove(oldConnector);
          }
        }

        // The aggregate connection for overflow items
        ActionOverflowInputConnector bindingConnectorOverflow = null;

        // Create the connectors for action inputs
        foreach (var action in tblCtl1.Table.Actions)
        {
          if (action.SecondInput != null && action.SecondInput.Table != null)
          {
            // Find the action's source
            var srcTableCtl = this._workspace.FindTableControlByTable(action.SecondInput.Table);
            // A null here means the source is off this workspace, the only case this method draws.
            if (srcTableCtl == null)
            {
              // Find the source workspace
              var srcWorkspace = this._workArea.FindWorkspaceByObject(action.SecondInput.Table);
              if (srcWorkspace == null)
              {
                // An input table that lies on no workspace gets no connector.
                continue;
              }
              srcTableCtl = srcWorkspace.FindTableControlByTable(action.SecondInput.Table);

              // Find the action button
              var actionButton = tblCtl1.FindActionButton(action);
              if (actionButton == null)
              {
                // An action with no button to attach to gets no connector.
                continue;
              }
              // Buttons in the toolbar overflow are merged into one aggregate connector. Example:
              // three overflowed cross-workspace actions give one connector built from the first
              // action, with two more items in Table1s.
              if (ToolBar.GetIsOverflowItem(actionButton))
              {
                if (bindingConnectorOverflow == null)
                {
                  // Create the connector and add it to the connectors + canvas
                  bindingConnectorOverflow = new ActionOverflowInputConnector(tblCtl1, srcTableCtl, srcWorkspace, action.DisplayName);
                  this.AddConnector(bindingConnectorOverflow);
                }
                else
                {
                  bindingConnectorOverflow.Table1s.Add(new ActionOverflowInputConnectorItem1(srcTableCtl, srcWorkspace, action.DisplayName));
                  bindingConnectorOverflow.UpdateInterface();
                }
              }
              else
              {
                // Create a new binding connector
                var connector = new ActionInputConnector(srcTableCtl, srcWorkspace, tblCtl1, actionButton);
                this.AddConnector(connector);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Global.HandleException(ex, Localizer.Localize("Creating action connectors"));
      }
    }

    /// <summary>
    /// Refreshes the connector before its paths go onto the canvas; the handler attached here is
    /// removed again in ClearConnectors and in the per-table removal.
    /// </summary>
    private void AddConnector(Connector connector)
    {
      connector.UpdateInterface();
      connector.MouseDown += this.connector_MouseDown;

      foreach (var path in connector.Paths)
      {
        this._canvas.Children.Add(path);
      }

      this.Connectors.Add(connector);
    }

    private void connector_MouseDown(object sender, MouseButtonEventArgs e)
    {
      this.Navigate((Connector)sender);
      // Marking the event handled stops it from bubbling on to the containers that hold the
      // canvas.
      e.Handled = true;
    }

    /// <summary>
    /// Refreshes each existing connector in place and neither adds nor removes any; an exception
    /// stops the loop at that connector and is reported.
    /// </summary>
    public void UpdateConnectors()
    {
      try
      {
        foreach (var connector in this.Connectors)
        {
          connector.UpdateInterface();
        }
      }
      catch (Exception e)
      {
        Global.HandleException(e, Localizer.Localize("Updating connectors"));
      }
    }

    /// <summary>
    /// Remove then Insert(0) moves each path to the front of the canvas's child list, so paths draw
    /// behind everything else; connectors later in the list end up lowest of all.
    /// </summary>
    public void ZOrderConnectors()
    {
      try
      {
        foreach (var connector in this.Connectors)
        {
          foreach (var path in connector.Paths)
          {
            this._canvas.Children.Remove(path);
            this._canvas.Children.Insert(0, path);
          }
        }
      }
      catch (Exception e)
      {
        Global.HandleException(e, Localizer.Localize("ZOrdering connectors"));
      }
    }

    /// <summary>
    /// Selects and scrolls to the object a connector points at. When the connector links several
    /// targets, the user picks one in a dialog preset to the first entry, and cancelling stops
    /// navigation. The chosen entry, or null when there is just one target, goes back to the
    /// connector to resolve the object control and, for action links, the button whose action
    /// becomes active.
    /// </summary>
    public void Navigate(Connector connector)
    {
      try
      {
        // Can we do it?
        if (!connector.CanNavigate())
        {
          return;
        }

        // If more than one item in the connector then ask user which source to navigate to.
        object objWs = null;
        if (connector.RequiresDisambiguation())
        {
          System.Collections.IEnumerable questionData = connector.GetCollectionForDisambiguation();
          // First() throws on an empty collection, and that exception is reported by the catch
          // below.
          objWs = questionData.Cast<object>().First();
          if (!ConnectorNavigator.DisambiguationDialog(questionData, ref objWs, null, Localizer.Localize("Please select the destination"), null))
          {
            return;
          }
        }

        // Get the workspace object on the given workspace.
        var wsObj = connector.GetWorkspaceObjectControlForDisambiguation(objWs);
        Loggers.Ui.Debug("NavigateToTable: '{0}' in '{1}' on '{2}'", wsObj.ModelObject.Name, wsObj.ModelObject.Group.Name, wsObj.ModelObject.Module.DisplayName);

        // Select it
        this._workArea.SelectedObjectControl = wsObj;

        // Maybe change the active action
        var actionButton = connector.GetActionButtonForDisambiguation(objWs);
        if (actionButton != null)
        {
          // The button's Tag holds its action.
          this._workArea.SetActiveAction((ActionBase)actionButton.Tag, true);
        }

        // Scroll it into view
        this._workArea.SelectedObjectControl.BringIntoView();
      }
      catch (Exception e)
      {
        Global.HandleException(e, Localizer.Localize("Please select the destination"));
      }
    }

    /// <summary>
    /// HitTest returns the topmost visual at pt; a connector comes back only when that visual is a
    /// Path whose Tag is a Connector, and anything else, including no hit, yields null.
    /// </summary>
    public Connector ConnectorFromPoint(Point pt)
    {
      var hitResult = VisualTreeHelper.HitTest(this._canvas, pt);
      if (hitResult != null)
      {
        var hitPath = hitResult.VisualHit as Path;
        if (hitPath != null)
        {
          var connector = hitPath.Tag as Connector;
          if (connector != null)
          {
            return connector;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Detaches every connector and removes its paths, then empties the list in one step; an
    /// exception before Clear leaves the list unchanged while some paths are already gone from the
    /// canvas.
    /// </summary>
    public void ClearConnectors()
    {
      try
      {
        foreach (var connector in this.Connectors)
        {
          connector.MouseDown -= this.connector_MouseDown;

          foreach (var path in connector.Paths)
          {
            this._canvas.Children.Remove(path);
          }
        }
        this.Connectors.Clear();
      }
      catch (Exception e)
      {
        Global.HandleException(e, Localizer.Localize("Clearing connectors"));
      }
    }
  }
}
