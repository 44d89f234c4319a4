using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Messages;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;

namespace Views
{
    internal sealed partial class ColumnMappingControl : UserControl, IDisposable
    {
        ObservableCollection<ColumnRow> _columnSelectorDataModelCollection; // The rows shown in the column list or the name pair list
        private bool _renameColumnsOnly;
        private MetaDataset _dataset;
        private DbTable _currentDbName;
        private DbDataConnectorBase _inputDataConnector;
        private DataReaderDispatcher _inputDataReaderDispatcher;
        private List<DbColumn> _outputColumns;
        private bool _areOtherColumnsBeingModified;
        private bool _areAutoCompleteColumnLoaded;
        private EventHandler _columnSelectionChanged;
        
        //Constructor
        public ColumnMappingControl()
        {
            InitializeComponent();
            // Rows are virtualized, so their containers are rebuilt while scrolling. The check
            // boxes and combo lists are not bound to the row state, so each new batch of
            // containers must be filled again from the rows.
            dataGrid.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        /// <summary>
        /// Fills the rows from the dataset and the previously saved name pairs.
        /// </summary>
        public void SetItemsSourceAsync ( NamePairCollection outputRows, MetaDataset dataset )
        {
            _dataset = dataset;
            _columnSelectorDataModelCollection = new ObservableCollection<ColumnRow>();

            if (MetaDataset.IsCalculated(_dataset))
            {
                var inputFieldNames = _dataset.Dataset.FieldNames.ToList(); // Copy the input column names here
                
                // Add a row for each input field, using the saved name pair where there is one.
                for (int fieldIndex = 0; fieldIndex <= inputFieldNames.Count - 1; fieldIndex++)
                {
                    // SingleOrDefault throws if two saved pairs share the same Name1. Input names
                    // are compared case-sensitively.
                    var mappedColumnPair = outputRows.SingleOrDefault(o => o.Name1 == inputFieldNames[fieldIndex]);
                    if (mappedColumnPair != null)
                    {
                        _columnSelectorDataModelCollection.Add(new ColumnRow(mappedColumnPair.Name1, mappedColumnPair.Name2, true, false, fieldIndex));
                    }
                    else
                    {
                        _columnSelectorDataModelCollection.Add(new ColumnRow(inputFieldNames[fieldIndex], string.Empty, false, false, fieldIndex));
                    }
                }

                //if a saved name pair has no matching input column name, add it to the collection
                var allInputFieldNamesHashSet = new HashSet<string>(inputFieldNames);
                foreach (var namePair in outputRows)
                {
                    if (allInputFieldNamesHashSet.Contains(namePair.Name1) == false)
                    {
                        // Saved pairs whose input column no longer exists are kept, ticked and
                        // flagged, with index -1. This means they stay in the output instead of
                        // being silently dropped.
                        _columnSelectorDataModelCollection.Add(new ColumnRow(namePair.Name1, namePair.Name2, true, true, -1));
                    }
                }
                
                // ItemsSource is set before populating, because PopulateDataGridInTableLayout
                // returns early while it is null.
                dataGrid.ItemsSource = _columnSelectorDataModelCollection;
                PopulateDataGridInTableLayout();
                DisplayContent(false);
            }
            else
            {
                foreach (var namePair in outputRows)
                {
                    // In the pair list layout every saved pair is shown as selected, so all of
                    // them are returned by getOutputNameColumns.
                    _columnSelectorDataModelCollection.Add(new ColumnRow(namePair.Name1, namePair.Name2, true, false, -1));
                }

                pairListBox.ItemsSource = _columnSelectorDataModelCollection;
                UpdateRemoveButtonState();
                DisplayContent(true);
            }

            // This uses the layout chosen just above. The notice is only shown for the name pair
            // list.
            WpfUtil.SetVisibility(_renameColumnsOnly, calcNoticePanel);
        }

        public void SetInputDataConnectorAsync(DbDataConnectorBase inputDataConnector)
        {
            // This is a reference comparison, so passing the same connector again does not cancel
            // or reload anything.
            if (_inputDataConnector == inputDataConnector) return;

            // Cancel previous DataReaderDispatcher async calls
            _inputDataConnector = inputDataConnector;
            // _inputDataReaderDispatcher still refers to the previous connector's dispatcher here.
            // It must be cancelled before it is replaced, or its pending column fetch could still
            // complete.
            CancelAllAsyncOperations();

            // Update DataReaderDispatch with new input data connector
            if (inputDataConnector == null) { _inputDataReaderDispatcher = null; }
            else
            {
                // If the dispatcher cannot be built for this connector, loading of target columns
                // is skipped rather than the exception being passed to the caller.
                try { _inputDataReaderDispatcher = new DataReaderDispatcher(inputDataConnector); }
                catch (Exception) { _inputDataReaderDispatcher = null; }
            }

            RefreshOutputDbColumns();
        }

        public void SetCurrentDbNameAsync(DbTable table)
        {
            // Tables are compared with DbTableComparer rather than by reference. An equal table
            // therefore keeps the columns that are already loaded.
            if (new DbTableComparer().Equals(table, _currentDbName)) return;
            CancelAllAsyncOperations();
            _currentDbName = table;
            RefreshOutputDbColumns();
        }
        public void Dispose()
        {
            CancelAllAsyncOperations();
        }


        #region private methods

        private void CancelAllAsyncOperations()
        {
            // Cancelling only happens while an operation is running. With no dispatcher, nothing
            // is done.
            if (_inputDataReaderDispatcher != null && _inputDataReaderDispatcher.IsAsyncOperationInProgress())
                _inputDataReaderDispatcher.CancelAll();
        }

        private void PopulateDataGridInTableLayout()
        {
            // Ensures this function will not execute before the rows and columns are set
            if (dataGrid.ItemsSource == null)
                return;
            if (_outputColumns == null)
                return;

            if (_renameColumnsOnly)
                return;

            ColumnRow dataModel;
            CheckBox checkBox;

            var stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(dataGrid);
            if (stackPanel == null)
                return;

            // The flag stops the check box and combo list handlers from treating these
            // programmatic changes as user edits. Without it, each refresh would rewrite Name2 and
            // raise the selection changed event once per row.
            _areOtherColumnsBeingModified = true;

            foreach (var child in stackPanel.Children)
            {
                // Each child is the content of one row.
                checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);

                if (checkBox != null)
                {
                    dataModel = checkBox.Tag as ColumnRow;
                    if (dataModel != null)
                    {
                        checkBox.IsChecked = dataModel.IsSelected; // Copy the selection state from the row

                        var textBoxDataList = WpfUtil.FindFirstVisualChild<DbColumnComboList>((ContentPresenter)child);

                        if (textBoxDataList != null) // if we found the "to" box inside that child control
                        {
                            // Before the target columns have loaded, the combo list gets a
                            // one-item list holding only the saved name. This lets the saved
                            // mapping show even though the real column list is not known yet.
                            if (!_areAutoCompleteColumnLoaded)
                            {
                                textBoxDataList.SetSelectedColumn(new List<DbColumn>() { new DbColumn(dataModel.Name2) }, dataModel.Name2);
                            }
                            else
                            {
                                // After loading, every row gets its own copy of the full column
                                // list. Unticked rows get no selection, so a stale name is not
                                // shown for a column that will not be output.
                                textBoxDataList.SetSelectedColumn(new List<DbColumn>(_outputColumns), dataModel.IsSelected ? dataModel.Name2 : null);
                            }
                        }
                    }
                }
            }

            _areOtherColumnsBeingModified = false;
        }

