/*
 * A WPF user control that searches one column of a dataset for values matching typed text and
 * lists the distinct matches in a virtual grid. SetSource stores the table, dataset and column
 * name, builds the grid columns and starts a search; the search button and the mode switch start
 * new searches. Search runs the filtering on a background task and stores the found field and its
 * unique cells, which GetCellValue reads whenever the grid draws a cell. One cancellation source
 * stops an in-flight search when another starts, and a second one stops the delayed loading
 * indicator. SubmitSearch hands the chosen text and mode to the application services and raises
 * Completed.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Controls.DataGrid;
using Morph.Engine;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;


namespace Views
{
    /// <summary>
    /// Interaction logic for FilterControlMV.xaml
    /// </summary>
    internal sealed partial class FilterControlMV : UserControl, IFilterHost
    {
        private MetaDataset ds;
        private Table tb;
        private ColumnFormat format;
        private Field field;        
        /// <summary>
        /// Unique values from the last finished search; GetCellValue indexes it by grid row, so the
        /// grid's total row count is always set from its length.
        /// </summary>
        private Cell[] cells;       
     
        /// <summary>
        /// Cancels the background search; a new source is created for each search that actually
        /// runs.
        /// </summary>
        private CancellationTokenSource _cancelSource;
        /// <summary>
        /// Kept apart from the search source so the loading indicator can be stopped when results
        /// or an error arrive without touching the search token.
        /// </summary>
        private CancellationTokenSource _loadingCancelSource;

        private string columnName = string.Empty;

        public FilterControlMV()
        {
            InitializeComponent();
            // The grid pulls cell text through this callback on demand instead of holding row data
            // itself.
            resultGrid.AddToSelectionChangedCellValue(GetCellValue);
        }
        /// <summary>
        /// Инициализирует элемент управления фильтрации значений в колонке
        /// </summary>
        public void SetSource(Table table, MetaDataset dataset, string colName)
        {
            this.ds = dataset;
            this.tb = table;
            this.columnName = colName;
            // Columns and format must be set before Search rebinds the grid.
            InitializeDataGrid();
            Search();
        }
        /// <summary>
        /// Выполняет инициализацию датагрида фильтрации
        /// </summary>
        private void InitializeDataGrid()
        {
            resultGrid.ClearRows(true, true);            
            resultGrid.Columns.Add(new DataGridColumn { Name = I18N.GetString("TableEditor_columnNameText") });
            // If the column key is not found, the format falls back to simple string, so only one
            // grid column is shown.
            var targetColumn = tb.Columns.FindByKey(columnName);
            this.format = targetColumn != null ? targetColumn.Format : ColumnFormat.SimpleString;
            // Date formats get a second column with formatted text; 110 plus 100 keeps the pair
            // close to the 220 used by the single column.
            if (ContractsUtil.IsDateColumnFormat(format))
            {
                resultGrid.Columns.Add(new DataGridColumn { Name = I18N.GetString("TableEditor_columnValueText"), Width = 100 });
                resultGrid.Columns[0].Width = 110;
            }
            else
            {
                resultGrid.Columns[0].Width = 220;
            }
        }
        /// <summary>
        /// Проиводит поиск в таблице значений колонки
        /// </summary>
        private async void Search()
        {
            // Any earlier search is cancelled first, so its result is dropped by the token check
            // after the await.
            CancelPending();
            // With no column, no search text, or an uncalculated dataset, the grid is emptied to
            // zero rows and no search runs.
            if (string.IsNullOrEmpty(columnName) ||
                string.IsNullOrEmpty(searchBox.Text) ||
                !MetaDataset.IsCalculated(ds))
            {
                resultGrid.SetTotalNumRows(0);
                resultGrid.Rebind(true);
                ShowTotalRowsCount(resultGrid.GetNumRows());
            }
            else
            {
                _cancelSource = new CancellationTokenSource();
                _loadingCancelSource = new CancellationTokenSource();
                
                WpfUtil.SetVisibility(false, messagePanel);
                // Not awaited: the loading panel appears only if the search takes longer than the
                // 100 ms delay.
                WaitLoadingContent(_loadingCancelSource.Token);
                var token = _cancelSource.Token;
                Field newField = null;
                Cell[] newCells = null;
                try
                {
                    // Control values are read here on the UI thread, because WPF controls cannot
                    // be read from the worker task.
                    var searchText = searchBox.Text;
                    var fieldName = columnName;
                    var exactMatch = CheckBoxIsRegex;

                    await Task.Factory.StartNew(
                        () =>
                        {
                            var fields = SearchFilter.RunWith(fieldName, searchText, false, SearchType.SearchValue, exactMatch, token, ds.Dataset);
                            // SingleOrDefault throws if several fields share the name; that
                            // exception reaches the general handler and is shown as an error.
                            newField = fields.SingleOrDefault(fld => fld.Name == fieldName); 
                            newCells = newField?.GetUniqueValues(token);
                        }, token);                    
                }
                catch (OperationCanceledException)
                {
                    // A cancelled search returns silently and leaves the display to the newer
                    // search.
                    return;
                }
                catch (AggregateException ex)
                {
                    // Task exceptions arrive wrapped; the inner message is shown unless it is a
                    // cancellation.
                    if (ex.InnerException != null)
                    {
                        if (!(ex.InnerException is OperationCanceledException))
                            ShowError(ex.InnerException.Message);
                    }
                    else ShowError(ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                    return;
                }
                // A search cancelled after its task finished still discards its results, so it
                // cannot overwrite a newer search.
                if (token.IsCancellationRequested) return;
                field = newField;
                cells = newCells;
                if (field != null)
                {
                    resultGrid.SetTotalNumRows(cells.Length);
                    resultGrid.Rebind(true);
                }
                else
                {
                    resultGrid.SetTotalNumRows(0);
                    resultGrid.Rebind(true);
                }
                ShowTotalRowsCount(resultGrid.GetNumRows());
                ShowResult();
                // Stops the indicator delay; if the delay already fired, ShowResult has just
                // hidden the panel.
                _loadingCancelSource.Cancel();
            }
        }
        /// <summary>
        /// Получает значение ячейки из кэша для отрисовки
        /// </summary>
        /// <param name="columnIndex">Индекс колонки</param>
        /// <param name="rowIndex">индекс строки</param>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellValue(int columnIndex, int rowIndex)
        {
            var text = string.Empty;
            var alignment = TextAlignment.Left;

            // Before the first search finishes, every cell renders as empty left-aligned text.
            if (cells != null)
            {
                // Column 0 shows the raw cell text and its own alignment; column 1 exists only for
                // date formats and shows the text formatted by the column format with no explicit
                // culture.
                if (columnIndex == 0)
                {
                    text = cells[rowIndex].ToString();
                    alignment = ContractsUtil.GetCellAlignment(cells[rowIndex]);
                }
                else
                {
                    if (ContractsUtil.IsDateColumnFormat(format))
                    {
                        text = ContractsUtil.GetCellText(cells[rowIndex], format, (CultureInfo)null);
                    }
                }
            }
            return new Tuple<string, TextAlignment, Brush, Brush>(text, alignment, null, null);
        }

        #region UIEvents

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Changing the mode rebuilds the grid columns and reruns the search.
        /// </summary>
        private void resultsSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InitializeDataGrid();
            Search();
        }

        private void miExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            GridCommands.ExportDGToExcel(resultGrid);
        }

        /// <summary>
        /// Index 1 of the mode switch means regex mode; SetCheckBoxIsRegex is the inverse mapping.
        /// </summary>
        private bool CheckBoxIsRegex =>
            modeSwitch.SelectedIndex == 1;

        private void SetCheckBoxIsRegex(bool value)
        {
            modeSwitch.SelectedIndex = value ? 1 : 0;
        }

        public string GetSearchText()
        {
            return searchBox.Text;
        }

        public void SetSearchText(string value)
        {
            searchBox.Text = value;
        }

        /// <summary>
        /// Получает корректность данных элемента управления
        /// </summary>
        /// <returns>true, если корректно, в противном случае - false</returns>
        public bool ValidateSearchText()
        {
            // Delegates the empty-value check on the search box to the validator, passing the
            // localized empty-value message.
            if (!ColumnNameValidator.TextBoxValidateEmptyValue(searchBox, I18N.GetString("Lbl_EmptyValue"), false, null))
                return false;
            return true;
        }
        /// <summary>
        /// Применяет установки фильтрации
        /// </summary>
        public void SubmitSearch()
        {
            // Passes column, text and mode to the application services, then raises Completed.
            AppServices.GetInstance().SearchFilterPicked(columnName, GetSearchText(), CheckBoxIsRegex);
            OnCompleted();
        }
        /// <summary>
        /// Вызывается при отмене установки параметров поиска
        /// </summary>
        public void CancelPending()
        {
            // Null checks cover a call made before any search has started.
            _cancelSource?.Cancel();
            _loadingCancelSource?.Cancel();
        }

        #endregion

        #region Ui

        /// <summary>
        /// Отображает количество строк в результатах поиска
        /// </summary>
        private void ShowTotalRowsCount(int count)
        {
            // The "D" format writes plain digits with no group separators, for example 1234.
            statusText.Text = I18N.GetString("TableEditor_linesResultsCountLabel") + count.ToString("D");
        }
        
        private async void WaitLoadingContent(CancellationToken cancelToken)
        {
            try
            {
                // A cancellation during the delay is swallowed below, so a fast search never shows
                // the panel.
                await Task.Delay(100, cancelToken);
                if (!cancelToken.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, loadingPanel);
                    WpfUtil.SetVisibility(false, resultsBorder, statusText);
                }
            }
            catch (OperationCanceledException) { }
        }
        private void ShowResult()
        {
            WpfUtil.SetVisibility(false, loadingPanel);
            WpfUtil.SetVisibility(true, resultsBorder, statusText);
        }
        private void ShowError(string message)
        {
            // Cancels the indicator delay so the loading panel cannot appear on top of the error
            // message.
            _loadingCancelSource?.Cancel();
            messagePanel.Text = message;
            WpfUtil.SetVisibility(false, loadingPanel, resultsBorder, statusText);
            WpfUtil.SetVisibility(true, messagePanel);
        }

    #endregion

        #region Implements IFilterHost
        public event EventHandler Completed;

        protected void OnCompleted()
        {
            // Raised only from SubmitSearch.
            Completed?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
