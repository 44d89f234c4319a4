/*
 * Records an enable or disable of a set of actions as an undoable work-area step. The constructor
 * snapshots each action's enabled and modification state by index. Undo writes those snapshots
 * back through RefreshAfterChange, and Restore applies the new enabled state again through the
 * work area. After undo, the owning table's module is marked for recalculation, and the work
 * area's views, overlays and status indicators are refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;

internal sealed class ActionStateChange : WorkAreaAction
{
    private readonly List<ActionBase> _actions;
    private readonly ActionEnabledState _enabledState;
    /// <summary>
    /// Both snapshot lists run parallel to _actions, so their order must match the order of the
    /// action list.
    /// </summary>
    private readonly List<ActionEnabledState> _oldEnabledStates = [];
    private readonly List<ModificationState> _oldModificationStates = [];

    public ActionStateChange(List<ActionBase> actions, ActionEnabledState enableState)
    {
        _actions = actions;
        _enabledState = enableState;

        // copy current states, to preffer if the user hits the C-Z
        for (var index = 0; index < _actions.Count; index++)
        {
            _oldEnabledStates.Add(_actions[index].EnabledState);
            _oldModificationStates.Add(_actions[index].ModificationState);
        }
    }

    #region UndoRedoHandler

    public override void Undo()
    {
        RefreshAfterChange();
    }

    public override void Restore()
    {
        GetWorkArea().DisableEnableActions(_actions, _enabledState);
    }

    public void RefreshAfterChange()
    {
        // Only states that differ from the snapshot are written back. Each write invalidates the
        // actions that depend on the changed one, so an unchanged action causes no invalidation.
        for (var index = 0; index < _actions.Count; index++)
        {
            var action = _actions[index];
            if (action.ModificationState != _oldModificationStates[index])
            {
                action.ModificationState = _oldModificationStates[index];
                ModelServices.InvalidateDependentActions(action.Module, action);
            }

            if (action.EnabledState != _oldEnabledStates[index])
            {
                action.EnabledState = _oldEnabledStates[index];
                ModelServices.InvalidateDependentActions(action.Module, action);
            }
        }

        var table = _actions[0].Table;
        table.Module.CallersRequireRecalculation = true;

        GetModuleBar().SelectModule(table.Module);
        // Analysis mode stays on only when every action is in the first action's table and that
        // table is fully calculated; otherwise it is switched off. The workspace for the table's
        // group is selected only in the single-table case.
        var allInTable = table != null && _actions.All(a => a.Table == table);
        if (allInTable)
        {
            if (!table.AllActionsCalculated)
            {
                GetWorkArea().AnalysisMode = false;
            }
        }
        else
        {
            GetWorkArea().AnalysisMode = false;
        }

        if (allInTable)
            GetWorkArea().SelectedWorkspace =
                GetWorkArea().FindWorkspaceByGroup(table.Group);

        GetWorkArea().RefreshTableControls();
        GetWorkArea().UpdateActionOverlays();
        GetAppControl().ShowUncalculatedActionStatus(true);
        GetAppControl().ShowErrorsAndWarningsStatus(true);
        GetWorkArea().SideBar.UpdateForSelection();
        GetWorkArea().UpdateAnalysisView();
        if (GetWorkArea().ExtensionsMode)
            GetWorkArea().ReportTabControl.RefreshView();
    }

    public override string Description
    {
        get
        {
            // For several actions, the table count is the number of distinct tables they belong
            // to, so three actions spread over two tables count as 2.
            var result = string.Empty;
            // The single-action text quotes both the action name and the table name.
            if (_actions.Count == 1)
                result = $"{_enabledState.GetEnumDescription()} Action '{_actions[0].DisplayName}' in Table '{_actions[0].Table.Name}'";
            else
                result += _enabledState.GetEnumDescription() + " Actions in " +
                          ContractsUtil.QuantityString(_actions.Select(a => a.Table).Distinct().Count(), "Table") + " total.";

            return result;
        }
    }

    #endregion UndoRedoHandler
}
