/*
 * A workspace analysis objects panel bound to a WorkspaceTableControl. Initialize stores the
 * control and then builds the analysis tabs; the view, dataset and filtered-dataset overrides all
 * read through that control. Add, remove, rename, note and reorder events each post a matching
 * notice to the EventBus before the base handling runs. A model change marks the global project as
 * changed and rereads report references. Dialog placement and custom colors come from the global
 * configuration, not from the table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AnalysisPanels;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.FSContracts;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;

namespace Morph.Analysis
{
    class WorkspaceAnalysisObjectsPanel : AnalysisObjectsPanel
    {
        #region Members

        private WorkspaceTableControl _tblCtl;
        #endregion

        #region  Constructor

        public WorkspaceAnalysisObjectsPanel()
            : base()
        {
            // All five drop targets use the same column check, so one change in
            // ColumnDropCallbacks affects every panel.
            analysisTabControl.CanDropDataGridColumnsToCategoriesPanelCallback =
                ColumnDropCallbacks.CanDropColumns;
            analysisTabControl.CanDropDataGridColumnsToSeriesPanelCallback =
                ColumnDropCallbacks.CanDropColumns;
            analysisTabControl.CanDropDataGridColumnsToColumnsPanelCallback =
                ColumnDropCallbacks.CanDropColumns;
            analysisTabControl.CanDropDataGridColumnsToRowsPanelCallback =
                ColumnDropCallbacks.CanDropColumns;
            analysisTabControl.CanDropDataGridColumnsToMetricsPanelCallback =
                ColumnDropCallbacks.CanDropColumns;
        }
        #endregion

        #region  Properties

        #region  Protected

        /// <summary>
        /// Unlike the other properties, this dereferences _tblCtl without a null check, so it needs
        /// Initialize to have run first.
        /// </summary>
        private Table Table
        {
            get { return _tblCtl.Table; }
        }

        public WorkAreaControl WorkArea
        {
            // Always the global work area, not one reached through the table control.
            get { return Morph.Global.WorkArea; }
        }

        protected override AnalysisView AnalysisView
        {
            // Null when the table has no analysis view.
            get { return Table?.AnalysisView; }
        }

        protected override MetaDataset MetaDataset
        {
            // Null when there is no table control or no active action.
            get { return _tblCtl?.ActiveAction?.FirstOutput; }
        }

        protected override Morph.FSContracts.IDataset FilteredDataset
        {
            // Null until a table control is set.
            get { return _tblCtl?.OverrideDataset; }
        }

        public override LocationAndSize AnalysisChartDialogLocationAndSize
        {
            get { return Global.Configuration.AnalysisViewConfiguration.GetAnalysisChartDialog(); }
        }

        public override LocationAndSize AnalysisCrossTableDialogLocationAndSize
        {
            get { return Global.Configuration.AnalysisViewConfiguration.GetCrosstableDialog(); }
        }

        public override Morph.CSContracts.Configuration.ColorPalette CustomColors
        {
            get { return Morph.Global.Configuration.CustomColors; }
        }
        #endregion

        #endregion

        #region  Methods

        #region  Public

        public void Initialize(WorkspaceTableControl tblCtl)
        {
            // The control is stored before InitializeAnalysisTabs so that any overridden property
            // read while building the tabs resolves to this table.
            _tblCtl = tblCtl;
            InitializeAnalysisTabs();
        }

        #endregion

        #region  Event

        protected override void HandleModelChanged()
        {
            // Marks the project as changed and rereads report references before the base handling
            // runs.
            WorkArea.Project.IsChanged = true;
            WorkArea.Module.Report.ReadReferences(true);

            // Call base method.
            base.HandleModelChanged();
        }

        protected override void OnObjectAdded(
            ObjectEventArgs<AnalysisObject> e)
        {
            // The notice is posted before the base handler runs, so the EventBus receives it
            // first.
            EventBus.AddCommand(new ObjectAddedNotice(e.Object));
            base.OnObjectAdded(e);
        }

        protected override void OnObjectRemoved(
            ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
        {
            // Passes the tuple's object, view and integer to the notice in their original order.
            EventBus.AddCommand(new ObjectRemovedNotice(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectRemoved(e);
        }

        protected override void OnObjectRenamed(
            ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            // Passes the tuple's object and both strings to the notice unchanged and in their
            // original order.
            EventBus.AddCommand(new ObjectRenamedNotice(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectRenamed(e);
        }

        protected override void OnNoteChanged(
            ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
        {
            // Uses the same tuple shape as rename, and its three items pass to the notice in their
            // original order.
            EventBus.AddCommand(new NoteChangedNotice(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnNoteChanged(e);
        }

        protected override void OnObjectsReordered(
            ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
        {
            // Passes the view and both name lists to the notice in their original order.
            EventBus.AddCommand(new ObjectsReorderedNotice(e.Object.Item1, e.Object.Item2, e.Object.Item3));
            base.OnObjectsReordered(e);
        }
        #endregion
        #endregion
    }
}
