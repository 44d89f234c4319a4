/*
 * Undo-stack entry for one analysis object in an analysis view's object list: Undo puts the object
 * back at its saved index, and Restore takes it out again. After each list change the display is
 * updated. In analysis mode this goes through the analysis workspace view, and only when the
 * maximized table is this view's table. Outside analysis mode it navigates to the view's table
 * instead.
 */
using Morph.CSContracts.Analysis;

sealed class AddAnalysisObjectAction : WorkAreaAction
{
    #region Private Fields
    private readonly AnalysisObject _go;
    private readonly AnalysisView avw;
    private readonly int _index;
    #endregion
    #region Constructors

    public AddAnalysisObjectAction(AnalysisObject go, AnalysisView avw, int index)
    {
        this._go = go;
        this.avw = avw;
        this._index = index;
    }
    #endregion

    #region Overriden Methods

    public override void Undo()
    {
        // The list is changed before the display is touched, so the workspace or the navigated
        // table already sees the object.
        avw.AnalysisObjects.Insert(_index, _go);
        if (GetWorkArea().AnalysisMode)
        {
            if (this.avw.Table == GetWorkArea().
                MaximizedTableControl.Table)
            {
                // Only charts and cross tables get a workspace counterpart here; any other object
                // type goes back into the list with no workspace change.
                if (this._go is AnalysisChart goc)
                {
                    GetWorkArea().AnalysisPanel.
                  GetAnalysisWorkspaceView().
                  AddChart(goc);
                }
                else if (this._go is AnalysisCrossTable ct)
                {
                    GetWorkArea().AnalysisPanel.
                  GetAnalysisWorkspaceView().
                  AddCrossTable(ct);
                }
            }
        }
        else
        {

            GetWorkArea().NavigateToTable(avw.Table,
              this._go);
            GetWorkArea().SelectedTableControl.
              Refresh();
        }
    }

    public override void Restore()
    {
        this.avw.AnalysisObjects.
          Remove(this._go);
        if (GetWorkArea().
          AnalysisMode)
        {
            if (this.avw.Table == GetWorkArea().
                MaximizedTableControl.Table)
            {
                GetWorkArea().AnalysisPanel.
                  GetAnalysisWorkspaceView().
                  RemoveObject(this._go);
            }
        }
        else
        {

            // No object is passed, so the navigation names nothing in the table.
            GetWorkArea().NavigateToTable(avw.Table, null);
        }
    }
    #endregion

    #region Properties

    public override string Description
    {
        get
        {
            // Joins four resolved resource strings, alternating with the object's type name,
            // object name, table name and module name.
            return ResourceStrings.ResolveString(548472713) + this._go.TypeName + ResourceStrings.ResolveString(548604189)
              + this._go.Name + ResourceStrings.ResolveString(548437255) + this.avw.Table.Name
              + ResourceStrings.ResolveString(548436259) + this.avw.Table.Module.Name;
        }
    }

    #endregion
}
