/*
 * Lets the user pick one table from a list in a modal dialog. ShowTablePicker supplies the tables,
 * the preselected table and a title, and on load these are handed to Selector. OK is enabled only
 * while Selector has a selection, and either OK or activating an item accepts it. The caller's ref
 * table is overwritten only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for TableSelectionDialog.xaml
    /// </summary>
    internal sealed partial class TableSelectionDialog : DialogWindow
    {
        private List<Table> tables;
        private Table table;
        /// <summary>
        /// Passed to Selector.LoadTables; it is not the window caption.
        /// </summary>
        private string title = string.Empty;

        public TableSelectionDialog()
        {
            InitializeComponent();
        }

        // Properties
        public List<Table> GetTables()
        {
            return tables;
        }

        public void SetTables(List<Table> value)
        {
            tables = value;
        }

        public Table GetSelectedTable()
        {
            return table;
        }

        public void SetSelectedTable(Table value)
        {
            table = value;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            // FindResource throws if no DialogBackgroundColor resource can be found.
            Background = (Brush)FindResource("DialogBackgroundColor");
        }

        // Event Handlers
        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);
            Selector.LoadTables(GetTables(), GetSelectedTable(), GetTitle());
            // Sets the OK button state for the preselected table before any selection change
            // arrives.
            OnBrowserItemSelected();
        }

        private void OnSelectorSelectionChanged(object sender, EventArgs e)
        {
            OnBrowserItemSelected();
        }

        private void OnSelectorItemActivated(object sender, ItemEventArgs<int> e)
        {
            DoApply();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DoApply();
        }

        private void OnBrowserItemSelected()
        {
            OkButton.IsEnabled = Selector.GetSelectedTable() != null;
        }

        private void DoApply()
        {
            // With nothing selected, this does nothing and the dialog stays open; the same holds
            // for item activation.
            if (Selector.GetSelectedTable() != null)
            {
                SetSelectedTable(Selector.GetSelectedTable());
                DialogResult = true;
            }
        }

        // Static
        public static bool ShowTablePicker(List<Table> tables, ref Table table, string title, Window caller)
        {
            TableSelectionDialog addView = new TableSelectionDialog();
            addView.SetTables(tables);
            addView.SetSelectedTable(table);
            addView.SetTitle(title);
            // With no caller, the main window becomes the owner.
            addView.Owner = caller ?? AppContext.GetMainWindow();
            // This is true only after DoApply set DialogResult; Cancel or closing the window gives
            // false.
            bool result = addView.ShowDialog().Value;
            if (result)
            {
                table = addView.GetSelectedTable();
            }
            return result;
        }
    }
}
