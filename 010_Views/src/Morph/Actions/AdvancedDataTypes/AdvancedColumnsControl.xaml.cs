/*
 * Edits a set of advanced column definitions, each a column name with either a dialect data type,
 * its property values and NOT NULL/UNIQUE flags, or a custom definition. Initialize builds one
 * ColumnViewModel per column into _items and picks a mode. For a calculated dataset, it shows a
 * checklist of the dataset's fields, where checking a column suggests a default type. Otherwise it
 * shows a limited list of the saved columns, each kept unless removed. The DataConnector setter
 * derives the SQL dialect that suggestions, editing and SQL expressions depend on. Edits go
 * through AdvancedColumnsDialog on clones, and changes raise DataChanged so the host can read
 * AdvancedColumns and SelectedColumnNames back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.AdvancedDataTypes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.CSContracts.WpfContracts;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions.AdvancedDataTypes
{
    /// <summary>
    /// Interaction logic for AdvancedColumnsControl.xaml
    /// </summary>
    internal partial class AdvancedColumnsControl : UserControl
    {
        /// <summary>
        /// True while SelectAll or UnselectAll change many checkboxes, so the per-checkbox handler
        /// neither suggests types nor raises DataChanged once per item; the bulk method raises it
        /// once at the end.
        /// </summary>
        private bool _suppressDataChanged;
        /// <summary>
        /// Source of the dataset fields that SetDefaultDataType suggests types from, indexed by
        /// each item's FieldIndex.
        /// </summary>
        private MetaDataset _metaDataset;
        /// <summary>
        /// False shows the checklist (bdrNormal), true the limited list (pnlLimited); change it
        /// through LimitedMode so the panels follow.
        /// </summary>
        private bool _limitedMode;

        /// <summary>
        /// Set as ItemsSource of ctlItems in normal mode or lstColumns in limited mode, so adding
        /// or removing here updates the shown list.
        /// </summary>
        private ObservableCollection<ColumnViewModel> _items = new ObservableCollection<ColumnViewModel>();

        private DbDataConnectorBase _dataConnector;

        /// <summary>
        /// Null when no connector is set; then SetDefaultDataType makes no item editable and
        /// suggests no type.
        /// </summary>
        private SqlDialectBase _dialect;

        public AdvancedColumnsControl()
        {
            InitializeComponent();
        }

        private void SelectAll()
        {
            _suppressDataChanged = true;

            // In limited mode every item is output anyway, so this only selects the list rows,
            // which the Edit and Remove buttons act on.
            if (_limitedMode)
            {
                lstColumns.SelectAll();
            }
            else // normal mode
            {
                if (_items != null)
                {
                    foreach (var node in _items)
                    {
                        // Only newly checked columns get a suggested type; already checked ones
                        // keep theirs.
                        if (!node.IsSelected)
                        {
                            node.IsSelected = true;
                            SetDefaultDataType(node);
                        }
                    }
                }
            }

            _suppressDataChanged = false;
            OnDataChanged(EventArgs.Empty);
        }

        private void UnselectAll()
        {
            _suppressDataChanged = true;

            if (_limitedMode)
            {
                lstColumns.UnselectAll();
            }
            else // normal mode
            {
                if (_items != null)
                {
                    foreach (var node in _items)
                    {
                        // The item's type is kept, and since SetDefaultDataType only fills an
                        // empty type, checking it again later restores it rather than suggesting a
                        // new one.
                        node.IsSelected = false;
                    }
                }
            }

            _suppressDataChanged = false;
            OnDataChanged(EventArgs.Empty);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The edit button's Tag holds its row's view model.
            var node = (ColumnViewModel)((FrameworkElement)sender).Tag;
            EditItem(node);
        }

        private void chkIsSelected_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // skip limited mode
            if (_limitedMode || _suppressDataChanged) return;

            try
            {
                var chk = (CheckBox)sender;
                if (chk.IsChecked == true)
                {
                    var item = (ColumnViewModel)chk.Tag;
                    // Checking a column triggers the type suggestion; unchecking only raises
                    // DataChanged.
                    SetDefaultDataType(item);
                }

                OnDataChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
        }

        private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            UnselectAll();
        }

        public void Initialize(AdvancedColumnCollection advancedColumns, MetaDataset metaDataset)
        {
            Clear();

            _metaDataset = metaDataset;
            // For a calculated dataset the current fields drive the list; otherwise only the saved
            // columns are known and the limited list is used.
            if (MetaDataset.IsCalculated(metaDataset))
            {
                // calculated dataset with dynamic columns
                var columnNames = metaDataset.Dataset.FieldNames.ToList();

                // first - add in the original order up to the current column count
                for (int fi = 0; fi <= columnNames.Count - 1; fi++)
                {
                    // Matches saved columns by exact name; SingleOrDefault throws if two saved
                    // columns share a name.
                    var advColumn = advancedColumns.SingleOrDefault(b => b.Name == columnNames[fi]);
                    if (advColumn != null)
                    {
                        // still present
                        _items.Add(ColumnViewModel.FromAdvancedColumn(advColumn, _dialect, true, false, fi)); // remember original index
                    }
                    else
                    {
                        // A field with no saved column starts blank but keeps its field index, so
                        // SetDefaultDataType can suggest a type once it is checked.
                        _items.Add(new ColumnViewModel(columnNames[fi], false, string.Empty, string.Empty, new DataTypePropertyValueCollection(), false, false, string.Empty, false, false, _dialect != null, false, fi));
                    }
                }

                // second - add any removed ones in the original order
                var currentNamesSet = new HashSet<string>(columnNames);
                // Saved columns whose field is gone are appended after the dataset fields with
                // index -1, since they have no dataset field.
                foreach (var advColumn in advancedColumns)
                {
                    if (!currentNamesSet.Contains(advColumn.Name))
                    {
                        _items.Add(ColumnViewModel.FromAdvancedColumn(advColumn, _dialect, true, true, -1));
                    }
                }

                // set the items source of the control
                ctlItems.ItemsSource = _items;
                LimitedMode = false;
            }
            else // limited mode
            {
                foreach (var advColumn in advancedColumns)
                {
                    _items.Add(ColumnViewModel.FromAdvancedColumn(advColumn, _dialect, true, false, -1));
                }

                // set the items source of the control
                lstColumns.ItemsSource = _items;
                // Brings the Edit and Remove buttons in line with the list's selection after
                // loading.
                SetLimitedModeButtonsAvailability();
                LimitedMode = true;
            }
        }

        /// <summary>
        /// Checks exactly the named columns and unchecks the rest, suggesting types for checked
        /// ones that have none, then raises DataChanged once.
        /// </summary>
        public void SelectColumns(HashSet<string> selectedColumnNames)
        {
            foreach (var n in _items)
            {
                if (selectedColumnNames.Contains(n.ColumnName))
                {
                    n.IsSelected = true;
                    SetDefaultDataType(n);
                }
                else
                {
                    n.IsSelected = false;
                }
            }

            OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Only empties the items; mode, dataset and dialect stay until the next Initialize.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// In normal mode clears and re-suggests the type of every present column, checked or not,
        /// then raises DataChanged. Custom items lose their type name but keep their definition, as
        /// SetDefaultDataType skips them.
        /// </summary>
        public void Reset()
        {
            foreach (var n in _items)
            {
                // The limited list has no dataset fields to suggest from, so its saved types stay.
                if (_limitedMode) break;
                // A missing column gets no new suggestion, so it keeps its saved type.
                if (n.IsMissing) continue;

                n.DataTypeName = string.Empty;
                // Cleared so that SetDefaultDataType, which derives IsEditable from IsUnknown,
                // treats an item the dialect failed on as editable again.
                n.IsUnknown = false;

                // try to recalculate
                SetDefaultDataType(n);
            }

            OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Recomputes IsEditable first, then fills in a suggested type only for an item that has no
        /// type, is not custom and is editable; an item already typed, or marked unknown after a
        /// dialect failure, only gets IsEditable updated.
        /// </summary>
        private void SetDefaultDataType(ColumnViewModel item)
        {
            item.IsEditable = _dialect != null && !item.IsUnknown;

            if (string.IsNullOrEmpty(item.DataTypeName) && !item.IsCustom && item.IsEditable)
            {
                // this node wasn't assigned and hasn't been edited before hence just selected - a chance to set an OOTB data type
                item.IsCustom = false;
                item.Definition = string.Empty;
                item.IsNotNull = false;
                item.IsUnique = false;

                // A missing column has no dataset field to inspect, so it stays without a type.
                if (!item.IsMissing)
                {
                    // Looks up the field by the item's index into the dataset and maps the
                    // detected type to the dialect's default table column type.
                    var detectedType = Morph.FSContracts.TypeDetector.SuggestColumnType(_metaDataset.Dataset.Fields[item.FieldIndex]);
                    var typeDef = _dialect.GetTableColumnDefaultType(detectedType);
                    item.DataTypeName = typeDef.DataType.Name;
                    item.PropertyValues = typeDef.PropertyValues;
                    item.SqlExpression = AdvancedColumn.GetSqlExpression(_dialect, false, string.Empty, item.DataTypeName, item.PropertyValues, item.IsNotNull, item.IsUnique);
                }
            }
        }

        /// <summary>
        /// Edits clones of all selected editable items in AdvancedColumnsDialog, opened on the
        /// clicked one, so cancelling leaves _items untouched.
        /// </summary>
        private void EditItem(ColumnViewModel item)
        {
            try
            {
                if (_dialect == null) return;
                // Unknown or dialect-less items can't be edited; this also covers double clicks in
                // the limited list.
                if (!item.IsEditable) return;

                var nodes = _items
                    .Where(b => b.IsEditable && b.IsSelected)
                    .Select(b => b.Clone())
                    .ToList();

                // Null when the clicked item is not among the selected ones.
                var selNode = nodes.SingleOrDefault(b => b.ColumnName == item.ColumnName);

                var result = AdvancedColumnsDialog.ShowAdvancedColumnsDialog(selNode, nodes, _dialect, Window.GetWindow(this));
                if (result)
                {
                    // merge back the unselected that may have been selected
                    foreach (var node in nodes)
                    {
                        // Copies each clone back onto the item with the same column name;
                        // duplicate names throw here and reach the catch below.
                        var originalNode = _items.SingleOrDefault(b => b.ColumnName == node.ColumnName);
                        node.CopyTo(originalNode);
                    }

                    if (_limitedMode)
                    {
                        // Only the limited list is refreshed explicitly after the copy.
                        WpfUtil.RefreshItemsControl(lstColumns);
                    }

                    OnDataChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, Localizer.Localize("Error Viewing GROUP BY Columns"));
            }
        }

        /// <summary>
        /// Builds a new collection on each read, in _items order: in limited mode every item, in
        /// normal mode only checked ones. A custom item is written as its raw definition, any other
        /// as type, property values and NOT NULL/UNIQUE flags.
        /// </summary>
        public AdvancedColumnCollection AdvancedColumns
        {
            get
            {
                var ret = new AdvancedColumnCollection();
                if (!_items.IsListNullOrEmpty())
                {
                    foreach (var item in _items)
                    {
                        if (item.IsSelected || this.LimitedMode)
                        {
                            if (item.IsCustom)
                            {
                                ret.Add(new AdvancedColumn(item.ColumnName, item.Definition));
                            }
                            else
                            {
                                ret.Add(new AdvancedColumn(item.ColumnName, item.DataTypeName, item.PropertyValues, item.IsNotNull, item.IsUnique));
                            }
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns a new set of the names whose IsSelected is true, in either mode.
        /// </summary>
        public HashSet<string> SelectedColumnNames
        {
            get
            {
                var ret = new HashSet<string>();
                if (!_items.IsListNullOrEmpty())
                {
                    foreach (var item in _items)
                    {
                        if (item.IsSelected)
                        {
                            ret.Add(item.ColumnName);
                        }
                    }
                }
                return ret;
            }
        }

        public bool LimitedMode
        {
            get => _limitedMode;
            set
            {
                _limitedMode = value;

                WpfUtil.SetVisibility(!_limitedMode, bdrNormal);
                WpfUtil.SetVisibility(_limitedMode, pnlLimited);
            }
        }

        private void lstColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLimitedModeButtonsAvailability();
        }

        private void lstColumns_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            var item = (ColumnViewModel)e.Object;
            EditItem(item);
        }

        private void btnEditLimited_Click(object sender, RoutedEventArgs e)
        {
            var item = (ColumnViewModel)lstColumns.SelectedItem;
            EditItem(item);
        }

        /// <summary>
        /// Removes the selected rows, then keeps the selection at the same index, moved back to the
        /// last row if it runs off the end: with five rows and index 4 removed, four remain and
        /// index 3 is selected; an emptied list gets -1, no selection.
        /// </summary>
        private void btnRemoveLimited_Click(object sender, RoutedEventArgs e)
        {
            if (_items is null) return;

            var idx = lstColumns.SelectedIndex;
            // Copied to a list first, because removing items changes SelectedItems.
            var nodes = lstColumns.SelectedItems.Cast<ColumnViewModel>().ToList();
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                _items.Remove(nodes[i]);
            }
            lstColumns.SelectedIndex = idx <= lstColumns.Items.Count - 1 ? idx : lstColumns.Items.Count - 1;

            OnDataChanged(EventArgs.Empty);
        }

        private void SetLimitedModeButtonsAvailability()
        {
            // Edit needs exactly one selected row that is editable; Remove works on any non-empty
            // selection.
            btnEditLimited.IsEnabled = lstColumns.SelectedItems.Count == 1 && ((ColumnViewModel)lstColumns.SelectedItem).IsEditable;
            btnRemoveLimited.IsEnabled = lstColumns.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Derives the dialect and rebuilds every existing item's SQL expression and editability,
        /// so items created before a connector was set are brought up to date here.
        /// </summary>
        public DbDataConnectorBase DataConnector
        {
            get => _dataConnector;
            set
            {
                _dataConnector = value;
                _dialect = _dataConnector is null ? null : DataAccessorsFactory.CreateSqlDialect(_dataConnector);

                if (!_items.IsListNullOrEmpty())
                {
                    foreach (var item in _items)
                    {
                        try
                        {
                            if (item.IsCustom)
                            {
                                // A custom item's expression is its raw definition, with or
                                // without a dialect.
                                item.SqlExpression = item.Definition;
                            }
                            else
                            {
                                if (_dialect is null)
                                {
                                    // Without a dialect only the bare type name can be shown.
                                    item.SqlExpression = item.DataTypeName;
                                }
                                else
                                {
                                    item.SqlExpression = AdvancedColumn.GetSqlExpression(_dialect, item.IsCustom, item.Definition, item.DataTypeName, item.PropertyValues, item.IsNotNull, item.IsUnique);
                                }
                            }
                            item.IsUnknown = false;
                            item.IsEditable = _dialect is not null;
                        }
                        catch
                        {
                            item.SqlExpression = AdvancedColumn.FormatAsUnknownDataType(item.DataTypeName);
                            item.IsEditable = false;
                            item.IsUnknown = true;
                        }
                    }
                }

                // Editability may have changed, so the limited buttons are re-evaluated.
                if (this.LimitedMode)
                {
                    SetLimitedModeButtonsAvailability();
                }
            }
        }

        public event EventHandler DataChanged;

        /// <summary>
        /// Raised by checkbox changes, bulk selection, SelectColumns, Reset, confirmed edits and
        /// removal; Initialize and the DataConnector setter don't raise it.
        /// </summary>
        protected virtual void OnDataChanged(EventArgs e)
        {
            this.DataChanged?.Invoke(this, e);
        }
    }
}
