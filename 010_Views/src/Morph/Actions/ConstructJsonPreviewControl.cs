/*
 * Shows a source dataset next to a JSON preview built from it on a background task, and shows an
 * indented rendering of the selected preview cell in a text box. ShowPreview cancels any earlier
 * run and runs a JsonConstructDriver on a worker thread. It then loads the compact result into the
 * preview grid and keeps the indented result in _dsIndented. Selecting a cell reads the same
 * column and row from _dsIndented, so the two datasets are expected to have the same shape. _cts
 * marks the latest run, and the catch blocks compare against it so that a replaced run leaves the
 * display alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json;
using Morph.FSContracts;

using Views;


namespace Morph.Actions;

/// <summary>
/// Interaction logic for ConstructJsonPreviewControl.xaml
/// </summary>
internal partial class ConstructJsonPreviewControl : UserControl, IActionEditor
{
    // ----------------------------------------------------------------------------------
    #region Fields
    // ----------------------------------------------------------------------------------

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Indented counterpart of the compact dataset shown in the preview grid. It is null whenever
    /// no preview is loaded, and GetIndentedCellText then returns an empty string.
    /// </summary>
    private Dataset? _dsIndented;

    #endregion Fields

    // ----------------------------------------------------------------------------------
    #region Construction
    // ----------------------------------------------------------------------------------

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ConstructJsonPreviewControl()
    {
        InitializeComponent();

        // Each selection change in the preview grid refreshes the indented text box through
        // HandleActiveCellChanged.
        dataGridPreview.SetSelectionChangedAction(HandleActiveCellChanged);

        // Inserts 20 into the format placeholder of the text that the markup defines for this run.
        runMaxRows.Text = string.Format(runMaxRows.Text, 20);
    }

    #endregion Construction

    // ----------------------------------------------------------------------------------
    #region Public methods
    // ----------------------------------------------------------------------------------

    /// <summary>
    /// Initiates update of the preview.
    /// </summary>
    public async void ShowPreview(Dataset? dataset, ConstructJsonMode mode, string? columnName,
        bool makeArrayForSingleObject, bool excludeNullsFromArrays, bool groupByColumns, StringCollection groupColumns)
    {
        // Cancelling first signals the token of any run still in flight before this call takes
        // over the grids.
        Cancel();
        dataGridDataset.LoadDataset(dataset);
        dataGridDataset.RefreshGrid();

        if (dataset == null)
        {
            dataGridPreview.SetSearchText(Localizer.Localize("No data defined."));
            dataGridPreview.LoadDataset(null);
            dataGridPreview.RefreshGrid();
            return;
        }

        var cts = new CancellationTokenSource();
        try
        {
            dataGridPreview.SetSearchText(GridHostControl.CallToActionText);
            // Stored before the await so that Cancel can reach this run's token, and so the catch
            // blocks can tell whether this run is still the latest one.
            _cts = cts;

            // Passes a delay of 50 and the preview grid to the progress control, which Cancel
            // reaches through CancelPending.
            ctlProgress.ShowAfterDelay(string.Empty, 50, [gridPreview], null);

            // This tuple is captured by the worker lambda and assigned there; it is read only
            // after the await has completed.
            var result = (dataset: (Dataset?)null, dsIndented: (Dataset?)null);

            // If the token is already cancelled before the task starts, the await throws and the
            // cancellation catch block leaves the preview grid untouched.
            await Task.Factory.StartNew(() =>
            {
                var driver = new JsonConstructDriver(dataset, cts.Token)
                {
                    Mode = mode,
                    ColumnName = columnName,
                    MakeArrayForSingleObject = makeArrayForSingleObject,
                    ExcludeNullsFromArrays = excludeNullsFromArrays,
                    GroupByColumns = groupByColumns,
                    GroupColumns = groupColumns
                };
                // Preview returns the compact and the indented datasets together as one tuple.
                result = driver.Preview();
            }, cts.Token);

            ctlProgress.Hide(true);

            // If either dataset is missing, the preview is emptied and _dsIndented is cleared, so
            // cell lookups never read a stale indented dataset.
            if (result.dataset == null || result.dsIndented == null)
            {
                _dsIndented = null;
                dataGridPreview.LoadDataset(null);
            }
            else
            {
                var dsCompact = result.dataset;
                _dsIndented = result.dsIndented;

                dataGridPreview.LoadDataset(dsCompact);

                dataGridPreview.Focus();
                // Selects row 0 in the column that follows the group columns. For example, with
                // two group columns the selected cell is (2, 0).
                dataGridPreview.SelectCell(groupColumns.Count, 0);
            }
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // A newer preview owns the grid and overlay; after a plain reset the overlay is hidden.
            if (_cts == cts)
            {
                ctlProgress.Hide(true);
            }
        }
        catch (Exception ex)
        {
            // A run replaced by a newer preview leaves the display alone.
            if (cts != _cts)
            {
                return;
            }
            ctlProgress.Hide(true);
            dataGridPreview.SetSearchText(string.Format(Localizer.Localize(Constants.PreviewErrorText), ex.Message));

            dataGridPreview.LoadDataset(null);
            dataGridPreview.RefreshGrid();
        }
    }

    /// <summary>
    /// Resets the preview.
    /// </summary>
    public void ClearPreview()
    {
        // Clearing also stops any running preview, so a late result cannot refill the grids
        // afterwards.
        Cancel();

        dataGridDataset.ClearGrid();
        _dsIndented = null;
        dataGridPreview.ClearGrid();
        txtPreview.Text = string.Empty;
    }

    /// <summary>
    /// Stops the preview, if running.
    /// </summary>
    public void Cancel()
    {
        _cts?.Cancel();
        ctlProgress.CancelPending();
    }

    private void HandleActiveCellChanged()
    {
        // Shows a wait cursor while the cell text is looked up and formatted; setting it back to
        // null restores the normal cursor.
        Mouse.OverrideCursor = Cursors.Wait;
        txtPreview.Text = GetIndentedCellText(dataGridPreview.GetCurrentColumn(), dataGridPreview.GetCurrentRow());
        Mouse.OverrideCursor = null;
    }

    /// <summary>
    /// Gets the indented cell content.
    /// </summary>
    public string GetIndentedCellText(int col, int row)
    {
        // Column and row are checked against Width - 1 and Length - 1 of the indented dataset, and
        // an empty dataset is rejected first.
        if (_dsIndented != null &&
            _dsIndented.Width > 0 &&
            _dsIndented.Length > 0 &&
            col.IsBetween(0, _dsIndented.Width - 1) &&
            row.IsBetween(0, _dsIndented.Length - 1))
        {
            // The cell text is formatted with the format of that column's meta column.
            return _dsIndented.GetCell(col, row)
                              .GetCellText(_dsIndented.Fields[col].MetaColumn.Format);
        }

        return string.Empty;
    }

    #endregion Public methods

    // ----------------------------------------------------------------------------------
    #region Properties
    // ----------------------------------------------------------------------------------

    /// <summary>
    /// The control's font size.
    /// </summary>
    public FontSizeSetting TableFontSize
    {
        // Reads the setting from the dataset grid only, while the setter writes it to both grids
        // so they stay in step.
        get => dataGridDataset.GetGridSettings();
        set
        {
            dataGridDataset.SetGridSettings(value);
            dataGridPreview.SetGridSettings(value);
        }
    }

    #endregion Properties
}
