/*
 * Edits column data types and SQL expressions in one of two modes. Grid mode shows all columns in
 * a grid, and every column counts. List mode shows a checkable list, and only checked columns
 * count. LoadColumns fills one shared observable collection from earlier AdvancedColumn
 * definitions: calculated datasets get list mode, others get grid mode. SetDataConnector derives
 * the SQL dialect, which sets default types, editability and the shown expressions, so call it
 * before LoadColumns for new items to be editable. Checking, editing, removing and resetting raise
 * the changed event, and GetColumns and GetSelectedColumnNames read the model back.
 */
using Morph.CSContracts;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ColumnEditorPanel.xaml
    /// </summary>
    internal sealed partial class ColumnEditorPanel : UserControl
    {
        #region Constructor

        public ColumnEditorPanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event handlers

        public void AddChangedHandler(EventHandler handler)
        {
            this.changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            this.changed -= handler;
        }

        #endregion

        #region Private methods, event handlers

        protected void OnChanged(EventArgs e)
        {
            if (null != this.changed)
            {
                this.changed(this, e);
            }
        }

        #region Grid

        /// <summary>
        /// Ignored in grid mode and while CheckAll or UncheckAll run, because those activate items
        /// themselves and raise a single changed event. Unchecking only raises changed, and the
        /// item keeps its type.
        /// </summary>
        private void SelectCheckBox_it_Checked(object sender, RoutedEventArgs e)
        {
            if (this.columnsAreVisibleAlways || this.isInternalUpdateInProgress)
            {
                return;
            }

            try
            {
                // Each checkbox carries its ColumnItem in Tag.
                CheckBox checkBox = (CheckBox)sender;
                if (checkBox.IsChecked.Value)
                {
                    ColumnItem operand
                        = (ColumnItem)checkBox.Tag;
                    this.ActivateOperand(operand);
                }
                this.OnChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                AppServices.LogException(ex, null);
            }
        }

        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.CheckAll();
        }

        private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UncheckAll();
        }

        private void ColumnDataTypeEditButton_Click(object sender, RoutedEventArgs e)
        {
            ColumnItem entry = (ColumnItem)((Button)sender).Tag;
            this.EditDataTypeAndSqlExpression(entry);
        }

        private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateDisplayStates();
        }

        private void Grid_Entry_EditRequest(object sender, ObjectEventArgs e)
        {
            this.EditDataTypeAndSqlExpression((ColumnItem)e.Object);
        }

        private void GridView_EditButtonClick(object sender, RoutedEventArgs e)
        {
            ColumnItem entry =
                (ColumnItem)this.columnGrid.SelectedItem;
            this.EditDataTypeAndSqlExpression(entry);
        }

        /// <summary>
        /// The selection is copied with ToList because removing items from the collection changes
        /// SelectedItems while it is being walked.
        /// </summary>
        private void GridView_RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            if (null == this.viewModel)
            {
                return;
            }

            int misselectedIndex = this.columnGrid.SelectedIndex;
            var selectedItemList = this.columnGrid.SelectedItems.Cast<ColumnItem>().ToList();
            for (int i = selectedItemList.Count - 1; i >= 0; --i)
            {
                this.viewModel.Remove(selectedItemList[i]);
            }

            // The old index is kept if it is still in range, otherwise the last row is used. For
            // example, index 4 with 3 rows left becomes 2, and with no rows left it becomes -1,
            // which clears the selection.
            this.columnGrid.SelectedIndex
                = (misselectedIndex <= this.columnGrid.Items.Count - 1)
                ? misselectedIndex
                : this.columnGrid.Items.Count - 1;

            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Edit needs exactly one selected row that is editable. Remove needs any selection at all.
        /// </summary>
        private void UpdateDisplayStates()
        {
            this.editButton.IsEnabled = ((1 == this.columnGrid.SelectedItems.Count)
                && ((ColumnItem)this.columnGrid.SelectedItem).IsEditable);
            this.removeButton.IsEnabled = (this.columnGrid.SelectedItems.Count > 0);
        }

        #endregion

        #endregion

        #region Public methods

        public DbDataConnectorBase GetDataConnector()
        {
            return this.dbDataConnector;
        }

        /// <summary>
        /// A null connector gives a null dialect. After that, items can still show a type name but
        /// can no longer be edited.
        /// </summary>
        public void SetDataConnector(DbDataConnectorBase dbDataConnector)
        {
            this.dbDataConnector = dbDataConnector;
            if (null != this.dbDataConnector)
            {
                this.sqlDialect = DataAccessorsFactory.CreateSqlDialect(this.GetDataConnector());
            }
            else
            {
                this.sqlDialect = null;
            }

            if (!CollectionUtil.IsListNullOrEmpty(this.viewModel))
            {
                foreach (ColumnItem entry in this.viewModel)
                {
                    try
                    {
                        // A custom item shows its definition text. Without a dialect an item shows
                        // its bare type name, and otherwise the dialect builds the full
                        // expression.
                        if (entry.IsCustom)
                        {
                            entry.SqlExpression = entry.Definition;
                        }
                        else if (null == this.sqlDialect)
                        {
                            entry.SqlExpression = entry.DataTypeName;
                        }
                        else
                        {
                            entry.SqlExpression = AdvancedColumn.GetSqlExpression(this.sqlDialect,
                                entry.IsCustom, entry.Definition, entry.DataTypeName,
                                entry.PropertyValues, entry.IsNotNull, entry.IsUnique);
                        }
                        entry.IsUnknown = false;
                        entry.IsEditable = (null != this.sqlDialect);
                    }
                    catch
                    {
                        // If building the expression throws, the item is marked unknown and not
                        // editable, and shows its type in the unknown format.
                        entry.SqlExpression = AdvancedColumn.FormatAsUnknownDataType(entry.DataTypeName);
                        entry.IsEditable = false;
                        entry.IsUnknown = true;
                    }
                }
            }

            // Button states only matter when the grid is showing.
            if (this.IsGridMode())
            {
                this.UpdateDisplayStates();
            }
        }

        /// <summary>
        /// In grid mode this only selects grid rows and leaves IsSelected alone. In list mode it
        /// checks each unchecked item and gives it a default type. The flag stops the checkbox
        /// handler from doing the same work again.
        /// </summary>
        private void CheckAll()
        {
            this.isInternalUpdateInProgress = true;

            if (this.columnsAreVisibleAlways)
            {
                this.columnGrid.SelectAll();
            }
            else if (null != this.viewModel)
            {
                foreach (ColumnItem entry in this.viewModel)
                {
                    if (!entry.IsSelected)
                    {
                        entry.IsSelected = true;
                        this.ActivateOperand(entry);
                    }
                }
            }

            this.isInternalUpdateInProgress = false;
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Unchecking leaves each item's type and expression as they are, so checking an item again
        /// restores its earlier settings.
        /// </summary>
        private void UncheckAll()
        {
            this.isInternalUpdateInProgress = true;

            if (this.columnsAreVisibleAlways)
            {
                this.columnGrid.UnselectAll();
            }
            else if (null != this.viewModel)
            {
                foreach (ColumnItem entry in this.viewModel)
                {
                    entry.IsSelected = false;
                }
            }

            this.isInternalUpdateInProgress = false;
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Calculated datasets get one item per field, in field order, with field index i. Each
        /// reuses an earlier definition of the same name, and SingleOrDefault throws if two earlier
        /// definitions share a name. Earlier definitions not found among the fields are appended
        /// with index -1. For example, fields [A, B] with earlier [B, C] give A (blank, 0), B
        /// (earlier, 1) and C (earlier, -1). Other datasets put every earlier definition into the
        /// grid with index -1.
        /// </summary>
        public void LoadColumns(AdvancedColumnCollection oldDataTypesAndSqlExpressions,
            MetaDataset metaDataset)
        {
            this.ClearColumns();
            this.metaDataset = metaDataset;

            if (MetaDataset.IsCalculated(metaDataset))
            {
                // Calculated

                List<string> columnNames = metaDataset.Dataset.FieldNames.ToList();
                for (int i = 0; i <= columnNames.Count - 1; ++i)
                {
                    AdvancedColumn existingDataTypeSqlExpression
                        = oldDataTypesAndSqlExpressions.SingleOrDefault(on => (on.Name == columnNames[i]));
                    if (null != existingDataTypeSqlExpression)
                    {
                        this.viewModel.Add(
                            ColumnItem.CreateForNonAdded(
                                existingDataTypeSqlExpression, this.sqlDialect, true, false, i
                                )
                            );
                    }
                    else
                    {
                        this.viewModel.Add(
                            new ColumnItem(
                                columnNames[i], false, string.Empty, string.Empty,
                                new DataTypePropertyValueCollection(), false, false, string.Empty,
                                false, false, (null != this.sqlDialect), false, i
                                )
                            );
                    }
                }

                // Add everything else that the user added in the steps before, but which currently do not exist in the dataset
                HashSet<string> columnNamesLookup = new HashSet<string>(columnNames);
                foreach (AdvancedColumn add in oldDataTypesAndSqlExpressions)
                {
                    if (!columnNamesLookup.Contains(add.Name))
                    {
                        this.viewModel.Add(
                            ColumnItem.CreateForNonAdded(
                                add, this.sqlDialect, true, true, -1
                                )
                            );
                    }
                }

                this.columnList.ItemsSource = this.viewModel;
                this.SetGridMode(false);
            }
            else
            {
                // Added
                foreach (AdvancedColumn oldDataTypesAndSqlExpression in oldDataTypesAndSqlExpressions)
                {
                    this.viewModel.Add(ColumnItem
                        .CreateForNonAdded(oldDataTypesAndSqlExpression, this.sqlDialect, true, false, -1));
                }
                this.columnGrid.ItemsSource = this.viewModel;
                this.UpdateDisplayStates();
                this.SetGridMode(true);
            }
        }

        /// <summary>
        /// Checks exactly the named columns and activates each one, unchecks all the others, then
        /// raises changed once.
        /// </summary>
        public void SelectColumnsByName(HashSet<string> columnNamesLookup)
        {
            foreach (ColumnItem entry in this.viewModel)
            {
                if (columnNamesLookup.Contains(entry.ColumnName))
                {
                    entry.IsSelected = true;
                    this.ActivateOperand(entry);
                }
                else
                {
                    entry.IsSelected = false;
                }
            }
            this.OnChanged(EventArgs.Empty);
        }

        public void ClearColumns()
        {
            this.viewModel.Clear();
        }

        /// <summary>
        /// Items flagged missing and items with no field index are skipped. Each other item's type
        /// is cleared so that ActivateOperand can assign the dialect's default again, while custom
        /// items keep their definition.
        /// </summary>
        public void ResetDataTypes()
        {
            foreach (ColumnItem entry in this.viewModel)
            {
                if (entry.IsMissing || entry.FieldIndex < 0)
                {
                    continue;
                }
                entry.DataTypeName = string.Empty;
                entry.IsUnknown = false;
                this.ActivateOperand(entry);
            }
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// An item is editable only with a dialect and a known type. Defaults are filled in only
        /// for a non-custom, editable item with no type name. For such an item that is not missing,
        /// the type is suggested from the dataset field at FieldIndex, so metaDataset must already
        /// have been set by LoadColumns.
        /// </summary>
        private void ActivateOperand(ColumnItem operand)
        {
            operand.IsEditable = (null != this.sqlDialect) && !operand.IsUnknown;
            if (string.IsNullOrEmpty(operand.DataTypeName)
                && !operand.IsCustom
                && operand.IsEditable)
            {
                operand.IsCustom = false;
                operand.Definition = string.Empty;
                operand.IsNotNull = false;
                operand.IsUnique = false;
                if (!operand.IsMissing)
                {
                    ColumnType columnType = ContractsUtil.SuggestColumnType(metaDataset.Dataset, operand.FieldIndex);
                    DataTypeDefinition defaultDataTypePropertyValue = this.sqlDialect.GetTableColumnDefaultType(columnType);
                    operand.DataTypeName = defaultDataTypePropertyValue.DataType.Name;
                    operand.PropertyValues = defaultDataTypePropertyValue.PropertyValues;
                    operand.SqlExpression = AdvancedColumn.GetSqlExpression(sqlDialect, false, string.Empty,
                        operand.DataTypeName, operand.PropertyValues, operand.IsNotNull, operand.IsUnique);
                }
            }
        }

        /// <summary>
        /// Does nothing without a dialect or for an item that is not editable. The expression is
        /// rebuilt and changed is raised only when the edit window returns true.
        /// </summary>
        private void EditDataTypeAndSqlExpression(ColumnItem entry)
        {
            if (null == this.sqlDialect)
            {
                return;
            }
            if (!entry.IsEditable)
            {
                return;
            }

            if (ColumnEditWindow.Edit(entry, this.sqlDialect))
            {
                entry.SqlExpression = AdvancedColumn.GetSqlExpression(this.sqlDialect,
                    entry.IsCustom, entry.Definition, entry.DataTypeName,
                    entry.PropertyValues, entry.IsNotNull, entry.IsUnique);

                this.OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fails when GetColumns is empty. In list mode that means nothing is checked; in grid mode
        /// it means there are no rows.
        /// </summary>
        public bool ValidateColumns()
        {
            if (CollectionUtil.IsListNullOrEmpty(this.GetColumns()))
            {
                this.Focus();
                MessageService.ShowError(Message.en.cols_none_selected, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grid mode exports every item whatever its IsSelected value. Custom items are exported by
        /// their definition text, others by type, properties and flags.
        /// </summary>
        public AdvancedColumnCollection GetColumns()
        {
            AdvancedColumnCollection columnTypesAndSqlExpressions = new AdvancedColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty(this.viewModel))
            {
                foreach (ColumnItem entry in this.viewModel)
                {
                    if (entry.IsSelected || this.IsGridMode())
                    {
                        if (entry.IsCustom)
                        {
                            columnTypesAndSqlExpressions.Add(new AdvancedColumn(entry.ColumnName, entry.Definition));
                        }
                        else
                        {
                            columnTypesAndSqlExpressions.Add(new AdvancedColumn
                                (entry.ColumnName, entry.DataTypeName, entry.PropertyValues,
                                entry.IsNotNull, entry.IsUnique));
                        }
                    }
                }
            }
            return columnTypesAndSqlExpressions;
        }

        /// <summary>
        /// Reads only IsSelected, so grid row selection is not reflected here.
        /// </summary>
        public HashSet<string> GetSelectedColumnNames()
        {
            HashSet<string> names = new HashSet<string>();
            if (!CollectionUtil.IsListNullOrEmpty(this.viewModel))
            {
                foreach (ColumnItem entry in this.viewModel)
                {
                    if (entry.IsSelected)
                    {
                        names.Add(entry.ColumnName);
                    }
                }
            }
            return names;
        }

        public bool IsGridMode()
        {
            return this.columnsAreVisibleAlways;
        }

        /// <summary>
        /// Grid mode shows plainPanel and hides calculatedBorder, and list mode does the reverse.
        /// </summary>
        public void SetGridMode(bool alwaysDisplayColumns)
        {
            this.columnsAreVisibleAlways = alwaysDisplayColumns;
            WpfUtil.SetVisibility(!this.columnsAreVisibleAlways, this.calculatedBorder);
            WpfUtil.SetVisibility(this.columnsAreVisibleAlways, this.plainPanel);
        }

        #endregion

        #region Fields

        /// <summary>
        /// True means grid mode, where every item counts and checkbox events are ignored.
        /// </summary>
        private bool columnsAreVisibleAlways;
        private MetaDataset metaDataset;

        /// <summary>
        /// Set by CheckAll and UncheckAll so that the per-checkbox Checked handler stays idle
        /// during bulk changes.
        /// </summary>
        private bool isInternalUpdateInProgress;
        /// <summary>
        /// One collection serves as the ItemsSource of both the list and the grid, and it is
        /// cleared rather than replaced on each load.
        /// </summary>
        private ObservableCollection<ColumnItem> viewModel
            = new ObservableCollection<ColumnItem>();

        private DbDataConnectorBase dbDataConnector;
        /// <summary>
        /// Derived from dbDataConnector in SetDataConnector. While it is null, no item can be
        /// edited.
        /// </summary>
        private SqlDialectBase sqlDialect;

        private EventHandler changed;

        #endregion
    }
}
