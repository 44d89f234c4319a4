/*
 * A WPF control for choosing which columns to export and the column type of each. For a calculated
 * dataset it shows one row per dataset field, with a checkbox and a type selector, and then a row
 * for each export column the dataset lacks. For any other dataset it shows a simple list of the
 * export columns, from which the user can remove entries. All of this state lives in the shared
 * collection of ColumnItem objects. SyncRowControls copies those items into the realized row
 * controls, and isUpdating silences the row handlers while it does so. User changes raise
 * ColumnsChanged for subscribers.
 */
namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Morph.CSContracts;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    internal sealed partial class ExportColumnsSelector : UserControl
    {
        /// <summary>
        /// Set while code writes checkbox and selector values, so the row handlers ignore the
        /// events those writes raise and only user edits count.
        /// </summary>
        private bool isUpdating;
        private MetaDataset metaDataset;
        /// <summary>
        /// Backs whichever list is visible; ResetColumns and LoadColumns replace the instance, so
        /// every ItemsSource must be reassigned afterwards.
        /// </summary>
        private ObservableCollection<ColumnItem> columns;
        /// <summary>
        /// When true, the checkbox handler does nothing, and select-all or clear act on the simple
        /// list's selection instead of on IsSelected.
        /// </summary>
        private bool simpleMode;

        /// <summary>
        /// Kept private; outside code subscribes through AddColumnsChangedHandler and
        /// RemoveColumnsChangedHandler.
        /// </summary>
        private event EventHandler ColumnsChanged;

        public ExportColumnsSelector()
        {
            InitializeComponent();
            // Row containers are created lazily by the virtualizing panel, so their controls can
            // only be synced once generation finishes.
            ColumnsControl.ItemContainerGenerator.StatusChanged += ColumnsControl_StatusChanged;
        }

        public void LoadColumns(ExportColumnCollection exportColumns, MetaDataset dataset)
        {
            ResetColumns();
            metaDataset = dataset;
            // Example: fields A, B, C with export columns B (Number) and X (Text) give A unchecked
            // at 0, B checked as Number at 1, C unchecked at 2, then X checked, missing, as Text
            // at -1.
            if (MetaDataset.IsCalculated(dataset))
            {
                List<string> fieldNames = dataset.Dataset.FieldNames.ToList();
                for (int index = 0; index <= fieldNames.Count - 1; index++)
                {
                    bool isExported = exportColumns.Contains(fieldNames[index]);
                    ColumnType? type = null;
                    if (isExported)
                    {
                        type = exportColumns[fieldNames[index]].Type;
                    }
                    // The last argument is the field's position in the dataset; only dataset
                    // fields get a position of 0 or more.
                    columns.Add(new ColumnItem(fieldNames[index], isExported, false, type, index));
                }
                HashSet<string> fieldNameSet = new HashSet<string>(fieldNames);
                foreach (ExportColumn column in exportColumns)
                {
                    if (!fieldNameSet.Contains(column.Name))
                    {
                        // Export columns absent from the dataset stay selected, are flagged
                        // missing and go after all dataset fields.
                        columns.Add(new ColumnItem(column.Name, true, true, column.Type, -1));
                    }
                }
                ColumnsControl.ItemsSource = columns;
                // Covers containers that already exist; rows generated later are synced by
                // ColumnsControl_StatusChanged.
                SyncRowControls();
                SetSimpleMode(false);
                return;
            }
            // A non-calculated dataset gives no field list, so each export column is listed as
            // selected, not missing, with no dataset position.
            foreach (ExportColumn column in exportColumns)
            {
                columns.Add(new ColumnItem(column.Name, true, false, column.Type, -1));
            }
            SimpleColumnsList.ItemsSource = columns;
            UpdateRemoveButtonState();
            SetSimpleMode(true);
        }

        public void ResetColumns()
        {
            columns = new ObservableCollection<ColumnItem>();
            ColumnsControl.ItemsSource = columns;
            SyncRowControls();
        }

        /// <summary>
        /// Only realized rows are found in the panel's children; rows scrolled out of view get
        /// their values when their containers are generated.
        /// </summary>
        public void SyncRowControls()
        {
            if (ColumnsControl.ItemsSource == null)
            {
                return;
            }
            // Returns without effect if the panel is not yet in the visual tree, e.g. before the
            // control is shown.
            VirtualizingStackPanel panel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(ColumnsControl);
            if (panel == null)
            {
                return;
            }
            isUpdating = true;
            foreach (object child in panel.Children)
            {
                CheckBox checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);
                if (checkBox != null)
                {
                    ColumnItem item = checkBox.Tag as ColumnItem;
                    if (item != null)
                    {
                        checkBox.IsChecked = item.IsSelected;
                        ColumnTypeSelector selector = WpfUtil.FindFirstVisualChild<ColumnTypeSelector>((ContentPresenter)child);
                        if (selector != null)
                        {
                            // A column with no type or with Mixed is shown as Text, because the
                            // selector index is the enum value cast to int.
                            ColumnType type = item.Type.HasValue && item.Type.Value != ColumnType.Mixed
                                ? item.Type.Value
                                : ColumnType.Text;
                            selector.SetSelectedIndex((int)type);
                        }
                    }
                }
            }
            isUpdating = false;
        }

        /// <summary>
        /// On an empty selection it focuses this control, shows an error and returns false, so
        /// callers can stop before exporting.
        /// </summary>
        public bool ValidateHasSelection()
        {
            if (CollectionUtil.IsListNullOrEmpty(GetSelectedExportColumns()))
            {
                this.Focus();
                MessageService.ShowError(ResourceStrings.Lookup(1419672053), null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A type is only suggested for a column that exists in the dataset and has none yet, so
        /// user-chosen and saved types are kept.
        /// </summary>
        private void SuggestTypeIfMissing(ColumnItem item)
        {
            if (!item.IsMissing && !item.Type.HasValue)
            {
                item.Type = ContractsUtil.SuggestColumnType(metaDataset.Dataset, item.GetSourceColumn());
            }
        }

        private void ColumnCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (simpleMode || isUpdating)
            {
                return;
            }
            ColumnItem item = (ColumnItem)((CheckBox)sender).Tag;
            SuggestTypeIfMissing(item);
            OnColumnsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The reverse of the cast in SyncRowControls: the selector's index is read back as a
        /// ColumnType on the item in its Tag.
        /// </summary>
        private void TypeSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isUpdating)
            {
                ColumnTypeSelector selector = (ColumnTypeSelector)sender;
                ((ColumnItem)selector.Tag).Type = (ColumnType)selector.GetSelectedIndex();
                OnColumnsChanged(EventArgs.Empty);
            }
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            SelectAllColumns();
        }

        private void ClearSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            ClearColumnSelection();
        }

        private void SuggestTypesButton_Click(object sender, RoutedEventArgs e)
        {
            SuggestAllTypes();
        }

        private void SimpleColumnsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButtonState();
        }

        /// <summary>
        /// Example: with five entries, index 3 selected and entries 3 and 4 removed, three entries
        /// remain, so selection moves to the last one, index 2.
        /// </summary>
        private void RemoveColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            if (columns == null)
            {
                return;
            }
            int selectedIndex = SimpleColumnsList.SelectedIndex;
            List<ColumnItem> selectedItems = SimpleColumnsList.SelectedItems.Cast<ColumnItem>().ToList();
            for (int index = selectedItems.Count - 1; index >= 0; index--)
            {
                columns.Remove(selectedItems[index]);
            }
            SimpleColumnsList.SelectedIndex = selectedIndex <= SimpleColumnsList.Items.Count - 1
                ? selectedIndex
                : SimpleColumnsList.Items.Count - 1;
            OnColumnsChanged(EventArgs.Empty);
        }

        private void UpdateRemoveButtonState()
        {
            RemoveColumnsButton.IsEnabled = SimpleColumnsList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// In simple mode this only selects list entries for removal; export columns are unchanged.
        /// isUpdating keeps the checkbox events from the sync from each raising ColumnsChanged, so
        /// one event fires at the end.
        /// </summary>
        private void SelectAllColumns()
        {
            isUpdating = true;
            if (simpleMode)
            {
                SimpleColumnsList.SelectAll();
            }
            else if (columns != null)
            {
                foreach (ColumnItem item in columns)
                {
                    // Only newly selected items get a suggested type, so types already set stay as
                    // they were.
                    if (!item.IsSelected)
                    {
                        item.IsSelected = true;
                        SuggestTypeIfMissing(item);
                    }
                }
                SyncRowControls();
            }
            isUpdating = false;
            OnColumnsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Like SelectAllColumns, but it keeps no types and suggests none; a later reselection
        /// keeps the old type.
        /// </summary>
        private void ClearColumnSelection()
        {
            isUpdating = true;
            if (simpleMode)
            {
                SimpleColumnsList.UnselectAll();
            }
            else if (columns != null)
            {
                foreach (ColumnItem item in columns)
                {
                    item.IsSelected = false;
                }
                SyncRowControls();
            }
            isUpdating = false;
            OnColumnsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Unlike SuggestTypeIfMissing, this overwrites the type of every selected column present
        /// in the dataset; missing columns keep theirs.
        /// </summary>
        public void SuggestAllTypes()
        {
            if (columns != null)
            {
                for (int index = 0; index <= columns.Count - 1; index++)
                {
                    if (columns[index].IsSelected && !columns[index].IsMissing)
                    {
                        columns[index].Type = ContractsUtil.SuggestColumnType(metaDataset.Dataset, columns[index].GetSourceColumn());
                    }
                }
                SyncRowControls();
                OnColumnsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Columns come out in list order, so dataset fields precede missing columns; an empty or
        /// null collection yields an empty result.
        /// </summary>
        public ExportColumnCollection GetSelectedExportColumns()
        {
            ExportColumnCollection result = new ExportColumnCollection();
            if (!CollectionUtil.IsListNullOrEmpty(columns))
            {
                foreach (ColumnItem item in columns)
                {
                    if (item.IsSelected)
                    {
                        result.Add(new ExportColumn(item.ColumnName, item.Type.Value));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Names only, e.g. for saving a selection to restore later through SetSelectedColumns.
        /// </summary>
        public HashSet<string> GetSelectedColumnNames()
        {
            HashSet<string> result = new HashSet<string>();
            if (!CollectionUtil.IsListNullOrEmpty(columns))
            {
                foreach (ColumnItem item in columns)
                {
                    if (item.IsSelected)
                    {
                        result.Add(item.ColumnName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Names absent from the set are unselected. Names in the set that match no item are
        /// ignored, and newly selected items get a suggested type.
        /// </summary>
        public void SetSelectedColumns(HashSet<string> columnNames)
        {
            foreach (ColumnItem item in columns)
            {
                if (columnNames.Contains(item.ColumnName))
                {
                    item.IsSelected = true;
                    SuggestTypeIfMissing(item);
                }
                else
                {
                    item.IsSelected = false;
                }
            }
            OnColumnsChanged(EventArgs.Empty);
        }

        public bool IsSimpleMode()
        {
            return simpleMode;
        }

        /// <summary>
        /// The grid and suggest button show only in full mode, and the simple panel only in simple
        /// mode.
        /// </summary>
        public void SetSimpleMode(bool value)
        {
            simpleMode = value;
            WpfUtil.SetVisibility(!simpleMode, new UIElement[] { ContentBorder, SuggestTypesButton });
            WpfUtil.SetVisibility(simpleMode, new UIElement[] { SimpleModePanel });
        }

        public void AddColumnsChangedHandler(EventHandler handler)
        {
            ColumnsChanged += handler;
        }

        public void RemoveColumnsChangedHandler(EventHandler handler)
        {
            ColumnsChanged -= handler;
        }

        protected void OnColumnsChanged(EventArgs e)
        {
            ColumnsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Fires as the generator's status changes, e.g. after a new ItemsSource or scrolling; only
        /// the generated state leaves rows to sync.
        /// </summary>
        private void ColumnsControl_StatusChanged(object sender, EventArgs e)
        {
            if (ColumnsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                SyncRowControls();
            }
        }
    }
}
