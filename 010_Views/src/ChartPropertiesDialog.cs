/*
 * A chart properties dialog that records its edits for undo. Before the dialog shows,
 * ShowPropertiesOverride snapshots a clone of the chart's Core. On apply, NewLogItem compares that
 * snapshot with the control's ChartCore and logs a single Core change, which is pushed as a
 * NavigationCommand only when something changed. Each apply also writes a debug line naming the
 * chart, its table and the logged properties. EditChart sets the table control and analysis
 * context before showing the dialog modally, so GetTableControl has a value when apply runs.
 */
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Workflow.Workspace;

///<summary>ChartPropertiesDialog</summary>
internal sealed class ChartPropertiesDialog : DialogBase
{
    #region private fields
    private WorkspaceTableControl _workspaceTableControl;
    private ChartCore _chartCore;
    #endregion
    #region ctor
    public ChartPropertiesDialog(LocationAndSize locationAndSize) : base(locationAndSize)
    {
    }
    #endregion
    #region properties

    public WorkspaceTableControl GetTableControl() => _workspaceTableControl;

    private void SetTableControl(WorkspaceTableControl value)
    {
        _workspaceTableControl = value;
    }
    #endregion
    #region private methods
    //Return a log item to record changes made.
    private NamedItemCollection NewLogItem()
    {
        // The log stays empty when nothing changed, and is then not pushed onto the undo stack.
        var log = new NamedItemCollection(GetChart());
        if (ChartPropertiesControl.HasPropertyChanges(_chartCore))
        {
            // The entry records the snapshot taken when the dialog opened as the old value and the
            // control's ChartCore as the new one.
            log.AddItem(GetChart(), nameof(AnalysisChart.Core), _chartCore, ChartPropertiesControl.ChartCore);
        }

        return log;
    }
    #endregion

    #region overridden methods
    protected override void ShowPropertiesOverride()
    {
        // The snapshot is taken before the base shows the properties, so it reflects the chart as
        // it was when the dialog opened.
        _chartCore = GetChart().Core.Clone();
        base.ShowPropertiesOverride();
    }

    protected override void ApplyOverride()
    {
        base.ApplyOverride();

        var log = NewLogItem();
        if (log.Any())
        {
            UndoRedoManager.Push(new NavigationCommand(log, GetChart()));
        }
        var message = $"{ResourceStrings.GetString(548422971)}{GetChart().Name}{ResourceStrings.GetString(548645499)}{GetTableControl().Table.Name}{ResourceStrings.GetString(548609287)}";
        // Adds one entry per logged item, made of the target's type name and the property name,
        // joined by a resource separator.
        message += StringUtil.JoinStringList(log.Select(item => item.GetTarget().GetType().Name + ResourceStrings.GetString(548617795) + item.GetPropertyName()),
                                             ResourceStrings.GetString(548612233));
        Loggers.Ui.Debug(message);
    }
    #endregion

    public static bool EditChart(WorkspaceTableControl workspaceTableControl,
        AnalysisObject analysisObject,
        MetaDataset metaDataset,
        AnalysisView analysisView,
        LocationAndSize dialogLocSize,
        Window owner)
    {
        var dialog = new ChartPropertiesDialog(dialogLocSize);
        dialog.SetTableControl(workspaceTableControl);
        dialog.AnalysisObject = analysisObject;
        dialog.MetaDataset = metaDataset;
        dialog.AnalysisView = analysisView;
        dialog.Owner = owner;

        // ShowDialog returns a nullable bool, and Value is read on the assumption that it is set
        // once the modal dialog has closed.
        return dialog.ShowDialog()!.Value;
    }
}
