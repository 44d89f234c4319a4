using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows.Controls;

/// <summary>
/// Undo record for putting a table back into the work area, along with the actions and report
/// tables that referred to it.
/// </summary>
internal sealed class TableWorkspaceAction : WorkAreaAction
{
    private readonly Table CurTable;
    private readonly NamedItemCollection _tablesToOmit;
    private readonly bool _doShowTableActions;
    /// <summary>
    /// Result-table status and dependents are captured here, while the table is still in the
    /// module, because once it is removed they can no longer be found.
    /// </summary>
    public TableWorkspaceAction(Table tb)
    {
        CurTable = tb;
        _doShowTableActions = CurTable.Module.IsResultTable(CurTable);
        _tablesToOmit = FindDependents(CurTable);
    }
    public override void Undo()
    {
        // Dependents are reset to their stored original values before the table comes back, so
        // that they point at it again.
        NotifyAll(_tablesToOmit);
        GetWorkArea().AddTable(CurTable, true);
        GetWorkArea().SelectedTableControl = GetWorkArea().FindTableControlByTable(CurTable);
        GetWorkArea().RefreshTableControls();

        // The result-table flag is restored only when the table was the module's result table at
        // the moment this record was created.
        if (_doShowTableActions)
        {
            CurTable.Module.ResultTable = Microsoft.FSharp.Core.FSharpOption<Table>.Some(CurTable);
            GetWorkArea().ShowResultTableFlag();
        }
    }
    public override void Restore()
    {
        // Removes the table again and shows the workspace of its group, so the user sees where the
        // change happened.
        GetWorkArea().RemoveTable(CurTable);
        GetWorkArea().SelectedWorkspace = GetWorkArea().FindWorkspaceByGroup(CurTable.Group);
    }
    public override string Description => ResourceStrings.ResolveString(548434618) + CurTable.Name + ResourceStrings.ResolveString(548434598) + CurTable.Group.Name;
    public override bool IsGrouped()
    {
        return true;
    }
    /// <summary>
    /// Gathers everything that refers to the table: tables derived from it, actions in other tables
    /// that use it as second table, and report tables built on it.
    /// </summary>
    public static NamedItemCollection FindDependents(Table tb)
    {
        var tpsToOmit = new NamedItemCollection();
        foreach (Table t in TableActions.GetDerivedTables(tb))
        {
            // Each entry pairs the derived table's source action with the table it derives from.
            tpsToOmit.AddItem(t.SourceAction, ResourceStrings.ResolveString(548605273), ((DeriveTableAction)t.SourceAction).SourceTable, null);
        }
        foreach (Table t in TableActions.GetDependentTables(tb))
        {
            // One table can hold several actions that reference the same second table, and each
            // one gets its own entry.
            foreach (ActionBase action in t.Actions.Where(a => a.SecondTable == tb))
            {
                tpsToOmit.AddItem(action, ResourceStrings.ResolveString(548603925), tb, null);
            }
        }
        foreach (ReportTable rt in MorphUtil.FindPdfReportTablesForModelTable(tb))
        {
            tpsToOmit.AddItem(rt, ResourceStrings.ResolveString(548647704), rt.Table, null);
        }
        return tpsToOmit;
    }
    /// <summary>
    /// Each item is treated as a PropertyBinding, so the collection must hold only such items or
    /// the cast fails.
    /// </summary>
    public static void NotifyAll(NamedItemCollection doNotApplyTpc)
    {
        foreach (PropertyBinding tp in doNotApplyTpc)
        {
            tp.ApplyOriginalValue();
        }
    }
}
