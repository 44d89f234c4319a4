/*
 * Lets the user pick cells of one field and give each a replacement text, keeping the result as a
 * ReplaceSet. Load stores the dataset and field and calls Reload, which copies the incoming set
 * into a working copy and a snapshot on a background task, builds projections of the field's
 * unique values and of leftover keys, then filters and shows them. Search re-runs the filter when
 * the search text or filter toggle changes, and each run cancels the previous one through the
 * shared cancellation sources. The grid callbacks read displayedValues by row and keep
 * additionDict and removedValuesDict in step as rows are checked, edited or removed. WriteChanges
 * then records the snapshot and the working set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using System.Threading.Tasks;
using System.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;

namespace Editors {
    internal sealed partial class CellSelectionPanel : UserControl {
        /// <summary>
        /// Working replacement set: a cell is checked exactly when it is a key here, and the value
        /// is its replacement text.
        /// </summary>
        private ReplaceSet additionDict;
        private Dataset dataset;
        private Projection<Cell> valuesProj, leftoverProj;

        /// <summary>
        /// Set by every check, uncheck, edit or removal; WriteChanges records nothing while it is
        /// false.
        /// </summary>
        private bool hasReplacements = false;

        /// <summary>
        /// Copy of the replacements taken at the last Reload, used as the "before" state in
        /// WriteChanges and as the source Commit rebuilds additionDict from.
        /// </summary>
        private ReplaceSet originalDict;

        /// <summary>
        /// Holds unchecked cells with their last replacement text so GetListValueAt can still show
        /// that text after the cell leaves additionDict.
        /// </summary>
        private ReplaceSet removedValuesDict;
        private IList<Cell> displayedValues;

        /// <summary>
        /// Cancelled by ResetCancellation whenever a new Reload or Search starts, so an older
        /// query's results are dropped.
        /// </summary>
        private CancellationTokenSource queryCancelSource;
        /// <summary>
        /// Cancelling this before the 50 ms delay in ShowLoadingDelayed ends keeps the loading
        /// indicator from appearing at all.
        /// </summary>
        private CancellationTokenSource loadingCancelSource;

        private EventHandler changedHandler;

        private string field = string.Empty;

        public CellSelectionPanel() {
            InitializeComponent();
            // Skipping grid setup in design mode keeps the designer from wiring callbacks that
            // need runtime data.
            if (!WpfUtil.IsDesignMode()) {
                SetupCellGrid();
            }
        }

        /// <param name="defValues">Initial dictionary defined for this field. Cannot be null.</param>
        /// <param name="metaDataset">Current dataset containing this field</param>
        /// <param name="field">Field name. </param>
        public void Load(ReplaceSet defValues, MetaDataset metaDataset, string field) {
            // A null metaDataset leaves the panel in list-only mode, where Filter searches the
            // keys of additionDict instead of a projection.
            this.dataset = metaDataset != null ? metaDataset.Dataset : null;
            this.field = field;
            // Cleared before Reload so unchecked entries from a previous field do not show through
            // GetListValueAt.
            this.removedValuesDict = new ReplaceSet();
            this.Reload(defValues);
        }

        public void WriteChanges(ChangeRecorder e) {
            // Null until a Reload has run its background step, so nothing is recorded for a panel
            // that never loaded a field.
            if (originalDict == null) {
                return;
            }

            if (hasReplacements) {
                e.Add(StringTable.bgw(1647299783), originalDict, additionDict);
            }
        }

        /// <summary>
        /// Clears the change flag and the unchecked entries but leaves additionDict as it is.
        /// </summary>
        public void Reset() {
            hasReplacements = false;
            removedValuesDict = new ReplaceSet();
        }

        public void Commit() {
            // Rebuilds the working set from the snapshot and drops the unchecked entries, so the
            // panel again reflects originalDict.
            additionDict = new ReplaceSet(originalDict);
            removedValuesDict = new ReplaceSet();

            cellListView.abge();
            hasReplacements = false;
        }

        public void FocusSearch() {
            searchBox.Focus();
        }

        private void SetupCellGrid() {
            cellListView.abgl(GetValueAt);
            cellListView.abgn(GetListValueAt);
            cellListView.abgp(GetErrorAt);
            cellListView.abgr(IsCheckedAt);

            // Row check handler: checking adds the cell with an empty replacement and drops any
            // remembered removed text; unchecking moves the cell and its current text into
            // removedValuesDict.
            cellListView.abgt((row, checkedChanged) => {
                // Every callback checks for a null list first because IsRowInRange reads
                // displayedValues.Count.
                if (displayedValues == null) {
                    return;
                }

                if (!IsRowInRange(row, StringTable.bgw(1647293825))) {
                    return;
                }

                Cell cell = displayedValues[row];
                if (checkedChanged) {
                    additionDict.Add(cell, string.Empty);

                    if (removedValuesDict.ContainsKey(cell)) {
                        removedValuesDict.Remove(cell);
                    }
                } else {
                    var val = additionDict[cell];
                    additionDict.Remove(cell);
                    removedValuesDict.Add(cell, val);
                }

                this.hasReplacements = true;
                this.OnChanged(EventArgs.Empty);
                UpdateCountLabels();
            });

            cellListView.abgv(OnTextValueChanged);

            // Row removal handler: the entry moves to removedValuesDict and the row is taken out
            // of the displayed list, which is set again to refresh the grid's row count.
            cellListView.abgx(row => {
                if (displayedValues == null) {
                    return;
                }

                if (!IsRowInRange(row, StringTable.bgw(1647293890))) {
                    return;
                }
                Cell cell = displayedValues[row];

                var val = additionDict[cell];
                additionDict.Remove(cell);
                removedValuesDict.Add(cell, val);

                displayedValues.Remove(cell);
                SetDisplayedValues(displayedValues);

                hasReplacements = true;
                this.OnChanged(EventArgs.Empty);
                UpdateCountLabels();
            });
        }

        private string GetValueAt(int row) {
            if (displayedValues == null) {
                return string.Empty;
            }

            if (!IsRowInRange(row, StringTable.bgw(1647293731))) {
                return string.Empty;
            }

            Cell cell = displayedValues[row];
            // Error cells show a localized placeholder here, while GetErrorAt supplies the error
            // text itself.
            if (cell.IsError) {
                return Localize(StringTable.bgw(1647293745));
            } else {
                // Mnemonic markers and line breaks are stripped so each value fits on one grid
                // line.
                return StringUtil.RemoveNewLines(
                    WpfUtil.RemoveMnemonic(cell.ToString()));
            }
        }

        private string GetListValueAt(int row) {
            if (displayedValues == null) {
                return string.Empty;
            }

            if (!IsRowInRange(row, StringTable.bgw(1647293773))) {
                return string.Empty;
            }

            Cell cell = displayedValues[row];

            // A checked cell shows its current replacement, an unchecked one the text it had when
            // unchecked, and any other cell an empty string.
            if (additionDict.ContainsKey(cell)) {
                return additionDict[cell];
            } else if (removedValuesDict.ContainsKey(cell)) {
                return removedValuesDict[cell];
            } else {
                return string.Empty;
            }
        }

        private string GetErrorAt(int row) {
            if (displayedValues == null) {
                return null;
            }

            if (!IsRowInRange(row, StringTable.bgw(1647293803))) {
                return null;
            }

            Cell cell = displayedValues[row];
            if (cell.IsError) {
                return WpfUtil.RemoveMnemonic(cell.ToString());
            } else {
                return null;
            }
        }

        private bool IsCheckedAt(int row) {
            if (displayedValues == null) {
                return false;
            }

            if (!IsRowInRange(row, StringTable.bgw(1647293822))) {
                return false;
            }

            Cell cell = displayedValues[row];
            return additionDict.ContainsKey(cell);
        }

        private void OnTextValueChanged(int row, string value) {

            if (displayedValues == null) {
                return;
            }

            if (!IsRowInRange(row, StringTable.bgw(1647293870))) {
                return;
            }

            Cell cell = displayedValues[row];
            // Edits on unchecked rows are not stored, yet the change flag is still set and
            // listeners are notified.
            if (additionDict.ContainsKey(cell)) {
                additionDict[cell] = value;
            }

            hasReplacements = true;
            this.OnChanged(EventArgs.Empty);
        }

        private bool IsRowInRange(int row, string callingMethodName) {
            // Tests only that row is at most Count - 1; with 3 displayed values, row 3 logs the
            // message formatted with the caller label and returns false.
            if (row > displayedValues.Count - 1) {
                ErrorLogger.hqw(
                    string.Format(
                        Localize(StringTable.bgw(1647293930)),
                        callingMethodName)
                );
                return false;
            } else {
                return true;
            }
        }

        private async void ShowLoadingDelayed(CancellationToken token, bool hideResults) {
            try {
                // wait a little bit to show the loading screen
                await Task.Delay(50, token);
                // Rechecked after the delay because cancellation can arrive just as the wait
                // completes.
                if (!token.IsCancellationRequested) {
                    WpfUtil.SetVisibility(true, loadingIndicator);
                    WpfUtil.SetVisibility(false, contentBorder, statusGrid);
                    if (hideResults) {
                        WpfUtil.SetVisibility(false, resultsGrid);
                    }
                }
            } catch (OperationCanceledException) {
            } catch (Exception) {
            }
        }

        private void HideLoading() {
            WpfUtil.SetVisibility(false, loadingIndicator);
            // Restores all three content areas, including resultsGrid, whether or not
            // ShowLoadingDelayed hid it.
            WpfUtil.SetVisibility(true, contentBorder, statusGrid, resultsGrid);
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                Search();
            } catch (Exception ex) {
                AppIcons.het(ex, null);
            }
        }

        private void FilterToggle_Changed(object sender, RoutedEventArgs e) {
            try {
                Search();
            } catch (Exception ex) {
                AppIcons.het(ex, null);
            }
        }

        private async void Reload(ReplaceSet replacements) {
            // Without a field name there is nothing to load, so the grid keeps its current
            // content.
            if (string.IsNullOrEmpty(field)) {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            WpfUtil.SetVisibility(true, resultsGrid, statusGrid);
            WpfUtil.SetVisibility(true, contentBorder);

            cellListView.abgj(!HasDataset());

            // reset callback;
            filterToggle.Checked -= FilterToggle_Changed;
            filterToggle.Unchecked -= FilterToggle_Changed;
            filterToggle.IsChecked = false;
            filterToggle.Checked += FilterToggle_Changed;
            filterToggle.Unchecked += FilterToggle_Changed;

            // Cancels any running query or loading timer and creates fresh sources before the new
            // tokens are handed out.
            ResetCancellation();
            ShowLoadingDelayed(loadingCancelSource.Token, true);
            // Search text is read here on the UI thread, since the background work below must not
            // touch controls.
            var query = searchBox.Text;

            IEnumerable<Cell> vals = null;
            try {
                await TaskUtil.AddCancellationAndRun(() => {
                    CancellationToken cancelToken =
                        queryCancelSource.Token;

                    // Both sets are built inside the background work, so originalDict stays null
                    // until this step runs.
                    additionDict = new ReplaceSet(replacements);
                    originalDict = new ReplaceSet(additionDict);

                    SetupProjections(cancelToken);
                    vals = Filter(false, query, cancelToken);
                }, queryCancelSource.Token, TaskCreationOptions.None, 0);
            } catch (AggregateException) {
                // On failure or cancellation only the cursor is restored; the visibility set up
                // above stays as it is.
                Mouse.OverrideCursor = null;
                return;
            } catch (OperationCanceledException) {
                Mouse.OverrideCursor = null;
                return;
            }

            // The filter panel is shown only when some replacement keys are not among the field's
            // current values.
            WpfUtil.SetVisibility(leftoverProj != null && leftoverProj.Length > 0, filterPanel);

            ShowValues(vals);
            loadingCancelSource.Cancel();
            HideLoading();
            Mouse.OverrideCursor = null;
        }

        private async void Search() {
            // Toggle state and text are captured on the UI thread before the filter runs on a
            // worker thread.
            var showLeftover = filterToggle.IsChecked.Value;
            var query = searchBox.Text;
            ResetCancellation();
            ShowLoadingDelayed(loadingCancelSource.Token, false);

            IEnumerable<Cell> vals = null;
            var token = queryCancelSource.Token;
            try {
                vals = await Task.Factory
                    .StartNew(() => Filter(showLeftover, query, token));
            } catch (AggregateException) {
                return;
            } catch (OperationCanceledException) {
                return;
            }

            // A newer Search or Reload cancels this token through ResetCancellation; the stale
            // result is then discarded so it cannot overwrite the newer one.
            if (token.IsCancellationRequested)
                return;

            ShowValues(vals);
            loadingCancelSource.Cancel();
            HideLoading();
            searchBox.Focus();
        }

        private void ShowValues(IEnumerable<Cell> values) {
            // The result is cast to IList<Cell>, so every non-null sequence Filter returns must be
            // a list.
            SetDisplayedValues(values != null ? (IList<Cell>)values : null);
            UpdateCountLabels();
        }

        private IEnumerable<Cell> Filter(bool useLeftover, string query, CancellationToken token) {
            // Matching ignores case: query "AB" becomes "ab" and matches a cell whose text is
            // "Cabin".
            query = query.ToLower();

            IEnumerable<Cell> vals = null;
            if (HasDataset()) {
                // With the toggle on, only leftover replacement keys are searched; otherwise the
                // field's unique values are.
                Projection<Cell> proj = useLeftover
                    ? leftoverProj
                    : valuesProj;

                // A null projection, as when the field is missing and the leftover toggle is off,
                // makes Filter return null and the grid show no rows.
                if (proj != null) {
                    if (!string.IsNullOrEmpty(query)) {
                        proj.ApplyFilter(
                            x => x.ToString().ToLower().Contains(query), token);
                    } else {
                        proj.ClearFilter();
                    }

                    vals = proj;
                }
            } else {
                // Without a dataset the useLeftover flag has no effect; all keys of additionDict
                // are scanned, and an empty query matches every key because Contains("") is true.
                var cachedDict = additionDict;
                if (cachedDict != null) {
                    List<Cell> reslist = new List<Cell>();
                    foreach (Cell cell in cachedDict.Keys) {
                        // Returning null here on cancellation gives ShowValues an empty list,
                        // though Search discards the result anyway once its token is cancelled.
                        if (token.IsCancellationRequested) {
                            return null;
                        }

                        if (cell.ToString().ToLower().Contains(query)) {
                            reslist.Add(cell);
                        }
                    }

                    vals = reslist;
                }
            }

            return vals;
        }

        private void SetupProjections(CancellationToken token) {
            if (HasDataset()) {
                FSharpOption<Field> fieldOpt = dataset.FindField(field);
                if (fieldOpt.IsSome()) {
                    Field f = fieldOpt.Value;
                    this.valuesProj = new Projection<Cell>(f.GetUniqueValues(token));

                    // A CellSet of the unique values gives membership tests for the leftover query
                    // below.
                    CellSet vals = new CellSet(valuesProj);

                    // Leftover cells are replacement keys that no longer occur in the field; for
                    // example, with values {A, B} and keys {B, C}, only C is leftover.
                    Cell[] leftover =
                        additionDict.AsParallel()
                            .Where(x => !vals.Contains(x.Key))
                            .Select(x => x.Key)
                            .ToArray();

                    leftoverProj = new Projection<Cell>(leftover);
                } else {
                    valuesProj = null;
                    leftoverProj =
                        new Projection<Cell>(
                            additionDict.Select(x => x.Key)
                                .ToArray());
                }
            } else {
                valuesProj = null;
                leftoverProj = null;
            }
        }

        private IList<Cell> GetDisplayedValues() {
            return displayedValues;
        }

        private void SetDisplayedValues(IList<Cell> values) {
            displayedValues = values;
            cellListView.abgh(displayedValues == null ? 0 : displayedValues.Count);
            cellListView.abgd(true);
        }

        private void UpdateCountLabels() {
            // countText shows how many cells are in additionDict, not how many rows are displayed.
            countText.Text = Localize(StringTable.bgw(1647294031)) +
                (additionDict == null ? StringTable.bgw(1647294037) : additionDict.Count.ToString(StringTable.bgw(1647294046)));

            // filteredCountText, which gives the displayed row count, is filled and shown only
            // when a dataset is loaded.
            if (HasDataset()) {
                filteredCountText.Text = Localize(StringTable.bgw(1647294061)) +
                    (GetDisplayedValues() == null ? StringTable.bgw(1647294037) : GetDisplayedValues().Count.ToString(StringTable.bgw(1647294046)));
            }

            WpfUtil.SetVisibility(HasDataset(), filteredCountText);
        }

        private bool HasDataset() {
            return dataset != null;
        }

        public ReplaceSet GetReplacements() {
            return additionDict;
        }

        private void ResetCancellation() {
            // Cancelling before replacing the sources means any earlier token still held by a
            // running task reports cancellation.
            CancelPending();
            queryCancelSource = new CancellationTokenSource();
            loadingCancelSource = new CancellationTokenSource();
        }

        public void CancelPending() {
            // Null-conditional calls let this run safely before the first Reload or Search has
            // created the sources.
            queryCancelSource?.Cancel();
            loadingCancelSource?.Cancel();
        }

        public void AddChangedHandler(EventHandler handler) {
            changedHandler += handler;
        }

        public void RemoveChangedHandler(EventHandler handler) {
            changedHandler -= handler;
        }

        /// <summary>
        /// Raised after every grid edit, so listeners can react without polling GetReplacements.
        /// </summary>
        protected void OnChanged(EventArgs e) {
            changedHandler?.Invoke(this, e);
        }

        private string Localize(string phrase) {
            return Localizer.Localize(this, phrase);
        }
    }
}
