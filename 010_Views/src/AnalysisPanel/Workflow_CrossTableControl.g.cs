#pragma warning disable 1591

namespace AnalysisPanel {
    using Morph;
    using Morph.Controls;
    using Morph.Controls.DataGrid;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.CrossTables;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Workflow.Workspace;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;
    using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
    
    
    internal sealed partial class Workflow_CrossTableControl : WorkspaceObjectControl {
        
        private CrossTable _crossTableObj;
        private CrossTableCore _originalCore;
        private bool _isSelected;

        public Workflow_CrossTableControl(WorkspaceControl workArea) : 
                base(workArea) {
            this.InitializeComponent();
            this.tableGrid.InitialiseNameColumn(new Func<List<DataGridColumn>, bool>(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView ));
            this.tableGrid.InitialiseSortColumn(new Func<List<DataGridColumn>, bool>(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView ));
            this.tableGrid.InitialiseAggregateColumn(new Func<List<DataGridColumn>, bool>(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView ));
            this.tableGrid.InitialiseSourceColumn(new Action<List<DataGridColumn>>(this.HandleDropDataGridColumnsOnLegend));
        }
        
        public Workflow_CrossTableControl(CrossTable crosstable, WorkspaceControl workArea) : 
                this(workArea) {
            this.InitializeTitleBar(this.TitleBarControl);
            this.LoadTable(crosstable);
            this.Workspace = workArea;
            this.Title = crosstable.Name;
            this.SetInitialSize(crosstable);
            this.tableGrid.SetSelectionChangingHandler(delegate (int from, int to) {
                CancelObjectEventArgs args = new CancelObjectEventArgs(new Tuple<Workflow_CrossTableControl, int, int>(this, from, to));
                this.OnSelectionChanging(args);
                return (args.Cancel == false);
            });
            this.RegisterMoveColumnHandlers();
        }
        
        public CrossTable GetCrossTable() {
            return this._crossTableObj;
        }

        private void SetCrossTable(CrossTable b) {
            this._crossTableObj = b;
        }
        
        public void LoadTable(CrossTable crosstable) {
            this.SetCrossTable(crosstable);
            this._originalCore = this.GetCrossTable().Core.Clone();
            this.tableGrid.ConfigureDataGridFromColumnList(this.GetCrossTable().Core);
        }
        
