using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;

/// <summary>
/// Undo/redo entry of a reorder of the analysis objects: it returns the work area to the analysis table view
/// and puts the object tabs in order; Undo applies the transfers list, Restore the deductions list.
/// </summary>
internal sealed class AnalysisTableAction : WorkAreaAction
{
    private readonly AnalysisView _view;
    private readonly List<string> _transfers;
    private readonly List<string> _deductions;

    public AnalysisTableAction(AnalysisView view, List<string> transfers, List<string> deductions)
    {
        _view = view;
        _transfers = transfers;
        _deductions = deductions;
    }

    public override string Description
    {
        get { return Loc._Table + _view.Table.Name; }
    }

    public override void Undo()
    {
        // Extensions and diagram modes are left before analysis mode is entered, so the sidebar
        // check below sees analysis mode active.
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();
        GetAppControl().SwitchToAnalysisMode();

        // Select the table in the sidebar
        if (GetWorkArea().AnalysisMode && _view.Table == GetWorkArea().MaximizedTableControl.Table)
        {
            // Items are reselected only when the maximized table is this action's table, so
            // another table's list is never changed.
            GetWorkArea().AnalysisPanel
                .GetAnalysisWorkspaceView().ReorderObjects(_transfers);
        }
    }

    public override void Restore()
    {
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();
        GetAppControl().SwitchToAnalysisMode();

        // Select the table in the sidebar
        if (GetWorkArea().AnalysisMode && _view.Table == GetWorkArea().MaximizedTableControl.Table)
        {
            GetWorkArea().AnalysisPanel
                .GetAnalysisWorkspaceView().ReorderObjects(_deductions);
        }
    }
}
