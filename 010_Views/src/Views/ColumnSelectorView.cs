/*
 * Shows column names as checkable rows in a selectable panel, handing the base class index-based
 * callbacks in the constructor. LoadColumns rebuilds the backing list from the available and
 * selected names. Selected names that are not available are added as entries flagged missing. The
 * callbacks then read and toggle items by row index. Toggling a row raises SelectedColumnsChanged,
 * and callers read the result through GetSelectedColumnNames or check it with ValidateSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using System.Collections;

namespace Views
{
    internal sealed class ColumnSelectorView : SelectablePanelBase
    {
        private bool requireSelection;
        private int? selectedIndex;

        /// <summary>
        /// Stays null until ClearColumns runs (LoadColumns calls it first), which is why each index
        /// callback checks for null.
        /// </summary>
        private List<ColumnItem2> columns;

        public ColumnSelectorView()
        {
            // In design mode no callbacks are registered and columns stays null.
            if (WpfUtil.IsDesignMode())
                return;

            qpm(16);
            qpo(16);
            qow(GetColumnText);

            qpc(IsColumnSelected);
            qpe(SetColumnSelected);
            qpg(GetColumnImage);
        }

        public bool RequireSelection
        {
            get { return this.requireSelection; }
            set { this.requireSelection = value; }
        }

        public int? GetSelectedIndex()
        {
            return this.selectedIndex;
        }

        public void SetSelectedIndex(int? index)
        {
            this.selectedIndex = index;
        }

        public void LoadColumns(IEnumerable<string> columnNames, IEnumerable<string> selectedNames, bool sort)
        {
            ClearColumns();

            var i = 0;
            var names     = columnNames.ToList();
            // Throws if selectedNames is null, since the HashSet constructor rejects a null
            // collection. For names [A, B] and selected [B, C], this loop yields A unselected and
            // B selected, and the next loop adds C as selected and missing.
            var selected = new HashSet<string>(selectedNames);
            for (i = 0; i <= names.Count - 1; i++)
                columns.Add(new ColumnItem2(names[i], selected.Contains(names[i]), false));

            var known = new HashSet<string>(names);

            // selectedNames is enumerated a second time here. A name that is not known and appears
            // twice in it is added once per occurrence.
            foreach (var name in selectedNames)
            {
                if (!known.Contains(name))
                    columns.Add(new ColumnItem2(name, true, true));
            }

            if (sort)
                columns = columns.OrderBy(c => c.ColumnName).ToList();

            // The count passed on must match the list length, because the callbacks index straight
            // into columns.
            qpk(columns.Any(c => c.IsMissing));
            qos(columns == null ? 0 : columns.Count);
            qop(true);
        }

        private string GetColumnText(int index)
        {
            if (columns == null)
                return string.Empty;
            // Mnemonic markers and line breaks are removed before the missing-entry formatting is
            // applied.
            return ContractsUtil.FormatAsMissing(StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(columns[index].ColumnName)), columns[index].IsMissing);
        }

        private bool IsColumnSelected(int index)
        {
            if (columns == null)
                return false;
            return columns[index].IsSelected;
        }

        private void SetColumnSelected(int index, bool value)
        {
            if (columns == null)
                return;
            columns[index].IsSelected = value;
            // Each single-row toggle raises the change event, even when the value is the same.
            OnSelectionChanged(EventArgs.Empty);
        }

        private System.Windows.Media.ImageSource GetColumnImage(int index)
        {
            if (columns == null)
                return null;
            if (!this.columns[index].IsMissing)
                return null;
            // Only missing entries get an image; other rows return null.
            return AppServices.grg();
        }

        public bool HasColumns()
        {
            return !CollectionUtil.IsListNullOrEmpty(this.columns);
        }

        public List<string> GetSelectedColumnNames()
        {
            return columns == null ? new List<string>() : columns.Where(c => c.IsSelected).Select(c => c.ColumnName).ToList();
        }

        public bool ValidateSelection(string purpose)
        {
            // Enforced only when RequireSelection is set. On failure the view takes focus, then
            // shows the error and returns false.
            if (this.RequireSelection && CollectionUtil.IsListNullOrEmpty(this.GetSelectedColumnNames()))
            {
                Focus();
                MessageService.ShowError("Expected at least one column to be selected for " + purpose + ".", null);
                return false;
            }
            return true;
        }

        public void DeselectAll()
        {
            if (columns == null)
                return;

            var changed = columns.Any(e => !e.IsSelected);
            columns.ForEach(c => c.IsSelected = true);
            qop(false);
            if (changed)
                OnSelectionChanged(EventArgs.Empty);
        }

        public void SelectAll()
        {
            if (columns == null)
                return;

            var changed = columns.Any(e => e.IsSelected);
            columns.ForEach(c => c.IsSelected = false);
            qop(false);
            if (changed)
                OnSelectionChanged(EventArgs.Empty);
        }

        public void ClearColumns()
        {
            columns = new List<ColumnItem2>();
            qos(0);
            qop(false);
        }

        public event EventHandler SelectedColumnsChanged;

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectedColumnsChanged?.Invoke(this, e);
        }
    }
}
