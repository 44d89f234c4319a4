/*
 * Abstract base for the views hosted by a WorkspaceTableControl: Initialize stores the parent
 * control, and the table, dataset, work area and workspace are all read through it. Derived views
 * supply Update and Focus and may override the dataset, content element, selection and state
 * members. While content loads, a view can call ShowPlaceholderDelayed and later ShowContent; the
 * placeholder appears only if ShowContent has not run within 50 milliseconds. Selection and
 * deselection callbacks and a row filter are stored for callers to read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;
using Morph.Workflow.Workspace;
using Morph.Workflow.WorkArea;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
    internal abstract class WorkspaceTableViewBase : UserControl
    {
        private WorkspaceTableControl tableControl;
        private ContextMenu contextMenu;
        private Action selectAction;
        private Action deselectAction;
        private Func<object, bool> rowFilter;
        private readonly FrameworkElement contentControl;
        private bool isTableControlSelected;
        private TableState state;
        private AnalysisObject analysisObject;
        private readonly int? connectorTop;
        private CancellationTokenSource placeholderCancellation;

        public abstract Task Update();

        /// <summary>
        /// Hides UIElement.Focus, so callers typed as this base reach the derived implementation.
        /// </summary>
        public new abstract void Focus();

        /// <summary>
        /// One placeholder instance per view; ShowPlaceholderDelayed compares Content to it so the
        /// delay is not restarted while it is already shown.
        /// </summary>
        private readonly LoadingPlaceholder placeholder = new LoadingPlaceholder() { Text = Morph.CSContracts.Localization.Localizer.Localize("Loading..."), VerticalAlignment = VerticalAlignment.Center, BorderThickness = new Thickness(0) };

        protected WorkspaceTableViewBase() {

        }

        public WorkspaceTableControl GetTableControl()
        {
            return tableControl;
        }

        private void SetTableControl(WorkspaceTableControl value)
        {
            this.tableControl = value;
        }

        public ContextMenu GetContextMenu()
        {
            return contextMenu;
        }

        protected void SetContextMenu(ContextMenu value)
        {
            this.contextMenu = value;
        }

        public Action GetSelectAction()
        {
            return selectAction;
        }

        public void SetSelectAction(Action value)
        {
            this.selectAction = value;
        }

        public Action GetDeselectAction()
        {
            return deselectAction;
        }

        public void SetDeselectAction(Action value)
        {
            this.deselectAction = value;
        }

        public Func<object, bool> GetRowFilter()
        {
            return rowFilter;
        }

        public void SetRowFilter(Func<object, bool> value)
        {
            this.rowFilter = value;
        }

        public virtual void Initialize(WorkspaceTableControl parent)
        {
            SetTableControl(parent);
        }

        public virtual void HandleTitleMouseDown() {

        }

        public Table Table
        {
            get
            {
                // Null when Initialize has not run, unlike ResolveDataset below.
                return this.GetTableControl()?.Table;
            }
        }

        public IDataset ResolveDataset()
        {
            // Throws when no table control is set.
            return this.GetTableControl().Table.Output.Dataset;
        }

        public virtual IDataset Dataset
        {
            get
            {
                return this.ResolveDataset();
            }
        }

        public WorkAreaControl GetWorkArea()
        {
            return GetTableControl()?.WorkArea;
        }

        public WorkspaceControl GetWorkspace()
        {
            return GetTableControl()?.Workspace;
        }

        protected virtual FrameworkElement ContentControl
        {
            get
            {
                return contentControl;
            }
        }

        public virtual bool IsTableControlSelected
        {
            get
            {
                return isTableControlSelected;
            }
            set
            {
                isTableControlSelected = value;
            }
        }

        public virtual TableState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public virtual AnalysisObject AnalysisObject
        {
            get
            {
                return analysisObject;
            }
        }

        public virtual void SetAnalysisObject(AnalysisObject value)
        {
            this.analysisObject = value;
        }

        public virtual int? ConnectorTop
        {
            get
            {
                return connectorTop;
            }
        }

        public bool ContainsColumn(MetaColumn column)
        {
            IDataset outputDataset = this.Dataset;
            // False for a null or zero-length dataset, even if the column is among its fields;
            // otherwise true when any field's MetaColumn is the given column.
            return outputDataset != null && outputDataset.Length > 0 && outputDataset.Fields.Any((IField field) => { return field.MetaColumn == column; });
        }

        protected void SelectTableForColumns(List<DataGridColumn> selectedColumns)
        {
            // The side bar is suspended while the owning table's active action may change, then
            // resumed before this view's table control is selected.
            GetWorkArea().SideBar.SetSuspended(true);
            Table table = WindowHelper.FindTable(selectedColumns);
            
            // Acts only when the columns belong to a table whose active action isn't its last:
            // with 4 actions and ActiveActionIndex 2, the last action becomes active; at index 3
            // nothing changes.
            if (table != null && table.ActiveActionIndex != table.Actions.Count - 1)
                GetWorkArea().FindTableControlByTable(table)?.SetActiveAction(table.LastAction, true);

            GetWorkArea().SideBar.SetSuspended(false);
            GetWorkArea().SelectedTableControl = GetTableControl();
        }

        public static bool HasTableForColumns(List<DataGridColumn> selectedColumns)
        {
            // True if the columns belong either to a workspace table or to an analysis workspace
            // owner.
            return WindowHelper.FindTable(selectedColumns) != null || AnalysisWorkspace.FindOwner(selectedColumns) != null;
        }

        protected async void ShowPlaceholderDelayed()
        {
            try
            {
                if (base.Content != placeholder)
                {
                    // Each call replaces the stored source, so ShowContent cancels only the most
                    // recent delay.
                    var cts = placeholderCancellation = new CancellationTokenSource();
                    await Task.Delay(50, cts.Token);
                    // Checked again after the delay, since cancellation can arrive after the delay
                    // finishes but before this continuation runs.
                    if (!cts.Token.IsCancellationRequested)
                        base.Content = placeholder;
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }

        protected void ShowContent()
        {
            // Stops a pending placeholder so it can't replace the content after this call.
            placeholderCancellation?.Cancel();
            base.Content = ContentControl;
            Morph.Wpf.Common.Utils.DispatcherUtils.DoEvents();
        }
    }
}