        /// <summary>
        /// Updates the autoCompleteBox fields in the GUI through an async call
        /// </summary>
        private async void RefreshOutputDbColumns()
        {
            // The old target columns are cleared and the grid is refreshed before the await. This
            // way the combo lists never offer columns of the previous table while the new ones
            // load.
            _outputColumns = new List<DbColumn>();
            _areAutoCompleteColumnLoaded = false;
            PopulateDataGridInTableLayout();

            if (_currentDbName == null || String.IsNullOrEmpty(_currentDbName.Name))
                return;

            // A null dispatcher means the connector could not give one. No columns are fetched,
            // and the rows end up with an empty target list.
            if (_inputDataReaderDispatcher != null)
            {
                // Async operation needs to be run in a try/catch.
                try
                {
                    _outputColumns = await _inputDataReaderDispatcher.GetColumnsAsync(_currentDbName);
                    OnColumnsLoaded(EventArgs.Empty);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    OnFailed(ex);
                }
            }
            // This is reached after success, cancellation, failure, or when there is no
            // dispatcher. In every case the combo lists switch to the loaded list, which may be
            // empty.
            _areAutoCompleteColumnLoaded = true;
            PopulateDataGridInTableLayout();
        }

        private Control FindItemControl(string column)
        {
            // First throws if no row has this output name. Only names taken from the selected rows
            // are passed in here.
            var dataRow = _columnSelectorDataModelCollection.First(row => row.Name2 == column);

            return WpfUtil.FindItemControl<DbColumnComboList>(dataGrid, dataRow, nameof(DbColumnComboList), false);
        }

