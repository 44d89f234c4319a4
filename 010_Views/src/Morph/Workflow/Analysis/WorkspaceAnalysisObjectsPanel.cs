/*
 * Connects an analysis tab control to a single workspace table control and records user edits of
 * analysis objects for undo. Initialize must be called with the table control before use, because
 * Table dereferences _tblCtl without a null check, while AnalysisView, MetaDataset and
 * FilteredDataset return null when it is missing. The add, remove, rename, note and reorder
 * overrides each push an undo command built from the event payload and then defer to the base
 * class. Model changes also flag the project as changed and make the report re-read its
 * references.
 */
using Morph.Analysis;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;
using System.Linq;
using System.Windows;
using Views;

namespace Morph.Workflow.Analysis
{
    /// <summary>
    /// Workspace view for editing analysis objects in a table's analysis view.
    /// </summary>
    class WorkspaceAnalysisObjectsPanel : AnalysisWorkspaceView
    {
        /// <summary>
        /// Set only by Initialize. It supplies the table, the active action's output and the
        /// override dataset to the properties below.
        /// </summary>
        private Workspace.WorkspaceTableControl _tblCtl;

        public WorkspaceAnalysisObjectsPanel()
         : base()
        {
            // All five panels share one check, so a drag of data grid columns into any of them is
            // accepted or refused by the same rule.
            analysisTabControl.CanDropDataGridColumnsToCategoriesPanelCallback = WorkspaceTableViewBase.HasTableForColumns;
            analysisTabControl.CanDropDataGridColumnsToColumnsPanelCallback = WorkspaceTableViewBase.HasTableForColumns;
            analysisTabControl.CanDropDataGridColumnsToRowsPanelCallback = WorkspaceTableViewBase.HasTableForColumns;
            analysisTabControl.CanDropDataGridColumnsToSeriesPanelCallback = WorkspaceTableViewBase.HasTableForColumns;
            analysisTabControl.CanDropDataGridColumnsToMetricsPanelCallback = WorkspaceTableViewBase.HasTableForColumns;
        }

        #region Properties

        /// <summary>
        /// Throws if Initialize has not run yet, unlike the null-conditional properties that use
        /// it.
        /// </summary>
        private Table Table => _tblCtl.Table;

        public static WorkAreaControl WorkArea => Global.WorkArea;

        protected override AnalysisView AnalysisView => Table?.AnalysisView;

        /// <summary>
        /// Null when there is no table control or no active action. Otherwise it is the first
        /// output of that action.
        /// </summary>
        protected override MetaDataset MetaDataset => _tblCtl?.ActiveAction?.FirstOutput;

        protected override Morph.FSContracts.IDataset FilteredDataset => _tblCtl?.OverrideDataset;

        public override CSContracts.Configuration.LocationAndSize AnalysisChartDialogLocationAndSize => Global.Configuration.AnalysisViewConfiguration.ChartWindowLocationAndSize;

        public override CSContracts.Configuration.LocationAndSize AnalysisCrossTableDialogLocationAndSize => Global.Configuration.AnalysisViewConfiguration.CrossTableWindowLocationAndSize;

        #endregion Properties

        #region Public Methods

        public void Initialize(Morph.Workflow.Workspace.WorkspaceTableControl tblCtl)
        {
            _tblCtl = tblCtl;
            // The field is assigned first, so the overridden properties already return values when
            // the tab control is attached.
            AttachTabControl();
        }

        #endregion Public Methods

        #region Event handling

        protected override void HandleModelChanged()
        {
            // The project is marked dirty and references are reloaded before base handling runs.
            WorkArea.Project.IsChanged = true;
            WorkArea.Module.Report.ReadReferences(true);
            base.HandleModelChanged();
        }

        protected override void HandlePropertiesChanged(NamedItemCollection propertyChanges)
        {
            // The undo entry is pushed before logging and base handling, with the change source
            // taken from the collection.
            UndoRedoManager.Push(new NavigationCommand(propertyChanges, propertyChanges.GetSource()));
            var analysisObject = propertyChanges.GetSource() as AnalysisObject;
            if(analysisObject != null)
            {
                // Only logged when the source is an AnalysisObject. Each change becomes
                // "TargetType: Property", and these are joined with "  |  ". For example, two
                // changes give "A: X  |  B: Y".
                var debugStr = $"Analysis object '{analysisObject.TypeName}' '{analysisObject.Name}' in table '{Table.Name}':  ";
                debugStr += StringUtil.JoinStringList(propertyChanges.Select(c => c.GetTarget().GetType().Name + ": " + c.GetPropertyName()), "  |  ");
                Loggers.Ui.Debug(debugStr);
            }
            base.HandlePropertiesChanged(propertyChanges);
        }

        protected override bool ShowChartPropertiesDialog()
        {
            // GetSelectedChartControl is called twice and must return the same control both times.
            // The dialog is owned by the window that contains this panel.
            return ChartPropertiesDialog.EditChart(_tblCtl, GetSelectedChartControl().AnalysisObject, GetSelectedChartControl().MetaDataset, AnalysisView, AnalysisChartDialogLocationAndSize, Window.GetWindow(this));
        }

        protected override bool ShowCrossTablePropertiesDialog()
        {
            return TableWindow.ShowCrossTableDialog(_tblCtl, GetSelectedCrossTableControl().GetAnalysisTable(), GetSelectedCrossTableControl().MetaDataset, AnalysisView, AnalysisCrossTableDialogLocationAndSize, Window.GetWindow(this));
        }

        protected override void OnObjectAdded(CSContracts.ObjectEventArgs<AnalysisObject> e)
        {
            UndoRedoManager.Push(new AnalysisObjectUndoCommand(e.Object));
            base.OnObjectAdded(e);
        }

        protected override void OnObjectRemoved(CSContracts.ObjectEventArgs<System.Tuple<AnalysisObject, AnalysisView, int>> e)
        {
            // The undo entry for a removal is an AddAnalysisObjectAction built from the removed
            // object, its view and the tuple's int.
            UndoRedoManager.Push(new AddAnalysisObjectAction(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectRemoved(e);
        }

        protected override void OnObjectRenamed(CSContracts.ObjectEventArgs<System.Tuple<AnalysisObject, string, string>> e)
        {
            // The object and both strings from the event are passed to the notice in their
            // original order.
            UndoRedoManager.Push(new ObjectRenamedNotice(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectRenamed(e);
        }

        protected override void OnNoteChanged(CSContracts.ObjectEventArgs<System.Tuple<AnalysisObject, string, string>> e)
        {
            UndoRedoManager.Push(new ObjectDescriptionItem(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnNoteChanged(e);
        }

        protected override void OnObjectsReordered(CSContracts.ObjectEventArgs<System.Tuple<AnalysisView, System.Collections.Generic.List<string>, System.Collections.Generic.List<string>>> e)
        {
            // The view and both name lists are passed through unchanged, in tuple order.
            UndoRedoManager.Push(new AnalysisObjectsReorderAction(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectsReordered(e);
        }

        #endregion Event handling
    }
}
