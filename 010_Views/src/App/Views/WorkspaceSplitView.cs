/*
 * Splits a workspace area into three grid columns: a dataset table binder in a star column, a
 * 5-pixel splitter, and a side panel whose visibility and width are kept in the analysis view
 * settings. AttachTable connects the binder and panel to a table control and then restores the
 * saved panel visibility. ReleaseTable detaches both and saves height, visibility and width. When
 * the binder reports a dataset ownership change, the panel's analyses are refreshed while it is
 * visible and DatasetChanged is raised. Panel width is saved after each splitter drag and on
 * release, but only while the panel is shown.
 */
namespace App.Views {
    using System;
    using System.Windows.Controls;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Controls.Workspace;
    using Morph.CSContracts;
    
    
    /// <summary>
    /// AnalysisViewWorkArea
    /// </summary>
    internal sealed class WorkspaceSplitView : System.Windows.Controls.UserControl {
        
        private TableDatasetBinder tableBinder;
        
        private WorkspacePanel datasetPanel;
        
        private System.Windows.Controls.GridSplitter splitter;
        
        private System.Windows.Controls.ColumnDefinition tableColumn;
        
        private System.Windows.Controls.ColumnDefinition splitterColumn;
        
        private System.Windows.Controls.ColumnDefinition panelColumn;
        
        /// <summary>
        /// Set by AttachTable; GetWorkArea returns null until then.
        /// </summary>
        private Morph.Controls.Workspace.WorkspaceTableControl tableControl;
        
        /// <summary>
        /// Mirrors the panel's visibility and decides which column sizes
        /// SetUpAfterChartFilterVisible applies.
        /// </summary>
        private bool isPanelVisible;
        
        private Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> datasetChangedHandler;
        
        public WorkspaceSplitView() {
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();

            this.Content = grid;
            this.tableColumn = new System.Windows.Controls.ColumnDefinition();
            this.tableColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            this.splitterColumn = new System.Windows.Controls.ColumnDefinition();
            this.splitterColumn.Width = new System.Windows.GridLength(5);
            this.panelColumn = new System.Windows.Controls.ColumnDefinition();
            this.panelColumn.Width = System.Windows.GridLength.Auto;
            grid.ColumnDefinitions.Add(this.tableColumn);
            grid.ColumnDefinitions.Add(this.splitterColumn);
            grid.ColumnDefinitions.Add(this.panelColumn);
            this.SetTableBinder(new TableDatasetBinder());
            WpfUtil.AddToGrid(this.GetTableBinder(), grid, 0, 0, 1, 1);
            this.splitter = new System.Windows.Controls.GridSplitter();
            this.splitter.ResizeDirection = System.Windows.Controls.GridResizeDirection.Columns;
            this.splitter.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.splitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.splitter.Width = 5;
            this.splitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(this.Handle_SplitterDragCompleted);
            WpfUtil.AddToGrid(this.splitter, grid, 1, 0, 1, 1);
            this.SetDatasetPanel(new WorkspacePanel());
            WpfUtil.AddToGrid(this.GetDatasetPanel(), grid, 2, 0, 1, 1);
            // Caps the panel so the table keeps its minimum width. Example: width 1000, table
            // minimum 200, splitter 5 gives a panel maximum of 795; Math.Max stops the cap going
            // negative when the view is narrower.
            this.SizeChanged += delegate (object sender, System.Windows.SizeChangedEventArgs e) {
                        this.panelColumn.MaxWidth = Math.Max(0, this.ActualWidth - this.tableColumn.MinWidth - this.splitterColumn.ActualWidth);
                    };
        }
        
        public TableDatasetBinder GetTableBinder() {
            return this.tableBinder;
        }
        
        private void SetTableBinder(TableDatasetBinder value) {
            this.tableBinder = value;
        }
        
        public WorkspacePanel GetDatasetPanel() {
            return this.datasetPanel;
        }
        
        private void SetDatasetPanel(WorkspacePanel value) {
            this.datasetPanel = value;
        }
        
        private WorkspaceArea GetWorkArea() {
            return this.tableControl?.WorkArea;
        }
        
        private AnalysisViewConfig Settings {
            get {
                return AppServices.GetConfig().AnalysisViewConfiguration;
            }
        }
        
        private void Handle_SplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            if (this.isPanelVisible) {
                this.Settings.SetKeyFilterWidth(this.SerializePanelWidth());
            }
        }
        
        /// <summary>
        /// Analyses are refreshed only while the panel is visible, but the event is raised in every
        /// case.
        /// </summary>
        private void Handle_DatasetShared(object sender, ObjectEventArgs<IDataset> e) {
            if (this.IsPanelVisible()) {
                this.GetDatasetPanel().RefreshAllAnalyses();
            }
            this.RaiseDatasetChanged(e.Object);
        }
        
        /// <summary>
        /// The new-ownership handler is registered before the table is handed to the binder and the
        /// previous-ownership handler after it; both route to Handle_DatasetShared. Restore runs
        /// last, once the panel is attached.
        /// </summary>
        public void AttachTable(WorkspaceTableControl workspaceTableControl) {
            this.tableControl = workspaceTableControl;
            this.GetTableBinder().SetNewDatasetOwnershipHandler(new ObjectEventHandler<IDataset>(this.Handle_DatasetShared));
            this.GetTableBinder().Handle_SetTable(this.tableControl);
            this.GetTableBinder().SetPreviousDatasetOwnershipHandler(new ObjectEventHandler<IDataset>(this.Handle_DatasetShared));
            this.GetDatasetPanel().Attach(this.tableControl);
            this.Restore();
        }
        
        public bool TryApplyCell(string uri, Cell cell) {
            return this.GetTableBinder().GoToAndSelectCell(uri, cell);
        }
        
