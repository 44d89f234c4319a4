/*
 * A search window that finds the next matching cell in a dataset shown in a grid, using text,
 * number or empty-value criteria. ExecuteSearchAsync stores the criteria and dataset it last used,
 * and compares them with the current ones to decide whether to resume after the grid's current
 * cell or restart at the top-left. The scan runs on a worker task through SearchText, SearchNumber
 * or SearchEmpty, which walk the cells row by row through ref indices. A found cell is selected in
 * the grid, and the user is offered a restart when the end is reached. A cancellation token stops
 * the scan, and a second token lets the progress bar appear only after a short delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for TextFindWindow.xaml
/// </summary>
internal partial class SearchWindow2
    : Window
{
    /// <summary>
    /// The order matters: controls must exist before the mode combo is filled, the combo must be
    /// filled before its selection drives the criteria control, and locationAndSize must be
    /// assigned before ReadSettings uses it.
    /// </summary>
    public SearchWindow2(LocationAndSize locationAndSize)
    {
        InitializeComponent();
        SearchModeComboBox.SetEnumOptionsExcept<SearchMode>(null);
        InitializeSearchModeCombobox();
        this.locationAndSize = locationAndSize;
        ReadSettings();
    }

    /// <summary>
    /// The base version returns an empty string, and the base dataset and grid return null. Callers
    /// here dereference DataGrid with !, so a grid must be supplied before UpdateInfoMessages or a
    /// resumed search runs.
    /// </summary>
    protected virtual string GetEmptyGridMessage()
    {
        return string.Empty;
    }

    protected virtual IDataset? GetDataset()
    {
        return null;
    }

    protected virtual GridHostControl? DataGrid
    {
        get
        {
            return null;
        }
    }

    #region public functions

    /// <summary>
    /// Chooses the info line: a fixed localized text when the grid has no rows, otherwise the
    /// subclass message. It then refreshes visibility so empty messages are hidden.
    /// </summary>
    public void UpdateInfoMessages()
    {
        NoMatchText.Text = string.Empty;
        EmptyMessage.Text = string.Empty;
        if (DataGrid!.GetRowCount() == 0)
        {
            EmptyMessage.Text = Localizer.Localize("There are no rows in the grid!");
        }
        else
        {
            EmptyMessage.Text = GetEmptyGridMessage();
        }

        UpdateControls();
    }

    /// <summary>
    /// The running scan is cancelled before the window goes away, so the worker task stops at its
    /// next cell check instead of scanning on.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        CancelAsyncSearch();
        SaveSettings();
        base.OnClosing(e);
    }

    /// <summary>
    /// Escape closes the window, which goes through OnClosing and so also cancels any search and
    /// saves the window placement.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Clearing searchCanBeStarted makes the next search start again at row 0, column 0 instead of
    /// resuming after the selected cell.
    /// </summary>
    public void InvalidateResults()
    {
        searchCanBeStarted = false;
    }

    #endregion

    /// <summary>
    /// Loads the option list for the chosen mode into SearchControl and sizes it. An index outside
    /// the enum matches no case, so the control keeps its previous options.
    /// </summary>
    private void InitializeSearchModeCombobox()
    {
        switch (SelectedSearchMode())
        {
            case SearchMode.Text:
                SearchControl.Initialize<TextSearchMode>();
                SearchControl.Width = 130;
                break;
            case SearchMode.Number:
                SearchControl.Initialize<NumberSearchMode>();
                SearchControl.Width = 100;
                break;
            case SearchMode.Empty:
                SearchControl.Initialize<EmptySearchMode>();
                SearchControl.Width = 180;
                break;
        }

        UpdateControls();
        // Selects the first option, so a new mode always starts at Contains, Equals or
        // EmptyValues.
        SearchControl.SelectedIndex = 0;
    }

    private void SearchModeComboBox_OnSelectionChanged( object? sender, StringEventArgs e )
    {
        InitializeSearchModeCombobox();
    }

    private void Text_OnTextChanged( object? sender, TextChangedEventArgs e )
    {
        UpdateControls();
    }

    /// <summary>
    /// Enter follows the same enabled rule as the button, so an empty text or missing number never
    /// starts a search. Marking it handled stops the key from going on to other handlers.
    /// </summary>
    private async void TextValueTextBox_OnKeyDown( object sender, KeyEventArgs e )
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            if (SearchButton.IsEnabled)
            {
                await ExecuteSearchAsync(false);
            }
        }
    }

    private void SearchControl_OnTextChanged( object? sender, TextChangedEventArgs e )
    {
        UpdateControls();
    }

    private async void NumberTextBox_OnKeyDown( object sender, KeyEventArgs e )
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            if (SearchButton.IsEnabled)
            {
                await ExecuteSearchAsync(false);
            }
        }
    }

    private async void StartSearchButton_OnClick( object sender, RoutedEventArgs e )
    {
        await ExecuteSearchAsync(false);
    }

    /// <summary>
    /// Recomputes visibility and the enabled state of the search button from the current mode and
    /// inputs. It is called after every input change.
    /// </summary>
    private void UpdateControls()
    {
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(NoMatchText.Text), NoMatchText);
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(EmptyMessage.Text), EmptyMessage);
        // The mode selector and criteria are hidden while there is no grid or the grid has no
        // rows, leaving only the info messages.
        WpfUtil.SetVisibility(DataGrid is not null && DataGrid.GetRowCount() > 0, SearchModePanel, SearchCriteriaGrid);
        WpfUtil.SetVisibility(SelectedSearchMode() == SearchMode.Text, TextSearchTextBox);
        WpfUtil.SetVisibility(SelectedSearchMode() == SearchMode.Number, NumberSearchTextBox);

        if (SelectedSearchMode() == SearchMode.Text)
        {
            WpfUtil.EnableControls(!string.IsNullOrEmpty(TextSearchTextBox.Text), SearchButton);
        }
        else if (SelectedSearchMode() == SearchMode.Number)
        {
            WpfUtil.EnableControls(NumberSearchTextBox.Value.HasValue, SearchButton);
        }
        else
        {
            // empty search chosen
            WpfUtil.EnableControls(true, SearchButton);
        }

        // In Empty mode there is no value to type, so the value column collapses to zero width and
        // the other mode gets the remaining space.
        ValueTextBoxColumn.Width = SelectedSearchMode() == SearchMode.Empty
            ? new GridLength(0)
            : new GridLength(1, GridUnitType.Star);
    }

    /// <summary>
    /// Computes where a resumed search starts. The row comes from GetHeaderRowCount and the column
    /// from GetFooterRowCount, and the column then moves one step right, wrapping to the next row.
    /// Example with 3 columns: (0,5) gives (1,5), and (2,5) gives (0,6).
    /// </summary>
    private void NextCell( out int startColumnIndex, out int startRowIndex )
    {
        startRowIndex = DataGrid!.GetHeaderRowCount();
        startColumnIndex = DataGrid!.GetFooterRowCount();
        // A negative value from either call means there is no usable position, so the scan starts
        // at the first cell.
        if (startColumnIndex < 0 || startRowIndex < 0)
        {
            startColumnIndex = 0;
            startRowIndex = 0;
            return;
        }

        if (startColumnIndex < DataGrid.Columns.Count - 1)
        {
            startColumnIndex++; // next column
        }
        else if (startRowIndex <= DataGrid.GetRowCount() - 1)
        {
            startColumnIndex = 0;
            startRowIndex++; // first column - next row
        }
    }

    /// <summary>
    /// Only a regular expression is checked. An invalid pattern is reported here and focus returns
    /// to the box, so Regex.IsMatch in the worker never gets an invalid pattern.
    /// </summary>
    private bool ValidateUserValues()
    {
        string userText = TextSearchTextBox.Text;
        if (SelectedSearchMode() == SearchMode.Text && SelectedTextSearchMode() == TextSearchMode.RegularExpression)
        {
            if (!StringUtil.IsValidRegex(userText))
            {
                TextSearchTextBox.Focus();
                MessageDialogs.ShowError(Localizer.Localize("Incorrect regular expression"), this);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs one find-next step. When resetCurrentSearch is true, the scan starts at cell (0,0).
    /// Otherwise it resumes after the current position, unless the dataset, mode, option or value
    /// changed since the last call.
    /// </summary>
    private async Task ExecuteSearchAsync(bool resetCurrentSearch)
    {
        try
        {
            // Any earlier scan still running is cancelled first; it then ends with a null result
            // and shows nothing.
            CancelAsyncSearch();
            if (!ValidateUserValues())
            {
                return;
            }

            var df = GetDataset();
            if (df is null)
            {
                return;
            }

            // reset ongoing search if the data has changed
            if (!df.Equals(dataset))
            {
                // A different dataset makes the old position meaningless, so the search is marked
                // as not resumable.
                searchCanBeStarted = false;
                selectedColumns.Clear();
            }

            dataset = df;

            if (searchMode != SelectedSearchMode())
            {
                searchCanBeStarted = false;
            }

            searchMode = SelectedSearchMode();

            // For text and number, a changed option or value forces a restart from the first cell.
            // For example, changing the text from "ab" to "abc" restarts rather than continuing
            // past the last "ab" hit.
            if (searchMode == SearchMode.Text)
            {
                if (textSearchMode != SelectedTextSearchMode() || searchValue != SelectedSearchValue())
                {
                    searchCanBeStarted = false;
                    resetCurrentSearch = true;
                }

                textSearchMode = SelectedTextSearchMode();
                searchValue = SelectedSearchValue();
            }
            else if (searchMode == SearchMode.Number)
            {
                decimal? value = SelectedDecimalValue();
                if (!(numberSearchMode == SelectedNumberSearchMode() && numericValue == value))
                {
                    searchCanBeStarted = false;
                    resetCurrentSearch = true;
                }

                numberSearchMode = SelectedNumberSearchMode();
                numericValue = value;
            }
            else
            {
                if (emptySearchMode != SelectedEmptySearchMode())
                {
                    searchCanBeStarted = false;
                    resetCurrentSearch = true;
                }

                emptySearchMode = SelectedEmptySearchMode();
            }

            if (!resetCurrentSearch)
            {
                // Because && binds tighter than ||, this restarts when the search is not
                // resumable, or when both grid position calls return -1.
                resetCurrentSearch = !searchCanBeStarted || DataGrid!.GetFooterRowCount() == -1 &&
                    DataGrid.GetHeaderRowCount() == -1;
            }

            // Two sources are used: one stops the cell scan, and the other stops the delayed
            // progress bar independently, so the bar can be hidden without cancelling a scan.
            cancellationTokenSource = new CancellationTokenSource();
            ongoingSearchCancellationTokenSource = new CancellationTokenSource();
            // Captured so that after the await this call can tell whether a newer search has
            // replaced the progress source.
            CancellationTokenSource progressSource = ongoingSearchCancellationTokenSource;

            bool? match = false;

            int startColumnIndex = 0;
            int startRowIndex = 0;
            if (!resetCurrentSearch)
            {
                NextCell(out startColumnIndex, out startRowIndex);
            }

            // A start row past the last row, for example after resuming from the final cell, skips
            // the scan, and match stays false.
            if (startRowIndex <= dataset.Length - 1)
            {
                ActivateProgressBar(ongoingSearchCancellationTokenSource.Token);
                CancellationToken scanToken = cancellationTokenSource.Token;
                switch (SelectedSearchMode())
                {
                    case SearchMode.Text:
                        {
                            string value = SelectedSearchValue();
                            TextSearchMode mode = SelectedTextSearchMode();
                            // The lambda passes the captured locals by ref, so after the await
                            // startColumnIndex and startRowIndex hold the position of the found
                            // cell.
                            match = await Task.Run(() => SearchText(value, mode, df, ref startColumnIndex,
                                ref startRowIndex, scanToken));
                            break;
                        }
                    case SearchMode.Number:
                        {
                            decimal value = SelectedDecimalValue()!.Value;
                            NumberSearchMode mode = SelectedNumberSearchMode();
                            match = await Task.Run(() => SearchNumber(value, mode, df, ref startColumnIndex, ref startRowIndex, scanToken));
                            break;
                        }
                    case SearchMode.Empty:
                        {
                            EmptySearchMode mode = SelectedEmptySearchMode();
                            match = await Task.Run(() => SearchEmpty(mode, df, ref startColumnIndex, ref startRowIndex, scanToken));
                            break;
                        }
                }

                // Only the search that still owns the progress source hides the bar. A superseded
                // search must not hide the bar of the search that replaced it.
                if (progressSource == ongoingSearchCancellationTokenSource)
                    DeactivateProgressBar();
            }

            // A null match means the scan was cancelled, so no selection and no dialog follow.
            if (match.HasValue)
            {
                if (match.Value)
                {
                    searchCanBeStarted = true;
                    DataGrid!.SelectRange(startColumnIndex, startRowIndex);
                }
                else
                {
                    // A search that started at the first cell and found nothing shows this
                    // information, and no restart is offered.
                    if (resetCurrentSearch)
                    {
                        MessageDialogs.ShowInformation(
                            Localizer.Localize("There are no columns to start a search in"), this);
                    }
                    else
                    {
                        // A resumed search that reached the end offers to run again from the first
                        // cell, through a recursive call with reset set.
                        if (MessageDialogs.ConfirmYesNo(Localizer.Localize("No more matches have been found. Start search again?"),
                                this))
                        {
                            await ExecuteSearchAsync(true);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception goes to the shared reporter if one is set. With no reporter set, the
            // failure is dropped without any message.
            GetErrorReporter()?.Invoke(ex, Localizer.Localize("Search failed"), string.Empty);
        }
    }

    /// <summary>
    /// Scans in row-major order from (columnIndex,rowIndex). It returns true with the indices on
    /// the match, false when the last row is passed, or null on cancellation. Cancellation is
    /// checked before each cell.
    /// </summary>
    private static bool? SearchText( string userText, TextSearchMode mode, IDataset dataset, ref int columnIndex,
        ref int rowIndex, CancellationToken ct )
    {
        bool? match = false;

        while (rowIndex <= dataset.Length - 1)
        {
            while (columnIndex <= dataset.Fields.Length - 1)
            {
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                // Text cells use their value, numbers are formatted with the column's format, and
                // errors use their string form. Any other cell is compared as an empty string.
                Cell cell = dataset.RefCell(columnIndex, rowIndex);
                string cellText = string.Empty;
                if (cell.IsText)
                {
                    cellText = ((Cell.Text)cell).Item;
                }
                else if (cell.IsNumber)
                {
                    cellText = ContractsUtil.GetCellText(cell, dataset.Fields[columnIndex].MetaColumn.Format);
                }
                else if (cell.IsError)
                {
                    cellText = ((Cell.Error)cell).Item.ToString();
                }

                switch (mode)
                {
                    case TextSearchMode.Contains:
                        match = StringUtil.StringContainsCaseInsensitive(cellText, userText);
                        break;
                    case TextSearchMode.StartsWith:
                        match = StringUtil.StringStartsWithCaseInsensitive(cellText, userText);
                        break;
                    case TextSearchMode.EndsWith:
                        match = StringUtil.StringEndsWithCaseInsensitive(cellText, userText);
                        break;
                    case TextSearchMode.RegularExpression:
                        // Regex.IsMatch with default options is case-sensitive, unlike the other
                        // three modes.
                        match = Regex.IsMatch(cellText, userText);
                        break;
                }

                if (match.Value)
                {
                    break;
                }

                columnIndex++;
            }

            if (match.Value)
            {
                break;
            }

            // After a full row without a match, the next row starts at the first column. Only the
            // first scanned row may start mid-row.
            if (columnIndex > dataset.Fields.Length - 1)
            {
                columnIndex = 0;
            }

            rowIndex++;
        }

        return match;
    }

    /// <summary>
    /// Same walk as SearchText, but only number cells are compared. Other cells leave match false
    /// and the scan moves on. Decimal comparison treats 1.0 and 1.00 as equal.
    /// </summary>
    private static bool? SearchNumber( decimal userValue, NumberSearchMode mode, IDataset dataset,
        ref int columnIndex, ref int rowIndex, CancellationToken ct )
    {
        bool? match = false;

        while (rowIndex <= dataset.Length - 1)
        {
            while (columnIndex <= dataset.Fields.Length - 1)
            {
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                Cell cell = dataset.RefCell(columnIndex, rowIndex);
                if (cell.IsNumber)
                {
                    decimal number = ((Cell.Number)cell).Item;
                    switch (mode)
                    {
                        case NumberSearchMode.Equals:
                            match = number == userValue;
                            break;
                        case NumberSearchMode.LessThan:
                            match = number < userValue;
                            break;
                        case NumberSearchMode.GreaterThan:
                            match = number > userValue;
                            break;
                    }
                }

                if (match.Value)
                {
                    break;
                }

                columnIndex++;
            }

            if (match.Value)
            {
                break;
            }

            if (columnIndex > dataset.Fields.Length - 1)
            {
                columnIndex = 0;
            }

            rowIndex++;
        }

        return match;
    }

    /// <summary>
    /// Same walk as SearchText, testing for missing or blank values. EmptyText matches only text
    /// cells that are null or empty, and EmptyValues matches only cells with no value.
    /// </summary>
    private static bool? SearchEmpty( EmptySearchMode mode, IDataset dataset, ref int columnIndex,
        ref int rowIndex, CancellationToken ct )
    {
        bool? match = false;

        while (rowIndex <= dataset.Length - 1)
        {
            while (columnIndex <= dataset.Fields.Length - 1)
            {
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                Cell cell = dataset.RefCell(columnIndex, rowIndex);
                switch (mode)
                {
                    case EmptySearchMode.EmptyText:
                        match = cell.IsText && string.IsNullOrEmpty(((Cell.Text)cell).Item);
                        break;
                    case EmptySearchMode.EmptyValues:
                        match = cell.IsNothing;
                        break;
                    case EmptySearchMode.EmptyValuesOrEmptyText:
                        match = cell.IsNothing || cell.IsText && string.IsNullOrEmpty(((Cell.Text)cell).Item);
                        break;
                    // Whitespace requires at least one character, so "" does not match but "  "
                    // does. Non-text cells leave match false.
                    case EmptySearchMode.Whitespace:
                        if (cell.IsText)
                        {
                            string text = ((Cell.Text)cell).Item;
                            match = text.Length > 0 && string.IsNullOrWhiteSpace(text);
                        }

                        break;
                }

                if (match.Value)
                {
                    break;
                }

                columnIndex++;
            }

            if (match.Value)
            {
                break;
            }

            if (columnIndex > dataset.Fields.Length - 1)
            {
                columnIndex = 0;
            }

            rowIndex++;
        }

        return match;
    }

    /// <summary>
    /// The combo index is cast straight to the enum, so the combo items must be in the declaration
    /// order of SearchMode.
    /// </summary>
    private SearchMode SelectedSearchMode()
    {
        return (SearchMode)SearchModeComboBox.SelectedIndex;
    }

    private TextSearchMode SelectedTextSearchMode()
    {
        return SearchControl.SelectedEnumValue<TextSearchMode>();
    }

    private NumberSearchMode SelectedNumberSearchMode()
    {
        return SearchControl.SelectedEnumValue<NumberSearchMode>();
    }

    private EmptySearchMode SelectedEmptySearchMode()
    {
        return SearchControl.SelectedEnumValue<EmptySearchMode>();
    }

    private string SelectedSearchValue()
    {
        return TextSearchTextBox.Text;
    }

    private decimal? SelectedDecimalValue()
    {
        return NumberSearchTextBox.Value;
    }

    /// <summary>
    /// Both sources are cancelled, which stops the scan and keeps a pending progress bar from
    /// appearing.
    /// </summary>
    private void CancelAsyncSearch()
    {
        cancellationTokenSource?.Cancel();
        ongoingSearchCancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// The 100 ms delay keeps the bar hidden for quick searches. If the search ends first, the
    /// token is cancelled, Task.Delay throws, and the bar is never shown.
    /// </summary>
    private async void ActivateProgressBar( CancellationToken ct )
    {
        try
        {
            await Task.Delay(100, ct);

            if (!ct.IsCancellationRequested)
            {
                WpfUtil.SetVisibility(true, ProgressBar);
            }
        }
        catch (OperationCanceledException)
        {
            // ct token used - need to catch this exception
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Cancelling first stops a pending ActivateProgressBar from showing the bar after it has been
    /// hidden here.
    /// </summary>
    private void DeactivateProgressBar()
    {
        ongoingSearchCancellationTokenSource!.Cancel();
        WpfUtil.SetVisibility(false, ProgressBar);
    }

    /// <summary>
    /// Placement is restored when the window opens and saved in OnClosing, both through the same
    /// locationAndSize object.
    /// </summary>
    private void ReadSettings()
    {
        ConfigurationUtil.ReadWindowLocationAndSize(this, locationAndSize);
    }

    private void SaveSettings()
    {
        ConfigurationUtil.SaveWindowLocationAndSize(this, locationAndSize);
    }

    /// <summary>
    /// The reporter is static, so one setting applies to every search window.
    /// </summary>
    public static Action<Exception, string, string>? GetErrorReporter()
    {
        return errorReporter;
    }

    public static void SetErrorReporter(Action<Exception, string, string>? reporter)
    {
        errorReporter = reporter;
    }

    private static Action<Exception, string, string>? errorReporter;

    private readonly List<ColumnFormat> selectedColumns = new();
    /// <summary>
    /// Both are replaced on every search. CancelAsyncSearch cancels the sources of the latest
    /// search only.
    /// </summary>
    private CancellationTokenSource? cancellationTokenSource;
    private CancellationTokenSource? ongoingSearchCancellationTokenSource;
    /// <summary>
    /// Set to true only after a match. While true and the criteria are unchanged, the next search
    /// resumes after the found cell.
    /// </summary>
    private bool searchCanBeStarted;
    private IDataset? dataset;
    /// <summary>
    /// These hold the criteria of the last search. ExecuteSearchAsync compares them with the
    /// current inputs to decide between resuming and restarting.
    /// </summary>
    private SearchMode searchMode;
    private TextSearchMode textSearchMode;
    private NumberSearchMode numberSearchMode;
    private EmptySearchMode emptySearchMode;
    private string? searchValue;
    private decimal? numericValue;
    private readonly LocationAndSize locationAndSize;

    /// <summary>
    /// The declaration order must match the order of the combo items, because SelectedSearchMode
    /// casts the selected index to this enum.
    /// </summary>
    private enum SearchMode
    {
        [Description("Text")]
        Text,

        [Description("Number")]
        Number,

        [Description("Empty value")]
        Empty
    }

    private enum TextSearchMode
    {
        [Description("Contains")]
        Contains,

        [Description("Starts with")]
        StartsWith,

        [Description("Ends with")]
        EndsWith,

        [Description("Regular expression")]
        RegularExpression,
    }

    private enum NumberSearchMode
    {
        [Description("Equals")]
        Equals,

        [Description("Less than")]
        LessThan,

        [Description("Greater than")]
        GreaterThan
    }

    private enum EmptySearchMode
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
}
