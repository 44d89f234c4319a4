/*
 * Shows a modal dialog for choosing one table from a list. ShowTableDialog sets the tables, the
 * preselected table and the column filter before showing; onWindowLoaded passes them to
 * tableSelector. OK and double-click accept only while a table is selected, while Clear accepts
 * with no table. The caller's ref is updated only when the dialog is accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class TableSelectionDialog2 : DialogWindowBase
    {
        /// <summary>
        /// These fields are read only when the window loads, so they must be set before ShowDialog.
        /// </summary>
        private List<Table> _tables;
        private Table _selectedTable;
        private string _columnFilter = string.Empty;
		
        public TableSelectionDialog2()
        {
            InitializeComponent();
        }

        public List<Table> GetTables()
        {
            return _tables;
        }
        public void SetTables(List<Table> value)
        {
            _tables = value;
        }

        public Table GetSelectedTable()
        {
            return _selectedTable;
        }
        public void SetSelectedTable(Table value)
        {
            _selectedTable = value;
        }

        public string GetColumnFilter()
        {
            return _columnFilter;
        }
        public void SetColumnFilter(string value)
        {
            _columnFilter = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Makes the dialog resizable with a grip and switches off sizing to content.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        private void onWindowLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            tableSelector.LoadTables(GetTables(), GetSelectedTable(), GetColumnFilter());

            // The initial OK state follows whatever selection LoadTables restored.
            setOkButtonEnabled();
        }

        private void onTableSelectionChanged(object sender, EventArgs e)
        {
            setOkButtonEnabled();
        }

        private void onTableDoubleClicked(object sender, ObjectEventArgs<int> e)
        {
            // A double-click acts like OK, including the check that a table is selected.
            onOkButtonClicked();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            onOkButtonClicked();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedTable(null);
            // Clear accepts the dialog with a null table, so ShowTableDialog sets the caller's
            // table to null.
            DialogResult = true;
        }

        private void setOkButtonEnabled()
        {
            OkButton.IsEnabled = tableSelector.GetSelectedTable() != null;
        }

        private void onOkButtonClicked()
        {
            // With no selection this does nothing and the dialog stays open.
            if (tableSelector.GetSelectedTable() != null)
            {
                SetSelectedTable(tableSelector.GetSelectedTable());
                DialogResult = true;
            }
        }

        public static bool ShowTableDialog(List<Table> tables, ref Table selectedTable, string columnFilter, Window owner)
        {
            var newWindow = new TableSelectionDialog2();
            newWindow.SetTables(tables);
            newWindow.SetSelectedTable(selectedTable);
            newWindow.SetColumnFilter(columnFilter);

            // A null owner falls back to the main window.
            newWindow.Owner = owner ?? AppServices.GetMainWindow();
            var window = newWindow;

            var show = window.ShowDialog().Value;
            if (show)
            {
                // On cancel the caller's selectedTable keeps the value it passed in.
                selectedTable = window.GetSelectedTable();
            }

            return show;
        }
    }
}
