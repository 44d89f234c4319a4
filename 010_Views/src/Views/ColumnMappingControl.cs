/*
 * Lets a user map dataset field names to columns of a target database table, in one of two modes.
 * For a calculated dataset, LoadMappings builds one row per field, each with a checkbox and a
 * DbColumnComboBox, plus rows for saved pairs whose field no longer exists; for any other dataset
 * the saved pairs go into a plain list where they can only be removed. Derived classes supply the
 * database side: SetConnectorAsync and SetTableAsync reset the connection and can call
 * LoadColumnsAsync, which uses CanLoadColumns and GetColumnsAsync to fetch columns and then
 * refills the combo boxes. User edits write back into the ColumnMappingItem objects and raise the
 * mapping-changed handlers, and GetColumnMappings and Validate read those items back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
namespace Views
{
    /// <summary>
    /// Interaction logic for ColumnMappingControl.xaml
    /// </summary>
    internal abstract partial class ColumnMappingControl : UserControl, IDisposable
    {
        /// <summary>
        /// Rows of the editor. Depending on the mode LoadMappings picks, the same collection backs
        /// either mappingItemsControl or unmappedList.
        /// </summary>
        private ObservableCollection<ColumnMappingItem> mappingItems;
        private DbTable table;
        private DataConnectorBase connector;
        private List<DbColumn> columns;
        private bool isUnboundMode;
        /// <summary>
        /// True while RefreshMappingItems pushes item values into the realized controls. The
        /// checkbox and combo handlers check it so the change events this causes are not written
        /// back and raise no mapping change.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// False from the start of LoadColumnsAsync until its end. While false, each combo box only
        /// shows its row's saved column name as a one-entry list.
        /// </summary>
        private bool areColumnsLoaded;
        /// <summary>
        /// Pairs that AutoMapColumns must not produce. Only SetNameMappings sets it.
        /// </summary>
        private NamePairCollection nameMappings;
        /// <summary>
        /// Exposed through AddMappingChangedHandler and RemoveMappingChangedHandler rather than
        /// through an event.
        /// </summary>
        private EventHandler mappingChanged;

        private EventHandler columnsLoaded;
        public event EventHandler ColumnsLoaded
        {
            add { columnsLoaded = (EventHandler)Delegate.Combine(columnsLoaded, value); }
            remove { columnsLoaded = (EventHandler)Delegate.Remove(columnsLoaded, value); }
        }
        
        private ErrorEventHandler errorOccurred;
        public event ErrorEventHandler ErrorOccurred
        {
            add { errorOccurred = (ErrorEventHandler)Delegate.Combine(errorOccurred, value); }
            remove { errorOccurred = (ErrorEventHandler)Delegate.Remove(errorOccurred, value); }
        }
        
        private StringEventHandler messageRaised;
        public event StringEventHandler MessageRaised
        {
            add { messageRaised = (StringEventHandler)Delegate.Combine(messageRaised, value); }
            remove { messageRaised = (StringEventHandler)Delegate.Remove(messageRaised, value); }
        }
        
        public ColumnMappingControl()
        {
            InitializeComponent();
            // The rows are virtualized, so their containers are created after ItemsSource changes
            // and while scrolling. Refreshing once generation finishes lets newly created rows
            // pick up their item state.
            mappingItemsControl.ItemContainerGenerator.StatusChanged += new EventHandler(OnItemContainerStatusChanged);
        }

        public void LoadMappings(NamePairCollection mappings, MetaDataset dataset)
        {
            mappingItems = new ObservableCollection<ColumnMappingItem>();
            // Calculated datasets get the full editable grid. Any other dataset gets the removable
            // list of saved pairs.
            if (MetaDataset.IsCalculated(dataset))
            {
                List<string> fieldNames = dataset.Dataset.FieldNames.ToList();
                for (int index = 0; index <= fieldNames.Count - 1; index++)
                {
                    // SingleOrDefault throws if two saved pairs share the same Name1. A field with
                    // no saved pair becomes an unselected row with an empty column name.
                    NamePair mapping = mappings.SingleOrDefault(pair => pair.Name1 == fieldNames[index]);
                    if (mapping != null)
                    {
                        mappingItems.Add(new ColumnMappingItem(mapping.Name1, mapping.Name2, true, false, index));
                    }
                    else
                    {
                        mappingItems.Add(new ColumnMappingItem(fieldNames[index], string.Empty, false, false, index));
                    }
                }

                // A saved pair whose field is not in the dataset is still kept as a row: it is
                // marked by the fourth argument, given index -1, and AutoMapColumns later clears
                // it.
                HashSet<string> fieldNameSet = new HashSet<string>(fieldNames);
                foreach (NamePair pair in mappings)
                {
                    if (!fieldNameSet.Contains(pair.Name1))
                    {
                        mappingItems.Add(new ColumnMappingItem(pair.Name1, pair.Name2, true, true, -1));
                    }
                }

                mappingItemsControl.ItemsSource = mappingItems;
                RefreshMappingItems();
                SetUnboundMode(false);
            }
            else
            {
                foreach (NamePair pair in mappings)
                {
                    // Every saved pair becomes a selected row, so GetColumnMappings returns all of
                    // them until the user removes some.
                    mappingItems.Add(new ColumnMappingItem(pair.Name1, pair.Name2, true, false, -1));
                }

                unmappedList.ItemsSource = mappingItems;
                UpdateRemoveButtonState();
                SetUnboundMode(true);
            }

            WpfUtil.SetVisibility(isUnboundMode, headerControl);
            WpfUtil.SetVisibility(!isUnboundMode, unmappedHeaderControl);
        }

        public async void SetConnectorAsync(DataConnectorBase dataConnector, bool forceLoad)
        {
            // Reference comparison: passing the same connector again neither resets nor reloads.
            if (connector == dataConnector)
            {
                return;
            }

            // The connector is stored before ResetConnection and OnConnectorChanged run, so both
            // already see the new one.
            connector = dataConnector;
            ResetConnection();
            OnConnectorChanged(dataConnector);
            if (forceLoad)
            {
                await LoadColumnsAsync();
            }
        }

        protected virtual void OnConnectorChanged(DataConnectorBase dataConnector)
        {
        }

        public async void SetTableAsync(DbTable dbTable, bool forceLoad)
        {
            // DbTableComparer decides equality, so an equal but distinct table object is ignored.
            // The connection is reset before the new table is stored.
            if (new DbTableComparer().Equals(dbTable, table))
            {
                return;
            }

            ResetConnection();
            table = dbTable;
            if (forceLoad)
            {
                await LoadColumnsAsync();
            }
        }

        public virtual void Dispose()
        {
            ResetConnection();
        }

        public virtual void ResetConnection()
        {
        }

        /// <summary>
        /// Updates only the rows whose containers currently exist in the VirtualizingStackPanel.
        /// Rows created later are handled when OnItemContainerStatusChanged calls back in.
        /// </summary>
        private void RefreshMappingItems()
        {
            if (mappingItemsControl.ItemsSource == null)
            {
                return;
            }

            if (columns == null)
            {
                return;
            }

            // In unbound mode the rows live in unmappedList, so there is no grid to refresh.
            if (isUnboundMode)
            {
                return;
            }

            VirtualizingStackPanel panel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(mappingItemsControl);
            if (panel == null)
            {
                return;
            }

            isRefreshing = true;
            foreach (object child in panel.Children)
            {
                CheckBox checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);
                if (checkBox == null)
                {
                    continue;
                }

                ColumnMappingItem item = checkBox.Tag as ColumnMappingItem;
                if (item == null)
                {
                    continue;
                }

                checkBox.IsChecked = item.IsSelected;
                DbColumnComboBox comboBox = WpfUtil.FindFirstVisualChild<DbColumnComboBox>((ContentPresenter)child);
                if (comboBox == null)
                {
                    continue;
                }

                // Before columns arrive, a row with a saved name gets a one-entry list holding
                // that name so its selection stays visible. A row without one keeps its combo
                // untouched.
                if (!areColumnsLoaded)
                {
                    if (!string.IsNullOrEmpty(item.DbColumnName))
                    {
                        comboBox.Initialize(new List<DbColumn> { new DbColumn(item.DbColumnName) }, item.DbColumnName);
                    }

                    continue;
                }

                // Each combo gets its own copy of the column list. An unselected row is
                // initialized with no selection.
                comboBox.Initialize(columns.ToList(), item.IsSelected ? item.DbColumnName : null);
            }

            isRefreshing = false;
        }

        /// <summary>
        /// The base control never loads columns. With this default, LoadColumnsAsync ends with an
        /// empty column list.
        /// </summary>
        protected virtual bool CanLoadColumns()
        {
            return false;
        }

        protected virtual Task<List<DbColumn>> GetColumnsAsync(DbTable dbTable)
        {
            return null;
        }

        public async Task<bool> LoadColumnsAsync()
        {
            // Clearing first and refreshing while areColumnsLoaded is false shows only saved names
            // during the fetch.
            columns = new List<DbColumn>();
            areColumnsLoaded = false;
            RefreshMappingItems();
            if (table == null || string.IsNullOrEmpty(table.Name))
            {
                // Returns early with areColumnsLoaded still false, so the combos keep showing only
                // saved names.
                OnMessageRaised("Cannot load Targeted Columns since targeted table has not been specified");
                return false;
            }

            if (CanLoadColumns())
            {
                try
                {
                    List<DbColumn> loadedColumns = await GetColumnsAsync(table);
                    columns = loadedColumns;
                    OnColumnsLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    OnErrorOccurred(ex);
                }
            }

            areColumnsLoaded = true;
            RefreshMappingItems();
            return true;
        }

        private void UnmappedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButtonState();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (mappingItems == null)
            {
                return;
            }

            // Items are removed in reverse, then the old selected index is clamped to the new last
            // row. Example: five rows, index 4 selected, two removed, so three rows remain and
            // index 2 is selected. If the list empties, the index becomes -1.
            int selectedIndex = unmappedList.SelectedIndex;
            List<ColumnMappingItem> selectedItems = unmappedList.SelectedItems.Cast<ColumnMappingItem>().ToList();
            for (int i = selectedItems.Count - 1; i >= 0; i--)
            {
                mappingItems.Remove(selectedItems[i]);
            }

            unmappedList.SelectedIndex = selectedIndex <= unmappedList.Items.Count - 1 ? selectedIndex : unmappedList.Items.Count - 1;
            OnMappingChanged(EventArgs.Empty);
        }

        private void UpdateRemoveButtonState()
        {
            removeButton.IsEnabled = unmappedList.SelectedItems.Count > 0;
        }

        private void MappingCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (isRefreshing)
            {
                return;
            }

            try
            {
                CheckBox checkBox = (CheckBox)sender;
                ColumnMappingItem item = (ColumnMappingItem)checkBox.Tag;
                // When a row is checked and its combo has items but no selection, an exact name
                // match is preferred, then the first case-insensitive one. If two columns share
                // the exact name, SingleOrDefault throws and Global.HandleException receives the
                // exception.
                item.IsSelected = checkBox.IsChecked.Value;
                if (checkBox.IsChecked.Value)
                {
                    DbColumnComboBox comboBox = WpfUtil.FindItemControl<DbColumnComboBox>(mappingItemsControl, item, "DbColumnComboBox", true);
                    if (comboBox != null && comboBox.GetCurrentSelection() == null && comboBox.GetGridItems() != null)
                    {
                        List<DbColumn> availableColumns = comboBox.GetGridItems().Cast<DbColumn>().ToList();
                        DbColumn column = availableColumns.SingleOrDefault(c => c.Name == item.ColumnName) ??
                                     availableColumns.FirstOrDefault(c => StringUtil.AreStringsEqualCaseInsensitive(c.Name, item.ColumnName));
                        comboBox.SelectItem(column);
                    }
                }

                OnMappingChanged(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
        }

        private void DbColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isRefreshing)
            {
                return;
            }

            DbColumnComboBox comboBox = (DbColumnComboBox)sender;
            ((ColumnMappingItem)comboBox.Tag).DbColumnName = comboBox.GetCurrentSelection() != null ? comboBox.GetCurrentSelection().Name : string.Empty;
            OnMappingChanged(EventArgs.Empty);
        }

        private void AutoMapButton_Click(object sender, RoutedEventArgs e)
        {
            AutoMapColumns();
        }

        public bool IsUnboundMode()
        {
            return isUnboundMode;
        }

        /// <summary>
        /// Shows the placeholder border when bound and the mapping panel when unbound; the two are
        /// never visible together.
        /// </summary>
        public void SetUnboundMode(bool unbound)
        {
            isUnboundMode = unbound;
            WpfUtil.SetVisibility(!isUnboundMode, placeholderBorder);
            WpfUtil.SetVisibility(isUnboundMode, mappingPanel);
        }

        /// <summary>
        /// Only checked rows are returned, each as a pair of field name and database column name,
        /// in row order. With no rows the collection is empty.
        /// </summary>
        public ColumnMappingCollection GetColumnMappings()
        {
            ColumnMappingCollection result = new ColumnMappingCollection();
            if (!CollectionUtil.IsListNullOrEmpty(mappingItems))
            {
                foreach (ColumnMappingItem item in mappingItems)
                {
                    if (item.IsSelected)
                    {
                        result.Add(new NamePair(item.ColumnName, item.DbColumnName));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks that some column is mapped and that each mapped column has its database column: at the first failure
        /// runs onInvalid, points at the box (or the row) and shows the error. Read from the older copy's check
        /// (Views/ColumnMappingControl.xaml.cs, enableInvalidNameDecorator), with the mapping grid's texts.
        /// </summary>
        public bool Validate(Action onInvalid)
        {
            // A non-empty result also means mappingItems is set, which the loop below relies on.
            // onInvalid runs before focus moves or the message appears.
            if (CollectionUtil.IsListNullOrEmpty(GetColumnMappings()))
            {
                onInvalid?.Invoke();
                Focus();
                MessageService.ShowError(Strings.MustSupplyAtLeastOneMappingError, null);
                return false;
            }

            // Stops at the first checked row whose column is blank or whitespace, highlighting
            // that row's combo box.
            foreach (ColumnMappingItem item in mappingItems)
            {
                if (item.IsSelected && string.IsNullOrWhiteSpace(item.DbColumnName))
                {
                    onInvalid?.Invoke();
                    ItemHighlighter.Highlight(mappingItemsControl, item, "DbColumnComboBox");
                    MessageService.ShowError(Strings.MustSupplyInColumnError2, null);
                    return false;
                }
            }

            return true;
        }

        public Thickness PlaceholderBorderThickness
        {
            get { return placeholderBorder.BorderThickness; }
            set { placeholderBorder.BorderThickness = value; }
        }

        public Thickness MappingPanelMargin
        {
            get { return mappingPanel.Margin; }
            set { mappingPanel.Margin = value; }
        }

        public NamePairCollection GetNameMappings()
        {
            return nameMappings;
        }

        public void SetNameMappings(NamePairCollection mappings)
        {
            nameMappings = mappings;
        }

        public void AutoMapColumns()
        {
            // Only rows that are unchecked or have no column are changed; a checked row with a
            // column is kept.
            foreach (ColumnMappingItem item in mappingItems)
            {
                if (!item.IsMissing)
                {
                    if (string.IsNullOrWhiteSpace(item.DbColumnName) || !item.IsSelected)
                    {
                        // Matching is exact and case-sensitive on the name. The column must not
                        // already be used by another checked row that is not missing, and the pair
                        // must not be in GetNameMappings.
                        DbColumn column = columns.SingleOrDefault(c => c.Name == item.ColumnName);
                        if (column != null
                            && !mappingItems.Any(other => !other.IsMissing && other.IsSelected && other.DbColumnName == column.Name)
                            && (CollectionUtil.IsListNullOrEmpty(GetNameMappings())
                                || !GetNameMappings().Contains(new NamePair(item.ColumnName, column.Name), new NamePairComparer())))
                        {
                            item.IsSelected = true;
                            item.DbColumnName = column.Name;
                        }
                    }
                }
                else
                {
                    // Rows for fields missing from the dataset are always unchecked and cleared,
                    // even if they were mapped before.
                    item.IsSelected = false;
                    item.DbColumnName = string.Empty;
                }
            }

            // Item properties were changed directly, so the controls are refreshed before
            // listeners are told.
            WpfUtil.RefreshItemsControl(mappingItemsControl);
            OnMappingChanged(EventArgs.Empty);
        }

        public void AddMappingChangedHandler(EventHandler handler)
        {
            mappingChanged = (EventHandler)Delegate.Combine(mappingChanged, handler);
        }

        public void RemoveMappingChangedHandler(EventHandler handler)
        {
            mappingChanged = (EventHandler)Delegate.Remove(mappingChanged, handler);
        }

        protected virtual void OnMappingChanged(EventArgs args)
        {
            mappingChanged?.Invoke(this, args);
        }

        protected virtual void OnColumnsLoaded(EventArgs args)
        {
            columnsLoaded?.Invoke(this, args);
        }

        protected virtual void OnErrorOccurred(ExceptionEventArgs2 args)
        {
            errorOccurred?.Invoke(this, args);
        }

        /// <summary>
        /// Wraps the exception so listeners receive the same ExceptionEventArgs2 shape as the other
        /// overload.
        /// </summary>
        protected virtual void OnErrorOccurred(Exception exception)
        {
            OnErrorOccurred(new ExceptionEventArgs2(exception));
        }

        protected virtual void OnMessageRaised(StringEventArgs args)
        {
            messageRaised?.Invoke(this, args);
        }

        protected virtual void OnMessageRaised(string message)
        {
            OnMessageRaised(new StringEventArgs(message));
        }

        private void OnItemContainerStatusChanged(object sender, EventArgs e)
        {
            // Ignores the other generator states and refreshes only once containers exist to
            // search.
            if (mappingItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                RefreshMappingItems();
            }
        }
    }
}