        private void ContentControl_SortOrderChanged(object sender, ObjectEventArgs<int> e) {
            this.WorkArea.Project.IsChanged = true;
            this.WorkArea.ReportTabControl.RefreshReportObjectConfigurationLists(this.GetCrossTable());
        }
        
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this.IsSelected == false) {
                CancelObjectEventArgs args = new CancelObjectEventArgs(this);
                this.OnSelectionChanging(args);
                e.Handled = args.Cancel;
            }
        }
        
        public override bool IsSelected {
            get {
                return this._isSelected;
            }
            set {
                this._isSelected = value;
                this.TitleBarControl.IsSelected = this._isSelected;
                if (this._isSelected) {
                    this.border.Effect = this.SelectedBorderEffect;
                    this.tableGrid.Focus();
                }
                else {
                    this.border.Effect = null;
                }
            }
        }
        
        public override ModelObject ModelObject {
            get {
                return this.GetCrossTable() as ModelObject;
            }
        }
        
        public override int MinWidth {
            get {
                return 50;
            }
        }
        
        public override int MinHeight {
            get {
                this.UpdateLayout();
                return this.TitleHeight + this.MinContentHeight;
            }
        }
        
        public override void Refresh() {
            this.tableGrid.SetInputDataset(((MetaDataset)this.GetCrossTable().Action.FirstInput)?.Dataset);
            if (!this.GetCrossTable().Action.HasErrors) {
                if (this.GetCrossTable().Action.IsOutputValid == false) {
                    this.tableGrid.SetErrorText(ResourceStrings.Get(-472151359));
                    this.tableGrid.SetOutputDataset(null);
                }
                else {
                    this.tableGrid.SetOutputDataset(((MetaDataset)this.GetCrossTable().Action.FirstOutput).Dataset);
                    this.tableGrid.RefreshFromObject();
                }
            }
            else {
                this.tableGrid.SetErrors(this.GetCrossTable().Action.GetErrors());
            }
            if ((this.State == ModelObjectState.Minimized)) {
                this.Height = this.MinHeight;
            }
        }
        
        public override int MinContentHeight {
            get {
                return this.tableGrid.GetMinContentHeight();
            }
        }
        
        public override int ConnectorTop {
            get {
                if (this.tableGrid.HasError() == false) {
                    return ((this.MinContentHeight / 2));
                }
                return ((int)(this.tableGrid.GetErrorHeight() / 2d + this.tableGrid.GetErrorTop()));
            }
        }
        
        public override ModelObjectState State {
            get {
                return base.State;
            }
            set {
                base.State = value;
                this.tableGrid.SetShowDataGrid(value != ModelObjectState.Minimized);
            }
        }
        
        public override void HideBorder() {
            this.border.BorderThickness = new Thickness(0);
            this.border.Effect = null;
        }
        
        public override void ShowBorder() {
            this.border.BorderThickness = new Thickness(1);
            this.border.Effect = this._isSelected ? this.SelectedBorderEffect : null;
        }
        
        public override void FocusOverride() {
            this.tableGrid.Focus();
        }
        
        public override bool UsesMetaColumn(MetaColumn column) {
            if (this.GetCrossTable() != null) {
                if (MetaDataset.IsCalculated((MetaDataset)this.Action?.FirstInput)) {
                    return ((MetaDataset)this.Action.FirstInput).Dataset.Fields.Any(b =>b.MetaColumn == column);
                }
            }
            return false;
        }
        
        public override ActionBase Action {
            get {
                return this.GetCrossTable().Action;
            }
        }

        public void SetGridSize(int width, int height) {
            this.tableGrid.SetSize(width, height);
        }

        public GridState GetGridState() {
            return this.tableGrid.GetState();
        }

        public void SetGridState(GridState state) {
            this.tableGrid.SetState(state);
        }
        
        private void CopyObjectMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.WorkArea.CopySelectedObject();
        }

        private void RunMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.tableGrid.CopyDetailsCurrentColumnsToClipboard();
        }
        
        private void OpenInAnalysisViewMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.OpenInAnalysisView();
        }

        private void ShowInModuleDiagramMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.ShowInModuleDiagram();
        }

        private void CollapseMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.TitleBarControl.BeginEdit();
        }
        
        private void MoveSelectedToGroupMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.WorkArea.MoveSelectedModelObjectToGroup();
        }

        private void MoveToNewGroupMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.WorkArea.MoveSelectedModelObjectToNewGroup(false);
        }

        private void RemoveMenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.WorkArea.RemoveSelectedCrossTable();
        }

        private void WorkflowColumnListControl_ControlMouseRightButtonUp(object sender, System.Windows.Controls.ContextMenuEventArgs e) {
            WpfUtil.SetVisibility(this.WorkArea.AnalysisMode == false, this.analysisMenuItem);
            WpfUtil.SetVisibility(this.WorkArea.CanMoveSelectedModelObjectToGroup, this.moveToGroupMenuItem);
            WpfUtil.SetVisibility(this.WorkArea.CanMoveSelectedModelObjectToGroup == false, this.moveToNewGroupMenuItem);
            WpfUtil.EnableControls(this.tableGrid.CanCopyDetails(), this.runMenuItem);
        }
        
        private void ContentControl_ModelObjectChanged(object sender, EventArgs e) {
            this.WorkArea.Project.IsChanged = true;
            if ((this.State == ModelObjectState.Minimized)) {
                this.Height = this.MinHeight;
            }
            this.OnLayoutChanged();
        }
        
        private void ContentControl_LayoutChanged(object sender, EventArgs e) {
            this.WorkArea.Project.IsChanged = true;
            if ((this.State == ModelObjectState.Minimized)) {
                this.Height = this.MinHeight;
            }
            this.OnLayoutChanged();
        }
        
        private void ContentControl_SourceDataColumnsDropped(object sender, ObjectEventArgs<List<DataGridColumn>> e) {
            this.SetSourceColumns(e.Object);
        }
        
        private void ContentControl_StickySelected(object sender, ObjectEventArgs<Legend> e) {
            if (this.WorkArea.SideBar.StickyVisible()) {
                this.WorkArea.SideBar.GetStickySidebar().SelectTabByLegendTag(e.Object);
            }
        }
        
        public void SelectFromTreeItem(LegendItem sender) {
            if (sender != null) {
                if ((sender.Tag is Legend legend))
                {
                    this.tableGrid.SetSelectedStickyLegend(legend);
                    if (this.WorkArea.SideBar.StickyVisible()) {
                        this.WorkArea.SideBar.UpdateStickySummaries();
                        }
                }
                }
            }
        private void SetSourceColumns(List<DataGridColumn> columnList) {
            // Undo preparation.
            PropertyChangeList restorer = new PropertyChangeList(this.GetCrossTable());
            restorer.finishConstruction(ResourceStrings.Get(-472148988), this._originalCore.Clone(), this.GetCrossTable().Core.Clone());
            
            // Set new table, if required.
            if (columnList != null) {
                Morph.CSContracts.Table newTable = ControlFocusHelper.GetTableFromColumns(columnList);
                if (newTable != null && this.GetCrossTable().SourceTable != newTable) {
                    restorer.finishConstruction(this.GetCrossTable(), ResourceStrings.Get(-472210972), this.GetCrossTable().SourceTable, newTable);
                    this.GetCrossTable().SourceTable = newTable;
                }
            }
            
            // Update this _originalCore representation of the object.
            this._originalCore = this.GetCrossTable().Core.Clone();
            
            Loggers.Ui.Debug(ResourceStrings.Get(-472263538) + this.GetCrossTable().Name + ResourceStrings.Get(-472251823) + this.GetCrossTable().Module.DisplayName);

            ActionHistory2.Offer(new ActionRequest(restorer, null));
            this.GetCrossTable().Invalidate();

            if (this.WorkArea.Module.AutoRun) {
                AutoRunService.Run();
            }
            this.tableGrid.RefreshFromObject();

            // The newly configured object may have links to other objects (objects to the right).
            this.WorkArea.CreateConnectors();
            
            if (this.WorkArea.SideBar.StickyVisible()) {
                this.WorkArea.SideBar.UpdateStickySummaries();
            }
        }
        
        private void RegisterMoveColumnHandlers() {
            Action<string> notify = txt => this.WorkArea.AppControl.ToolWindowManager.ShowMessage(txt);
            this.tableGrid.RegisterNameColumnMover(0, ResourceStrings.Get(-472265852), notify);
            this.tableGrid.SetNameColumnMoveStart(1);
            this.tableGrid.RegisterSortColumnMover(0, ResourceStrings.Get(-472265852), notify);
            this.tableGrid.SetSortColumnMoveStart(1);
            this.tableGrid.RegisterAggregateColumnMover(0, ResourceStrings.Get(-472265852), notify);
            this.tableGrid.SetAggregateColumnMoveStart(1);
        }

        public Legend GetLegend() {
            return this.tableGrid.GetStickyCrosstab();
        }
    }
}

#pragma warning restore 1591
