/*
 * Workspace tile that shows a CrossTable model object in a column grid. LoadCrossTable stores the
 * object and keeps a Clone of its Core, which later serves as the "before" state for undo.
 * SetSelectedColumns records each column change and any change of source table, posts them to the
 * undo service, invalidates the table, optionally auto-runs, and redraws connectors. Refresh shows
 * errors, a watermark or the output dataset depending on the action's state. Selection, border,
 * height and connector position follow the workspace contract it overrides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Controls.Workspace;
using Morph.Controls.DataGrid;

namespace Editors
{   internal sealed partial class CrossTableControl : WorkspaceObjectControl
    {
        private CrossTable modelObject;
        /// <summary>
        /// Snapshot of Core taken on load and again after each column change; it is the old value
        /// in the next "Columns" undo record, so it must be renewed after every change.
        /// </summary>
        private CrossTableCore undoPlaceholderCrossTable;
        private bool isSelected;

        /// <summary>
        /// Filtering, adding and removing rows are allowed only when
        /// AreColumnsFromTableOrDatasetView agrees; dropped columns go to
        /// HandleDropDataGridColumnsOnLegend.
        /// </summary>
        public CrossTableControl(WorkspaceControl w)
          : base(w)
        {
            InitializeComponent();
            this.columnGrid.SetFilterAcceptanceFunc(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView);
            this.columnGrid.SetAddRowFunc(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView);
            this.columnGrid.SetRemoveRowFunc(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView);
            this.columnGrid.SetHandleDropFunc(new Action<List<DataGridColumn>>(this.HandleDropDataGridColumnsOnLegend));
        }

        /// <summary>
        /// The grid's selection callback wraps the two indices in a tuple with this control and
        /// raises OnSelectionChanging; it returns false, rejecting the change, when any handler set
        /// Cancel.
        /// </summary>
        public CrossTableControl(CrossTable m, WorkspaceControl w)
          : this(w)
        {
            this.InitializeTitleBar(this.titleBar);
            this.LoadCrossTable(m);
            this.Workspace = w;
            this.Title = m.Name;
            this.SetInitialSize(m);
            this.columnGrid.SetSelectionChangeFunction((Func<int, int, bool>)((su, fu) =>
            {
                CancelObjectEventArgs cancelObjectEventArgs = new CancelObjectEventArgs((object)new Tuple<CrossTableControl, int, int>(this, su, fu));
                this.OnSelectionChanging(cancelObjectEventArgs);
                return !cancelObjectEventArgs.Cancel;
            }));
            this.SubscribeToBackEvents();
        }

        public CrossTable GetCrossTable()
        {
            return this.modelObject;
        }

        private void SetCrossTableImplementation(CrossTable d)
        {
            this.modelObject = d;
        }

        public void LoadCrossTable(CrossTable m)
        {
            this.SetCrossTableImplementation(m);
            this.undoPlaceholderCrossTable = this.GetCrossTable().Core.Clone();
            this.columnGrid.SetCrossTableToDataTableView(this.GetCrossTable().Core);
        }

        /// <summary>
        /// Any change to the cross table marks the project as changed and refreshes the matching
        /// report view.
        /// </summary>
        private void CrossTableImplementationChanged(object d, ObjectEventArgs<int> e)
        {
            this.WorkArea.Project.IsChanged = true;
            this.WorkArea.ReportTabControl.RefreshCrossTable(this.GetCrossTable());
        }

        /// <summary>
        /// Only an unselected control asks listeners first; a cancel marks the mouse event handled,
        /// so it stops here.
        /// </summary>
        private void onSelectionChanging(object d, MouseButtonEventArgs e)
        {
            if (this.IsSelected)
                return;
            CancelObjectEventArgs e1 = new CancelObjectEventArgs((object)this);
            this.OnSelectionChanging(e1);
            e.Handled = e1.Cancel;
        }

        public override bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // The title bar mirrors the flag, and selecting also applies the highlight effect
                // and moves focus into the grid.
                this.isSelected = value;
                this.titleBar.IsSelected = this.isSelected;
                if (this.isSelected)
                {
                    this.contentBorder.Effect = this.SelectedBorderEffect;
                    this.columnGrid.Focus();
                }
                else
                    this.contentBorder.Effect = (Effect)null;
            }
        }

        public override ModelObject ModelObject
        {
            get
            {
                return (ModelObject)this.GetCrossTable();
            }
        }

        public override int MinWidth
        {
            get
            {
                return 50;
            }
        }

        public override int MinHeight
        {
            get
            {
                // UpdateLayout runs first so TitleHeight and the grid height are measured from the
                // current layout.
                this.UpdateLayout();
                return this.TitleHeight + this.MinContentHeight;
            }
        }

        /// <summary>
        /// The dataset comes from the action's first input and may be null. Three states: errors go
        /// to the grid; no valid output shows a watermark and clears the output; valid output is
        /// shown and the watermark hidden. A collapsed tile is then snapped back to MinHeight.
        /// </summary>
        public override void Refresh()
        {
            CrossTable modelObject = this.modelObject;
            Dataset dataset = ((MetaDataset)((ActionBase)this.modelObject.Action).FirstInput)?.Dataset;
            this.columnGrid.SetOriginalDataset(dataset);
            if (!((ActionBase)modelObject.Action).HasErrors)
            {
                if (!((ActionBase)modelObject.Action).IsOutputValid)
                {
                    this.columnGrid.SetWatermark(LocalizedStrings.GetString(977469577));
                    this.columnGrid.SetOutputDataset((Dataset)null);
                }
                else
                {
                    this.columnGrid.SetOutputDataset(((MetaDataset)((ActionBase)modelObject.Action).FirstOutput).Dataset);
                    this.columnGrid.HideWatermark();
                }
            }
            else
                this.columnGrid.SetErrors(((ActionBase)modelObject.Action).GetErrors());
            if (this.State == ModelObjectState.Collapsed)
                this.Height = (double)this.MinHeight;
        }

        public override int MinContentHeight
        {
            get
            {
                return this.columnGrid.GetGridHeight();
            }
        }

        public override int ConnectorTop
        {
            get
            {
                // Without a watermark the connector sits mid-content: a content height of 120
                // gives 60. With a watermark it sits at half the icon height plus the first row
                // height: 32 and 24 give 40.
                if (!this.columnGrid.IsWatermarkVisible())
                    return this.MinContentHeight / 2;
                return (int)((double)this.columnGrid.GetDataGridWatermarkIconHeight() / 2.0 + this.columnGrid.GetFirstRowHeight());
            }
        }

        public override ModelObjectState State
        {
            get
            {
                return base.State;
            }
            set
            {
                base.State = value;
                // The first row is blurred in every state except Collapsed.
                this.columnGrid.SetBlurredFirstRow(value != ModelObjectState.Collapsed);
            }
        }

        public override void HideBorder()
        {
            this.contentBorder.BorderThickness = new Thickness(0.0);
            this.contentBorder.Effect = (Effect)null;
        }

        public override void ShowBorder()
        {
            this.contentBorder.BorderThickness = new Thickness(1.0);
            // Restores the one-pixel border; the highlight effect returns only if the tile is
            // selected.
            this.contentBorder.Effect = this.isSelected ? this.SelectedBorderEffect : (Effect)null;
        }

        public override void FocusOverride()
        {
            this.columnGrid.Focus();
        }

        public override bool UsesMetaColumn(Morph.FSContracts.MetaColumn d)
        {
            Morph.FSContracts.MetaColumn uesMetaColumn = d;
            // True only when a cross table is loaded, its first input is a calculated dataset, and
            // any of that dataset's fields refers to the very same MetaColumn instance, since the
            // comparison is by reference.
            if (this.GetCrossTable() != null && MetaDataset.IsCalculated((MetaDataset)this.Action?.FirstInput))
                return ((IEnumerable<Morph.FSContracts.Field>)((MetaDataset)this.Action.FirstInput).Dataset.Fields).Any<Morph.FSContracts.Field>((Func<Morph.FSContracts.Field, bool>)(s => (object)s.MetaColumn == (object)uesMetaColumn));
            return false;
        }

        public override ActionBase Action
        {
            get
            {
                return this.GetCrossTable().Action;
            }
        }

        /// <summary>
        /// Forwards d and e unchanged to the grid's SetScrollToColNameRow.
        /// </summary>
        public void ApplySelection(int d, int e)
        {
            this.columnGrid.SetScrollToColNameRow(d, e);
        }

        private void OnCopy(object d, RoutedEventArgs e)
        {
            this.WorkArea.CopySelectedObject();
        }

        private void onDeleteRelevantSelectedRows(object d, RoutedEventArgs e)
        {
            this.columnGrid.RemoveSelectedItems();
        }

        private void onAnalyse(object d, RoutedEventArgs e)
        {
            this.OpenInAnalysisView();
        }

        private void onShowInModuleDiagram(object d, RoutedEventArgs e)
        {
            this.ShowInModuleDiagram();
        }

        private void OnRenameObject(object d, RoutedEventArgs e)
        {
            this.titleBar.EditTitle();
        }

        private void OnMoveToGroup(object d, RoutedEventArgs e)
        {
            this.WorkArea.MoveSelectedModelObjectToGroup();
        }

        private void OnMoveToNewGroup(object d, RoutedEventArgs e)
        {
            this.WorkArea.MoveSelectedModelObjectToNewGroup(false);
        }

        private void onDeleteSelectedObject(object d, RoutedEventArgs e)
        {
            this.WorkArea.RemoveSelectedCrossTable();
        }

        /// <summary>
        /// The analysis item is hidden in analysis mode. Exactly one of the two move items is
        /// visible, depending on CanMoveSelectedModelObjectToGroup. Reset is enabled only while
        /// grid rows are selected.
        /// </summary>
        private void OnItemContextMenuOpening(object d, System.Windows.Controls.ContextMenuEventArgs e)
        {
            WpfUtil.SetVisibility(!this.WorkArea.AnalysisMode, new UIElement[1]
            {
                (UIElement) this.openAnalysisMenuItem
            });
            WpfUtil.SetVisibility(this.WorkArea.CanMoveSelectedModelObjectToGroup, new UIElement[1]
            {
                (UIElement) this.moveToGroupMenuItem
            });
            WpfUtil.SetVisibility(!this.WorkArea.CanMoveSelectedModelObjectToGroup, new UIElement[1]
            {
                (UIElement) this.moveToNewGroupMenuItem
            });
            WpfUtil.EnableControls(this.columnGrid.HasSelectedRows(), new UIElement[1]
            {
                (UIElement) this.resetMenuItem
            });
        }

        /// <summary>
        /// Like OnRowChanged, marks the project changed, snaps a collapsed tile to its new minimum
        /// height, and raises a layout change.
        /// </summary>
        private void OnColumnReplaced(object d, EventArgs e)
        {
            this.WorkArea.Project.IsChanged = true;
            if (this.State == ModelObjectState.Collapsed)
                this.Height = (double)this.MinHeight;
            this.OnLayoutChanged();
        }

        private void OnRowChanged(object d, EventArgs e)
        {
            this.WorkArea.Project.IsChanged = true;
            if (this.State == ModelObjectState.Collapsed)
                this.Height = (double)this.MinHeight;
            this.OnLayoutChanged();
        }

        private void onSelectedColumnsChanged(object d, ObjectEventArgs<List<DataGridColumn>> e)
        {
            this.SetSelectedColumns(e.Object);
        }

        /// <summary>
        /// The legend panel's tab selection is synced only while that panel is open.
        /// </summary>
        private void OnLegendSelected(object d, ObjectEventArgs<FilterClause> e)
        {
            if (!this.WorkArea.SideBar.IsLegendPanelOpen())
                return;
            this.WorkArea.SideBar.GetLegendPanel().SelectTabByLegendTag(e.Object);
        }

        /// <summary>
        /// Items that are null or whose Tag is not a FilterClause are ignored; the side bar is
        /// refreshed only when its legend panel is open.
        /// </summary>
        public void SelectLegendItem(LegendItem d)
        {
            if (d == null)
                return;
            FilterClause d1 = d.Tag as FilterClause;
            if (d1 == null)
                return;
            this.columnGrid.SetSelectedTab(d1);
            if (!this.WorkArea.SideBar.IsLegendPanelOpen())
                return;
            this.WorkArea.SideBar.RefreshLegendPanel();
        }

        /// <summary>
        /// The "Columns" change is recorded from the old snapshot to a fresh clone of Core. When
        /// columns are given and their source table differs from the current one, that switch is
        /// recorded and applied as well; a null list records only the column change. The snapshot
        /// is renewed before the change is executed through the undo service, so the next edit
        /// starts from this state. The table is then invalidated, run again if the module
        /// auto-runs, and connectors and legend are rebuilt.
        /// </summary>
        private void SetSelectedColumns(List<DataGridColumn> columns)
        {
            ChangeTracker formula = new ChangeTracker((object)this.GetCrossTable());
            formula.PreserveChange("Columns", (object)this.undoPlaceholderCrossTable.Clone(), (object)this.GetCrossTable().Core.Clone());
            if (columns != null)
            {
                Table sourceTable = ActionVisualState.GetSourceTable(columns);
                if ((object)sourceTable != null && (object)this.GetCrossTable().SourceTable != (object)sourceTable)
                {
                    formula.PreserveChange((object)this.GetCrossTable(), "SourceTable", (object)this.GetCrossTable().SourceTable, (object)sourceTable);
                    this.GetCrossTable().SourceTable = sourceTable;
                }
            }
            this.undoPlaceholderCrossTable = this.GetCrossTable().Core.Clone();
            Loggers.Ui.Debug("Changing columns of CrossTable " + ((ModelObject)this.GetCrossTable()).Name + " in module " + ((ModelObject)this.GetCrossTable()).Module.DisplayName);
            UndoService.ExecuteAndAddShadow(new PropertyChangeMessage(formula, (object)null));
            this.GetCrossTable().Invalidate();
            if (this.WorkArea.Module.AutoRun)
                AutoRunService.Run();
            this.columnGrid.HideWatermark();
            this.WorkArea.CreateConnectors();
            if (!this.WorkArea.SideBar.IsLegendPanelOpen())
                return;
            this.WorkArea.SideBar.RefreshLegendPanel();
        }

        /// <summary>
        /// The same localized label and action are added at index 0 to the meta column tooltip, the
        /// meta column menu and the data column menu, each with input gesture 1. All three lead to
        /// gotoDataSectionRel, which opens the data section for the string given.
        /// </summary>
        private void SubscribeToBackEvents()
        {
            Action<string> action = new Action<string>(this.gotoDataSectionRel);
            this.columnGrid.AddMetaColumnToolTipCommand(0, LocalizedStrings.GetString(977421326), action);
            this.columnGrid.SetMetaColumnToolTipInputGesture(1);
            this.columnGrid.AddMetaColumnMenuItemCommand(0, LocalizedStrings.GetString(977421326), action);
            this.columnGrid.SetMetaColumnMenuItemInputGesture(1);
            this.columnGrid.AddDataColumnMenuItemCommand(0, LocalizedStrings.GetString(977421326), action);
            this.columnGrid.SetDataColumnMenuItemInputGesture(1);
        }

        public FilterClause GetSelectedLegend()
        {
            return this.columnGrid.GetSelectedTab();
        }

        private void gotoDataSectionRel(string d)
        {
            this.WorkArea.AppControl.ToolWindowManager.ShowDataSection(d);
        }
    }
}
