namespace App.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    /// <summary>
    /// Interaction logic for ReplaceSetEditor.xaml
    /// </summary>
    internal sealed partial class ReplaceSetEditor : UserControl
    {
        /// <summary>
        /// Working copy of the ReplaceSet that is edited in the grid
        /// </summary>
        private ReplaceSet replaceSet;

        /// <summary>
        /// Dataset to look up the field's values from; null when no dataset was loaded
        /// </summary>
        private Dataset dataset;

        /// <summary>
        /// Field's programmatic name
        /// </summary>
        private string fieldName = string.Empty;

        /// <summary>
        /// Unique values of the field in the dataset
        /// </summary>
        private Projection<Cell> notAFilterProjection;

        /// <summary>
        /// Replaced values which are not found in the dataset
        /// </summary>
        private Projection<Cell> filterProjection;

        /// <summary>
        /// True when the user has changed the replace set
        /// </summary>
        private Boolean isModified;

        /// <summary>
        /// Stays null until a load gets past the empty field-name check, and WriteChangesTo records
        /// nothing while it is null.
        /// </summary>
        private ReplaceSet replaceSetBeforeClosing;

        /// <summary>
        /// Values removed from the replace set, kept with their replacement text
        /// </summary>
        private ReplaceSet missingValues;

        /// <summary>
        /// Backing list for the DataGrid's display
        /// </summary>
        private IList<Cell> backingList;

        // A CancellationTokenSource allows us to request task cancellation.
        private CancellationTokenSource cts;
        /// <summary>
        /// ctsAction only cancels the delayed progress view, while cts cancels the filtering work.
        /// Both are always replaced together.
        /// </summary>
        private CancellationTokenSource ctsAction;

        /// <summary>
        /// Changed only through compare-exchange loops, so handlers added or removed from several
        /// threads are not lost.
        /// </summary>
        private EventHandler EvtUpdate;

        public ReplaceSetEditor()
        {
            this.InitializeComponent();

            // Returns before the grid callbacks are wired, so the designer never runs data code.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // The grid pulls each cell by row index through these callbacks. Each one returns a
            // neutral value while no list is loaded.
            this.CellView.GetAVirtualItem = (index) =>
            {
                if (this.backingList == null) return string.Empty;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "GetAVirtualItem"))
                {
                    return string.Empty;
                }

                var key = this.backingList[index];
                // Error cells show a localized "Error" text here, and the error detail goes to
                // column C.
                if (key.IsError)
                {
                    var errorMessage = this.Localize("Error");
                    return errorMessage;
                }

                // Remove newlines or entire DataGrid.RowHeight grows
                return StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(key.ToString()));
            };

            this.CellView.GetBVirtualItem = (index) =>
            {
                if (this.backingList == null) return string.Empty;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "GetBVirtualItem"))
                {
                    return string.Empty;
                }

                var key = this.backingList[index];
                if (this.replaceSet.ContainsKey(key))
                {
                    return this.replaceSet[key];
                }

                // An unticked row still shows the text it had before, kept in missingValues.
                // Ticking it again starts from an empty string.
                if (this.missingValues.ContainsKey(key))
                {
                    return this.missingValues[key];
                }

                return string.Empty;
            };

            this.CellView.GetCVirtualItem = (index) =>
            {
                if (this.backingList == null) return null;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "GetCVirtualItem"))
                {
                    return null;
                }

                var key = this.backingList[index];
                // Column C carries text only for error cells.
                if (key.IsError)
                {
                    var errorMessage = WpfUtil.RemoveMnemonic(key.ToString());
                    return errorMessage;
                }

                return null;
            };

            this.CellView.GetDVirtualItem = (index) =>
            {
                if (this.backingList == null) return false;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "GetDVirtualItem"))
                {
                    return false;
                }

                var key = this.backingList[index];
                return this.replaceSet.ContainsKey(key);
            };

            this.CellView.SetDVirtualItem = (index, isChecked) =>
            {
                if (this.backingList == null) return;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "SetDVirtualItem"))
                {
                    return;
                }

                var key = this.backingList[index];

                // Check mark checking a row moves it to the replaceSet
                if (isChecked)
                {
                    // Re-ticking takes back the earlier text kept in missingValues, if any.
                    this.replaceSet.Add(key, this.missingValues.ContainsKey(key) ? this.missingValues[key] : string.Empty);

                    // Remove from the missingValues list if it's there
                    if (this.missingValues.ContainsKey(key))
                    {
                        this.missingValues.Remove(key);
                    }
                }
                else // Remove from replace set
                {
                    var value = this.replaceSet[key];
                    this.replaceSet.Remove(key);
                    // Keeps the text so column B can still show it for the unticked row.
                    this.missingValues.Add(key, value);
                }

                this.isModified = true;

                // Listeners are notified before the count text is updated.
                this.OnChanged(System.EventArgs.Empty);
                this.UpdateRecordCount();
            };

            this.CellView.SetBVirtualItem = (index, value) =>
            {
                if (this.backingList == null) return;

                // If we've already asked for a row and the value doesn't exist
                // Something has caused our view to be out-of-sync
                // Show a friendly dialog
                if (!this.ParamAssertWithUIWarning(index, "SetBVirtualItem"))
                {
                    return;
                }

                var key = this.backingList[index];

                // Only rows in the replaceSet take a new value
                if (this.replaceSet.ContainsKey(key))
                {
                    this.replaceSet[key] = value;
                }

                this.isModified = true;

                this.OnChanged(System.EventArgs.Empty);
            };

            this.CellView.RemoveVirtualItem = (index) =>
            {
                if (this.backingList == null) return;

                if (!this.ParamAssertWithUIWarning(index, StringLookup.Get(-1811202245)))
                {
                    return;
                }

                var key = this.backingList[index];

                // Move the row out of the replaceSet and drop it from the view
                var value = this.replaceSet[key];
                this.replaceSet.Remove(key);
                this.missingValues.Add(key, value);
                // The list is shrunk first and then handed back to SetActiveList, so the grid's
                // row count follows. For example, removing index 3 of 10 rows resets the grid to 9
                // rows.
                this.backingList.Remove(key);
                this.SetActiveList(this.backingList);

                this.isModified = true;

                this.OnChanged(System.EventArgs.Empty);
                this.UpdateRecordCount();
            };
        }

        /// <summary>
        /// Populates the table preview
        /// </summary>
        /// <param name="replacements">ReplaceSet to edit</param>
        /// <param name="metaDataset">Dataset</param>
        /// <param name="fieldName">FieldName</param>
        public void LoadData(ReplaceSet replacements, MetaDataset metaDataset, string fieldName)
        {
            // A null metaDataset leaves the editor without a dataset, so only the replace set's
            // keys are shown.
            this.dataset = metaDataset?.Dataset;
            this.fieldName = fieldName;

            this.missingValues = new ReplaceSet();

            // PopulateTask is async void, so LoadData returns before the grid is filled.
            this.PopulateTask(replacements);
        }

        /// <summary>
        /// Records the edited values when anything was changed
        /// </summary>
        /// <param name="recorder">Recorder of the changes</param>
        public void WriteChangesTo(ChangeRecorder recorder)
        {
            if (this.replaceSetBeforeClosing == null)
            {
                return;
            }

            if (this.isModified)
            {
                recorder.Record(StringLookup.Get(-1811201968), this.replaceSetBeforeClosing, this.replaceSet);
            }
        }

        /// <summary>
        /// Drops the pending edits
        /// </summary>
        public void DiscardChanges()
        {
            // Only the flag and the removed values are reset. replaceSet keeps its current
            // entries.
            this.isModified = false;
            this.missingValues = new ReplaceSet();
        }

        /// <summary>
        /// Takes over the stored values after the changes were written
        /// </summary>
        public void CommitChanges()
        {
            // The snapshot is replaced by a copy of the working copy, and the grid is
            // rebound to read from it.
            this.replaceSetBeforeClosing = new ReplaceSet(this.replaceSet);
            this.missingValues = new ReplaceSet();
            this.CellView.SetDataBindings();
            this.isModified = false;
        }

        /// <summary>
        /// Moves the focus to the search box
        /// </summary>
        public void FocusSearch()
        {
            this.SearchInput.Focus();
        }

        /// <summary>
        /// Called when something happened whether it be: check - uncheck - remove - edit
        /// </summary>
        /// <param name="e">The event's args being <see cref="System.EventArgs.Empty"/></param>
        protected void OnChanged(System.EventArgs e)
        {
            this.EvtUpdate?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the localized text for a key
        /// </summary>
        protected string Localize(string key)
        {
            // Never returns null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }

        /// <summary>
        /// Re-runs the search when the search text changes
        /// </summary>
        private void ControlDisplaySettings_PlacementChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.RefreshSearch();
            }
            catch (Exception ex)
            {
                AppShell.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Re-runs the search when the toggle is checked or unchecked
        /// </summary>
        private void ControlDisplaySettings_Cancel(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.RefreshSearch();
            }
            catch (Exception ex)
            {
                AppShell.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Shows a warning when a row index is outside the backing list
        /// </summary>
        private bool ParamAssertWithUIWarning(int index, string caller)
        {
            // Valid indexes run from 0 to Count - 1. With 5 rows, index 5 logs a warning and
            // returns false instead of throwing.
            if (index > this.backingList.Count - 1)
            {
                ErrorLogger.Warn(string.Format(this.Localize(StringLookup.Get(-1811202269)), caller));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the loading view once the action has run for a short while
        /// </summary>
        /// <param name="token">Cancelled when the action has finished</param>
        /// <param name="hideResults">Also hides the search area</param>
        private async void ShowProgressAfterDelay(CancellationToken token, bool hideResults)
        {
            try
            {
                // The loading view appears only when the action runs longer than 50 ms, so quick
                // searches do not flicker. Cancelling the token during the delay throws
                // OperationCanceledException, which is swallowed below.
                await Task.Delay(50, token);
                // Catches a cancellation that lands just as the delay ends.
                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, this.ProgressView);
                    WpfUtil.SetVisibility(false, this.ContentBorder, this.EmptyStateGrid);
                    if (hideResults)
                    {
                        WpfUtil.SetVisibility(false, this.ResultsGrid);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the values of the ReplaceSet and the dataset into the grid
        /// </summary>
        /// <param name="replacements">ReplaceSet to edit</param>
        private async void PopulateTask(ReplaceSet replacements)
        {
            // An empty field name loads nothing and leaves the cursor and the previous sets as
            // they were.
            if (string.IsNullOrEmpty(this.fieldName))
            {
                return;
            }

            // Every exit path below resets the wait cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            WpfUtil.SetVisibility(true, this.ResultsGrid, this.EmptyStateGrid);
            WpfUtil.SetVisibility(true, this.ContentBorder);

            this.CellView.SetDataBinding(!this.HasDataset());

            // Unhook the toggle handlers before resetting IsChecked so that the reset does not
            // start a RefreshSearch in the middle of the load. Removing before adding also keeps
            // repeated loads from attaching the handler twice.
            this.MatchToggle.Checked -= this.ControlDisplaySettings_Cancel;
            this.MatchToggle.Unchecked -= this.ControlDisplaySettings_Cancel;
            this.MatchToggle.IsChecked = false;
            this.MatchToggle.Checked += this.ControlDisplaySettings_Cancel;
            this.MatchToggle.Unchecked += this.ControlDisplaySettings_Cancel;

            // Cancels any running load or search before this one starts.
            this.CreateAndExchangeCancellationTokenSources();
            this.ShowProgressAfterDelay(this.ctsAction.Token, true);

            // Read the search text on the UI thread before the work moves to the background.
            var searchText = this.SearchInput.Text;
            IEnumerable<Cell> results = null;

            try
            {
                await TaskUtil.AddCancellationAndRun(
                    () =>
                    {
                        var token = this.cts.Token;

                        // Work on copies so that a cancelled load leaves the given set untouched
                        this.replaceSet = new ReplaceSet(replacements);
                        // The snapshot is copied from the working copy, so later grid edits to
                        // replaceSet do not reach it. WriteChangesTo records this snapshot as the
                        // old state.
                        this.replaceSetBeforeClosing = new ReplaceSet(this.replaceSet);
                        this.UpdateListsForSearch(token);
                        // The first load always lists the dataset's values, matching the toggle
                        // reset to unchecked above.
                        results = this.FilterRowsTask(false, searchText, token);
                    },
                    this.cts.Token,
                    TaskCreationOptions.None,
                    0);
            }
            catch (AggregateException)
            {
                Mouse.OverrideCursor = null;
                return;
            }
            catch (OperationCanceledException)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            // The toggle is shown only when some replaced values are missing from the dataset.
            // Otherwise switching to them would list nothing.
            WpfUtil.SetVisibility(this.filterProjection != null && this.filterProjection.Length > 0, this.ExportPanel);
            this.ShowResults(results);

            // Cancel ctsAction
            this.ctsAction.Cancel();

            this.HideSpinnersExceptDisplay();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Filters the grid by the search text
        /// </summary>
        private async void RefreshSearch()
        {
            // Read both inputs on the UI thread before the filtering moves off it.
            var isColumnB = this.MatchToggle.IsChecked.Value;
            var searchText = this.SearchInput.Text;

            this.CreateAndExchangeCancellationTokenSources();
            this.ShowProgressAfterDelay(this.ctsAction.Token, false);
            var token = this.cts.Token;

            IEnumerable<Cell> results = null;
            try
            {
                results = await Task.Factory.StartNew(() => this.FilterRowsTask(isColumnB, searchText, token));
            }
            catch (AggregateException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            this.ShowResults(results);
            this.ctsAction.Cancel();
            this.HideSpinnersExceptDisplay();

            // Returns focus to the search box so typing can continue after the grid refreshes.
            this.SearchInput.Focus();
        }

        /// <summary>
        /// Shows the filtered cells and updates the record count
        /// </summary>
        private void ShowResults(IEnumerable<Cell> cells)
        {
            // The cast requires the results to implement IList<Cell>. FilterRowsTask returns
            // either a List<Cell> or the projection itself.
            this.SetActiveList(cells != null ? (IList<Cell>)cells : null);
            this.UpdateRecordCount();
        }

        /// <summary>
        /// Filters the values by the search text
        /// </summary>
        /// <param name="isColumnB">Search the replaced values missing from the dataset instead of the dataset's values</param>
        /// <param name="search">usually the value of the search box</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>filtered set of items</returns>
        private IEnumerable<Cell> FilterRowsTask(Boolean isColumnB, string search, CancellationToken cancellationToken)
        {
            var text = search;
            // Both sides are lowered, so the match ignores case: "AB" matches "xaby".
            text = text.ToLower();
            IEnumerable<Cell> ret = null;

            if (this.HasDataset())
            {
                var projection = isColumnB ? this.filterProjection : this.notAFilterProjection;
                if (projection != null)
                {
                    // If the text isn't blank then set the projection's filter to a new filter
                    if (!string.IsNullOrEmpty(text))
                    {
                        // The filter is set on the shared projection itself. Empty text clears it
                        // so that every value is shown again.
                        projection.ApplyFilter(c => c.ToString().ToLower().Contains(text), cancellationToken);
                    }
                    else
                    {
                        projection.ClearFilter();
                    }

                    ret = projection;
                }
            }
            else if (this.replaceSet != null)
            {
                List<Cell> result = new List<Cell>();
                foreach (var item in this.replaceSet.Keys)
                {
                    // A cancelled search returns null rather than throwing.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    if (item.ToString().ToLower().Contains(text))
                    {
                        result.Add(item);
                    }
                }

                ret = result;
            }

            return ret;
        }

        /// <summary>
        /// Builds the projections the search filters on
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        private void UpdateListsForSearch(CancellationToken cancellationToken)
        {
            if (this.HasDataset())
            {
                FSharpOption<Field> f = this.dataset.FindField(this.fieldName);
                if (OptionExt.IsSome(f))
                {
                    var field = f.Value;

                    this.notAFilterProjection = new Projection<Cell>(field.GetUniqueValues(cancellationToken));

                    var unmanagedCells = new CellSet(this.notAFilterProjection);

                    // Replaced values which the dataset doesn't hold
                    var cells = this.replaceSet.AsParallel().Where((kvp) => !unmanagedCells.Contains(kvp.Key)).Select((kvp) => kvp.Key).ToArray();
                    this.filterProjection = new Projection<Cell>(cells);
                }
                else
                {
                    // When the field is not in the dataset, there are no dataset values, and every
                    // replaced key counts as missing from the dataset.
                    this.notAFilterProjection = null;
                    this.filterProjection = new Projection<Cell>(this.replaceSet.Select((kvp) => kvp.Key).ToArray());
                }
            }
            else
            {
                // Both are null without a dataset; FilterRowsTask then lists the replace set's
                // keys instead.
                this.notAFilterProjection = null;
                this.filterProjection = null;
            }
        }

        private IList<Cell> GetActiveList()
        {
            return this.backingList;
        }

        private void SetActiveList(IList<Cell> iList)
        {
            this.backingList = iList;
            // A null list resets the grid to zero rows.
            this.CellView.ResetDataGrid(this.backingList == null ? 0 : this.backingList.Count);
            this.CellView.RefreshRows(true);
        }

        /// <summary>
        /// Updates table preview's Record Count
        /// </summary>
        private void UpdateRecordCount()
        {
            this.ReplaceCountText.Text = this.Localize(StringLookup.Get(-1811203906)) + (this.replaceSet == null ? StringLookup.Get(-1811203936) : this.replaceSet.Count.ToString(StringLookup.Get(-1811203921)));
            // The filtered count means something only with a dataset, and it is hidden otherwise.
            if (this.HasDataset())
            {
                this.FilteredCountText.Text = this.Localize(StringLookup.Get(-1811203880)) + (this.GetActiveList() == null ? StringLookup.Get(-1811203936) : this.GetActiveList().Count.ToString(StringLookup.Get(-1811203921)));
            }

            WpfUtil.SetVisibility(this.HasDataset(), this.FilteredCountText);
        }

        /// <summary>
        /// Boolean on whether we have a dataset to look up values from
        /// </summary>
        private Boolean HasDataset()
        {
            return this.dataset != null;
        }

        /// <summary>
        /// Gets the active replaceSet
        /// </summary>
        public ReplaceSet GetReplacements()
        {
            return this.replaceSet;
        }

        /// <summary>
        /// Cancels the running tasks, then creates a new CancellationTokenSource of each type
        /// </summary>
        private void CreateAndExchangeCancellationTokenSources()
        {
            this.CancelPending();
            this.cts = new CancellationTokenSource();
            this.ctsAction = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels all existing CancellationTokenSources
        /// </summary>
        public void CancelPending()
        {
            this.cts?.Cancel();
            this.ctsAction?.Cancel();
        }

        /// <summary>
        /// Adds a handler which is called on every change
        /// </summary>
        /// <param name="d">Handler to add</param>
        public void AddChangedHandler(EventHandler d)
        {
            EventHandler orig;
            EventHandler updated;
            do
            {
                orig = this.EvtUpdate;
                updated = (EventHandler)System.Delegate.Combine(orig, d);
            }
            while (orig != System.Threading.Interlocked.CompareExchange(ref this.EvtUpdate, updated, orig));
        }

        /// <summary>
        /// Removes a handler which is called on every change
        /// </summary>
        /// <param name="d">Handler to remove</param>
        public void RemoveChangedHandler(EventHandler d)
        {
            EventHandler orig;
            EventHandler updated;
            do
            {
                orig = this.EvtUpdate;
                // Removing a handler that was never added leaves the list unchanged.
                updated = (EventHandler)System.Delegate.Remove(orig, d);
            }
            while (orig != System.Threading.Interlocked.CompareExchange(ref this.EvtUpdate, updated, orig));
        }

        /// <summary>
        /// Hides the loading view and brings the grid, counts and search back into view
        /// </summary>
        private void HideSpinnersExceptDisplay()
        {
            WpfUtil.SetVisibility(false, this.ProgressView);
            // ResultsGrid is shown again as well, because a load may have hidden it.
            WpfUtil.SetVisibility(true, this.ContentBorder, this.EmptyStateGrid, this.ResultsGrid);
        }
    }
}
