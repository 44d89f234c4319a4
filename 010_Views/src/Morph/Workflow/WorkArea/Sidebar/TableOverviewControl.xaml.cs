using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;

namespace  Morph.Workflow.WorkArea.Sidebar
{
    /// <summary>
    /// Panel of table overview.
    /// </summary>
    internal partial class TableOverviewControl
    {

        /// <summary>Creates a new <see cref="TableOverviewControl"/>.</summary>
        /// <param name="tableControl">The table whose details are presented.</param>
        /// <param name="canAdd">Indicates whether an "Add" button is to be shown.</param>
        public TableOverviewControl(WorkspaceTableControl tableControl, bool canAdd)
        {
            // Creates the named child controls used by every line below.
            InitializeComponent();
            // Table and UpdateTitle depend on TableControl, so it must be set first.
            TableControl = tableControl;
            UpdateTitle();
            ctlActions.TableControl = tableControl;
            ctlActions.CanAdd = canAdd;

            ctlAnalysisObjects.SetWorkspaceTable(tableControl);
            ctlFilters.SetTable(tableControl);
            ctlDependencies.Table = Table;

            // The index is static, so each new panel opens on the tab used last in any instance.
            tabControl.SelectedIndex = SelectedTabIndex;

            // These work-area events keep the filters and charts tabs in step with the analysis
            // panel.
            tableControl.WorkArea.AnalysisPanel.GetFiltersPanel().FiltersChanged += filtersPanel_FiltersChanged;
            tableControl.WorkArea.AnalysisPanel.GetFiltersPanel().FilterPropertiesChanged += filtersPanel_FilterPropertiesChanged;
            tableControl.WorkArea.AnalysisPanel.DataChanged += analysisPanel_DataChanged;
            tableControl.WorkArea.AnalysisPanel.ObjectsChanged += analysisPanel_ObjectsChanged;
        }

        /// <summary>
        /// Index of the tab selected.
        /// </summary>
        public static int SelectedTabIndex { get; set; }

        /// <summary>
        /// Gets the table control.
        /// </summary>
        public WorkspaceTableControl TableControl { get; private set; }

        /// <summary>Gets the table.</summary>
        public Table Table => TableControl.Table;

        /// <summary>
        /// Updates the shown filters after the data has changed.
        /// </summary>
        private void analysisPanel_DataChanged(object? sender, ObjectEventArgs<IDataset> e)
        {
            UpdateFilters();
        }

        /// <summary>
        /// Updates the shown filters after some change to the filters.
        /// </summary>
        private void filtersPanel_FiltersChanged(object? sender, EventArgs e)
        {
            UpdateFilters();
        }

        /// <summary>
        /// Updates the shown filters after some change to how the filters work.
        /// </summary>
        private void filtersPanel_FilterPropertiesChanged(object? sender, EventArgs e)
        {
            UpdateFilters();
        }

        /// <summary>
        /// Updates shown calculated columns / measures after a change in their definition.
        /// </summary>
        private void analysisPanel_ObjectsChanged(object? sender, EventArgs e)
        {
            UpdateAnalysisObjects();
        }

        /// <summary>
        /// Responds to key presses.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape goes back but is still passed on to the base handler.
            if (e.Key == Key.Escape) { GoBack(); }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Handles the selection changed event of the tab control.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedTabIndex = tabControl.SelectedIndex;
        }

        private void ctlNote_NoteChanged(object? sender, ValueChangingEventArgs e)
        {
            // The undo item is pushed before assigning, because the old note is read from
            // Table.Note and is lost once the new one is written.
            UndoRedoManager.Push(new ObjectDescriptionItem(Table, Table.Note, ctlNote.Note));
            Table.Note = ctlNote.Note;
        }

        /// <summary>
        /// Updates the the title.
        /// </summary>
        public void UpdateTitle()
        {
            tbTitle.Text = "Table" + ": " + Table.Name;
        }

        /// <summary>
        /// Refreshes the content of the control.
        /// </summary>
        public override void Refresh()
        {
            ctlNote.Note = Table.Note;
            ctlActions.Refresh();
            ctlDependencies.RefreshList();
            UpdateAnalysisObjects();

            // Filters are rebuilt only in analysis mode, the only mode in which their tab is
            // visible.
            if (GetWorkArea().AnalysisMode) { UpdateFilters(); }

            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Sets the initial focus to the first action button.
        /// </summary>
        public override void SetInitialFocus()
        {
            ctlActions.SetInitialFocus();
        }

        /// <summary>
        /// Indicates whether this control has a line at the bottom of each view.
        /// </summary>
        public override bool HasLineAtBottom => true;

        /// <summary>
        /// Switches to analyis mode.
        /// </summary>
        public override void SwitchToAnalysisMode()
        {
            // The tabs are made visible before their contents are rebuilt.
            SetAvailabilityOfControls();
            UpdateAnalysisObjects();
            UpdateFilters();
        }

        /// <summary>
        /// Switches from analysis mode to edit mode.
        /// </summary>
        public override void SwitchFromAnalysisMode()
        {
            // Filters are cleared on leaving analysis mode, when their tab is hidden.
            ctlFilters.ClearFilterRows();
            UpdateAnalysisObjects();
            SetAvailabilityOfControls();
        }

        /// <summary>Shows the active tab as the charts tab.</summary>
        public void SwitchToChartsTab()
        {
            tabControl.SelectedItem = tbiCharts;
        }

        /// <summary>
        /// Sets the availability of the controls.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The back button shows only outside analysis mode, and the filters tab only inside
            // it.
            WpfUtil.SetVisibility(!GetWorkArea().AnalysisMode, btnBack);
            WpfUtil.SetVisibility(GetWorkArea().AnalysisMode, tbiFilters);
        }

        /// <summary>
        /// Handles clicks on the back button.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Goes back to the file overview.
        /// </summary>
        private void GoBack()
        {
            // In diagram mode the selection lives on the module diagram, not on the work area.
            if (GetWorkArea().DiagramMode)
            {
                GetWorkArea().ModuleDiagram.SelectedTableControl = null;
            }
            else
            {
                GetWorkArea().SelectedTableControl = null;
            }
        }

        /// <summary>
        /// Updates the shown columns, custom columns, consts, and measures.
        /// </summary>
        public void UpdateAnalysisObjects()
        {
            ctlAnalysisObjects.RefreshList();
        }

        /// <summary>
        /// Updates the filter controls.
        /// </summary>
        public void UpdateFilters()
        {
            ctlFilters.BuildFilterRows();
        }
    }
}
