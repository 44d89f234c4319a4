using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors {
    /// <summary>
    /// The Dialog for Selecting a Table.
    /// </summary>
    internal sealed partial class TableSelectDialog : DialogWindowBase {
        private List<Table> availableTables;
        private Table selectedTable;
        private IList<Group> groups;
        private string filterText = string.Empty;

        public TableSelectDialog() {
            this.InitializeComponent();
        }

        public List<Table> GetAvailableTables() {
            return this.availableTables;
        }

        public void SetAvailableTables(List<Table> value) {
            this.availableTables = value;
        }

        /// <summary>
        /// The table instance.
        /// </summary>
        public Table GetSelectedTable() {
            return this.selectedTable;
        }

        /// <summary>
        /// The table instance.
        /// </summary>
        public void SetSelectedTable(Table value) {
            this.selectedTable = value;
        }

        /// <summary>
        /// Groups used for filtering.
        /// </summary>
        public IList<Group> GetGroups() {
            return this.groups;
        }

        /// <summary>
        /// Groups used for filtering.
        /// </summary>
        public void SetGroups(IList<Group> value) {
            this.groups = value;
        }

        /// <summary>
        /// The filter text passed on to the table list.
        /// </summary>
        public string GetFilterText() {
            return this.filterText;
        }

        /// <summary>
        /// The filter text passed on to the table list.
        /// </summary>
        public void SetFilterText(string value) {
            this.filterText = value;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing is set after base initialization so the dialog can be resized freely
            // with the grip.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e) {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
            // Tables load on Loaded, so the setters must be called before the dialog is shown.
            this.GroupSelector.LoadTables(this.GetAvailableTables(), this.GetGroups(), this.GetSelectedTable(), this.GetFilterText());
            UpdateOkButton();
        }

        private void OnSelectionChanged(object sender, EventArgs e) {
            UpdateOkButton();
        }

        private void OnTableActivated(object sender, ObjectEventArgs<int> e) {
            this.SelectTable();
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            this.SelectTable();
        }

        /// <summary>
        /// Updates OK button enabled state based on if a table is selected.
        /// </summary>
        private void UpdateOkButton() {
            // OK is enabled only while the filter panel has a table selected.
            this.OkButton.IsEnabled = this.GroupSelector.GetSelectedTable() != null;
        }

        /// <summary>
        /// OK button logic to select table.
        /// </summary>
        private void SelectTable() {
            // Double-clicking a table without a selection does nothing, so DialogResult is set
            // only when there is a real selection.
            if (this.GroupSelector.GetSelectedTable() != null) {
                this.SetSelectedTable(this.GroupSelector.GetSelectedTable());
                // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Shows the window.
        /// </summary>
        public static bool Show(List<Table> tables, ref Table selectedTable, IList<Group> groups, string tableAlreadyHasAccessString, Window owner) {
            TableSelectDialog dialog = new TableSelectDialog();
            dialog.SetAvailableTables(tables);
            dialog.SetSelectedTable(selectedTable);
            dialog.SetGroups(groups);
            dialog.SetFilterText(tableAlreadyHasAccessString);
            // With no owner given, the dialog belongs to the main window.
            dialog.Owner = owner ?? AppContext.GetMainWindow();

            // ShowDialog gives false on cancel or close, so the ref argument keeps its old value
            // unless OK was chosen.
            bool OkButtonClicked = (bool)dialog.ShowDialog();
            if (OkButtonClicked) {
                selectedTable = dialog.GetSelectedTable();
            }

            return OkButtonClicked;
        }
    }
}
