using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Salesforce;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ActionEditor8.xaml
    /// </summary>
    internal sealed partial class MappingGrid : UserControl
    {
        private MetaDataset _sourceDataset = null;
        private TypifiedText _objectName = null;
        private SalesforceObjectExplorer _explorer = null;
        private ObservableCollection<ColumnMapping> _rows = null;
        private bool _isColumnMappingSimple = false;
        /// <summary>
        /// True while SynchroniseCheckboxState pushes row values into the checkboxes and row
        /// editors, so their Checked, Unchecked and TextChanged handlers neither write back nor
        /// raise MappingChanged.
        /// </summary>
        private bool _isSettingData = false;

        private EventHandler SelectionChanged;
        public MappingGrid()
        {
            InitializeComponent();

            // Row editors only exist once the item containers are generated, so the dataset,
            // explorer, object name and checkbox state are pushed from the StatusChanged handler
            // rather than at load time.
            _ctlMappingTable.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Gets or sets the source dataset.
        /// </summary>
        /// <returns></returns>
        public MetaDataset GetMetaDataset()
        {
            return _sourceDataset;
        }

        public void SetMetaDataset(MetaDataset value)
        {
            _sourceDataset = value;
        }

        /// <summary>
        /// Gets or sets the Salesforce object name.
        /// </summary>
        public TypifiedText ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        /// <summary>
        /// Gets or sets the salesforce object explorer.
        /// </summary>
        public SalesforceObjectExplorer GetSalesforceExplorer()
        {
            return _explorer;
        }

        public void SetSalesforceExplorer(SalesforceObjectExplorer value)
        {
            _explorer = value;
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="users"></param>
        /// <param name="sourceDataset"></param>
        public void LoadMappings(NamePairCollection users, MetaDataset sourceDataset)
        {
            SetMetaDataset(sourceDataset);
            _rows = new ObservableCollection<ColumnMapping>();

            // perform a source targte column map
            if (MetaDataset.IsCalculated(GetMetaDataset()))
            {
                List<string> sourceFields = GetMetaDataset().Dataset.FieldNames.ToList();
                for (int i = 0; i <= sourceFields.Count - 1; i++)
                {
                    // SingleOrDefault throws if two pairs share the same Name1 for one source
                    // field. A matched field starts selected with the user's target, an unmatched
                    // one unselected with a blank target; i keeps the source field position.
                    NamePair userName = users.SingleOrDefault(t => t.Name1 == sourceFields[i]);
                    if (userName != null)
                    {
                        _rows.Add(new ColumnMapping(userName.Name1, userName.Name2, true, false, i));
                    }
                    else
                    {
                        _rows.Add(new ColumnMapping(sourceFields[i], string.Empty, false, false, i));
                    }
                }
                // perform a user target column map
                HashSet<string> sList = new HashSet<string>(sourceFields);
                foreach (NamePair userName in users)
                {
                    if (!sList.Contains(userName.Name1))
                    {
                        // Pairs whose source name is not a current source field are still kept,
                        // selected, flagged and with index -1; they always come after the
                        // source-field rows.
                        _rows.Add(new ColumnMapping(userName.Name1, userName.Name2, true, true, -1));
                    }
                }
                // show the grid
                _ctlMappingTable.ItemsSource = _rows;
                // This only reaches rows that have already been generated; the StatusChanged
                // handler repeats it once containers exist.
                SynchroniseCheckboxState();
                SetFlatMode(false);
            }
            // just display the pre-loaded users in a simple list
            else
            {
                foreach (NamePair userName in users)
                {
                    // List mode: every pair becomes a selected row, so GetSelectedPairs returns
                    // every row that has not been removed.
                    _rows.Add(new ColumnMapping(userName.Name1, userName.Name2, true, false, -1));
                }
                _ctlTargetGrid.ItemsSource = _rows;
                EnableControls();
                SetFlatMode(true);
            }
            // Runs after SetFlatMode so the hint follows the new mode: it is shown only in list
            // mode.
            WpfUtil.SetVisibility(_isColumnMappingSimple, _hintPanel);
        }

        /// <summary>
        /// Passes the object name to the table rows.
        /// </summary>
        /// <param name="value"></param>
        public void SetObjectNameAndPush(TypifiedText value)
        {
            ObjectName = value;
            SetObjectNameReference();
        }

        /// <summary>
        /// Sets the object name inside the table.
        /// </summary>
        private void SetObjectNameReference()
        {
            // inject the object name in the table
            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_ctlMappingTable);
            if (stackPanel != null)
            {
                // Only realized containers are visited; with the VirtualizingStackPanel, rows
                // generated later are reached through ItemContainerGenerator_StatusChanged. Each
                // child is the ContentPresenter hosting the item template, and the cast throws for
                // any other element.
                foreach (object child in stackPanel.Children)
                {
                    MappingRowEditor userControl = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)child);
                    if (userControl != null)
                    {
                        userControl.ObjectName = ObjectName;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the salesforce table explorer.
        /// </summary>
        public void UpdateSalesforceExplorer(SalesforceObjectExplorer explorer)
        {
            SetSalesforceExplorer(explorer);
            SetExplorerReference();
        }

        /// <summary>
        /// Sets the explorer reference within the table.
        /// </summary>
        private void SetExplorerReference()
        {
            // inject the explorer in the table
            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_ctlMappingTable);
            if (stackPanel != null)
            {
                foreach (object child in stackPanel.Children)
                {
                    MappingRowEditor userControl = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)child);
                    if (userControl != null)
                    {
                        userControl.SetExplorer(GetSalesforceExplorer());
                    }
                }
            }
        }

        /// <summary>
        /// Passes the fiile dataset to the form grid for later display.
        /// </summary>
        /// <param name="value"></param>
        public void UpdateMetaDataset(MetaDataset value)
        {
            SetMetaDataset(value);
            SetSourceTextFileReference();
        }

        /// <summary>
        /// Sets the file dataset reference within the grid.
        /// </summary>
        private void SetSourceTextFileReference()
        {
            // inject the dataset in the table
            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_ctlMappingTable);
            if (stackPanel != null)
            {
                foreach (object child in stackPanel.Children)
                {
                    MappingRowEditor userControl = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)child);
                    if (userControl != null)
                    {
                        userControl.SetSourceTextFile(GetMetaDataset());
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the row editors within the table.
        /// </summary>
        public void RefreshRows()
        {
            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_ctlMappingTable);
            if (stackPanel != null)
            {
                foreach (object child in stackPanel.Children)
                {
                    MappingRowEditor userControl = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)child);
                    if (userControl != null)
                    {
                        userControl.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Synchronises the state of the checkbox.
        /// </summary>
        private void SynchroniseCheckboxState()
        {
            // Nothing to sync before the grid has rows, in list mode, or while the panel has not
            // been built yet.
            if (_ctlMappingTable.ItemsSource == null) { return; }
            if (_isColumnMappingSimple) { return; }
            // find the table
            VirtualizingStackPanel stackPanel = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(_ctlMappingTable);
            if (stackPanel == null) { return; }
            // set flagt to ignore events when table state changes
            _isSettingData = true;
            // look through all the checkboxes
            foreach (UIElement child in stackPanel.Children)
            {
                CheckBox checkBox = WpfUtil.FindFirstVisualChild<CheckBox>((ContentPresenter)child);
                if (checkBox != null)
                {
                    // Tag is bound to the row's ColumnMapping in the item template.
                    var row = checkBox.Tag as ColumnMapping;
                    if (row != null)
                    {
                        checkBox.IsChecked = row.IsSelected;
                        // acees the related text box
                        var userControl = WpfUtil.FindFirstVisualChild<MappingRowEditor>((ContentPresenter)child);
                        if (userControl != null)
                        {
                            // set the user value
                            userControl.Text = row.DbColumnName;
                        }
                    }
                }
            }
            _isSettingData = false;
        }

        /// <summary>
        /// Gets the user control that is in a given row.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private Control FindRow(string columnName)
        {
            // First throws when no row has this target name, and with duplicate target names the
            // first row wins. The names come from GetSelectedPairs, so each one matches a row.
            ColumnMapping o = _rows.First(t => t.DbColumnName == columnName);
            Control c = WpfUtil.FindItemControl<MappingRowEditor>(_ctlMappingTable, o, "_ctlMappingTable", false);
            return c;
        }

        /// <summary>
        /// Validates controls on the form.
        /// </summary>
        /// <returns></returns>
        public bool Validate(Action setFocus)
        {
            // check we have a current user list
            if (CollectionUtil.IsListNullOrEmpty(GetSelectedPairs()))
            {
                // The caller's callback runs before this control takes focus and shows the error.
                if (setFocus != null) { setFocus(); }
                Focus();
                // show an error
                MessageDialog.ShowError("Nothing selected - please correct", this);
                return false;
            }
            // a selected column with a blank target name is an error
            foreach (ColumnMapping row in _rows)
            {
                // Reached only when at least one row is selected; the first selected row with a
                // blank or whitespace target is focused and stops validation.
                if (row.IsSelected && string.IsNullOrWhiteSpace(row.DbColumnName))
                {
                    // select the first empty box and focus on it
                    if (setFocus != null) { setFocus(); }
                    ItemsControlHelper.SelectAndFocusRowByData(_ctlMappingTable, row, "_ctlMappingTable");

                    // show an error
                    MessageDialog.ShowError("One or more columns are blank - please correct", this);
                    return false;
                }
            }
            // all other validation is done in the controls
            if (!SeparatorValidator.ValidateAll(GetSelectedPairs().Names2, FindRow, "_ctlMappingTable", "One or more columns failed fault-check - please correct", setFocus))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the SelectionChanges event of the ColumnsListBox control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnsListBox_SelectionChanges(object sender, SelectionChangedEventArgs e)
        {
            EnableControls();
        }

        /// <summary>
        /// Handles the OnClick event of the _RemoveButton control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_rows == null) { return; }
            int selectedIndex = _ctlTargetGrid.SelectedIndex;
            List<ColumnMapping> selectedRows = _ctlTargetGrid.SelectedItems.Cast<ColumnMapping>().ToList();
            // SelectedItems is copied into a list first because removing rows from _rows changes
            // the selection while it would be enumerated.
            for (int i = selectedRows.Count - 1; i >= 0; i--)
            {
                _rows.Remove(selectedRows[i]);
            }
            // Restores the previous index clamped to the new last row: with 5 rows, index 4 and
            // two removed, the index becomes 2. An emptied list gives -1, which clears the
            // selection.
            _ctlTargetGrid.SelectedIndex = (selectedIndex <= _ctlTargetGrid.Items.Count - 1) ? selectedIndex : _ctlTargetGrid.Items.Count - 1;
            OnMappingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Enables the controls.
        /// </summary>
        private void EnableControls()
        {
            // Remove is only usable while at least one list row is selected.
            removeButton.IsEnabled = _ctlTargetGrid.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Handles the Checked and Unchecked events of the _CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // The TwoWay binding has already updated IsSelected; this only raises MappingChanged
            // for user clicks, not for SynchroniseCheckboxState.
            if (!_isSettingData)
            {
                OnMappingChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the OnTextChanged event of the _ColumnMapperUserControl control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnMapperUserControl_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_isSettingData) { return; }
            // Tag holds the row's ColumnMapping; a null text is stored as an empty target name.
            MappingRowEditor userControl = (MappingRowEditor)sender;
            ((ColumnMapping)userControl.Tag).DbColumnName = userControl.Text ?? string.Empty;
            OnMappingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Determines if the element is in simple mode.
        /// </summary>
        /// <returns></returns>
        public bool GetIsFlatMode()
        {
            return _isColumnMappingSimple;
        }

        /// <summary>
        /// Sets the element into listbox mode.
        /// </summary>
        /// <param name="isList"></param>
        public void SetFlatMode(bool isList)
        {
            _isColumnMappingSimple = isList;
            // True hides the grid and shows the list with the Remove button; false does the
            // reverse. GetIsFlatMode reports this value.
            WpfUtil.SetVisibility(!_isColumnMappingSimple, _tableBorder);
            WpfUtil.SetVisibility(_isColumnMappingSimple, _ctlMappingTableScroller);
        }

        /// <summary>
        /// Gets the current columns selected by the user.
        /// </summary>
        /// <returns>
        /// </returns>
        public NamePairCollection GetSelectedPairs()
        {
            NamePairCollection payload = new NamePairCollection();
            // Never returns null: an empty collection when there are no rows or none is selected.
            // Pairs are source name then target name, in row order.
            if (!CollectionUtil.IsListNullOrEmpty(_rows))
            {
                foreach (ColumnMapping row in _rows)
                {
                    if (row.IsSelected)
                    {
                        payload.Add(new NamePair(row.ColumnName, row.DbColumnName));
                    }
                }
            }
            return payload;
        }

        /// <summary>
        /// Gets or sets the border thickness.
        /// </summary>
        public Thickness CalculatedBorderThickness
        {
            get { return _tableBorder.BorderThickness; }
            set { _tableBorder.BorderThickness = value; }
        }

        public void AddMappingChanged(EventHandler x)
        {
            EventHandler handler = SelectionChanged;
            EventHandler x2;
            do
            {
                x2 = handler;
                EventHandler y = (EventHandler)Delegate.Combine(x2, x);
                // Lock-free add: if another thread replaced the delegate between the read and the
                // exchange, CompareExchange returns that newer value and the loop combines again
                // onto it, so no subscription is lost.
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref SelectionChanged, y, x2);
            }
            while ((object)handler != (object)x2);
        }

        public void RemoveMappingChanged(EventHandler x)
        {
            EventHandler handler = SelectionChanged;
            EventHandler x2;
            do
            {
                x2 = handler;
                EventHandler y = (EventHandler)Delegate.Remove(x2, x);
                // Same retry loop as AddMappingChanged; removing a handler that was never added
                // leaves the delegate list as it was.
                handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref SelectionChanged, y, x2);
            }
            while ((object)handler != (object)x2);
        }

        protected void OnMappingChanged(EventArgs e)
        {
            // With no subscribers nothing is raised.
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handles the ItemContainerGenerator StatusChanged event of the _MappingTable control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // set the data in the custom UI after the ui has finished rendering the listview rows
            if (_ctlMappingTable.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                SetSourceTextFileReference();
                SetExplorerReference();
                SetObjectNameReference();
                // Row state goes in last, after each row editor already holds its dataset,
                // explorer and object name.
                SynchroniseCheckboxState();
            }
        }
    }
}