        public void ApplyColumnLayout(string fullColumnName, int normalCellX, int normalCellY, bool isFocusFillHandle) {
            this.GetTableBinder().ApplyFillTypeToColumn(fullColumnName, normalCellX, normalCellY, isFocusFillHandle);
        }
        
        public bool HasActiveFilter() {
            return this.GetTableBinder().FileMenuIsOpen();
        }
        
        /// <summary>
        /// Re-registers the same two ownership handlers around the binder reset and then refreshes
        /// the panel even when it is hidden.
        /// </summary>
        public void ResetTable() {
            this.GetTableBinder().SetNewDatasetOwnershipHandler(new ObjectEventHandler<IDataset>(this.Handle_DatasetShared));
            this.GetTableBinder().ResetControlOwnership();
            this.GetTableBinder().SetPreviousDatasetOwnershipHandler(new ObjectEventHandler<IDataset>(this.Handle_DatasetShared));
            this.GetDatasetPanel().RefreshAllAnalyses();
        }
        
        /// <summary>
        /// Unselects and detaches before Save, so Save records the height and visibility the view
        /// had while it was in use.
        /// </summary>
        public void ReleaseTable() {
            this.GetTableBinder().ResetControlOwnershipAndUnselect();
            this.GetDatasetPanel().Detach();
            this.Save();
        }
        
        public double GetSavedSplitWidth() {
            return Convert.ToDouble(this.Settings.GetKeyFilterWidth());
        }
        
        public string SerializePanelWidth() {
            return ConfigurationUtil.GridLengthToString(this.panelColumn.Width);
        }
        
        /// <summary>
        /// The column width changes only when SetGridLengthFromString invokes the callback with a
        /// parsed length.
        /// </summary>
        public void RestorePanelWidth(string keyFilterWidth) {
            ConfigurationUtil.SetGridLengthFromString(keyFilterWidth, delegate (System.Windows.GridLength successfullyParsedGridLength) {
                        this.panelColumn.Width = successfullyParsedGridLength;
                    });
        }
        
        /// <summary>
        /// Shown: the saved pre-stored width is restored, the table takes the rest with at least
        /// 200 pixels, the panel is at least 400, and the splitter column becomes Auto. Hidden: the
        /// panel and splitter columns shrink to 0 and the panel minimum is cleared.
        /// </summary>
        private void SetUpAfterChartFilterVisible() {
            if (this.isPanelVisible) {
                this.RestorePanelWidth(this.Settings.GetKeyFilterWidthPreSaved());
                this.tableColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                this.tableColumn.MinWidth = 200;
                this.panelColumn.MinWidth = 400;
                this.splitterColumn.Width = System.Windows.GridLength.Auto;
            }
            else {
                this.panelColumn.Width = new System.Windows.GridLength(0);
                this.panelColumn.MinWidth = 0;
                this.splitterColumn.Width = new System.Windows.GridLength(0);
            }
            WpfUtil.SetVisibility(this.isPanelVisible, this.splitter);
        }
        
        public bool IsPanelVisible() {
            return this.isPanelVisible;
        }
        
        /// <summary>
        /// When hiding, the work area's drop-down is closed first if it still retains focus. Both
        /// paths end in SetUpAfterChartFilterVisible.
        /// </summary>
        public void SetPanelVisible(bool isVisible) {
            this.isPanelVisible = isVisible;
            WpfUtil.SetVisibility(this.isPanelVisible, this.GetDatasetPanel());
            if (this.isPanelVisible) {
                this.SetUpAfterChartFilterVisible();
                return;
            }
            else if (this.GetWorkArea().DropDownControl.RetainsFocus()) {
                this.GetWorkArea().DropDownControl.Close(true, true);
            }
            this.SetUpAfterChartFilterVisible();
        }
        
        public bool HasPendingChanges() {
            return this.GetTableBinder().HasSearchFilter();
        }
        
        public void ApplyChanges() {
            this.GetTableBinder().ClearSearchFilter();
        }
        
        private void Restore() {
            this.SetPanelVisible(this.Settings.GetCaptionsVisible());
        }
        
        /// <summary>
        /// Width is written only while the panel is shown, because a hidden panel's column has
        /// width 0.
        /// </summary>
        private void Save() {
            this.Settings.SetWorkspaceHeight(this.ActualHeight.ToString());
            this.Settings.SetCaptionsVisible(this.IsPanelVisible());
            if (this.isPanelVisible) {
                this.Settings.SetKeyFilterWidth(this.SerializePanelWidth());
            }
        }
        
        /// <summary>
        /// Lock-free add: the combined delegate is swapped in only if the field still holds the
        /// delegate that was read, and the loop retries otherwise. The remove accessor follows the
        /// same pattern.
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> DatasetChanged {
            add {
                Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler2;
                Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler = this.datasetChangedHandler;
                do {
                    handler2 = handler;
                    Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler3 = ((Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset>)(System.Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.datasetChangedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
            remove {
                Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler2;
                Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler = this.datasetChangedHandler;
                do {
                    handler2 = handler;
                    Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler3 = ((Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset>)(System.Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.datasetChangedHandler, handler3, handler2);
                }
                while ((handler != handler2));
            }
        }
        
        /// <summary>
        /// Copying the field into a local means a handler removed after the null check cannot leave
        /// null to be invoked.
        /// </summary>
        protected void RaiseDatasetChanged(Morph.FSContracts.IDataset e) {
            Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> handler = this.datasetChangedHandler;
            if ((handler != null)) {
                handler(this, new Morph.CSContracts.ObjectEventArgs<Morph.FSContracts.IDataset>(e));
            }
        }
    }
}
