/*
 * A WPF user control that lists the distinct values of one field of a dataset, lets the user
 * narrow them with a text filter, and reports selection, activation, load completion and load
 * errors through events. Callers pass either a ready dataset or an async loader to SetSource.
 * UpdateDataset then builds a Projection of the field's unique values off the UI thread and
 * applies the current filter text. Each text change reruns only the filter. Reinitialize cancels
 * and replaces both token sources before every load or filter run, and the list control reads each
 * row from FilteredCells through the provider delegates registered in Setup.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using Global = Morph.Global;

namespace Views;

internal sealed partial class CellSelector : System.Windows.Controls.UserControl, IDisposable
{
    public CellSelector()
    {

        InitializeComponent();

        // Providers and handlers are wired only at run time, not in the designer.
        if (!WpfUtil.IsDesignMode())
            Setup();
    }

    /// <summary>
    /// Name of the field looked up in the dataset; when null or empty, UpdateDataset returns at
    /// once and the list is left as it was.
    /// </summary>
    private string ExtractNameInitially = string.Empty;
    private Cell selectedCell;
    private Dataset dataset;
    private ColumnFormat columnFormat;
    private Projection<Cell> Projection;
    private IList<Cell> FilteredCells; // Only includes cells pertaining to the current Name
    /// <summary>
    /// Its token is passed to the background load and filter work.
    /// </summary>
    private CancellationTokenSource uiTokenSource;
    /// <summary>
    /// Its token only gates the delayed spinner display, and HideSpinner cancels it.
    /// </summary>
    private CancellationTokenSource queryTokenSource;

    /// <summary>
    /// A null loader makes UpdateDataset skip loading and only build the projection and filter.
    /// </summary>
    public void SetSource(Cell cell, Dataset source, string fieldName, ColumnFormat format)
    {
        selectedCell = cell;
        dataset = source;
        ExtractNameInitially = fieldName;
        columnFormat = format;
        UpdateDataset(null);
    }

    public void SetSource(Cell cell, Func<Task<Dataset>> loadDataset, string fieldName, ColumnFormat format)
    {
        selectedCell = cell;
        ExtractNameInitially = fieldName;
        columnFormat = format;
        // Clearing the dataset means that if the loader throws, SetupProjection sets Projection to
        // null and the list ends with zero rows.
        dataset = null;
        UpdateDataset(loadDataset);
    }

    public void FocusFilter() => filterBox.Focus();

    private void Setup()
    {
        cellList.SetCellTextProvider(GetText);
        cellList.SetHeaderTextProvider(GetToolTip);
        cellList.SetTooltipProvider(GetBackground);
        // Marks as enabled only the row whose cell equals the current selection.
        cellList.SetRowEnabledProvider(x => FilteredCells == null ? false : selectedCell.Equals(FilteredCells[x]));
        cellList.SetRowCheckedHandler(Selected);
        cellList.SetRowActivatedHandler(Clicked);
    }

    private string GetText(int i)
    {
        if (FilteredCells == null)
            return string.Empty;

        Cell cell = FilteredCells[i];
        // Error cells show a resource string instead of their value; newlines and mnemonic markers
        // are stripped so each value fits one row.
        return cell.IsError
            ? ResourceStrings.ResolveString(548637386)
            : StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(cell.ToString()));
    }

    private string GetToolTip(int i)
    {
        if (FilteredCells == null)
            return string.Empty;

        Cell cell = FilteredCells[i];

        // Date-formatted cells get text formatted with columnFormat, error cells get their raw
        // text, and all other cells get an empty string.
        if (!ContractsUtil.IsDateColumnFormat(columnFormat) && !cell.IsError)
            return string.Empty;

        if (!cell.IsError)
            return WpfUtil.RemoveMnemonic(ContractsUtil.GetCellText(cell, columnFormat, null));

        return WpfUtil.RemoveMnemonic(cell.ToString());
    }

    /// <summary>
    /// Returns the error text for error cells and null for the rest.
    /// </summary>
    private string GetBackground(int i)
    {
        if (FilteredCells == null)
            return null;

        Cell c = FilteredCells[i];

        if (!c.IsError)
            return null;

        return WpfUtil.RemoveMnemonic(c.ToString());
    }

    /// <summary>
    /// The action to perform when a cell is selected (i.e. highlighted)
    /// </summary>
    private void Selected(int i, bool setSelected)
    {
        if (FilteredCells == null)
            return;

        // The selection changed event is raised even when setSelected is false, though
        // selectedCell is then left unchanged.
        if (setSelected)
            selectedCell = FilteredCells[i];

        OnSelectionChanged(EventArgs.Empty);
    }

    private void Clicked(int i, bool clear)
    {
        if (FilteredCells == null)
            return;

        // A call with clear set to false is ignored.
        if (!clear)
            return;

        selectedCell = FilteredCells[i];
        OnActivated(EventArgs.Empty);
    }

    public Cell Value => selectedCell;

    public void SetStatusText(string text) => statusText.Text = text;

    private async void ShowSpinner(CancellationToken token, bool hideInput)
    {
        try
        {
            // The 50 ms delay keeps operations that finish quickly from flickering. HideSpinner
            // cancels this token, so the status text is never shown after the work is already
            // done.
            await Task.Delay(50, token);

            if (token.IsCancellationRequested)
                return;

            WpfUtil.SetVisibility(true, statusText);
            WpfUtil.SetVisibility(false, loadingBorder);
            // Only the initial load hides the filter box, so the user can keep typing during later
            // filters.
            if (hideInput)
                WpfUtil.SetVisibility(false, filterBox);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }

    private void HideSpinner()
    {
        // Cancels first so a ShowSpinner still in its delay cannot show the status text after it
        // has been hidden.
        queryTokenSource.Cancel();
        WpfUtil.SetVisibility(false, statusText);
        WpfUtil.SetVisibility(true, loadingBorder, filterBox);
    }

    private void TextBox_TextChanged(object s, TextChangedEventArgs e)
    {
        try
        {
            Filter();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex, null, null);
        }
    }

    private async void UpdateDataset(Func<Task<Dataset>> loadDataset)
    {
        if (string.IsNullOrEmpty(ExtractNameInitially))
            return;

        Mouse.OverrideCursor = Cursors.Wait;
        Reinitialize();
        ShowSpinner(queryTokenSource.Token, true);

        // The filter text is read here, on the UI thread, because the WPF TextBox cannot be read
        // from the background work.
        string filterText = filterBox.Text;
        IList<Cell> cells = null;
        // Set when the loader throws, so Loaded is not raised after the error has been reported
        // through ErrorOccurred.
        bool flag = false;
        try
        {
            await TaskUtil.AddCancellationAndRun(async () =>
            {
                if (loadDataset != null)
                    try
                    {
                        Dataset _dataset = await loadDataset();
                        dataset = _dataset;
                    }
                    catch (Exception ex)
                    {
                        flag = true;
                        // The spinner and error event are handled through the Dispatcher, so they
                        // run on the control's thread.
                        Dispatcher.Invoke(() =>
                        {
                            HideSpinner();
                            OnErrorOccurred(ex.Message);
                        });
                    }

                // This still runs after a failed load. dataset is then null, so both Projection
                // and cells end up null.
                SetupProjection(uiTokenSource.Token);
                cells = Filter(filterText, uiTokenSource.Token);
            }, uiTokenSource.Token, TaskCreationOptions.None, 0);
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

        // On cancellation the method returned earlier, so the list is updated only by a run that
        // completed.
        ChangeFilteredEntities(cells);
        HideSpinner();
        filterBox.Focus();
        Mouse.OverrideCursor = null;

        if (!flag)
            OnLoaded(EventArgs.Empty);
    }

    private void SetupProjection(CancellationToken token)
    {
        if (!DatasetHasValue())
        {
            Projection = null;
            return;
        }

        var field = dataset.FindField(ExtractNameInitially);
        if (field != null)
        {
            Field _value = field.Value;

            // The token passed here lets a newer load or filter cancel the scan for unique values.
            Projection = new Projection<Cell>(_value.GetUniqueValues(token));
            return;
        }

        Projection = null;
    }

    private async void Filter()
    {
        IList<Cell> filteredCells;
        string filterText = filterBox.Text;

        // Cancels the token of any load or filter still running before new sources are made.
        Reinitialize();
        ShowSpinner(queryTokenSource.Token, false);
        try
        {
            filteredCells = await Task.Factory.StartNew(() => Filter(filterText, uiTokenSource.Token));
        }
        catch (AggregateException)
        {
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }

        ChangeFilteredEntities(filteredCells);
        HideSpinner();
        filterBox.Focus();
    }

    private IList<Cell> Filter(string name, CancellationToken cancellationToken)
    {
        if (!DatasetHasValue())
            return null;

        name = name.ToLower();
        IList<Cell> projections = null;
        var projection = Projection;

        if (projection != null)
        {
            // Keeps cells whose text contains the filter, ignoring case in the current culture.
            // For example, "ab" keeps "Cab" and "ABC". An empty filter clears the filter so every
            // unique value shows.
            if (!string.IsNullOrEmpty(name))
                projection.ApplyFilter(x => x.ToString().Contains(name, StringComparison.CurrentCultureIgnoreCase), cancellationToken);
            else
                projection.ClearFilter();

            // Returns the projection object itself. It is null when the field was not found.
            projections = projection;
        }

        return projections;

    }

    private IList<Cell> GetFilteredList() => FilteredCells;

    private void ChangeFilteredEntities(IList<Cell> list)
    {
        FilteredCells = list;
        // A null list is shown as zero rows.
        cellList.SetRowCount(FilteredCells == null ? 0 : FilteredCells.Count);
        cellList.SetHeadersEnabled(false);
    }

    private bool DatasetHasValue() => dataset != null;

    public void Dispose()
    {
        // Only cancels. Reinitialize reuses this to stop running work before it replaces both
        // sources.
        uiTokenSource?.Cancel();
        queryTokenSource?.Cancel();
    }

    private void Reinitialize()
    {
        Dispose();
        uiTokenSource = new CancellationTokenSource();
        queryTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// The backing delegate is exposed through the Add and Remove methods instead of an event.
    /// </summary>
    private EventHandler selectionChanged;
    public event EventHandler Activated;
    /// <summary>
    /// Hides FrameworkElement.Loaded. It is raised only when UpdateDataset completes with no loader
    /// error.
    /// </summary>
    public new event EventHandler Loaded;
    public event StringEventHandler ErrorOccurred;

    public void AddSelectionChangedHandler(EventHandler handler) => selectionChanged += handler;
    public void RemoveSelectionChangedHandler(EventHandler handler) => selectionChanged -= handler;

    protected void OnSelectionChanged(EventArgs e) => selectionChanged?.Invoke(this, e);
    protected void OnActivated(EventArgs e) => Activated?.Invoke(this, e);
    protected void OnLoaded(EventArgs e) => Loaded?.Invoke(this, e);
    protected void OnErrorOccurred(StringEventArgs e) => ErrorOccurred?.Invoke(this, e);
    protected void OnErrorOccurred(string value) => OnErrorOccurred(new StringEventArgs(value));
}
