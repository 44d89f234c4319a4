/*
 * Lets the user pick a set of cells, either from the unique values of one field of a dataset or,
 * when there is no dataset, from the cells that were already selected. The SetDataset overloads
 * store the source, field and format, then LoadDataset copies the preselection, builds projections
 * of the field's unique values, filters them by the search text and pushes the result to one of
 * two lists. With a dataset, a virtual list with check boxes shows the filtered values through
 * provider callbacks wired up in Init; without one, a plain list box shows the selection and lets
 * the user remove entries. Every load or refresh first cancels the previous work through two
 * shared cancellation sources, so only the newest result reaches the UI. CommitChanges compares
 * the selection against a copy taken at load time and hands both to a change recorder.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Views
{
    internal sealed partial class CellSelectionControl : UserControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Current selection; replaced on every load and changed by the check-box handler,
        /// SetAllChecked and the remove button.
        /// </summary>
        private CellSet _SelectedItems;
        /// <summary>
        /// Null means the control runs in the no-dataset mode, where only the selection itself is
        /// listed.
        /// </summary>
        private Dataset _Dataset;
        private string _DataFieldName = string.Empty;
        private ColumnFormat _Format;
        /// <summary>
        /// Projection over the unique values of the chosen field; null when there is no dataset or
        /// the field is not found.
        /// </summary>
        private Projection<Cell> _dataProjection;
        /// <summary>
        /// Selected cells that are absent from the field's unique values; when the field is missing
        /// it holds the whole selection.
        /// </summary>
        private Projection<Cell> _SelectedOnlyProjection;
        /// <summary>
        /// Set by any user change to the selection and cleared only by ClearChanges; CommitChanges
        /// records nothing while it is false.
        /// </summary>
        private bool _SelectionChanged;
        /// <summary>
        /// Copy of the selection taken at load time, used as the "before" state of a recorded
        /// change.
        /// </summary>
        private CellSet _SelectionBackup;
        /// <summary>
        /// Items behind the virtual check-box list, indexed by the list's item indexes; null in the
        /// no-dataset mode.
        /// </summary>
        private IList<Cell> _VisibleItems;
        /// <summary>
        /// Cancels background filtering and projection building when a newer load or refresh
        /// starts.
        /// </summary>
        private CancellationTokenSource _VisibleItemsComputationCts;
        /// <summary>
        /// Cancels the delayed busy indicator so it cannot appear after the work has finished.
        /// </summary>
        private CancellationTokenSource _LoadingIndicatorCts;
        private bool _LoadCompleted;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Init is skipped in the designer, so the provider callbacks are only wired up at run
        /// time.
        /// </summary>
        public CellSelectionControl()
        {
            InitializeComponent();
            if (!WpfUtil.IsDesignMode())
                Init();
        }

        #endregion Ctor

        #region Public Properties

        /// <summary>
        /// Defaults to true; when set, the search box takes focus after a load if the window is
        /// active and the control is visible.
        /// </summary>
        public bool FocusOnLoad
        {
            get;
            set;
        } = true;

        #endregion Public Properties

        #region Public Methods

        public void SetDataset(CellSet preselectedElements, MetaDataset source, string fieldName, ColumnFormat columnFormat)
        {
            // A null source gives a null dataset, which puts the control in the no-dataset mode.
            var srcSet = source?.Dataset;

            SetDataset(preselectedElements, srcSet, fieldName, columnFormat);
        }

        public void SetDataset(CellSet preselectedElements, Dataset source, string fieldName, ColumnFormat columnFormat)
        {
            _Dataset = source;
            _DataFieldName = fieldName;
            _Format = columnFormat;

            LoadDataset(preselectedElements, null);
        }

        /// <summary>
        /// The dataset is cleared here and only set once the callback completes inside LoadDataset,
        /// so the list-box layout is shown while it loads.
        /// </summary>
        public void SetDataset(CellSet preselectedElements, Func<Task<Dataset>> clientForLaterLoad, string field, ColumnFormat columnFormat)
        {
            _DataFieldName = field;
            _Format = columnFormat;
            _Dataset = null;

            LoadDataset(preselectedElements, clientForLaterLoad);
        }

        public void CommitChanges(ChangeRecorder recorder)
        {
            // The backup only exists after a load has started; before that there is nothing to
            // record.
            if (_SelectionBackup == null)
                return;

            if (_SelectionChanged)
                recorder.RecordChange(StringResources.GetString(1620344854), _SelectionBackup, _SelectedItems);
        }

        /// <summary>
        /// Only resets the flag; the backup stays the load-time copy, so a later commit still
        /// compares against that state.
        /// </summary>
        public void ClearChanges()
        {
            _SelectionChanged = false;
        }

        public void FocusSearch()
        {
            searchBox.Focus();
        }

        public bool HasDataset()
        {
            return _Dataset != null;
        }

        public bool IsLoadCompleted()
        {
            return _LoadCompleted;
        }

        public CellSet GetSelectedCells()
        {
            return _SelectedItems;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Connects the virtual list to this control: it asks for text, note, tooltip and checked
        /// state by index, and reports check changes back here.
        /// </summary>
        private void Init()
        {
            itemList.SetTextProvider(i => GetText(i));
            itemList.SetNoteProvider(i => GetNote(i));
            itemList.SetToolTipProvider(i => GetToolTip(i));
            itemList.SetCheckedProvider(i => IsChecked(i));
            itemList.SetCheckedChangedHandler((index, newValue) =>
            {
                // Indexes refer to _VisibleItems, so a check change is ignored when no list is
                // applied or the index lies past its end.
                if (_VisibleItems == null)
                    return;

                if (!IsItemValidInVisibleItems(index, "handling selected items changed"))
                    return;

                Cell cell = _VisibleItems[index];

                if (newValue)
                    _SelectedItems.Add(cell);
                else
                    _SelectedItems.Remove(cell);

                // The flag and the event come before the labels so listeners and CommitChanges see
                // the change as soon as the set is updated.
                _SelectionChanged = true;

                OnSelectionChanged(EventArgs.Empty);
                UpdateLabels();
            });
        }

        /// <summary>
        /// Returns the display string of the item at the given index.
        /// </summary>
        private string GetText(int itemIndex)
        {
            if (_VisibleItems == null)
                return string.Empty;

            if (!IsItemValidInVisibleItems(itemIndex, "returning its text"))
                return string.Empty;

            var cell = _VisibleItems[itemIndex];
            if (cell.IsError)
                return "ERROR";

            // Mnemonic markers and line breaks are removed so each value displays as a single
            // plain line.
            return StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(cell.ToString()));
        }

        /// <summary>
        /// Returns the note of the item at the given index: the formatted value for date columns
        /// and the error text for error cells.
        /// </summary>
        private string GetNote(int itemIndex)
        {
            if (_VisibleItems == null)
                return string.Empty;

            if (!IsItemValidInVisibleItems(itemIndex, "returning its note"))
                return string.Empty;

            var cell = _VisibleItems[itemIndex];

            // Only date columns and error cells get a note; any other cell returns an empty note.
            if (!ContractsUtil.IsDateColumnFormat(_Format) && !cell.IsError)
                return string.Empty;

            if (cell.IsError)
                return WpfUtil.RemoveMnemonic(cell.ToString());

            // Dates are formatted with the column format and a null culture; error cells take the
            // branch above and show their error text instead.
            return WpfUtil.RemoveMnemonic(ContractsUtil.GetCellText(cell, _Format, (CultureInfo)null));
        }

        /// <summary>
        /// Returns the tooltip of the item at the given index, which is only set for error cells.
        /// </summary>
        private string GetToolTip(int itemIndex)
        {
            if (_VisibleItems == null)
                return null;

            // Same bounds guard as the other providers; the logged context text comes from the
            // resources.
            if (!IsItemValidInVisibleItems(itemIndex, StringResources.GetString(1620377189)))
                return null;

            var cell = _VisibleItems[itemIndex];
            if (cell.IsError)
                return WpfUtil.RemoveMnemonic(cell.ToString());

            return null;
        }

        /// <summary>
        /// Returns whether the item at the given index is selected.
        /// </summary>
        private bool IsChecked(int itemIndex)
        {
            if (_VisibleItems == null)
                return false;

            if (!IsItemValidInVisibleItems(itemIndex, "returning its checked-state"))
                return false;

            Cell item = _VisibleItems[itemIndex];
            // The checked state is read from the selection set itself, so it stays correct after
            // filtering changes which items are visible.
            return _SelectedItems.Contains(item);
        }

        private void RefocusElementsBox()
        {
            var window = Window.GetWindow(this);

            // Focus is only moved when the window is active and the control is visible.
            if (window != null && window.IsActive && IsVisible)
                searchBox.Focus();
        }

        /// <summary>
        /// An index past the last visible item is logged with the caller's context and rejected, so
        /// the providers fall back to empty, null or false results.
        /// </summary>
        private bool IsItemValidInVisibleItems(int itemIndex, string context)
        {
            if (itemIndex > _VisibleItems.Count - 1)
            {
                ErrorLogger.Record("Detected item index going out of bounds while " + context + " in CellSelectionControl.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fire-and-forget: waits 50 ms before showing the busy message, so work that finishes
        /// sooner never flashes it. HideBusyIndicator cancels the token to stop a pending show.
        /// </summary>
        private async void ShowBusyIndicatorDelayed(CancellationToken token, bool hideFilters)
        {
            try
            {
                await Task.Delay(50, token);

                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, busyMessage);
                    WpfUtil.SetVisibility(false, listBorder, listPanel, bodyGrid);

                    // Only a full load hides the filter and content areas; a refresh keeps the
                    // filters visible while the list is rebuilt.
                    if (hideFilters)
                        WpfUtil.SetVisibility(false, filterPanel, contentGrid);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void HideBusyIndicator()
        {
            // Cancelling first stops a delayed show that has not fired yet from covering the list
            // again after this method returns.
            _LoadingIndicatorCts.Cancel();
            WpfUtil.SetVisibility(false, busyMessage);

            // With a dataset the virtual check-box list is shown; otherwise the list box of
            // selected cells is shown.
            if (HasDataset())
            {
                WpfUtil.SetVisibility(true, listBorder, bodyGrid, filterPanel, contentGrid);
                WpfUtil.SetVisibility(false, listPanel);
                return;
            }

            WpfUtil.SetVisibility(true, listPanel, bodyGrid, filterPanel, contentGrid);
            WpfUtil.SetVisibility(false, listBorder);
        }

        /// <summary>
        /// Each keystroke starts a new refresh, which cancels any refresh still running.
        /// </summary>
        private async void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await RefreshItemsAsync();
            }
            catch (Exception ex)
            {
                AppContext2.ReportError(ex, null);
            }
        }

        private void SelectAllToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In the dataset mode this checks every visible, filtered item; in the other mode
                // it only selects the rows of the list box.
                SetAllChecked(true);
            }
            catch (Exception ex)
            {
                AppContext2.ReportError(ex, null);
            }
        }

        private void ClearAllToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetAllChecked(false);
            }
            catch (Exception ex)
            {
                AppContext2.ReportError(ex, null);
            }
        }

        private async void SelectedOnlyCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                await RefreshItemsAsync();
            }
            catch (Exception ex)
            {
                AppContext2.ReportError(ex, null);
            }
        }

        private void CellListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateRemoveButton();
        }

        private async void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Removing items and refreshing resets the list box, so the old index is kept to
            // reselect a nearby row afterwards.
            var index = cellListBox.SelectedIndex;

            foreach (Cell cell in cellListBox.SelectedItems)
                _SelectedItems.Remove(cell);

            _SelectionChanged = true;
            OnSelectionChanged(EventArgs.Empty);

            await RefreshItemsAsync();

            // Clamps the old index to the new count: with five rows and index 4 removed, four rows
            // remain and index 3 is selected; an empty list gives -1, which clears the selection.
            cellListBox.SelectedIndex = index <= cellListBox.Items.Count - 1 ? index : cellListBox.Items.Count - 1;
        }

        /// <summary>
        /// Fire-and-forget load driven by the SetDataset overloads; it returns at once when no
        /// field name is set.
        /// </summary>
        private async void LoadDataset(CellSet preselectedElements, Func<Task<Dataset>> clientForLaterLoad)
        {
            CancelRunningTasks();

            if (string.IsNullOrEmpty(_DataFieldName))
                return;

            Mouse.OverrideCursor = Cursors.Wait;

            WpfUtil.SetVisibility(true, filterPanel, contentGrid, bodyGrid);
            WpfUtil.SetVisibility(HasDataset(), listBorder);
            WpfUtil.SetVisibility(!HasDataset(), listPanel);

            // The handlers are detached while the box is reset so the reset does not start a
            // refresh that would run alongside this load.
            selectedOnlyCheckBox.Checked -= SelectedOnlyCheckBox_CheckedChanged;
            selectedOnlyCheckBox.Unchecked -= SelectedOnlyCheckBox_CheckedChanged;
            selectedOnlyCheckBox.IsChecked = false;
            selectedOnlyCheckBox.Checked += SelectedOnlyCheckBox_CheckedChanged;
            selectedOnlyCheckBox.Unchecked += SelectedOnlyCheckBox_CheckedChanged;

            // New cancellation sources are made after the old ones are cancelled; the busy
            // indicator and the work below use them.
            ResetCancellation();
            ShowBusyIndicatorDelayed(_LoadingIndicatorCts.Token, true);

            var search = searchBox.Text;
            IEnumerable<Cell> visibleItems = null;

            SetLoadCompleted(false);

            try
            {
                await TaskUtil.AddCancellationAndRun(async () =>
                {
                    // The preselection is copied twice: one set to edit and one unchanged backup
                    // for CommitChanges.
                    _SelectedItems = new CellSet((IEnumerable<Cell>)preselectedElements);
                    _SelectionBackup = new CellSet((IEnumerable<Cell>)_SelectedItems);

                    if (clientForLaterLoad != null)
                    {
                        try
                        {
                            // The dataset is only assigned when the callback succeeds, so a
                            // failure leaves the control in the no-dataset mode.
                            _Dataset = await clientForLaterLoad();
                        }
                        catch (Exception ex)
                        {
                            // Marking the load completed here means the LoadCompleted event at the
                            // end is not raised for a failed load; the error is reported through
                            // ErrorRaised instead, using the Dispatcher.
                            SetLoadCompleted(true);
                            Dispatcher.Invoke(() =>
                            {
                                HideBusyIndicator();
                                OnErrorRaised(ex.Message);
                            });
                        }
                    }

                    // Projections must exist before FilterItems, which reads them; the search text
                    // was captured before this work started.
                    CreateProjections(_VisibleItemsComputationCts.Token);
                    visibleItems = FilterItems(false, search, _VisibleItemsComputationCts.Token);
                }, _VisibleItemsComputationCts.Token, TaskCreationOptions.None, 0);
            }
            catch (AggregateException)
            {
                // A cancelled or failed load only resets the cursor and leaves the list and busy
                // state as they are for the next load.
                Mouse.OverrideCursor = null;
                return;
            }
            catch (OperationCanceledException)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            // The panel is shown when some selected cells are not among the field's values, or
            // when the field is missing and the selection is not empty.
            WpfUtil.SetVisibility(!CollectionUtil.IsEnumerableNullOrEmpty<Cell>(_SelectedOnlyProjection), emptyMessagePanel);

            ApplyItems(visibleItems);

            HideBusyIndicator();

            Mouse.OverrideCursor = null;

            if (FocusOnLoad)
                RefocusElementsBox();

            // LoadCompleted fires once per successful load, after the list has been applied.
            if (!IsLoadCompleted())
            {
                SetLoadCompleted(true);
                OnLoadCompleted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reruns only the filter step on the existing projections with the current check box and
        /// search text, then applies the result.
        /// </summary>
        private async Task RefreshItemsAsync()
        {
            CancelRunningTasks();

            // Both UI values are read before the background work starts; IsChecked is assumed
            // never to be null.
            var selectedOnly = selectedOnlyCheckBox.IsChecked.Value;
            var search = searchBox.Text;

            ResetCancellation();
            ShowBusyIndicatorDelayed(_LoadingIndicatorCts.Token, false);

            IEnumerable<Cell> items = null;
            var token = _VisibleItemsComputationCts.Token;

            try
            {
                // FilterItems runs through Task.Factory.StartNew with the new token, so a later
                // refresh can cancel it.
                items = await Task.Factory.StartNew(() => FilterItems(selectedOnly, search, token), token);
            }
            catch (AggregateException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // A newer refresh may have cancelled this one after filtering ended; skipping here
            // keeps its result from overwriting the newer one.
            if (token.IsCancellationRequested)
                return;

            ApplyItems(items);
            HideBusyIndicator();
            searchBox.Focus();
        }

        /// <summary>
        /// In the dataset mode the items must be an IList, since the virtual list reads them by
        /// index; the list box is detached at the same time.
        /// </summary>
        private void ApplyItems(IEnumerable<Cell> items)
        {
            if (HasDataset())
            {
                SetVisibleItems((IList<Cell>)items);
                cellListBox.ItemsSource = null;
            }
            else
            {
                cellListBox.ItemsSource = items;
                SetVisibleItems(null);
                UpdateRemoveButton();
            }

            UpdateLabels();
        }

        private IEnumerable<Cell> FilterItems(bool selectedOnly, string searchText, CancellationToken token)
        {
            // Matching ignores case by lowering both sides; an empty filter matches every cell.
            var filter = searchText.ToLower();
            IEnumerable<Cell> result = null;

            if (HasDataset())
            {
                var projection = selectedOnly ? _SelectedOnlyProjection : _dataProjection;
                if (projection != null)
                {
                    // The filter is applied to the projection in place, so the projection returned
                    // here is the filtered view.
                    if (!string.IsNullOrEmpty(filter))
                        projection.ApplyFilter(cell => cell.ToString().ToLower().Contains(filter), token);
                    else
                        projection.ClearFilter();

                    result = projection;
                }
            }
            else if (_SelectedItems != null)
            {
                var list = new List<Cell>();
                // Without a dataset the selection is scanned directly, checking the token for each
                // cell and returning null when cancelled.
                foreach (Cell cell in (IEnumerable<Cell>)_SelectedItems)
                {
                    if (token.IsCancellationRequested)
                        return null;

                    if (cell.ToString().ToLower().Contains(filter))
                        list.Add(cell);
                }
                result = list;
            }

            return result;
        }

        /// <summary>
        /// Builds the unique-value projection and the projection of selected cells missing from it.
        /// For example, with values {a,b,c} and selection {b,x}, the second projection holds only
        /// x.
        /// </summary>
        private void CreateProjections(CancellationToken token)
        {
            if (HasDataset())
            {
                var field = _Dataset.FindField(_DataFieldName);
                if (OptionExt.IsSome(field))
                {
                    var value = field.Value;
                    // The token is passed to the unique-value scan so a newer load can stop it.
                    _dataProjection = new Projection<Cell>(value.GetUniqueValues(token));

                    if (_SelectedItems.Count > 0)
                    {
                        // A set of the data values makes each membership test in the parallel
                        // query a set lookup rather than a list scan.
                        var dataCells = new CellSet((IList<Cell>)_dataProjection);
                        Cell[] missingCells = ((IEnumerable<Cell>)_SelectedItems).AsParallel().Where(cell => !dataCells.Contains(cell)).ToArray();
                        _SelectedOnlyProjection = new Projection<Cell>(missingCells);
                        return;
                    }

                    _SelectedOnlyProjection = new Projection<Cell>(new Cell[0]);
                    return;
                }

                _dataProjection = null;
                // With a dataset but no matching field, every selected cell counts as missing from
                // the data.
                _SelectedOnlyProjection = new Projection<Cell>(((IEnumerable<Cell>)_SelectedItems).ToArray());
                return;
            }

            _dataProjection = null;
            _SelectedOnlyProjection = null;
        }

        private IList<Cell> GetVisibleItems()
        {
            return _VisibleItems;
        }

        /// <summary>
        /// Updates the item count and redraws the virtual list; null gives an empty list.
        /// </summary>
        private void SetVisibleItems(IList<Cell> items)
        {
            _VisibleItems = items;
            itemList.SetItemCount(_VisibleItems == null ? 0 : _VisibleItems.Count);
            itemList.InvalidateItems(true);
        }

        /// <summary>
        /// Only the visible items are affected, so with a search filter active, Select All checks
        /// just the matching values.
        /// </summary>
        private void SetAllChecked(bool check)
        {
            if (HasDataset())
            {
                bool changed = false;

                if (GetVisibleItems() != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Each cell is only added or removed when its state actually changes, so the
                    // change flag and event are raised only when something happened.
                    for (int i = 0; i <= GetVisibleItems().Count - 1; i++)
                    {
                        Cell cell = GetVisibleItems()[i];
                        bool isSelected = _SelectedItems.Contains(cell);

                        if (check && !isSelected)
                        {
                            _SelectedItems.Add(cell);
                            changed = true;
                        }

                        if (!check && isSelected)
                        {
                            _SelectedItems.Remove(cell);
                            changed = true;
                        }
                    }

                    Mouse.OverrideCursor = null;
                }

                if (changed)
                {
                    itemList.RefreshCheckStates();
                    UpdateLabels();
                    _SelectionChanged = true;
                    OnSelectionChanged(EventArgs.Empty);
                }
            }
            else
            {
                // Without a dataset this only changes the list box's row selection, which the
                // remove button and copy commands use.
                if (check)
                {
                    cellListBox.SelectAll();
                    return;
                }

                cellListBox.UnselectAll();
            }
        }

        private void UpdateLabels()
        {
            // Shows the selected count, or a fallback resource text when there is no selection set
            // yet.
            selectedCountText.Text = StringResources.GetString(1620377465) + (_SelectedItems == null ? StringResources.GetString(1620377447) : _SelectedItems.Count.ToString(StringResources.GetString(1620377454)));

            // The total counts the visible, filtered items, and is only shown in the dataset mode.
            if (HasDataset())
                totalCountText.Text = StringResources.GetString(1620377375) + (GetVisibleItems() == null ? StringResources.GetString(1620377447) : GetVisibleItems().Count.ToString(StringResources.GetString(1620377454)));

            WpfUtil.SetVisibility(HasDataset(), totalCountText);
        }

        private void UpdateRemoveButton()
        {
            removeButton.IsEnabled = cellListBox.SelectedItems.Count > 0;
        }

        private void SetLoadCompleted(bool value)
        {
            _LoadCompleted = value;
        }

        /// <summary>
        /// Returns the selected cells that are also visible, or null when either collection is null
        /// or empty.
        /// </summary>
        private IEnumerable<Cell> GetVisibleSelectedItems()
        {
            if (!CollectionUtil.IsEnumerableNullOrEmpty<Cell>(GetVisibleItems()) && !CollectionUtil.IsEnumerableNullOrEmpty<Cell>(_SelectedItems))
                return ((IEnumerable<Cell>)_SelectedItems).Where(cell => GetVisibleItems().Contains(cell));

            return null;
        }

        /// <summary>
        /// Same test as GetVisibleSelectedItems but stops at the first match.
        /// </summary>
        private bool HasVisibleSelectedItems() =>
            !CollectionUtil.IsEnumerableNullOrEmpty<Cell>(GetVisibleItems()) && !CollectionUtil.IsEnumerableNullOrEmpty<Cell>(_SelectedItems) && ((IEnumerable<Cell>)_SelectedItems).Any(cell => GetVisibleItems().Contains(cell));

        /// <summary>
        /// With a dataset all visible items are copied; without one the whole selection is.
        /// </summary>
        private bool CanCopyAll()
        {
            if (HasDataset())
                return !CollectionUtil.IsEnumerableNullOrEmpty<Cell>(GetVisibleItems());
            else
                return !CollectionUtil.IsEnumerableNullOrEmpty<Cell>(_SelectedItems);
        }

        /// <summary>
        /// With a dataset the selection must contain at least one visible item; otherwise the list
        /// box needs selected rows.
        /// </summary>
        private bool CanCopySelected()
        {
            if (HasDataset())
                return HasVisibleSelectedItems();
            else
                return !CollectionUtil.IsListNullOrEmpty(cellListBox.SelectedItems);
        }

        private void CopyAll()
        {
            if (HasDataset())
                ClipboardHelper.CopyCells(GetVisibleItems());
            else
                ClipboardHelper.CopyCells(_SelectedItems);
        }

        private void CopySelected()
        {
            if (HasDataset())
                ClipboardHelper.CopyCells(GetVisibleSelectedItems());
            else
                ClipboardHelper.CopyCells(cellListBox.SelectedItems.Cast<Cell>());
        }

        /// <summary>
        /// The sources are replaced after cancelling, so work still holding an old token stays
        /// cancelled.
        /// </summary>
        private void ResetCancellation()
        {
            CancelRunningTasks();
            _VisibleItemsComputationCts = new CancellationTokenSource();
            _LoadingIndicatorCts = new CancellationTokenSource();
        }

        private void CancelRunningTasks()
        {
            _VisibleItemsComputationCts?.Cancel(); // Cancelling this will cancel the building of items in memory
            _LoadingIndicatorCts?.Cancel();        // Cancelling this will cancel showing the loading indicator
        }

        /// <summary>
        /// Cancels pending filtering and any busy indicator still waiting to show.
        /// </summary>
        public void Dispose()
        {
            CancelRunningTasks();
        }

        /// <summary>
        /// The same height goes to the list, the busy message and the list panel, so switching
        /// between them does not change the layout.
        /// </summary>
        public void SetHeight(int height)
        {
            listBorder.Height = height;
            busyMessage.Height = height;
            listPanel.Height = height;
        }

        public void ResetHeight()
        {
            // Only the row and the list border are reset; the busy message and list panel keep any
            // height set by SetHeight.
            contentRow.Height = new GridLength(1.0, GridUnitType.Star);
            listBorder.Height = double.NaN;
        }

        public void SetBusyMessage(string text)
        {
            busyMessage.Text = text;
        }
        #endregion Private Methods

        #region Notifications

        public event EventHandler SelectionChanged;

        public event EventHandler LoadCompleted;

        public event StringEventHandler ErrorRaised;

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected void OnLoadCompleted(EventArgs e)
        {
            LoadCompleted?.Invoke(this, e);
        }

        protected void OnErrorRaised(StringEventArgs e)
        {
            ErrorRaised?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps plain text, such as the message of a failed dataset load, in event arguments.
        /// </summary>
        protected void OnErrorRaised(string text)
        {
            OnErrorRaised(new StringEventArgs(text));
        }

        #endregion Notifications

        /// <summary>
        /// The copy commands are enabled each time the menu opens, so they follow the current mode,
        /// filter and selection.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            WpfUtil.EnableControls(CanCopyAll(), copyAllMenuItem);

            WpfUtil.EnableControls(CanCopySelected(), copySelectedMenuItem);
        }

        private void CopyAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopyAll();
        }

        private void CopySelectedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopySelected();
        }
    }
}
