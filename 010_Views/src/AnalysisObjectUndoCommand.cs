/// <summary>
/// Undo entry for deleting an analysis chart or cross table; Undo deletes it again and Restore
/// puts it back.
/// </summary>
internal sealed class AnalysisObjectUndoCommand : WorkAreaAction
{
    /// <summary>
    /// Keeps the view read from the object at construction, so Undo and Restore use that same view
    /// rather than reading it from the object again.
    /// </summary>
    public AnalysisObjectUndoCommand(Morph.CSContracts.Analysis.AnalysisObject analysisObject)
    {
        mAnalysisObject = analysisObject;
        mAnalysisView = mAnalysisObject.AnalysisView;
    }

    public override void Undo()
    {
        // The model change comes first; the steps below only bring the displayed panel or table
        // control in line with it.
        mAnalysisView.AnalysisObjects.Remove(mAnalysisObject);

        // In analysis mode the objects panel is updated only when the maximized table control
        // shows this view's table; otherwise nothing on screen changes.
        if (GetWorkArea().AnalysisMode)
        {
            if (mAnalysisView.Table == GetWorkArea().MaximizedTableControl.Table)
            {
                GetWorkArea().AnalysisPanel.GetObjectsPanel().RemoveAnalysisObject(mAnalysisObject);
            }
        }
        else
        {
            // Not in analysis mode, so we show the table view.
            GetWorkArea().SelectedTableControl = GetWorkArea().FindTableControlByTable(mAnalysisView.Table);
            // Passing null drops any analysis object from the control that was just selected for
            // this view's table.
            GetWorkArea().SelectedTableControl.SetView(null);
        }
    }

    public override void Restore()
    {
        // Adds back the same instance that Undo removed, so the panel and the table control
        // receive the object this command holds.
        mAnalysisView.AnalysisObjects.Add(mAnalysisObject);

        if (GetWorkArea().AnalysisMode)
        {
            if (mAnalysisView.Table == GetWorkArea().MaximizedTableControl.Table)
            {
                // Only charts and cross tables have a panel method here; any other analysis object
                // type is added to the view but not to the panel.
                if (mAnalysisObject is Morph.CSContracts.Analysis.AnalysisChart analysisChart)
                {
                    GetWorkArea().AnalysisPanel.GetObjectsPanel().AddChart(analysisChart);
                }
                else if (mAnalysisObject is Morph.CSContracts.Analysis.AnalysisCrossTable analysisCrossTable)
                {
                    GetWorkArea().AnalysisPanel.GetObjectsPanel().AddCrossTable(analysisCrossTable);
                }
            }
        }
        else
        {
            // Not in analysis mode, so we show the table view.
            GetWorkArea().SelectedTableControl = GetWorkArea().FindTableControlByTable(mAnalysisView.Table);
            // Shows the restored object on its table's control, and Refresh then redraws that
            // control.
            GetWorkArea().SelectedTableControl.SetView(mAnalysisObject);
            GetWorkArea().SelectedTableControl.Refresh();
        }
    }

    public override string Description 
    { 
        get
        {
            // Interleaves four resource strings with the object's type name, the object name, the
            // table name and the module name, in that order.
            return $"{ResourceStrings.ResolveString(548635496)}{mAnalysisObject.TypeName}{ResourceStrings.ResolveString(548604189)}{mAnalysisObject.Name}{ResourceStrings.ResolveString(548436276)}{mAnalysisView.Table.Name}{ResourceStrings.ResolveString(548436259)}{mAnalysisView.Table.Module.Name}"; 
        }
    }

    private readonly Morph.CSContracts.Analysis.AnalysisObject mAnalysisObject;
    private readonly Morph.CSContracts.Analysis.AnalysisView mAnalysisView;
}
