/*
 * Property dialog for a cross table linked to a workspace table. Showing properties first keeps a
 * clone of the cross table's core. Applying then compares the properties control against that
 * clone, records at most one Core change pairing the clone with the control's core, pushes it as
 * an undoable command and logs the change. The static entry point wires up the context and shows
 * the window modally.
 */
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Workflow.Workspace;

internal sealed class TableWindow : TableWindowBase
{
    private WorkspaceTableControl? workspaceTable;

    private CrossTableCore? core;

    public TableWindow(LocationAndSize l)
        : base(l)
    {
    }

    public WorkspaceTableControl GetWorkspaceTable()
    {
        return this.workspaceTable!;
    }

    private void SetWorkspaceTable(WorkspaceTableControl workspaceTable)
    {
        this.workspaceTable = workspaceTable;
    }

    /// <summary>
    /// Compares against the clone taken in ShowPropertiesOverride, so properties must have been
    /// shown before applying or the core field is still null.
    /// </summary>
    private NamedItemCollection BuildPropertyChanges()
    {
        var d = new NamedItemCollection(this.GetCrossTable());
        if (this.CrossTablePropertiesControl.HasPropertyChanges(this.core!))
        {
            d.AddItem(this.GetCrossTable(), nameof(AnalysisCrossTable.Core), this.core!, this.CrossTablePropertiesControl.CrossTableCore);
        }

        return d;
    }

    protected override void ShowPropertiesOverride()
    {
        // The snapshot is taken before the base shows properties and becomes the old value of any
        // recorded Core change.
        this.core = this.GetCrossTable().Core.Clone();
        base.ShowPropertiesOverride();
    }

    protected override void ApplyOverride()
    {
        // The base apply runs before the change set is built. The undo command is pushed only when
        // the list is not empty.
        base.ApplyOverride();
        var l = this.BuildPropertyChanges();
        if (l.Any())
        {
            UndoRedoManager.Push(new NavigationCommand(l, this.GetCrossTable()));
        }
        // The log line is written even with no changes. For cross table "Sales" and table "T1"
        // with one Core change it reads "CrossTable:Sales->Table:T1: " followed by the target's
        // runtime type name and "(Core)".
        var st = $"CrossTable:{this.GetCrossTable().Name}->Table:{this.GetWorkspaceTable().Table!.Name}: ";
        st += StringUtil.JoinStringList(l.Select(b => b.GetTarget().GetType().Name + $"({b.GetPropertyName()})"), " -> ");
        Loggers.Ui.Debug(st);
    }

    /// <summary>
    /// The workspace table and analysis context are all set before ShowDialog; the nullable
    /// result's Value is returned directly.
    /// </summary>
    public static bool ShowCrossTableDialog(WorkspaceTableControl wtc, AnalysisObject a, MetaDataset m, AnalysisView v, LocationAndSize l, Window o)
    {
        var f = new TableWindow(l);
        f.SetWorkspaceTable(wtc);
        f.AnalysisObject = a;
        f.MetaDataset = m;
        f.AnalysisView = v;
        f.Owner = o;
        return f.ShowDialog()!.Value;
    }
}