        /// <summary>
        /// Checks that columns are selected and that every selected column has a "to" name.
        /// Reports the first problem found.
        /// </summary>
        public bool enableInvalidNameDecorator(Action action)
        {
            // An empty result means no row is ticked, or no rows exist. This case is reported
            // before any per-row checks.
            if (CollectionUtil.IsListNullOrEmpty(getOutputNameColumns()))
            {
                action?.Invoke();
                this.Focus();
                MessageService.ShowError(AlertMessages.ALET_EmptyColumnSelection, null);
                return false;
            }

            foreach (ColumnRow dataModel in _columnSelectorDataModelCollection)
            {
                // Whitespace-only names count as missing. Only the first such row is highlighted
                // and reported.
                if (dataModel.IsSelected && string.IsNullOrWhiteSpace(dataModel.Name2))
                {
                    action?.Invoke();
                    ItemHighlighter.Highlight(dataGrid, dataModel, nameof(DbColumnComboList));
                    MessageService.ShowError(AlertMessages.ALET_emptySelectedColumn, null);
                    return false;
                }
            }

            // Validate the selected output names
            if (!ValidationHelper.ValidateAll(getOutputNameColumns().Names2, FindItemControl, AlertMessages.ALET_ReportContainerFailed, action))
                return false;

            return true;
        }
        #endregion

        #region Events and handlers

        public bool IsRenameColumnsOnly()
        {
            return _renameColumnsOnly;
        }

        /// <summary>
        /// Switches between the column list layout and the name pair list layout.
        /// </summary>
        /// <param name="renameColumnsOnly">true, if the name pair list should be displayed</param>
        public void DisplayContent(bool renameColumnsOnly)
        {
            _renameColumnsOnly = renameColumnsOnly;
            WpfUtil.SetVisibility(!_renameColumnsOnly, manualBorder);
            WpfUtil.SetVisibility(_renameColumnsOnly, calcPanel);
        }

        /// <summary>
        /// Returns the name pairs of the selected rows.
        /// </summary>
        /// <returns></returns>
        public NamePairCollection getOutputNameColumns()
        {
            NamePairCollection renameColumns = new NamePairCollection();

            if (!CollectionUtil.IsListNullOrEmpty(_columnSelectorDataModelCollection))
            {
                foreach (ColumnRow dataModel in _columnSelectorDataModelCollection)
                {
                    if (dataModel.IsSelected)
                        renameColumns.Add(new NamePair(dataModel.ColumnName, dataModel.Name2));
                }
            }

            return renameColumns;
        }

        public void AddOutputDbColumnsChanged(EventHandler action)
        {
            EventHandler firstArg, secondArg;
            // This is a lock-free add. If another thread changes the handler list between the read
            // and the swap, CompareExchange returns a different value and the combine is retried
            // on the new list.
            do
            {
                firstArg = _columnSelectionChanged;
                secondArg = (EventHandler)Delegate.Combine(firstArg, action);
            } while (firstArg != Interlocked.CompareExchange(ref _columnSelectionChanged, secondArg, firstArg));
            
        }

        public void RemoveOutputDbColumnsChanged(EventHandler action)
        {
            EventHandler firstArg, secondArg;
            // This is the same retry loop used for removal. Removing a handler that was never
            // added leaves the list unchanged.
            do
            {
                firstArg = _columnSelectionChanged;
                secondArg = (EventHandler)Delegate.Remove(firstArg, action);
            } while (firstArg != Interlocked.CompareExchange(ref _columnSelectionChanged, secondArg, firstArg));
        }

        public event EventHandler ColumnsLoaded;
        public event ErrorEventHandler Failed;


