using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Collections.Generic;

/// <summary>
/// Undo/redo entry of a reorder of the analysis objects: it returns the work area to the analysis table view
/// and puts the object tabs in order; Undo applies the old order, Restore the new one.
/// </summary>
internal sealed class AnalysisObjectsReorderAction : WorkAreaAction
{
    private readonly AnalysisView _view;
    private readonly List<string> _oldOrder;
    private readonly List<string> _newOrder;

    public AnalysisObjectsReorderAction(AnalysisView view, List<string> oldOrder, List<string> newOrder)
    {
        _view = view;
        _oldOrder = oldOrder;
        _newOrder = newOrder;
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
                .GetAnalysisWorkspaceView().ReorderObjects(_oldOrder);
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
                .GetAnalysisWorkspaceView().ReorderObjects(_newOrder);
        }
    }
}
