/*
 * An undoable command over a set of property bindings that, after undo or redo, brings the
 * affected object back into view. Undo writes each binding's original value back and Restore
 * writes its updated value. Both then take the first binding's target, unwrap it to an owning
 * action where it is a wrapper, and run the branch for its type to recalculate, select the module
 * and refresh the work area. Context is a fallback object for when the target is not the expected
 * kind. Items must be assigned and non-empty before Undo, Restore or Description run, because each
 * of them reads the first binding.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PdfReporting;

internal class NavigationCommand : WorkAreaAction {
    /// <summary>
    /// Bindings this command applies; the first binding's target decides how the UI is updated and
    /// how the command is described.
    /// </summary>
    protected NamedItemCollection Items;
    /// <summary>
    /// Fallback object checked when the target is not an action, cross table or chart; it comes
    /// from a constructor argument or from the collection's Tag.
    /// </summary>
    protected object Context;

    public NavigationCommand(object untypedJsonObject = null) {
        // Leaves Items null, so AssignItems must be called before the command is used.
        this.Context = untypedJsonObject;
    }

    public NavigationCommand(NamedItemCollection action, object tag = null) {
        this.Items = action;
        // An explicit tag takes precedence over the collection's own Tag.
        this.Context = tag ?? action.Tag;
    }

    protected void AssignItems(NamedItemCollection action) {
        this.Items = action;
        // A Context set earlier is kept; the collection's Tag only fills it when it is empty.
        if (this.Context == null) {
            this.Context = action.Tag;
        }
    }

    public override void Undo() {
        foreach (PropertyBinding property in this.Items) {
            property.ApplyOriginalValue();
        }
        this._updateSelectionAfterUndoRedo(this.GetTarget());
    }

    public override void Restore() {
        foreach (PropertyBinding property in this.Items) {
            property.ApplyUpdatedValue();
        }
        this._updateSelectionAfterUndoRedo(this.GetTarget());
    }

    private void _updateSelectionAfterUndoRedo(object item) {
        // The four unwrapping checks run in this fixed order, and each replaces item with its
        // Action, so a value unwrapped by one check can be unwrapped again by a later one.
        AddReplaceColumn column = item as AddReplaceColumn;
        if (column != null) {
            item = column.Action;
        }

        CalendarDate date = item as CalendarDate;
        if (date != null) {
            item = date.Action;
        }

        ColumnPositionRule rule = item as ColumnPositionRule;
        if (rule != null) {
            item = rule.Action;
        }

        IActionCommand command = item as IActionCommand;
        if (command != null) {
            item = command.Action;
        }
        // The action branch is taken when the target is an action or, failing that, when Context
        // is one; it recalculates and validates the action, selects its module and refreshes the
        // work area, connectors and tool windows.
        if (item is ActionBase || this.Context is ActionBase) {
            ActionBase action = item as ActionBase;
            if (action == null) {
                action = this.Context as ActionBase;
            }
            if (this.Items.Count == 1 && this.Items[0].GetPropertyName() == ResourceStrings.ResolveString(548612258)) {
                //hack to avoid unexpected module selection
                return;
            }
            // The action is recalculated before its module is selected and its results are
            // invalidated, and the module's callers are flagged so they recalculate too.
            action.Calculate();

            WorkAreaAction.GetModuleBar().SelectModule(action.Module);
            TableActions.InvalidateAction(action);
            action.Module.CallersRequireRecalculation = true;
            action.ValidateProperties();

            WorkAreaAction.GetWorkArea().UpdateActionOverlays();
            WorkAreaAction.GetWorkArea().RefreshTableControls();
            if (WorkAreaAction.GetWorkArea().ExtensionsMode) {
                WorkAreaAction.GetWorkArea().ReportTabControl.RefreshView();
            }

            // The active action is only set again when it differs or is not selected, so an action
            // that is already active and selected is left as it is.
            if (WorkAreaAction.GetWorkArea().ActiveAction != action || !WorkAreaAction.GetWorkArea().IsActiveActionSelected) {
                WorkAreaAction.GetWorkArea().SetActiveAction(action, true);
            }
            WorkAreaAction.GetWorkArea().CreateConnectors();
            WorkAreaAction.GetWorkArea().AppControl.ToolWindowManager.RefreshToolWindows();
            // Analysis mode is left only when the action has a table and that table is not
            // temporary.
            if (action.Table != null && action.Table.State != TableState.Temporary) {
                WorkAreaAction.GetWorkArea().SwitchFromAnalysisMode();
            }
        } else {
            // A workspace column with a table selects that table's module and navigates to it,
            // updating the selection bar only when navigation succeeds; table controls are
            // refreshed even when the column has no table.
            Morph.Workflow.Workspace.WorkspaceTableColumn workspaceColumn = item as Morph.Workflow.Workspace.WorkspaceTableColumn;
            if (workspaceColumn != null) {
                if (workspaceColumn.Table != null) {
                    WorkAreaAction.GetModuleBar().SelectModule(workspaceColumn.Table.Module);
                    if (workspaceColumn.Table.State != TableState.Temporary) {
                        WorkAreaAction.GetWorkArea().SwitchFromAnalysisMode();
                    }
                    if (WorkAreaAction.GetWorkArea().NavigateToTable(workspaceColumn.Table, null)) {
                        WorkAreaAction.GetWorkArea().UpdateSelectionBar(WorkAreaAction.GetWorkArea().SelectedTableControl);
                    }
                }
                WorkAreaAction.GetWorkArea().RefreshTableControls();
                return;
            }

            // Cross tables and charts fall back to Context. In analysis mode the object is
            // selected in the analysis workspace; otherwise it becomes the view of the selected
            // table control.
            AnalysisCrossTable analysisCrossTable = item as AnalysisCrossTable ?? this.Context as AnalysisCrossTable;
            if (analysisCrossTable != null) {
                Table table = analysisCrossTable.AnalysisView.Table;
                WorkAreaAction.GetModuleBar().SelectModule(table.Module);
                if (WorkAreaAction.GetWorkArea().AnalysisMode) {
                    WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().SetSelectedObject(analysisCrossTable);
                    // Core-change handling runs only when the first binding has this property
                    // name, while Update runs in either case.
                    if (this.Items[0].GetPropertyName() == ResourceStrings.ResolveString(548664106)) {
                        WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().GetSelectedObjectControl().HandleCoreChanged();
                    }
                    WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().GetSelectedObjectControl().Update();
                } else {
                    WorkAreaAction.GetWorkArea().SelectedTable = table;
                    WorkAreaAction.GetWorkArea().SelectedTableControl.SetView(analysisCrossTable);
                    WorkAreaAction.GetWorkArea().SelectedTableControl.Refresh();
                }
                return;
            }

            AnalysisChart analysisChart = item as AnalysisChart ?? this.Context as AnalysisChart;
            if (analysisChart != null) {
                Table table = analysisChart.AnalysisView.Table;
                WorkAreaAction.GetModuleBar().SelectModule(table.Module);
                if (WorkAreaAction.GetWorkArea().AnalysisMode) {
                    WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().SetSelectedObject(analysisChart);
                    if (this.Items[0].GetPropertyName() == ResourceStrings.ResolveString(548664106)) {
                        WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().GetSelectedObjectControl().HandleCoreChanged();
                    }
                    WorkAreaAction.GetWorkArea().AnalysisPanel.GetAnalysisWorkspaceView().GetSelectedObjectControl().Update();
                } else {
                    WorkAreaAction.GetWorkArea().SelectedTable = table;
                    WorkAreaAction.GetWorkArea().SelectedTableControl.SetView(analysisChart);
                    WorkAreaAction.GetWorkArea().SelectedTableControl.Refresh();
                }
                return;
            }

            Module module = item as Module;
            if (module != null) {
                // Module changes are handled only when a binding carries this property; Single
                // throws if more than one binding does.
                if (this.Items.Any(x => x.GetPropertyName() == ResourceStrings.ResolveString(548636914))) {
                    var sac = this.Items.Single(x => x.GetPropertyName() == ResourceStrings.ResolveString(548636914));
                    // The original and updated values are parameter collections, and comparing
                    // them gives the parameters added and removed whether this step is an undo or
                    // a redo.
                    var oldParams = (ParameterCollection)sac.GetOriginalValue();
                    var newParams = (ParameterCollection)sac.GetUpdatedValue();

                    List<ParameterBase> addedParameters = TableActions.GetAddedParameters(oldParams, newParams);
                    List<ParameterBase> removedParameters = TableActions.GetRemovedParameters(oldParams, newParams);
                    // Each action's list of referenced parameter names is emptied and collected
                    // again before the model is built and invalidation runs.
                    module.Actions.ForEach(on => {
                        on.RefParameterNames = new List<string>();
                        on.CollectParameterNames();
                    });

                    //this is needed by InvalidateParameterDependentActions
                    var model = new Morph.Engine.Model(module);

                    //we also need to invalidate actions that use parameters
                    removedParameters.ForEach(b => { Morph.Engine.ModelServices.InvalidateParameterDependentActions(model, b.Name); });
                    // Actions are invalidated for names on both sides of the difference, so any
                    // parameter that appears or disappears with this step marks the actions that
                    // depend on it.
                    addedParameters.ForEach(b => { Morph.Engine.ModelServices.InvalidateParameterDependentActions(model, b.Name); });

                    // Parameters are evaluated again after invalidation; then the module is
                    // selected, flagged so its callers recalculate, and redrawn.
                    Morph.Engine.Parameters.EvaluateInModule(module);
                    WorkAreaAction.GetModuleBar().SelectModule(module);
                    module.CallersRequireRecalculation = true;
                    WorkAreaAction.GetWorkArea().UpdateActionOverlays();
                    WorkAreaAction.GetWorkArea().RefreshTableControls();
                }
                return;
            }

            ReportObject reportObject = item as ReportObject;
            if (reportObject != null) {
                WorkAreaAction.GetModuleBar().SelectModule(reportObject.Module);
                // Report objects, and report table views below, are shown in extensions mode,
                // switching to it if needed before the report view is refreshed.
                if (!WorkAreaAction.GetWorkArea().ExtensionsMode) {
                    WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
                }
                WorkAreaAction.GetWorkArea().ReportTabControl.RefreshView();
                return;
            }

            ReportTableView reportTableView = item as ReportTableView;
            if (reportTableView != null) {
                WorkAreaAction.GetModuleBar().SelectModule(reportTableView.Table.Module);
                // Totals are recalculated only when this property is among the bindings and the
                // first output of the table's last action is calculated.
                if (this.Items.Any(x => x.GetPropertyName() == ResourceStrings.ResolveString(548521005))) {
                    var table = reportTableView.Table;
                    if (MetaDataset.IsCalculated(table.LastAction.FirstOutput)) {
                        Morph.Engine.Totals.Calculate(table.LastAction);
                    }
                }
                if (!WorkAreaAction.GetWorkArea().ExtensionsMode) {
                    WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
                }
                WorkAreaAction.GetWorkArea().ReportTabControl.RefreshView();
                return;
            }

            Table tableItem = item as Table;
            if (tableItem != null) {
                // A table is navigated to only when this property is among the bindings, passing
                // its active analysis object; otherwise nothing is refreshed.
                if (this.Items.Any(x => x.GetPropertyName() == ResourceStrings.ResolveString(548583898))) {
                    WorkAreaAction.GetWorkArea().NavigateToTable(tableItem.AnalysisView.Table, tableItem.ActiveAnalysisObject);
                    WorkAreaAction.GetWorkArea().SelectedTableControl.Refresh();
                }
                return;
            }
        }
    }

    public object GetTarget() {
        // Only the first binding's target is used, both for the selection update and for the
        // description.
        return this.Items[0].GetTarget();
    }

    public override string Description {
        get {
            string description = string.Empty;
            Module module;
            // Branches are tested in order and the first match wins; an action in Context is used
            // when the target is not an action.
            if (this.GetTarget() is ActionBase || this.Context is ActionBase) {
                ActionBase action = (this.GetTarget() as ActionBase) ?? (this.Context as ActionBase);
                description = ResourceStrings.ResolveString(548434906) + action.DisplayNameAndLocation;
            } else if (this.GetTarget() is ReportObject) {
                ReportObject reportObject = (this.GetTarget() as ReportObject);
                description = ResourceStrings.ResolveString(548434906) + reportObject.DisplayName;
            } else if ((module = this.GetTarget() as Module) != null && this.Items.Any(x => x.GetPropertyName() == ResourceStrings.ResolveString(548636914))) {
                // With a single module in the project a fixed text is used; otherwise the module's
                // display name is appended.
                description = module.Project.Modules.Count == 1 ? ResourceStrings.ResolveString(548434914) : ResourceStrings.ResolveString(548434942) + module.DisplayName;
            } else if (this.GetTarget() is Morph.Workflow.Workspace.WorkspaceTableColumn) {
                Morph.Workflow.Workspace.WorkspaceTableColumn column = this.GetTarget() as Morph.Workflow.Workspace.WorkspaceTableColumn;
                description = ResourceStrings.ResolveString(548434818) + column.Name + ResourceStrings.ResolveString(548437838) + column.Table.Name;
            } else if (this.GetTarget() is AnalysisChart || this.GetTarget() is Morph.CSContracts.Charting.Series || this.GetTarget() is Morph.CSContracts.Charting.Category) {
                AnalysisChart analysisChart = (this.GetTarget() as AnalysisChart) ?? (this.Context as AnalysisChart);
                description = ResourceStrings.ResolveString(548434906) + analysisChart.Name;
            } else if (this.GetTarget() is AnalysisCrossTable || this.Context is AnalysisCrossTable) {
                AnalysisCrossTable analysisCrossTable = (this.GetTarget() as AnalysisCrossTable) ?? (this.Context as AnalysisCrossTable);
                description = ResourceStrings.ResolveString(548434783) + analysisCrossTable.Name;
            } else {
                // Any other target gets a generic text.
                description = ResourceStrings.ResolveString(548434807);
            }
            return description;
        }
    }
}