        protected void OnColumnSelectionChanged(EventArgs e)
        {
            _columnSelectionChanged?.Invoke(this, e);
        }

        protected void OnColumnsLoaded(EventArgs e)
        {
            ColumnsLoaded?.Invoke(this, e);
        }

        protected void OnFailed(ErrorEventArgs e)
        {
            Failed?.Invoke(this, e);
        }

        protected void OnFailed(Exception e)
        {
            OnFailed(new ErrorEventArgs(e));
        }

        private void PairListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButtonState();
        }

        /// <summary>
        /// Removes the selected rows from the name pair list
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (_columnSelectorDataModelCollection == null)
                return;
            // The index is captured before removal, so the selection can be moved to the row that
            // follows the removed ones.
            int selectedIndex = pairListBox.SelectedIndex;
            var selectedRows = pairListBox.SelectedItems.Cast<ColumnRow>().ToList();

            for (var index = selectedRows.Count - 1; index >= 0; index--)
            {
                _columnSelectorDataModelCollection.Remove(selectedRows[index]);
            }

            // The index is clamped to the remaining items. For example, with 5 items, index 4
            // selected and 2 rows removed, 3 items are left and index 2 is selected. When the list
            // becomes empty, -1 clears the selection.
            pairListBox.SelectedIndex = selectedIndex <= pairListBox.Items.Count - 1 ? selectedIndex : pairListBox.Items.Count - 1;
            OnColumnSelectionChanged(EventArgs.Empty);
        }

        private void UpdateRemoveButtonState()
        {
            removeButton.IsEnabled = pairListBox.SelectedItems.Count > 0; 
        }

        /// <summary>
        /// This function is called when a column checkbox is checked or unchecked. The checkbox
        /// correlates to whether the associated column will be outputted. When it is checked
        /// and no output column is chosen yet, the output column with the same name is chosen.
        /// </summary>
        private void CheckBoxIsSelected_Click(object sender, RoutedEventArgs e)
        {
            ColumnRow dataModel;

            if (_areOtherColumnsBeingModified)
                return;

            // Obtain the row bound to the sender.
            var cb = (CheckBox)sender;
            dataModel = (ColumnRow)cb.Tag;
            dataModel.IsSelected = cb.IsChecked == true;

            // IsChecked is nullable, so an indeterminate state is handled like unticked.
            if (cb.IsChecked != null && (bool)cb.IsChecked)
            {
                // The target column is only chosen automatically when none is chosen yet and the
                // list has loaded. An existing choice is never overwritten.
                var textBoxDataList = WpfUtil.FindItemControl<DbColumnComboList>(dataGrid, dataModel, nameof(DbColumnComboList), true);

                if (textBoxDataList != null &&
                    textBoxDataList.SelectedDbColumn == null &&
                    textBoxDataList.OutputDbColumns != null)
                {
                    var outputColumns = (List<DbColumn>)textBoxDataList.OutputDbColumns;
                    // The match ignores case. If two target columns differ only by case,
                    // the first one is taken. If there is no match, the selection stays null.
                    var c = outputColumns.FirstOrDefault(f => StringUtil.AreStringsEqualCaseInsensitive(f.Name, dataModel.ColumnName));
                    textBoxDataList.SelectedDbColumn = c;
                }
            }

            OnColumnSelectionChanged(EventArgs.Empty);
        }


        private void OnTextBoxGridEditValueChanged(object sender, EventArgs e)
        {
            if (_areOtherColumnsBeingModified)
                return;

            var textBox = (DbColumnComboList)sender;

            // Obtain the row bound to the control.
            var dataModel = (ColumnRow)textBox.Tag;

            // Store the chosen output column name in the row.
            if (textBox.SelectedDbColumn != null)
            {
                // Setting Name2 here keeps the row as the source of truth, which
                // PopulateDataGridInTableLayout later writes back into recreated containers.
                dataModel.Name2 = textBox.SelectedDbColumn.Name;
            }
            else
            {
                dataModel.Name2 = string.Empty;
            }

            OnColumnSelectionChanged(EventArgs.Empty);
        }

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Other generator states fire before the row containers exist, so they are ignored.
            if (dataGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                PopulateDataGridInTableLayout();
        }

        #endregion
    }
}
