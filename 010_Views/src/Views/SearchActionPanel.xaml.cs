/*
 * Lets the user find the next cell in the active action's table that matches a text pattern, a
 * number comparison or an emptiness rule. The mode and option combo boxes pick the criterion, and
 * RunSearchReplaceAsync does the work. It picks the dataset, caches column formats and decides
 * whether to start at the table's first cell or just after the active cell. It then runs
 * SearchText, SearchNumber or SearchEmpty on a worker thread and either activates the matching
 * cell or shows a message. The searchSource* fields remember the last query, so a changed query
 * restarts from the top. The two cancellation sources let a new search or closing stop a running
 * scan and its delayed progress label.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.WpfForms.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for SearchActionPanel.xaml
    /// </summary>
    internal sealed partial class TableOptionsPanel : UserControl, EditablePanel
    {
        /// <summary>
        /// GetSearchMode casts the mode combo box's SelectedIndex straight to this enum, so the
        /// declaration order has to match the order of the combo box items.
        /// </summary>
        enum SearchMode
        {
            [Description("Text")]
            Text,
            [Description("Number")]
            Number,
            [Description("Empty value")]
            Empty
        }

        /// <summary>
        /// The first three modes are checked through StringUtil helpers. RegularExpression uses
        /// Regex.IsMatch with default options, so it matches case-sensitively.
        /// </summary>
        enum TextSearchMode
        {
            [Description("Contains")]
            Contains,
            [Description("Starts with")]
            StartsWith,
            [Description("Ends with")]
            EndsWith,
            [Description("Regular expression")]
            RegularExpression
        }

        /// <summary>
        /// Only cells that hold numbers are compared; every other cell is skipped by SearchNumber.
        /// </summary>
        enum NumberSearchMode
        {
            [Description("Equals")]
            Equals,
            [Description("Less than")]
            LessThan,
            [Description("Greater than")]
            GreaterThan
        }

        /// <summary>
        /// EmptyText matches text cells whose item is null or "". Whitespace matches only non-empty
        /// text made entirely of whitespace, so "" matches EmptyText but not Whitespace, and "  "
        /// matches Whitespace but not EmptyText.
        /// </summary>
        enum EmptySearchMode
        {
            [Description("Empty values")]
            EmptyValues,
            [Description("Empty text")]
            EmptyText,
            [Description("Empty values or empty text")]
            EmptyValuesOrEmptyText,
            [Description("Whitespace")]
            Whitespace
        }

        private WorkspaceTableControl tableControl;
        /// <summary>
        /// Cancels the worker-thread scan. It is replaced at the start of every search and
        /// cancelled by OnTableControlFinalClosing.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Cancels the delayed "finding cell" label of the current search. RunSearchReplaceAsync
        /// compares it with its own local copy to tell whether a newer search has taken over the
        /// label.
        /// </summary>
        private CancellationTokenSource tokenSourceFindingCell;
        /// <summary>
        /// The dataset and query of the last search. The next run compares them with the current
        /// ones to decide whether to continue after the active cell or restart from the top.
        /// </summary>
        private Dataset searchSource;
        private SearchMode searchSourceMode;
        private TextSearchMode searchSourceTextSearchMode;
        private NumberSearchMode searchSourceNumberSearchMode;
        private EmptySearchMode searchSourceEmptySearchMode;
        private string searchSourceTextSearchString;
        private decimal? searchSourceNumberSearchValue;

        /// <summary>
        /// Holds one format per field of searchSource, indexed by field position, and is used by
        /// SearchText to turn number cells into text. It is cleared by ResetState or when the
        /// dataset changes, and rebuilt when it is empty.
        /// </summary>
        List<ColumnFormat> SearchFormatCache = new List<ColumnFormat>();
        public TableOptionsPanel()
        {
            InitializeComponent();
            // Fills the mode list first, because UpdateComboBoxes reads its selection to choose
            // which option enum to load.
            SearchModeComboBox.LoadEnumItems<SearchMode>();
            UpdateComboBoxes();
        }

        public void SetTableControl(WorkspaceTableControl control)
        {
            // Unsubscribing from the previous table stops its selection changes from refreshing
            // this panel. A null control is allowed and leaves the panel with no messages and the
            // result grid hidden.
            if (this.tableControl != null)
            {
                this.tableControl.SelectionChanged -= this.OnTableSelectionChanged;
            }
            this.tableControl = control;
            if (this.tableControl != null)
            {
                this.tableControl.SelectionChanged += this.OnTableSelectionChanged;
            }
            this.RefreshState();
        }

        public void RefreshState()
        {
            // Both labels are cleared first and at most one is then filled; an empty table takes
            // precedence over invalid output. RefreshVisibilities shows only the labels that have
            // text.
            SearchActionParameterLabel.Text = string.Empty;
            SearchActionErrorLabel.Text = string.Empty;
            if (this.tableControl != null && this.tableControl.ActiveAction != null)
            {
                if (this.tableControl.RowCount == 0)
                {
                    SearchActionErrorLabel.Text = "Action is not available because the table is empty.";
                }
                else if (!this.tableControl.ActiveAction.IsOutputValid)
                {
                    SearchActionParameterLabel.Text = "Action is not active, output is not valid.";
                }
            }
            RefreshVisibilities();
        }

        public void ResetState()
        {
            // With the flag false and the cache empty, the next search starts at the first cell
            // and rebuilds the format cache.
            SearchFormatCache.Clear();
            searchWasExecutedAtLeastOnceSinceLastStateReset = false;
        }

        /// <summary>
        /// Determines the source dataset. If output action is not valid then input will be returned instead.
        /// </summary>
        private Dataset GetSearchDataset()
        {
            // Stays null when there is no table, no active action, or neither side is calculated,
            // and RunSearchReplaceAsync then returns without searching.
            Dataset result = null;

            if (this.tableControl != null && this.tableControl.ActiveAction != null)
            {
                var outputValid = this.tableControl.ActiveAction.FirstOutput.IsCalculated();
                var inputValid = this.tableControl.ActiveAction.FirstInput.IsCalculated();
                if (outputValid)
                    result = this.tableControl.ActiveAction.FirstOutput.Dataset;
                else if (inputValid)
                    result = this.tableControl.ActiveAction.FirstInput.Dataset;
            }

            return result;
        }

        private void CacheColumnFormats(Dataset result)
        {
            SearchFormatCache.Clear();
            // An entry is added for every field, using ColumnFormat.Unknown when no table column
            // has the field's name. This keeps cache index i aligned with field i, which
            // SearchText relies on.
            for (var columnIndex = 0; columnIndex < result.Fields.Length; columnIndex++)
            {
                var columnName = result.Fields[columnIndex].Name;
                var column = tableControl.Table.Columns.FindByKey(columnName);
                if (column != null)
                {
                    SearchFormatCache.Add(column.Format);
                }
                else
                {
                    SearchFormatCache.Add(ColumnFormat.Unknown);
                }
            }
        }

        private void UpdateComboBoxes()
        {
            // With no matching case, for example a SelectedIndex of -1, the option list is left
            // unchanged.
            switch ((SearchMode)(int)this.SearchModeComboBox.SelectedIndex)
            {
                case SearchMode.Text:
                    SearchOptionComboBox.Initialize<TextSearchMode>();
                    SearchOptionComboBox.Width = 130;
                    break;
                case SearchMode.Number:
                    SearchOptionComboBox.Initialize<NumberSearchMode>();
                    SearchOptionComboBox.Width = 100;
                    break;
                case SearchMode.Empty:
                    SearchOptionComboBox.Initialize<EmptySearchMode>();
                    SearchOptionComboBox.Width = 170;
                    break;
            }

            // Visibilities
            RefreshVisibilities();
            // Choosing index 0 selects the first member of the loaded enum: Contains, Equals or
            // EmptyValues.
            SearchOptionComboBox.SelectedIndex = 0;
        }

        private void OnTableSelectionChanged(object sender, EventArgs e)
        {
            RefreshState();
        }

        private void SearchModeComboBox_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            UpdateComboBoxes();
        }

        private void TextSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshVisibilities();
        }

        private void NumberSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshVisibilities();
        }

        /// <summary>
        /// Return continues from the cell after the active one. Marking it handled keeps the key
        /// from reaching other handlers.
        /// </summary>
        private async void TextSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                await RunSearchReplaceAsync(false);
            }
        }

        private async void NumberSearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return is ignored while the number box is empty, because RunSearchReplaceAsync reads
            // NumberSearchBox.Value.Value in number mode.
            if (e.Key == Key.Return && NumberSearchBox.Value.HasValue)
            {
                e.Handled = true;
                await RunSearchReplaceAsync(false);
            }
        }

        private async void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            await RunSearchReplaceAsync(false);
        }

        private void RefreshVisibilities()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(SearchActionParameterLabel.Text), SearchActionParameterLabel);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(SearchActionErrorLabel.Text), SearchActionErrorLabel);
            // The result grid needs a table with at least one row; the same check produces the
            // empty-table message in RefreshState.
            WpfUtil.SetVisibility(this.tableControl != null && this.tableControl.RowCount > 0, ResultGrid);
            WpfUtil.SetVisibility(GetSearchMode() == SearchMode.Text, TextSearchBox);
            WpfUtil.SetVisibility(GetSearchMode() == SearchMode.Number, NumberSearchBox);
            // In text and number mode the button is enabled only when there is input. In empty
            // mode there is nothing to enter, so the button is always enabled.
            if (GetSearchMode() == SearchMode.Text)
            {
                WpfUtil.EnableControls(!string.IsNullOrEmpty(TextSearchBox.Text), SearchButton);
            }
            else if (GetSearchMode() == SearchMode.Number)
            {
                WpfUtil.EnableControls(NumberSearchBox.Value.HasValue, SearchButton);
            }
            else
            {
                WpfUtil.EnableControls(true, SearchButton);
            }
        }

        /// <summary>
        /// Returns the cell after the active one in row-major order. On the last column of the last
        /// row, the position moves past the last row, so nothing is scanned and the search ends with
        /// the prompt to continue from the start of the table.
        /// </summary>
        private void GetNextPosition(out int colPos, out int rowPos)
        {
            // For example, with 3 columns an active cell at column 1, row 4 gives column 2, row 4.
            // Column 2, row 4 gives column 0, row 5. An active column or row of -1 gives column 0,
            // row 0.
            rowPos = this.tableControl.ActiveRow;
            colPos = this.tableControl.ActiveColumn;
            // if grid is empty start at zero
            if (colPos < 0 || rowPos < 0)
            {
                colPos = 0; rowPos = 0;
                return;
            }

            // increase colPos, row pos stays the same
            if (colPos < this.tableControl.Columns.Count - 1)
            {
                colPos = colPos + 1;
            }
            // increase rowPos, start in next row
            else if (rowPos <= this.tableControl.RowCount - 1)
            {
                colPos = 0;
                rowPos = rowPos + 1;
            }
        }

        /// <summary>
        /// This check applies only to text mode with RegularExpression selected, and every other
        /// case returns true. Checking before the scan keeps an invalid pattern away from
        /// Regex.IsMatch on the worker thread.
        /// </summary>
        private bool CheckIfRegexIsValid()
        {
            var text = TextSearchBox.Text;
            if (GetSearchMode() == SearchMode.Text && GetTextSearchMode() == TextSearchMode.RegularExpression)
            {
                if (!StringUtil.IsValidRegex(text))
                {
                    TextSearchBox.Focus();
                    MessageService.ShowError(Morph.WpfForms.Properties.Resources.SearchReplaceActionPanel_CheckIfRegexIsValid_Invalid_RegEx__, null);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Set to true after a match. While it is false, the next search starts at the table's
        /// first cell even if a cell is active.
        /// </summary>
        bool searchWasExecutedAtLeastOnceSinceLastStateReset = false;

        /// <summary>
        /// Scans row by row from (fieldIndex, rowIndex) and updates both by reference, so on a true
        /// result they hold the matching cell. Only the first row starts mid-row: with 3 fields and
        /// a start of (2,4), the order is (2,4), (0,5), (1,5), (2,5) and so on.
        /// </summary>
        private bool? SearchText(string searchText, TextSearchMode textSearchMode, Dataset dataset, ref int fieldIndex, ref int rowIndex, CancellationToken token)
        {
            // This starts at false rather than null, so if the scan range holds no cells (start row
            // at or past dataset.Length) the method returns false and the "no matches" prompt
            // appears; only a cancelled search returns null.
            bool? found = false;
            while (rowIndex < dataset.Length)
            {
                while (fieldIndex < dataset.Fields.Length)
                {
                    if (token.IsCancellationRequested)
                        return null;

                    // The arguments are the field index first, then the row index.
                    var cell = dataset.RefCell(fieldIndex, rowIndex);
                    // Cells that are not text, number or error are compared as an empty string.
                    var cellText = string.Empty;
                    if (cell.IsText)
                    {
                        cellText = ((Cell.Text)cell).Item;
                    }
                    else if (cell.IsNumber)
                    {
                        // The cached format is looked up by field index, so the cache must have
                        // been built for this dataset; RunSearchReplaceAsync does that before the
                        // scan.
                        cellText = ContractsUtil.GetCellText(cell, SearchFormatCache[fieldIndex], null);
                    }
                    else if (cell.IsError)
                    {
                        cellText = ((Cell.Error)cell).Item.ToString();
                    }

                    switch (textSearchMode)
                    {
                        case TextSearchMode.Contains:
                            found = StringUtil.StringContainsCaseInsensitive(cellText, searchText);
                            break;
                        case TextSearchMode.StartsWith:
                            found = StringUtil.StringStartsWithCaseInsensitive(cellText, searchText);
                            break;
                        case TextSearchMode.EndsWith:
                            found = StringUtil.StringEndsWithCaseInsensitive(cellText, searchText);
                            break;
                        case TextSearchMode.RegularExpression:
                            found = Regex.IsMatch(cellText, searchText);
                            break;
                    }

                    if (found == true)
                        break;
                    fieldIndex++;
                }

                if (found == true)
                    break;
                // The column is reset only after a full row, so the next row is scanned from its
                // first field.
                if (fieldIndex >= dataset.Fields.Length)
                    fieldIndex = 0;
                rowIndex++;
            }
            return found;
        }

        /// <summary>
        /// Uses the same row-major traversal and the same by-reference position as SearchText. For
        /// example, in LessThan mode with number 5, a cell holding 3 sets found to true and the
        /// scan stops on that cell.
        /// </summary>
        private bool? SearchNumber(decimal number, NumberSearchMode numberSearchMode, Dataset dataset, ref int fieldIndex, ref int rowIndex, CancellationToken token)
        {
            bool? found = false;
            while (rowIndex < dataset.Length)
            {
                while (fieldIndex < dataset.Fields.Length)
                {
                    if (token.IsCancellationRequested)
                        return null;

                    var cell = dataset.RefCell(fieldIndex, rowIndex);
                    if (cell.IsNumber)
                    {
                        var value = ((Cell.Number)cell).Item;
                        switch (numberSearchMode)
                        {
                            case NumberSearchMode.Equals:
                                found = value == number;
                                break;
                            case NumberSearchMode.LessThan:
                                found = value < number;
                                break;
                            case NumberSearchMode.GreaterThan:
                                found = value > number;
                                break;
                        }
                    }

                    if (found == true)
                        break;
                    fieldIndex++;
                }

                if (found == true)
                    break;
                if (fieldIndex >= dataset.Fields.Length)
                    fieldIndex = 0;
                rowIndex++;
            }
            return found;
        }

        /// <summary>
        /// Uses the same traversal and position rules as SearchText. Every cell type takes part,
        /// but Whitespace only looks at text cells.
        /// </summary>
        private bool? SearchEmpty(EmptySearchMode emptySearchMode, Dataset dataset, ref int fieldIndex, ref int rowIndex, CancellationToken token)
        {
            bool? found = false;
            while (rowIndex < dataset.Length)
            {
                while (fieldIndex < dataset.Fields.Length)
                {
                    if (token.IsCancellationRequested)
                        return null;

                    var cell = dataset.RefCell(fieldIndex, rowIndex);
                    switch (emptySearchMode)
                    {
                        case EmptySearchMode.EmptyText:
                            found = cell.IsText && string.IsNullOrEmpty(((Cell.Text)cell).Item);
                            break;
                        case EmptySearchMode.EmptyValues:
                            found = cell.IsNothing;
                            break;
                        case EmptySearchMode.EmptyValuesOrEmptyText:
                            // && binds tighter than ||, so this matches cells with no value, or
                            // text cells whose item is null or empty.
                            found = cell.IsNothing || cell.IsText && string.IsNullOrEmpty(((Cell.Text)cell).Item);
                            break;
                        case EmptySearchMode.Whitespace:
                            if (cell.IsText)
                            {
                                var text = ((Cell.Text)cell).Item;
                                found = text.Length > 0 && string.IsNullOrWhiteSpace(text);
                            }
                            break;
                    }

                    if (found == true)
                        break;
                    fieldIndex++;
                }

                if (found == true)
                    break;
                if (fieldIndex >= dataset.Fields.Length)
                    fieldIndex = 0;
                rowIndex++;
            }
            return found;
        }

        /// <summary>
        /// When searchFromStart is false, the scan continues after the active cell, but the code
        /// below can still force a restart from the top. When the scan reaches the end, the method
        /// calls itself with true after the user confirms.
        /// </summary>
        private async Task RunSearchReplaceAsync(bool searchFromStart)
        {
            CancellationTokenSource findingCellSource = null;
            try
            {
                // Cancelling first makes any earlier scan still running return null, so it ends
                // without showing a message.
                OnTableControlFinalClosing();
                if (!CheckIfRegexIsValid())
                    return;

                var searchDataset = GetSearchDataset();
                if (searchDataset == null)
                    return;

                // When the dataset is not equal to the last one searched, the old continuation
                // point and cached formats no longer apply.
                if (!searchDataset.Equals(this.searchSource))
                {
                    searchWasExecutedAtLeastOnceSinceLastStateReset = false;
                    SearchFormatCache.Clear();
                }

                if (SearchFormatCache.IsListNullOrEmpty())
                    CacheColumnFormats(searchDataset);

                this.searchSource = searchDataset;

                // A changed mode only clears the flag; the check further down then turns that into
                // a start from the top.
                if (this.searchSourceMode != GetSearchMode())
                {
                    searchWasExecutedAtLeastOnceSinceLastStateReset = false;
                }
                this.searchSourceMode = GetSearchMode();
                if (GetSearchMode() == SearchMode.Text)
                {
                    // For example, after a search for "abc", changing the text to "abd" restarts
                    // at the first cell even though the previous match is still active.
                    if (this.searchSourceTextSearchMode != GetTextSearchMode() || this.searchSourceTextSearchString != GetTextSearchValue())
                    {
                        searchWasExecutedAtLeastOnceSinceLastStateReset = false;
                        searchFromStart = true;
                    }
                    this.searchSourceTextSearchMode = GetTextSearchMode();
                    this.searchSourceTextSearchString = GetTextSearchValue();
                }
                else if (GetSearchMode() == SearchMode.Number)
                {
                    if (this.searchSourceNumberSearchMode != GetNumberSearchMode() || this.searchSourceNumberSearchValue != GetNumberSearchValue())
                    {
                        searchWasExecutedAtLeastOnceSinceLastStateReset = false;
                        searchFromStart = true;
                    }
                    this.searchSourceNumberSearchMode = GetNumberSearchMode();
                    this.searchSourceNumberSearchValue = GetNumberSearchValue();
                }
                else
                {
                    if (this.searchSourceEmptySearchMode != GetEmptySearchMode())
                    {
                        searchWasExecutedAtLeastOnceSinceLastStateReset = false;
                        searchFromStart = true;
                    }
                    this.searchSourceEmptySearchMode = GetEmptySearchMode();
                }
                if (!searchFromStart)
                {
                    // With no match since the last reset, or no active cell, the search starts at
                    // the first cell.
                    searchFromStart = !searchWasExecutedAtLeastOnceSinceLastStateReset || (this.tableControl.ActiveColumn == -1 && this.tableControl.ActiveRow == -1);
                }

                // Search from table start
                var fieldIndex = 0;
                var rowIndex = 0;
                if (!searchFromStart)
                {
                    // Search from the cell after the active one
                    GetNextPosition(out fieldIndex, out rowIndex);
                }

                // Each run gets new sources; the previous ones were already cancelled at the start
                // of this method.
                this.tokenSource = new CancellationTokenSource();
                findingCellSource = this.tokenSourceFindingCell = new CancellationTokenSource();
                bool? success = false;
                // The label appears only if the scan runs longer than 100 ms.
                this.ShowFindingTableCellLabel(this.tokenSourceFindingCell.Token);
                // Copying the token into a local keeps this run's token in the worker even if a
                // later run replaces tokenSource.
                var scanToken = this.tokenSource.Token;
                switch (GetSearchMode())
                {
                    case SearchMode.Text:
                        var text = GetTextSearchValue();
                        var textSearchMode = GetTextSearchMode();
                        // fieldIndex and rowIndex are captured by the lambda, and writing them by
                        // reference updates the captured variables. After the await they therefore
                        // hold the position the scan stopped at.
                        success = await Task.Run(() => SearchText(text, textSearchMode, searchDataset, ref fieldIndex, ref rowIndex, scanToken));
                        break;
                    case SearchMode.Number:
                        // The Search button is enabled only when the number box has a value, so
                        // Value is expected to be set here. Return is ignored while the box is empty.
                        var number = NumberSearchBox.Value.Value;
                        var numberSearchMode = GetNumberSearchMode();
                        success = await Task.Run(() => SearchNumber(number, numberSearchMode, searchDataset, ref fieldIndex, ref rowIndex, scanToken));
                        break;
                    case SearchMode.Empty:
                        var emptySearchMode = GetEmptySearchMode();
                        success = await Task.Run(() => SearchEmpty(emptySearchMode, searchDataset, ref fieldIndex, ref rowIndex, scanToken));
                        break;
                }

                // If a newer search has replaced the label source, that search owns the label, so
                // this run leaves it alone.
                if (findingCellSource == this.tokenSourceFindingCell)
                    HideSearch();

                // A null result means the scan was cancelled, and no message is shown.
                if (success.HasValue)
                {
                    if (success.Value)
                    {
                        searchWasExecutedAtLeastOnceSinceLastStateReset = true;
                        // Setting the flag makes the next search continue after this cell.
                        this.tableControl.ActivateColumnAndRow(fieldIndex, rowIndex);
                    }
                    else if (searchFromStart)
                    {
                        MessageService.ShowInfo(Morph.WpfForms.Properties.Resources.SearchReplaceActionPanel_RunSearchReplace__No_further_matches_found__, null);
                    }
                    else
                    {
                        if (MessageService.ShowConfirmation(Morph.WpfForms.Properties.Resources.SearchReplaceActionPanel_RunSearchReplace__No_matches_found__Continue_search_from_start_of_the_table_, null))
                        {
                            await RunSearchReplaceAsync(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The label is hidden only if this run created a label source and still owns it.
                if (findingCellSource != null && findingCellSource == this.tokenSourceFindingCell)
                    HideSearch();
                AppServices.LogAndShowError(ex, Morph.WpfForms.Properties.Resources.SearchReplaceActionPanel_RunSearchReplace__Failed_to_search_or_replace_with_unexpected_error_);
            }
        }

        private SearchMode GetSearchMode()
        {
            // If the combo box has no selection, -1 gives a value that matches no mode, so
            // RefreshVisibilities hides both input boxes and the search runs no scan.
            return (SearchMode)this.SearchModeComboBox.SelectedIndex;
        }

        private TextSearchMode GetTextSearchMode()
        {
            // Meaningful only when the option combo was last loaded with this enum, which
            // UpdateComboBoxes does for the text mode.
            return this.SearchOptionComboBox.SelectedEnumValue<TextSearchMode>();
        }

        private NumberSearchMode GetNumberSearchMode()
        {
            return this.SearchOptionComboBox.SelectedEnumValue<NumberSearchMode>();
        }

        private EmptySearchMode GetEmptySearchMode()
        {
            return this.SearchOptionComboBox.SelectedEnumValue<EmptySearchMode>();
        }

        private string GetTextSearchValue()
        {
            return this.TextSearchBox.Text;
        }

        private decimal? GetNumberSearchValue()
        {
            return this.NumberSearchBox.Value;
        }

        /// <summary>
        /// Also called at the start of each search, so only one scan and one pending label are
        /// active at a time.
        /// </summary>
        public void OnTableControlFinalClosing()
        {
            this.tokenSource?.Cancel();
            this.tokenSourceFindingCell?.Cancel();
        }

        /// <summary>
        /// Runs as fire-and-forget. If HideSearch cancels the token before 100 ms pass, Task.Delay
        /// throws OperationCanceledException and the label never appears.
        /// </summary>
        private async void ShowFindingTableCellLabel(CancellationToken token)
        {
            try
            {
                await Task.Delay(100, token);
                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, FindTableCellLabel);
                }                    
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch
            {
                return;
            }
        }

        private void HideSearch()
        {
            // Cancelling as well as hiding stops a label delay that is still pending from showing
            // the label afterwards.
            tokenSourceFindingCell.Cancel();
            WpfUtil.SetVisibility(false, FindTableCellLabel);
        }
    }
}
