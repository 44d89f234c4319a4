using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Serilog;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.Controls.CellSelectors
{
    /// <summary>
    /// Interaction logic for CellsSelector.xaml
    /// </summary>
    internal partial class CellsSelector : UserControl, IDisposable
    {
        private Morph.CSContracts.CellSet _values;
        private Morph.FSContracts.Dataset _data;
        private Morph.FSContracts.ColumnFormat _format;
        private bool _valuesChanged = false;
        public bool AutoFocus { get; set; } = true;
        private Morph.CSContracts.CellSet _savedValues;
        private string _columnName = string.Empty;
        private List<CellsSelectorItem> _items = new List<CellsSelectorItem>();
        private List<CellsSelectorItem> _displayItems = new List<CellsSelectorItem>();
        private CancellationTokenSource _cts;
        private CancellationTokenSource _ctsProgress;
        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// Command names
        /// </summary>
        public const string FilterCommandName = "Filter";
        public const string SelectAllCommandName = "SelectAll";
        public const string UnselectAllCommandName = "UnselectAll";
        public const string SortByValueCommandName = "SortByValue";
        public const string SortByCountCommandName = "SortByCount";
        public const string ShowAllCommandName = "ShowAll";
        public const string ShowSelectedCommandName = "ShowSelected";
        public const string ShowNotSelectedCommandName = "ShowNotSelected";
        public const string ShowMissingCommandName = "ShowMissing";
        public const string CopyAllCommandName = "CopyAll";
        public const string CopySelectedCommandName = "CopySelected";
        public const string InvertSelectionCommandName = "InvertSelection";
        public const string PasteSelectionCommandName = "PasteSelection";
        public const string CopyCellCommandName = "CopyCell";

        private MenuItem _mnuCellCopy;
        private CellSortMode _sortMode = CellSortMode.ByValue;
        private CellViewMode _viewMode = CellViewMode.All;
        private bool _allowMissing = true;
        private bool _allowPaste = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public CellsSelector()
        {
            InitializeComponent();
            grdValues.SetRowActivatedHandler((col) => this.HandleColumnDoubleClick(col));
        }

        public Func<Task<Dataset>> GetDataCallback { get; set; }

        #region Event handlers and commands

        /// <summary>
        /// The Loaded event handler
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeCellContextMenu();
            InitializeCommands();
        }

        /// <summary>
        /// The Unloaded event handler
        /// </summary>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are released when the control unloads; Loaded registers them again, so the
            // control can be reloaded.
            CommandManager.Clear3();
        }

        /// <summary>
        /// Initializes all commands
        /// </summary>
        private void InitializeCommands()
        {
            // Loaded may fire more than once, so the manager is reset before registering to avoid
            // duplicate commands.
            CommandManager.Reset();

            // Filter refresh
            CommandManager.Register(FilterCommandName, ctlFilter, null);

            // Selection
            CommandManager.Register(SelectAllCommandName, new UIElement[] { lnkSelectAll, tbSelect });
            CommandManager.Register(UnselectAllCommandName, lnkUnselectAll, null);

            // Sort mode
            CommandManager.Register(SortByValueCommandName, mnuSortByValue, null);
            CommandManager.Register(SortByCountCommandName, new UIElement[] { mnuSortByCount, sepSort });

            // Filter mode
            CommandManager.Register(ShowAllCommandName, mnuShowAll, null);
            CommandManager.Register(ShowSelectedCommandName, mnuShowSelected, null);
            CommandManager.Register(ShowNotSelectedCommandName, mnuShowNotSelected, null);
            CommandManager.Register(ShowMissingCommandName, mnuShowMissing, null);

            // Copy
            CommandManager.Register(CopyAllCommandName, mnuCopyAll, null);
            CommandManager.Register(CopySelectedCommandName, mnuCopySelected, null);
            CommandManager.Register(InvertSelectionCommandName, mnuInvertSelection, null);
            CommandManager.Register(PasteSelectionCommandName, mnuPasteSelection, null);

            // Cell copy
            CommandManager.Register(CopyCellCommandName, _mnuCellCopy, null);

            // Define command handlers
            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            CommandManager.AddLayoutRequestedHandler(new CommandIsToggledHandler(commandManager_CommandIsToggled));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
            UpdateCommands();
        }

        /// <summary>
        /// Updates all commands
        /// </summary>
        public void UpdateCommands()
        {
            CommandManager.RequestAll();
        }

        /// <summary>
        /// CanExecute event handler for the command manager
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case SortByValueCommandName:
                case ShowAllCommandName:
                    e.SetIsHandled(IsCalculated && HasItems);
                    break;
                case SortByCountCommandName:
                    e.SetIsHandled(IsCalculated && HasItems);
                    break;
                case ShowMissingCommandName:
                    // Show missing is enabled only when some selected value does not occur in the
                    // column.
                    e.SetIsHandled(IsCalculated && AllowMissing && HasMissingItems);
                    break;
                case CopyAllCommandName:
                    e.SetIsHandled(CanCopyAll);
                    break;
                case CopySelectedCommandName:
                    e.SetIsHandled(CanCopySelected);
                    break;
                case ShowSelectedCommandName:
                    e.SetIsHandled(IsCalculated && HasItems);
                    break;
                case ShowNotSelectedCommandName:
                    e.SetIsHandled(IsCalculated && HasItems);
                    break;
                case InvertSelectionCommandName:
                    e.SetIsHandled(IsCalculated && HasItems);
                    break;
                case PasteSelectionCommandName:
                    e.SetIsHandled(IsCalculated && AllowPaste && CanPaste);
                    // Paste needs a dataset, the paste option, and text on the clipboard.
                    break;
                default:
                    // Commands without a rule here, such as filter, select all and copy cell, are
                    // always enabled.
                    e.SetIsHandled(true);
                    return;
            }
        }

        /// <summary>
        /// IsToggled event handler for the command manager
        /// </summary>
        private void commandManager_CommandIsToggled(object sender, MessageEventArgs e)
        {
            switch (e.GetMessage())
            {
                case SortByValueCommandName:
                    e.SetHandled(SortMode == CellSortMode.ByValue);
                    break;
                case SortByCountCommandName:
                    e.SetHandled(SortMode == CellSortMode.ByCount);
                    break;
                case ShowAllCommandName:
                    e.SetHandled(ViewMode == CellViewMode.All);
                    break;
                case ShowSelectedCommandName:
                    e.SetHandled(ViewMode == CellViewMode.Selected);
                    break;
                case ShowNotSelectedCommandName:
                    e.SetHandled(ViewMode == CellViewMode.NotSelected);
                    break;
                case ShowMissingCommandName:
                    e.SetHandled(ViewMode == CellViewMode.Missing);
                    break;
            }
        }

        /// <summary>
        /// IsVisible event handler for the command manager
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                case ShowMissingCommandName:
                    e.SetProceed(AllowMissing);
                    break;
                case PasteSelectionCommandName:
                    e.SetProceed(AllowPaste);
                    break;
            }
        }

        /// <summary>
        /// All commands belonging to the command manager are routed to this handler by the command manager
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case FilterCommandName:
                    ApplyFilter();
                    break;

                case SelectAllCommandName:
                    SelectAll();
                    break;
                case UnselectAllCommandName:
                    UnselectAll();
                    break;
                case SortByValueCommandName:
                    SetSortMode(CellSortMode.ByValue);
                    break;
                case SortByCountCommandName:
                    SetSortMode(CellSortMode.ByCount);
                    break;

                case ShowAllCommandName:
                    SetViewMode(CellViewMode.All);
                    break;
                case ShowSelectedCommandName:
                    SetViewMode(CellViewMode.Selected);
                    break;
                case ShowNotSelectedCommandName:
                    SetViewMode(CellViewMode.NotSelected);
                    break;
                case ShowMissingCommandName:
                    SetViewMode(CellViewMode.Missing);
                    break;

                case CopyAllCommandName:
                    CopyAll();
                    break;
                case CopySelectedCommandName:
                    CopySelected();
                    break;
                case InvertSelectionCommandName:
                    InvertSelection();
                    break;
                case PasteSelectionCommandName:
                    PasteSelection();
                    break;
                case CopyCellCommandName:
                    ClipboardActions.CopyItem(grdValues);
                    break;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the control with the specified set of values.
        /// The values are rendered according to the specified format.
        /// Calculates unique values starting from the first value in the provided metadataset and the specified column.
        /// </summary>
        /// <param name="values">Initial set of values.</param>
        /// <param name="mds">The metadataset from which to calculate pre-filled values.</param>
        /// <param name="columnName">The column name in the provided metadata set.</param>
        /// <param name="format">Column format.</param>
        public void Initialize(CellSet values, Morph.CSContracts.MetaDataset mds, string columnName, ColumnFormat format)
        {
            var data = mds == null ? null : mds.Dataset;
            Initialize(values, data, columnName, format);
        }

        /// <summary>
        /// Initializes the control with the specified set of values.
        /// The values are rendered according to the specified format.
        /// Calculates unique values starting from the first value in the provided metadataset and the specified column.
        /// </summary>
        /// <param name="values">Initial set of values.</param>
        /// <param name="data">Dataset.</param>
        /// <param name="columnName">The column name in the provided metadata set.</param>
        /// <param name="format">Column format.</param>
        public async void Initialize(CellSet values, Dataset data, string columnName, ColumnFormat format)
        {
            _data = data;
            _columnName = columnName;
            _format = format;
            // The grid columns depend on whether the format adds a formatted value column, so they
            // are built before the items are loaded.
            grdValues.BuildColumns(CellsSelectorItem.HasFormattedValue(_format));
            await PrepareAndShowValues(values);
        }

        /// <summary>
        /// Initializes the control with the specified set of values
        /// The values are rendered according to the specified format.
        /// Calculates unique values starting from the first value in the metadataset retrieved by the specified callback, and the specified column.
        /// </summary>
        /// <param name="values">Initial set of values.</param>
        /// <param name="getDataCallback">Callback for asynchronously getting the dataset.</param>
        /// <param name="columnName">The column name in the provided metadata set.</param>
        /// <param name="format">Column format.</param>
        public async void Initialize(CellSet values, Func<Task<Dataset>> getDataCallback, string columnName, ColumnFormat format)
        {
            _columnName = columnName;
            _format = format;
            // _data is cleared so IsCalculated stays false until the callback supplies a dataset.
            _data = null;
            GetDataCallback = getDataCallback;
            grdValues.BuildColumns(CellsSelectorItem.HasFormattedValue(_format));
            await PrepareAndShowValues(values);
        }

        /// <summary>
        /// Clears the control.
        /// </summary>
        public void Clear()
        {
            _columnName = string.Empty;
            _format = default(ColumnFormat);
            _data = null;

            lstValues.ItemsSource = null;
            _items = new List<CellsSelectorItem>();

            grdValues.SetItems((System.Collections.IList)null);
            grdValues.ApplyOptions(true, true);
        }

        /// <summary>
        /// Returns the changes from default.
        /// </summary>
        /// <param name="propertyChanges">Collection to which the changes should be added.</param>
        public void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Check if set values (initial and final) have changed.
            // The change object for actions land (where these values come from) is created diffrent from most other associated value changes 
            // created by the properties tool
            if (_valuesChanged && _savedValues != null)
                propertyChanges.AddItem("ControlsChangedValues", _savedValues, _values);
        }

        /// <summary>
        /// Resets the changes setting checkpoint at the current values to indicate all changes have been saved
        /// </summary>
        public void Apply()
        {
            // Only the changed flag is cleared; _savedValues keeps its value until the next
            // PrepareValuesInternal.
            _valuesChanged = false;
        }

        /// <summary>
        /// Focuses the filter control
        /// </summary>
        public void Focus()
        {
            ctlFilter.Focus();
        }

        /// <summary>
        /// Shows commands
        /// </summary>
        private void cmnuMore_Opened(object sender, RoutedEventArgs e)
        {
            UpdateCommands();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Sets the filter box focused
        /// </summary>
        private void SetAutoFocus()
        {
            var window = Window.GetWindow(this);
            // Focus is taken only when the window is active and the control visible, so a
            // background window does not steal focus.
            if (window != null && window.IsActive && IsVisible)
            {
                ctlFilter.Focus();
            }
        }

        /// <summary>
        /// Initializes the cell context menu and attaches it to the grid
        /// </summary>
        private void InitializeCellContextMenu()
        {
            var mnu = (ContextMenu)FindResource("mnuValueCell");
            _mnuCellCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(mnu, "mnuValueCellCopy");
            grdValues.CellContextMenu = mnu;
        }

        /// <summary>
        /// Applies the filter
        /// </summary>
        private async void ApplyFilter()
        {
            try
            {
                // Each new display run cancels the previous one and owns a fresh token, so only
                // the latest filter, sort or view request reaches the grid. The same field is
                // shared with SetSortMode, SetViewMode and PrepareAndShowValues.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                OnProcessingStarted(EventArgs.Empty);
                await ShowValuesInternal(true, _cts.Token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                OnProcessingCompleted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects all items
        /// </summary>
        private void SelectAll()
        {
            try
            {
                SelectUnselect(true);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
        }

        /// <summary>
        /// Unselects all items
        /// </summary>
        private void UnselectAll()
        {
            try
            {
                SelectUnselect(false);
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
        }

        /// <summary>
        /// Inverts the selection
        /// </summary>
        private void InvertSelection()
        {
            try
            {
                if (IsCalculated)
                {
                    if (_displayItems != null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        for (int i = 0; i <= _displayItems.Count - 1; i++)
                        {
                            _displayItems[i].IsSelected = !_displayItems[i].IsSelected;
                        }
                        grdValues.Refresh();
                        Mouse.OverrideCursor = null;
                    }

                    // process the full items collection into the final set
                    CellSet set = new CellSet();
                    foreach (var cell in _items.Where(b => b.IsSelected).Select(b => b.Cell))
                        set.Add(cell);
                    _values = set;
                    _valuesChanged = true;

                    OnSelectionChanged(EventArgs.Empty);
                }
                else
                {
                    lstValues.InvertSelection();
                }

                ShowCount();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
        }

        /// <summary>
        /// Helper method for selecting/unselecting all items
        /// </summary>
        private void SelectUnselect(bool select)
        {
            if (IsCalculated)
            {
                // flag that prevents the final set of values to refresh if nothing's changed
                bool changed = false;

                if (_displayItems != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    for (int i = 0; i <= _displayItems.Count - 1; i++)
                    {
                        // changed stays false when every displayed item already has the requested
                        // state, so no refresh, no new set and no SelectionChanged event follow.
                        if (_displayItems[i].IsSelected != select)
                            changed = true;

                        _displayItems[i].IsSelected = select;
                    }
                    Mouse.OverrideCursor = null;
                }
                if (changed)
                {
                    grdValues.Refresh();

                    // process the full items collection into the final set
                    CellSet set = new CellSet();
                    foreach (var cell in _items.Where(b => b.IsSelected).Select(b => b.Cell))
                        set.Add(cell);

                    _values = set;
                    _valuesChanged = true;
                    ShowCount();

                    OnSelectionChanged(EventArgs.Empty);
                }
            }
            else
            {
                if (select)
                    lstValues.SelectAll();
                else
                    lstValues.UnselectAll();
            }
        }

        /// <summary>
        /// Fires when the selection changes in the displaying list
        /// </summary>
        private void lstValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetRemoveButtonAvailability();
        }

        /// <summary>
        /// Fires when the selection changes in the lazy grid
        /// </summary>
        private void grdValues_SelectionChanged(object sender, EventArgs e)
        {
            // Rebuilding from _items keeps selections on filtered-out rows; _values is replaced by
            // a new set, so earlier references to Values no longer track the selection.
            CellSet set = new CellSet();
            foreach (var cell in _items.Where(b => b.IsSelected).Select(b => b.Cell))
                set.Add(cell);
            _values = set;
            _valuesChanged = true;
            ShowCount();

            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Removes one or more selected items
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The index is saved before removal so the selection can move to the item that took
            // its place, clamped to the last item; an empty list ends with index -1.
            int index = lstValues.SelectedIndex;

            // Items are removed from the end of SelectedItems because removing from lstValues
            // changes that collection while it is walked.
            for (int i = lstValues.SelectedItems.Count - 1; i >= 0; i--)
            {
                CellsSelectorItem item = lstValues.SelectedItems[i] as CellsSelectorItem;
                // Removal updates _values, both item lists and the list box together so the four
                // stay consistent in list mode.
                _values.Remove(item.Cell);
                _displayItems.Remove(item);
                _items.Remove(item);
                lstValues.Items.Remove(item);
            }

            lstValues.SelectedIndex = index <= lstValues.Items.Count - 1 ? index : lstValues.Items.Count - 1;
            ShowCount();

            _valuesChanged = true;
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Prepares internals and processes data for displaying
        /// </summary>
        public async Task<string> PrepareValuesInternal(CellSet values, CancellationToken token)
        {
            // Save the initial set of values
            _values = values;
            var tmp = new CellSet();
            foreach (var item in _values)
                tmp.Add(item);
            _savedValues = tmp;

            _items = new List<CellsSelectorItem>();
            _displayItems = new List<CellsSelectorItem>();
            IsGetDataError = false;

            Dictionary<Cell, int> fieldValues = null;
            string msg = string.Empty;

            // The dataset callback and the unique-value calculation run together under the token.
            // A callback failure is recorded as a message instead of thrown, and GetFieldValues
            // still runs with whatever _data holds.
            await TaskUtil.AddCancellationAndRun(async () =>
            {
                if (GetDataCallback != null)
                    try
                    {
                        _data = await GetDataCallback();
                    }
                    catch (Exception ex) 
                    {
                        msg = ex.Message;
                    }

                fieldValues = GetFieldValues(token);
            }, token);

            // A non-empty message means the dataset could not be fetched; the item lists stay
            // empty and the caller raises GetDataError instead of displaying.
            if (!string.IsNullOrEmpty(msg))  
            {
                IsGetDataError = true;
                return msg;
            }

            if (IsCalculated)
            {
                if (fieldValues != null)
                {
                    foreach (var cell in fieldValues.Keys)
                    {
                        CellsSelectorItem item = new CellsSelectorItem(cell, fieldValues[cell], _format);
                        _items.Add(item);
                        if (_values.Contains(cell))
                        {
                            item.IsSelected = true;
                        }
                    }

                    // Values that were selected but do not occur in the column are still listed,
                    // flagged as missing, so they stay visible and selectable; Show missing lists
                    // only these.
                    foreach (var cell in _values)
                    {
                        if (!fieldValues.ContainsKey(cell))
                        {
                            CellsSelectorItem item = new CellsSelectorItem(cell, _format) { IsMissing = true };
                            _items.Add(item);
                            // This check always passes because the cell comes from _values; every
                            // missing item therefore starts selected.
                            if (_values.Contains(cell))
                            {
                                item.IsSelected = true;
                            }
                        }
                    }
                }
            }
            else // values bound from outside
            {
                // In list mode no counts are known, so each given value becomes a plain item and
                // selection state lives in lstValues rather than on the items.
                foreach (var cell in _values)
                {
                    CellsSelectorItem item = new CellsSelectorItem(cell, _format);
                    _items.Add(item);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Displays the values.
        /// </summary>
        private async Task PrepareAndShowValues(Morph.CSContracts.CellSet values)
        {
            // Without a column name nothing is prepared and the previous display stays.
            if (!string.IsNullOrEmpty(_columnName))
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, gridControls, grdCount);
                WpfUtil.SetVisibility(IsCalculated, bdrChkSel);
                WpfUtil.SetVisibility(!IsCalculated, pnlValues);

                _ctsProgress?.Cancel();
                _ctsProgress = new CancellationTokenSource();
                ShowProgressIndicator("ProgressMessageGettingData ...", true, _ctsProgress.Token);

                _cts?.Cancel();
                _cts = new CancellationTokenSource();

                try
                {
                    OnProcessingStarted(EventArgs.Empty);
                    var msg = await PrepareValuesInternal(values, _cts.Token);
                    // On a data error the progress indicator and the wait cursor set above are
                    // reset before the method returns early.
                    if(!string.IsNullOrEmpty(msg))
                    {
                        HideProgressIndicator();
                        Mouse.OverrideCursor = null;
                        Dispatcher.Invoke(() =>
                        {
                            OnGetDataError(msg);
                        });
                        return;
                    }

                    await ShowValuesInternal(false, _cts.Token);
                }
                catch (AggregateException) { Mouse.OverrideCursor = null; return; }
                catch (OperationCanceledException) { Mouse.OverrideCursor = null; return; }
                finally
                {
                    OnProcessingCompleted(EventArgs.Empty);
                }
                // Hiding the indicator also restores the visibility of the calculated grid or the
                // list panel, so it has to come after ShowValuesInternal has filled them.
                HideProgressIndicator();
                Mouse.OverrideCursor = null;

                if (AutoFocus)
                {
                    SetAutoFocus();
                }
            }
        }

        /// <summary>
        /// Applies the filter, sorts the items and displays them
        /// </summary>
        public async Task ShowValuesInternal(bool withProgress, CancellationToken token)
        {
            try
            {
                string filter = ctlFilter.Text;
                IsEnabled = false;

                if (withProgress)
                {
                    _ctsProgress?.Cancel();
                    _ctsProgress = new CancellationTokenSource();
                    ShowProgressIndicator("ProgressMessageShowingValues", true, _ctsProgress.Token);
                }

                // Filtering and sorting run on a thread-pool thread, so the filter text is read
                // into a local first. _displayItems is rebuilt in place there, which is why the
                // control is disabled until the task returns.
                await Task.Run(() => { FilterAndSortValues(filter, token); }, token);

                if (withProgress)
                {
                    HideProgressIndicator();
                }

                IsEnabled = true;

                // A cancelled run leaves _displayItems partly filled and unsorted, so it must not
                // be pushed to the grid or list; the newer run that cancelled this one will
                // display its own result.
                if (token.IsCancellationRequested)
                    return;

                if (IsCalculated)
                {
                    grdValues.SetItems(new List<CellsSelectorItem>(_displayItems));
                }
                else
                {
                    lstValues.Items.Clear();
                    _displayItems.ForEach((i) => lstValues.Items.Add(i));
                }

                ShowCount();
            }
            catch (Exception ex)
            {
                if(withProgress)
                    HideProgressIndicator();
                IsEnabled = true;
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// The routine for actually filtering and sorting the values.
        /// It does not show the values, just prepares the internal filtered and sorted displaying list.
        /// </summary>
        public void FilterAndSortValues(string filter, CancellationToken token)
        {
            // _displayItems is reused rather than replaced; the grid holds its own copy, so it
            // does not see it emptied and refilled; a cancelled pass returns before sorting.
            _displayItems.Clear();

            // first filter by view mode
            if (this.ViewMode == CellViewMode.All)
            {
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    _displayItems.Add(_items[i]);
                    if (token.IsCancellationRequested)
                        break;
                }
            }
            else if (ViewMode == CellViewMode.Selected)
            {
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    if (_items[i].IsSelected)
                        _displayItems.Add(_items[i]);
                    if (token.IsCancellationRequested)
                        break;
                }
            }
            else if (ViewMode == CellViewMode.NotSelected)
            {
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    if (!_items[i].IsSelected)
                        _displayItems.Add(_items[i]);
                    if (token.IsCancellationRequested)
                        break;
                }
            }
            else if (ViewMode == CellViewMode.Missing)
            {
                for (int i = 0; i <= _items.Count - 1; i++)
                {
                    if (_items[i].IsMissing)
                        _displayItems.Add(_items[i]);
                    if (token.IsCancellationRequested)
                        break;
                }
            }

            // Than filter by string
            if (!string.IsNullOrEmpty(filter))
            {
                // Walking backwards lets RemoveAt drop items without shifting the ones still to be
                // checked. The match is a case-insensitive substring of the cell's text in the
                // current culture; for example the filter "ab" keeps "Cab" and "ABC".
                for (int i = _displayItems.Count - 1; i >= 0; i--)
                {
                    if (!_displayItems[i].Cell.ToString().Contains(filter, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _displayItems.RemoveAt(i);
                    }
                    if (token.IsCancellationRequested)
                        break;
                }
            }

            // Sorting is skipped after cancellation because the list is incomplete and will be
            // discarded by the caller.
            if (token.IsCancellationRequested)
                return;

            // And sort
            _displayItems.Sort(new CellsSelectorItemComparer(_sortMode));
        }

        /// <summary>
        /// Returns the field values and their frequency of the current column in a Dictionary. If not calculating values returns null.
        /// </summary>
        private Dictionary<Cell, int> GetFieldValues(CancellationToken token)
        {
            if (IsCalculated)
            {
                // FindField returns an F# option; when the column is absent no dictionary is
                // returned and the calculated item list stays empty.
                var f = _data.FindField(_columnName);
                if (OptionExt.IsSome(f))
                {
                    var uniqueValues = f.Value.GetUniqueValuesWithCounts(token);
                    Dictionary<Cell, int> dict = new Dictionary<Cell, int>();
                    // The unique-values result holds two parallel arrays, cells and their counts,
                    // matched by index. Dictionary.Add throws if a cell appears twice, so the
                    // arrays are expected to hold distinct cells.
                    for (int i = 0; i <= uniqueValues.Item1.Length - 1; i++)
                        dict.Add(uniqueValues.Item1[i], uniqueValues.Item2[i]);
                    return dict;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows the selected and all item count
        /// </summary>
        private void ShowCount()
        {
            // The selected count comes from _values; the total shown in calculated mode is the
            // displayed count after filtering, not the number of distinct values.
            tbSelected.Text = Localizer.Localize("ControlsSelectedCount") + (_values == null ? "0" : _values.Count.ToString("N0"));

            if (IsCalculated)
            {
                tbCount.Text = Localizer.Localize("ControlsAllCount") + (_displayItems == null ? "0" : _displayItems.Count.ToString("N0"));
            }
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(IsCalculated, tbCount);
        }

        /// <summary>
        /// Sets availability of the Remove button according to the current selection
        /// </summary>
        private void SetRemoveButtonAvailability()
        {
            btnRemove.IsEnabled = lstValues.SelectedItems.Count > 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the displaying is optimized using calculated data
        /// </summary>
        public bool IsCalculated
        {
            // The control has two modes keyed off this: with a dataset, items come from the
            // column's distinct values with counts and show in grdValues; without one, only the
            // given values are listed in lstValues and can be removed. Assigning _data before or
            // after an Initialize call switches every branch below.
            get { return _data != null; }
        }

        /// <summary>
        /// Indicates if there was an error while getting data
        /// </summary>
        public bool IsGetDataError { get; private set; }

        /// <summary>
        /// Selected values
        /// </summary>
        public Morph.CSContracts.CellSet Values
        {
            get { return _values; }
        }

        private bool HasItems
        {
            get
            {
                return !CollectionUtil.IsEnumerableNullOrEmpty(_items);
            }
        }

        private bool HasSelectedItems
        {
            get
            {
                return _items?.Any(b => b.IsSelected) ?? false;
            }
        }

        private bool HasMissingItems
        {
            get
            {
                return _items?.Any(b => b.IsMissing) ?? false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>Cancels all background tasks</summary>
        private void Cancel()
        {
            _cts?.Cancel();
            _ctsProgress?.Cancel();
        }

        /// <summary>Cancels all background tasks</summary>
        public void Dispose()
        {
            Cancel();
        }

        #endregion

        #region Visuals

        /// <summary>
        /// Sets the values list height
        /// </summary>
        public void SetListHeight(int value)
        {
            bdrChkSel.Height = value;
            ctlProgress.Height = value;
            pnlValues.Height = value;
        }

        /// <summary>
        /// Sets the values list size to autosize
        /// </summary>
        public void SetListAutoSize()
        {
            // Auto-size gives the list row the remaining space and clears the fixed border height
            // set by SetListHeight.
            rowCellsSelector.Height = new GridLength(1, GridUnitType.Star);
            bdrChkSel.Height = double.NaN;
        }

        /// <summary>
        /// Sets the progress text
        /// </summary>
        public void SetProgressText(string text)
        {
            ctlProgress.Text = text;
        }

        #endregion

        #region Sort and Filter commands

        /// <summary>
        /// The sort mode property
        /// </summary>
        public CellSortMode SortMode
        {
            get { return _sortMode; }
            set
            {
                _sortMode = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// Sets the sort mode
        /// </summary>
        private async void SetSortMode(CellSortMode sortMode)
        {
            try
            {
                // The sort mode is set before the redisplay because FilterAndSortValues reads
                // _sortMode when it builds the comparer.
                SortMode = sortMode;
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                OnProcessingStarted(EventArgs.Empty);
                await ShowValuesInternal(true, _cts.Token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                OnProcessingCompleted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handle double click on columns for switching the sort column 
        /// </summary>
        private void HandleColumnDoubleClick(int col)
        {
            // column 0: sort by value
            if (col == 0 && _sortMode != CellSortMode.ByValue)
            {
                SetSortMode(CellSortMode.ByValue);
                return;
            }
            // last column: sort by count
            if (col == grdValues.Columns.Count - 1 && _sortMode != CellSortMode.ByCount)
            {
                SetSortMode(CellSortMode.ByCount);
            }
        }

        /// <summary>
        /// The view mode property
        /// </summary>
        public CellViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                _viewMode = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// Sets the view mode
        /// </summary>
        private async void SetViewMode(CellViewMode viewMode)
        {
            try
            {
                // The view mode is set first because FilterAndSortValues chooses items by
                // ViewMode.
                ViewMode = viewMode;
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                OnProcessingStarted(EventArgs.Empty);
                await ShowValuesInternal(true, _cts.Token);
            }
            catch (OperationCanceledException) { }
            finally
            {
                OnProcessingCompleted(EventArgs.Empty);
            }
        }

        private bool CanCopyAll
        {
            get
            {
                if (IsCalculated)
                    return !CollectionUtil.IsEnumerableNullOrEmpty(_displayItems);
                else
                    return !CollectionUtil.IsEnumerableNullOrEmpty(_values);
            }
        }

        private bool CanCopySelected
        {
            get
            {
                if (IsCalculated)
                    return HasSelectedItems;
                else
                    return !CollectionUtil.IsListNullOrEmpty(lstValues.SelectedItems);
            }
        }

        /// <summary>
        /// Copy all items to clipboard.
        /// If available, only displayed items are copied, otherwise it's all the values. 
        /// </summary>
        private void CopyAll()
        {
            // In calculated mode only the currently displayed items are copied, so the filter and
            // view mode limit the output; in list mode all values are copied.
            if (IsCalculated)
                ClipboardExporter.CopyCellsAsync(_displayItems.Select(b => b.Cell), Window.GetWindow(this));
            else
                ClipboardExporter.CopyCellsAsync(_values, Window.GetWindow(this));
        }

        /// <summary>
        /// Copy selected items to clipboard
        /// </summary>
        private void CopySelected()
        {
            // In calculated mode only selected items that are also displayed are copied, although
            // CanCopySelected checks all items.
            if (IsCalculated)
                ClipboardExporter.CopyCellsAsync(_displayItems.Where(b => b.IsSelected).Select(b => b.Cell), Window.GetWindow(this));
            else
                ClipboardExporter.CopyCellsAsync(lstValues.SelectedItems.Cast<CellsSelectorItem>().Select(b => b.Cell), Window.GetWindow(this));
        }

        /// <summary>
        /// CanExecute property for ShowMissing setting
        /// </summary>
        public bool AllowMissing
        {
            get { return _allowMissing; }
            set
            {
                _allowMissing = value;
                UpdateCommands();
            }
        }

        /// <summary>
        /// CanExecute property for PasteSelection setting
        /// </summary>
        public bool AllowPaste
        {
            get { return _allowPaste; }
            set
            {
                _allowPaste = value;
                UpdateCommands();
            }
        }

        public static bool CanPaste
        {
            get
            {
                return WpfUtil.ClipboardContainsText();
            }
        }

        /// <summary>
        /// Pastes from clipboard, selects and displays
        /// </summary>
        public async void PasteSelection()
        {
            if (!CanPaste)
                return;

            try
            {
                DecimalSeparator decimalSep = Global.Configuration.Preferences.GetNumberSeparator();

                // Show dialog: this version's separator prompt (App.Controls.TextSeparatorDialog) asks for the
                // separator and whether to replace; the numbers keep the preferences' decimal separator,
                // the default thousand separator, and no header row.
                TextSeparatorType textSeparator;
                ThousandSeparator thousandSeparator = ThousandSeparator.Default;
                bool isRowZeroHeaders = false;
                bool replaceValues;
                if (App.Controls.TextSeparatorDialog.PromptSeparator(out textSeparator, out replaceValues, null, null, Window.GetWindow(this)))
                {
                    var text = Clipboard.GetText();
                    if (!string.IsNullOrEmpty(text))
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        // Empty entries are dropped, so consecutive separators or a trailing
                        // separator do not add empty cells.
                        var parsed = text.Split(TextSeparator.TextSeparatorToString(textSeparator), StringSplitOptions.RemoveEmptyEntries);

                        // When the first row is a header, one entry means nothing but the header
                        // was pasted.
                        if (CollectionUtil.IsListNullOrEmpty(parsed) || (isRowZeroHeaders && parsed.Length == 1))
                        {
                            Mouse.OverrideCursor = null;
                            MessageDialogs.ShowInformation("NothingPasted", this);
                            return;
                        }

                        char decSeparator = TextUtil.DecimalSeparatorToChar(decimalSep);
                        CultureInfo ci = TextUtil.CreateCultureInfo(decimalSep, thousandSeparator);

                        var afield = new List<Cell>();
                        // Starting at 1 skips the header row; every other entry is parsed with the
                        // chosen decimal and thousand separators.
                        for (int i = isRowZeroHeaders ? 1 : 0; i <= parsed.Length - 1; i++)
                        {
                            var cell = Cell.ParseNew(parsed[i], ci, decSeparator);
                            afield.Add(cell);
                        }

                        // Replace builds a new set from the distinct pasted cells; otherwise they
                        // are added to the current set; the baseline saved before the paste is
                        // kept after re-preparing.
                        if (replaceValues)
                        {
                            var tmp = new CellSet();
                            foreach (var item in afield.Distinct())
                                tmp.Add(item);
                            _values = tmp;
                        }
                        else
                        {
                            foreach (var item in afield.Distinct())
                                _values.Add(item);
                        }

                        Mouse.OverrideCursor = null;
                        // Re-preparing rebuilds all items from the dataset so the pasted cells
                        // show as selected, or as missing if the column lacks them.
                        var savedValues = _savedValues;
                        await PrepareAndShowValues(_values);
                        _savedValues = savedValues;
                        _valuesChanged = true;
                        OnSelectionChanged(EventArgs.Empty);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError("ErrorPastingValues" + ex.Message, this);
            }
        }

        #endregion

        #region Progress indicator

        /// <summary>
        /// Shows the progress indicator
        /// </summary>
        private async void ShowProgressIndicator(string text, bool hideControls, CancellationToken token)
        {
            try
            {
                // The short delay keeps the indicator from flashing for fast operations; if the
                // token is cancelled during the delay, the indicator is never shown and the catch
                // restores the normal panels.
                await Task.Delay(50, token);

                if (!token.IsCancellationRequested)
                {
                    ctlProgress.Text = text;
                    WpfUtil.SetVisibility(true, ctlProgress);
                    WpfUtil.SetVisibility(false, bdrChkSel, pnlValues, grdCount);
                    if (hideControls)
                        WpfUtil.SetVisibility(false, gridControls);
                }
            }
            catch (OperationCanceledException) { HideProgressIndicator(); }
            catch (Exception) { HideProgressIndicator(); }
        }

        /// <summary>
        /// Hides the progress indicator
        /// </summary>
        private void HideProgressIndicator()
        {
            // _ctsProgress is dereferenced without a null check, so this must only run after a
            // progress token source was created by PrepareAndShowValues or ShowValuesInternal.
            // Cancelling it also stops a ShowProgressIndicator still waiting out its delay, so the
            // indicator does not appear after the work has finished.
            _ctsProgress.Cancel();
            WpfUtil.SetVisibility(false, ctlProgress);

            if (IsCalculated)
            {
                WpfUtil.SetVisibility(true, bdrChkSel, grdCount, gridControls);
                WpfUtil.SetVisibility(false, pnlValues);
            }
            else
            {
                WpfUtil.SetVisibility(true, pnlValues, grdCount, gridControls);
                WpfUtil.SetVisibility(false, bdrChkSel);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when item selection changes
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Fires when long processing starts
        /// </summary>
        public event EventHandler ProcessingStarted;

        /// <summary>
        /// Fires when long processing completed
        /// </summary>
        public event EventHandler ProcessingCompleted;

        /// <summary>
        /// Fires when an error occurs trying to get the data for optimizing the control
        /// </summary>
        public event StringEventHandler GetDataError;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

        protected virtual void OnProcessingStarted(EventArgs e)
        {
            if (ProcessingStarted != null)
                ProcessingStarted(this, e);
        }

        protected virtual void OnProcessingCompleted(EventArgs e)
        {
            if (ProcessingCompleted != null)
                ProcessingCompleted(this, e);
        }

        protected virtual void OnGetDataError(StringEventArgs e)
        {
            if (GetDataError != null)
                GetDataError(this, e);
        }
        protected virtual void OnGetDataError(string msg)
        {
            OnGetDataError(new StringEventArgs(msg));
        }

        #endregion

        /// <summary>
        /// Toggles the legacy CSV parser.
        /// </summary>
        public static bool UseLegacyCsvParser { get; set; }

    }
}
