/*
 * Shows one Chart as a workspace panel, wrapping a ChartEditorControl with a title bar, a
 * selection border and a context menu. The two-argument constructor stores the chart, binds it
 * into the content control, and sets the title and initial size from it. Edits raised by the
 * content control arrive as ChangeRecorder payloads and all go through ApplyEdit. ApplyEdit flags
 * the project as changed, hands the changes to UndoManager and ErrorLogger, then either refreshes
 * only the content or invalidates the chart and refreshes the workspace. Refresh feeds the
 * action's first input and output datasets, plus any errors, into the content control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Editors
{
    internal sealed partial class ChartObjectControl : WorkspaceObjectControl
    {
        /// <summary>
        /// Only the two-argument constructor assigns this; after the one-argument constructor it
        /// stays null.
        /// </summary>
        private Chart chart;
        /// <summary>
        /// Backing field for IsSelected; ShowBorder also reads it to decide whether the selected
        /// effect comes back.
        /// </summary>
        private bool isSelected;

        public ChartObjectControl(Morph.Controls.Workspace.WorkspaceControl workspace)
          : base(workspace)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chart is dereferenced here (Core, Name), so it must not be null. It is stored before
        /// BindChart so later GetChart calls see it.
        /// </summary>
        public ChartObjectControl(Chart chart, Morph.Controls.Workspace.WorkspaceControl workspace)
          : this(workspace)
        {
            InitializeTitleBar(this.titleBar);
            this.SetChart(chart);
            this.Workspace = workspace;
            this.BindChart(chart);
            this.Title = chart.Name;
            this.SetInitialSize(chart);
        }

        public Chart GetChart()
        {
            return this.chart;
        }

        private void SetChart(Chart chart)
        {
            this.chart = chart;
        }

        public ChartEditorControl GetContent()
        {
            return this.contentControl;
        }

        public void BindChart(Chart chart)
        {
            this.contentControl.Bind(chart.Core, chart);
            // Removing the handler before adding it keeps exactly one subscription when BindChart
            // runs more than once. Removing a handler that was never added does nothing.
            this.GetContent().Refreshed -= new EventHandler(this.OnChartRefreshed);
            this.SetContentTag((object)null);
            this.GetContent().Refreshed += new EventHandler(this.OnChartRefreshed);
        }

        protected override void OnTitleMouseDown(MouseButtonEventArgs e)
        {
            // Clears any item selected inside the chart before the base title handling runs.
            this.contentControl.SetSelectedItem((object)null);
            base.OnTitleMouseDown(e);
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Open-analysis is hidden in analysis mode. Exactly one of the two move items is
            // visible, chosen by CanMoveSelectedModelObjectToGroup. Refresh is enabled only while
            // the action's output is valid.
            WpfUtil.SetVisibility(!this.WorkArea.AnalysisMode, (UIElement)this.openAnalysisMenuItem);
            WpfUtil.SetVisibility(this.WorkArea.CanMoveSelectedModelObjectToGroup, (UIElement)this.moveToGroupMenuItem);
            WpfUtil.SetVisibility(!this.WorkArea.CanMoveSelectedModelObjectToGroup, (UIElement)this.moveToNewGroupMenuItem);
            this.editMenuItem.IsEnabled = this.GetColumnOptions().feu();
            this.refreshMenuItem.IsEnabled = this.GetChart().Action.IsOutputValid;
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.CopySelectedObject();
        }

        private void OnCopyDataClick(object sender, RoutedEventArgs e)
        {
            this.contentControl.CopyDataToClipboard();
        }

        private void OnRunClick(object sender, RoutedEventArgs e)
        {
            this.contentControl.RunFireAndForget();
        }

        private void OnOpenAnalysisClick(object sender, RoutedEventArgs e)
        {
            this.OpenInAnalysisView();
        }

        private void OnShowInModuleClick(object sender, RoutedEventArgs e)
        {
            this.ShowInModuleDiagram();
        }

        private void OnPullFromTitleClick(object sender, RoutedEventArgs e)
        {
            this.titleBar.aetq();
        }

        private void OnMoveToGroupClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.MoveSelectedModelObjectToGroup();
        }

        private void OnMoveToNewGroupClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.MoveSelectedModelObjectToNewGroup(false);
        }

        private void OnRemoveChartClick(object sender, RoutedEventArgs e)
        {
            this.WorkArea.RemoveSelectedChart();
        }

        private void OnChartSelectionChanging(object sender, CancelObjectEventArgs e)
        {
            // Replaces the event payload with a Tuple of this chart and the original item, so
            // listeners receive both.
            e.Object = (object)new Tuple<Chart, object>(this.GetChart(), e.Object);
            this.OnSelectionChanging(e);
        }

        private void OnChartRefreshed(object sender, EventArgs e)
        {
            this.OnSelectionChanged();
        }

        /// <summary>
        /// Only an unselected panel asks permission. If any listener cancels the selection change,
        /// the mouse event is marked handled, so the click goes no further into the chart.
        /// </summary>
        private void OnChartPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsSelected)
                return;
            CancelObjectEventArgs args = new CancelObjectEventArgs((object)this);
            this.OnSelectionChanging(args);
            e.Handled = ((CancelEventArgs)args).Cancel;
        }

        private void OnSeriesAdded(object sender, ObjectEventArgs<Tuple<ChangeRecorder, Table>> e)
        {
            ChangeRecorder changes = e.Object.Item1;
            Table table = e.Object.Item2;
            // When the new series comes from a different, non-null table, the source-table switch
            // is added to the same recorder. The single ApplyEdit then covers both changes. A null
            // table leaves SourceTable as it is.
            if (table != null && this.GetChart().SourceTable != table)
            {
                changes.cxn((object)this.GetChart(), "m7KQnIufGA==", (object)this.GetChart().SourceTable, (object)table);
                this.GetChart().SourceTable = table;
            }
            this.ApplyEdit(changes, true, true);
        }

        private void OnCategoryAdded(object sender, ObjectEventArgs<Tuple<ChangeRecorder, Table>> e)
        {
            ChangeRecorder changes = e.Object.Item1;
            Table table = e.Object.Item2;
            // Same source-table handling as OnSeriesAdded, for a newly added category.
            if (table != null && this.GetChart().SourceTable != table)
            {
                changes.cxn((object)this.GetChart(), "m7KQnIufGA==", (object)this.GetChart().SourceTable, (object)table);
                this.GetChart().SourceTable = table;
            }
            this.ApplyEdit(changes, true, true);
        }

        private void OnChartEdited(object sender, ObjectEventArgs<Tuple<ChangeRecorder, bool>> e)
        {
            // Item2 decides whether the side bar refreshes; this path never sets Action.IsEdited.
            this.ApplyEdit(e.Object.Item1, false, e.Object.Item2);
        }

        /// <summary>
        /// Does the same workspace refresh as the non-view-only branch of ApplyEdit, but records
        /// nothing with UndoManager or ErrorLogger.
        /// </summary>
        public void MarkChartEdited()
        {
            this.WorkArea.Project.IsChanged = true;
            this.GetChart().Action.IsEdited = true;
            this.GetChart().Invalidate();
            this.WorkArea.SideBar.__n3a87c265c4adfeb39b34b27f();
            this.WorkArea.RefreshObjectControls();
            this.WorkArea.CreateConnectors();
            if (!this.WorkArea.Module.AutoRun)
                return;
            AutoRunner.hkv();
        }

        public void ApplyEdit(ChangeRecorder changes, bool markEdited, bool refreshSideBar)
        {
            // A null or empty recorder changes nothing, not even the project's changed flag.
            if (CollectionUtil.IsListNullOrEmpty((IList)changes))
                return;
            this.WorkArea.Project.IsChanged = true;
            UndoManager.edo(new ApplyCommand(changes, (object)this.GetChart()));
            ErrorLogger.hnj(this.GetChart(), changes);
            if (markEdited)
                this.GetChart().Action.IsEdited = true;
            // The cxl result picks the branch. When it is true, the chart is not invalidated and
            // only RefreshContent runs. Otherwise the chart is invalidated, object controls and
            // connectors are rebuilt, and AutoRunner.hkv runs when the module has AutoRun set.
            bool viewOnly = changes.cxl();
            if (!viewOnly)
                this.GetChart().Invalidate();
            if (refreshSideBar)
                this.WorkArea.SideBar.__n3a87c265c4adfeb39b34b27f();
            if (viewOnly)
                this.RefreshContent();
            else
            {
                this.WorkArea.RefreshObjectControls();
                this.WorkArea.CreateConnectors();
                if (!this.WorkArea.Module.AutoRun)
                    return;
                AutoRunner.hkv();
            }
        }

        public void ChangeSourceTable(Table table)
        {
            // IsEdited is set here directly, so ApplyEdit is called with markEdited false.
            // SourceTable is switched before the record is built; the record carries both the old
            // and the new table.
            this.GetChart().Action.IsEdited = true;
            Table oldTable = this.GetChart().SourceTable;
            this.GetChart().SourceTable = table;
            this.ApplyEdit(new ChangeRecorder(new ChartChangeRecord(this.GetChart(), "m7KQnIufGA==", (object)oldTable, (object)table)), false, true);
        }

        private void OnLegendToggled(object sender, EventArgs e)
        {
            this.WorkArea.Project.IsChanged = true;
            // Toggling the legend changes the content's preferred height, so a minimized panel is
            // resized to the new MinHeight.
            if (this.State == ModelObjectState.Minimized)
                this.Height = (double)this.MinHeight;
            this.OnLayoutChanged();
        }

        private void OnControllerToggled(object sender, EventArgs e)
        {
            this.WorkArea.Project.IsChanged = true;
            // Same resizing as OnLegendToggled, because the controller's visibility also changes
            // the content height.
            if (this.State == ModelObjectState.Minimized)
                this.Height = (double)this.MinHeight;
            this.OnLayoutChanged();
        }

        private void OnChartInvalidated(object sender, EventArgs e)
        {
            this.InvalidateChart();
        }

        private void InvalidateChart()
        {
            this.GetChart().Invalidate();
        }

        public override bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            // Keeps the title bar in step and moves keyboard focus into the chart when selected.
            // Deselecting drops the border effect but keeps its thickness.
            set
            {
                this.isSelected = value;
                this.titleBar.IsSelected = this.isSelected;
                if (this.isSelected)
                {
                    this.selectionBorder.Effect = this.SelectedBorderEffect;
                    this.contentControl.Focus();
                }
                else
                    this.selectionBorder.Effect = (System.Windows.Media.Effects.Effect)null;
            }
        }

        public object GetContentTag()
        {
            return this.contentControl.GetSelectedItem();
        }

        public void SetContentTag(object item)
        {
            this.contentControl.SetSelectedItem(item);
        }

        public override ModelObject ModelObject
        {
            get
            {
                return (ModelObject)this.GetChart();
            }
        }

        /// <summary>
        /// Returns the content control's view state; UsesMetaColumn and the context menu test it
        /// with feu.
        /// </summary>
        public jv GetColumnOptions()
        {
            return this.contentControl.GetViewState();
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
                // Forces a layout pass so GetPreferredHeight reflects the current legend and
                // controller visibility; every read of MinHeight pays for this.
                this.UpdateLayout();
                return this.TitleHeight + this.MinContentHeight;
            }
        }

        public override void Refresh()
        {
            // Missing first input or output passes null. Errors are passed only when HasErrors is
            // true. After loading, a minimized panel is snapped to its recomputed MinHeight.
            this.contentControl.LoadData((IDataset)(this.GetChart().Action.FirstInput != null ? this.GetChart().Action.FirstInput.Dataset : null), (IDataset)this.GetChart().Action.FirstOutput?.Dataset, this.GetChart().Action.HasErrors ? (IEnumerable<Error>)this.GetChart().Action.GetErrors() : (IEnumerable<Error>)null, true);
            if (this.State != ModelObjectState.Minimized)
                return;
            this.Height = (double)this.MinHeight;
        }

        public void RefreshContent()
        {
            this.Refresh();
        }

        public override Morph.CSContracts.Actions.ActionBase Action
        {
            get
            {
                return (Morph.CSContracts.Actions.ActionBase)this.GetChart().Action;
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
                // Minimizing hides the chart controller; every other state shows it.
                this.contentControl.SetControllerVisible(value != ModelObjectState.Minimized);
            }
        }

        public override int MinContentHeight
        {
            get
            {
                return this.contentControl.GetPreferredHeight();
            }
        }

        public override int ConnectorTop
        {
            get
            {
                // With a legend, connectors meet the legend's middle: a desired height of 40 and a
                // top margin of 8 give 20 + 8 = 28. Without one, a content height of 120 gives 60.
                // The int cast truncates fractions.
                if (this.contentControl.IsLegendVisible())
                    return (int)(this.contentControl.GetLegendDesiredHeight() / 2.0 + this.contentControl.GetLegendTopMargin());
                return this.MinContentHeight / 2;
            }
        }

        public override void HideBorder()
        {
            // Hiding removes both the 1-pixel frame and any selection effect; ShowBorder restores
            // the effect only while selected.
            this.selectionBorder.BorderThickness = new Thickness(0.0);
            this.selectionBorder.Effect = (System.Windows.Media.Effects.Effect)null;
        }

        public override void ShowBorder()
        {
            this.selectionBorder.BorderThickness = new Thickness(1.0);
            this.selectionBorder.Effect = this.isSelected ? this.SelectedBorderEffect : (System.Windows.Media.Effects.Effect)null;
        }

        public override void FocusOverride()
        {
            this.contentControl.Focus();
        }

        public override bool UsesMetaColumn(MetaColumn column)
        {
            // False when there is no view state or feu returns false. Otherwise true if any field
            // of the first output dataset refers to the given column.
            return this.GetColumnOptions() != null && this.GetColumnOptions().feu() && this.GetChart().Action.FirstOutput.Dataset.Fields.Any<Field>((Func<Field, bool>)(field => field.MetaColumn == column));
        }

        public void HandleSeriesClick(ColumnEntry entry)
        {
            // A null entry, or a tag that is neither Series nor Category, is ignored. A removed
            // series refreshes the side bar only when ozb returns true. A category tag removes the
            // category without a side-bar refresh.
            if (entry == null)
                return;
            Series series = entry.Tag as Series;
            if (series != null)
            {
                this.GetContent().RemoveSeries(series);
                if (!this.WorkArea.SideBar.ozb())
                    return;
                this.WorkArea.SideBar.__n3a87c265c4adfeb39b34b27f();
            }
            else
            {
                if (!(entry.Tag is Category))
                    return;
                this.GetContent().RemoveCategory();
            }
        }
    }
}
