/*
 * Previews and applies a text search filter on one column. ShowData, the preview button and the
 * column-change handler rebuild the grid and call ShowValuesAsync. That method runs
 * SearchFilter.RunWith on a background task and fills the grid with the unique values of the
 * filtered field, which the grid reads back row by row through GetCellTextAlignmentColor. Two
 * shared token sources are used: _cts stops an outdated search and _ctsProgress stops a delayed
 * progress indicator, and both are cancelled before each new search. Apply records the filter
 * through ActionAccelerator and raises FilterApplied.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for SearchFilterControl.xaml
    /// </summary>
    internal partial class SearchFilterControl : UserControl, IFilterControl
    {
        private MetaDataset _mds;
        private string _columnName = string.Empty;
        private FSContracts.ColumnFormat _columnFormat;
        private FSContracts.Field _field;
        /// <summary>
        /// Result of the last completed search, indexed by grid row; the row count is set from its
        /// length, so each grid row maps to one element.
        /// </summary>
        private FSContracts.Cell[] _uniqueValues;
        /// <summary>
        /// Mode selector: index 1 removes rows matching the search, and index 0 keeps them.
        /// </summary>
        private bool RemoveMatching
        {
            get { return rsMode.SelectedIndex == 1; }
            set { rsMode.SelectedIndex = (value ? 1 : 0); }
        }
        private CancellationTokenSource _cts; // external cancellation
        private CancellationTokenSource _ctsProgress; // generated progress indicator

        public SearchFilterControl()
        {
            InitializeComponent();
            grdValues.SetCellTextProvider(GetCellTextAlignmentColor);
        }

        public void ShowData(ActionBase action, string columnName)
        {
            _mds = action.FirstOutput;
            _columnName = columnName;
            InitializeDataGrid();
            ShowValuesAsync();
        }

        private void InitializeDataGrid()
        {
            grdValues.Reset(true, true);
            grdValues.Columns.Add(new Controls.DataGrid.DataGridColumn(_columnName));
            // Stored for the cell provider, which uses it to decide whether the second column
            // shows formatted dates.
            _columnFormat = ContractsUtil.GetColumnFormat(_mds, _columnName);

            // Date columns split the width into a raw value column (110) and a formatted Dates
            // column (100); other columns get a single column 220 wide.
            if (ContractsUtil.IsDateColumnFormat(_columnFormat))
            {
                grdValues.Columns.Add(new Controls.DataGrid.DataGridColumn("Dates", 100));
                grdValues.Columns[0].Width = 110;
            }
            else
            {
                grdValues.Columns[0].Width = 220;
            }
        }

        private async void ShowValuesAsync()
        {
            // Any earlier search and its pending progress indicator are cancelled first, so an
            // older result cannot overwrite this one.
            CancelAsync();

            // There is nothing to search without a column, a search string and a calculated
            // dataset, so the grid is emptied and the count is refreshed.
            if (string.IsNullOrEmpty(_columnName) ||
                string.IsNullOrEmpty(SearchString) ||
               !MetaDataset.IsCalculated(_mds))
            {
                grdValues.SetRows(0);
                grdValues.RedrawRows();
                ShowCount(grdValues.GetDiplayedRowsCount());
                return;
            }

            _cts = new CancellationTokenSource();
            _ctsProgress = new CancellationTokenSource();

            WpfUtil.SetVisibility(false, lblMessage);
            // show progress inidicator if task is taking too long some
            ShowProgressIndicator(_ctsProgress.Token);

            // UI values are copied into locals before the background task starts, because the task
            // must not read WPF controls from another thread and later edits should not change a
            // running search.
            string searchString = SearchString;
            string columnName = _columnName;
            bool removeMatching = RemoveMatching;
            CancellationToken token = _cts.Token;
            FSContracts.Field field = null;
            FSContracts.Cell[] uniqueValues = null;

            try
            {
                await Task.Factory.StartNew(() =>
                {
                    FSContracts.Field[] fields = SearchFilter.RunWith(columnName, searchString, false, CSContracts.SearchType.String, removeMatching, token, _mds.Dataset);
                    // RunWith returns the fields of the filtered data, and only the one named like
                    // the searched column is kept.
                    field = fields.SingleOrDefault(f => f.Name == columnName);
                    uniqueValues = field.GetUniqueValues(token);
                }, token);
            }
            catch (OperationCanceledException) // normal cancellation (new search)
            {
                // do nothing
                return;
            }
            catch (AggregateException ex) // some other error
            {
                if (ex.InnerException != null)
                {
                    if (!(ex.InnerException is OperationCanceledException)) ShowErrorMessage(ex.InnerException.Message);
                }
                else
                {
                    ShowErrorMessage(ex.Message);
                }
                return;
            }
            catch (Exception ex) // some other error
            {
                ShowErrorMessage(ex.Message);
                return;
            }

            // A search that was cancelled after its task finished is discarded here, so only the
            // newest search updates _field and the grid.
            if (token.IsCancellationRequested) return;
            _field = field;
            _uniqueValues = uniqueValues;

            if (_field != null)
            {
                grdValues.SetRows(_uniqueValues.Length);
                grdValues.RedrawRows();
            }
            else
            {
                grdValues.SetRows(0);
                grdValues.RedrawRows();
            }

            ShowCount(grdValues.GetDiplayedRowsCount());
            HideProgressIndicator();
            // Cancelling the progress token also stops an indicator that is still waiting from
            // appearing after the results are shown.
            _ctsProgress.Cancel();
        }

        private async void ShowProgressIndicator(CancellationToken token)
        {
            try
            {
                // Searches that finish within 100 ms never show the indicator, which avoids a
                // flicker for fast results.
                await Task.Delay(100, token); // wait a bit before displaying progress indicator

                if(!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, ctlProgress);
                    WpfUtil.SetVisibility(false, bdrValues, tbCount);
                }
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
        }

        private void HideProgressIndicator()
        {
            WpfUtil.SetVisibility(false, ctlProgress);
            WpfUtil.SetVisibility(true, bdrValues, tbCount);
        }

        private void ShowErrorMessage(string text)
        {
            // Stops the delayed indicator so it cannot cover the error message.
            _ctsProgress?.Cancel();
            lblMessage.Text = text;
            WpfUtil.SetVisibility(false, ctlProgress, bdrValues, tbCount);
            WpfUtil.SetVisibility(true, lblMessage);
        }

        public void CancelAsync()
        {
            _cts?.Cancel(); // search
            _ctsProgress?.Cancel(); // progress indicator timeout
        }

        private void ShowCount(int count)
        {
            // Uses the current culture's thousands separator; for example, 12345 gives "12,345" in
            // en-US.
            tbCount.Text = "Count: " + count.ToString("#,0");
        }

        /// <summary>
        /// Called by the grid for each cell: column 0 shows the cell's own text and alignment, and
        /// column 1 (date columns only) shows the cell formatted with the column format. Before any
        /// search completes, every cell gets empty text.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
        {
            string txt = string.Empty;
            TextAlignment align = TextAlignment.Left;

            if (_uniqueValues != null)
            {
                if (col == 0)
                {
                    txt = _uniqueValues[row].ToString();
                    align = ContractsUtil.GetCellAlignment(_uniqueValues[row]);
                }
                else if (ContractsUtil.IsDateColumnFormat(_columnFormat))
                {
                    txt = ContractsUtil.GetCellText(_uniqueValues[row], _columnFormat, null);
                }
            }
            return new Tuple<string, TextAlignment, Brush, Brush>(txt, align, null, null);
        }

        #region UI adornments

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            ShowValuesAsync();
        }

        private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InitializeDataGrid();
            ShowValuesAsync();
        }

        private void mnuCellCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridUtil.CopySelectionToClipboard(grdValues);
        }
        #endregion

        #region Paramters

        public string SearchString
        {
            get { return txtSearchString.Text; }
            set { txtSearchString.Text = value; }
        }
        #endregion

        #region IFilterControl

        public bool Validate()
        {
            if (!ErrorProviderUtil.PropertyIsSet(txtSearchString, "No search string provided", false, null)) return false;
            return true;
        }

        /// <summary>
        /// Uses the current column, search string and mode, not the values shown by the last
        /// preview.
        /// </summary>
        public void Apply()
        {
            ActionAccelerator.AddSearchFilterAction(_columnName, SearchString, RemoveMatching);
            OnFilterApplied();
        }

        public event EventHandler FilterApplied;
        protected virtual void OnFilterApplied()
        {
            FilterApplied?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Apply runs only when a search string is present.
            if (Validate()) Apply();
        }
    }
}
