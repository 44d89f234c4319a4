/*
 * Previews which cells of one dataset column a filter expression selects. Bind stores the table
 * and meta dataset, fills the column and expression pickers only for calculated datasets, builds
 * the grid columns and starts a refresh. Every change handler ends in Refresh, which cancels any
 * running read, calls the dataset's GetCells on a worker task and stores the result in _cells. The
 * grid does not hold rows; it asks PreviewTileCellVariableProvider for each cell, which indexes
 * _cells. Bind must run before any handler, because Refresh and the layout code use _table and
 * _currentMetaDataset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Editors
{
    internal sealed partial class FilterResultView : UserControl, IFilterPanel
    {
        private MetaDataset _currentMetaDataset;
        private Table _table;
        /// <summary>
        /// Format of the chosen column, or String when the table has no column with that name; it
        /// decides whether the grid shows a second, date-formatted column.
        /// </summary>
        private ColumnFormat _cellFormat;
        /// <summary>
        /// Cells from the latest refresh that was not cancelled; the row index from the grid
        /// indexes into this list.
        /// </summary>
        private IList<Cell> _cells;
        /// <summary>
        /// When this is null, Refresh called with fromExpression false clears the grid instead of
        /// reading.
        /// </summary>
        private Field _field;
        /// <summary>
        /// Cancels the worker read; each Refresh replaces it after cancelling the previous one.
        /// </summary>
        private CancellationTokenSource _refreshTokenSource;
        /// <summary>
        /// Cancels the delayed panel switch in ShowLoadingMessageWithDelay, so a read that finishes
        /// within 50 ms never triggers it.
        /// </summary>
        private CancellationTokenSource _messageTokenSource;
        /// <summary>
        /// Expression of the last refresh that passed the empty-input check; OnExpressionChanged
        /// compares against it to skip redundant reads.
        /// </summary>
        private string _latestExpression;

        #region Constructor, Methods, Events

        public FilterResultView()
        {
            InitializeComponent();

            // The grid pulls each cell's text, alignment and brushes from this callback on demand.
            ResultGrid.SetCellVariableProvider(PreviewTileCellVariableProvider);
        }

        #endregion

        #region Methods

        public void Bind(Table table, MetaDataset metaDataset, string initialColumnName)
        {
            _currentMetaDataset = metaDataset;
            _table = table;
            if (MetaDataset.IsCalculated(_currentMetaDataset))
            {
                ColumnBox.Initialize(_currentMetaDataset.Dataset.FieldNames, initialColumnName);
                ExpressionEditor.Initialize(_currentMetaDataset.Dataset.FieldNames);
            }

            AdjustLayoutToChosenTable();
            Refresh(true);
        }

        /// <summary>
        /// Column 0 gives the cell's own text and alignment. Column 1 gives text formatted with
        /// _cellFormat, but only for date formats, and otherwise an empty string. Both brushes are
        /// null.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> PreviewTileCellVariableProvider(int columnIndex, int rowIndex)
        {
            var cellValue = string.Empty;
            var alignment = TextAlignment.Left;

            if (columnIndex == 0)
            {
                cellValue = _cells[rowIndex].ToString();
                alignment = ConversionHelper.Alignment(_cells[rowIndex]);
            }
            else
            {
                if (ContractsUtil.IsDateColumnFormat(_cellFormat))
                {
                    cellValue = Morph.CSContracts.Util.ContractsUtil.GetCellText(_cells[rowIndex], _cellFormat);
                }
            }

            return new Tuple<string, TextAlignment, Brush, Brush>(cellValue, alignment, null, null);
        }

        private void AdjustLayoutToChosenTable()
        {
            ResultGrid.Configure(true, true);
            ResultGrid.Columns.Add(new DataGridColumn {Name = ResourceStrings.Get(-272422104)});

            var column = _table.Columns.FindByKey(ColumnName);
            _cellFormat = column != null ? column.Format : ColumnFormat.String;

            // Date columns get a second column 100 wide, and the first shrinks to 110. Otherwise
            // the single column is 220 wide.
            if (ContractsUtil.IsDateColumnFormat(_cellFormat))
            {
                ResultGrid.Columns.Add(new DataGridColumn { Name = ResourceStrings.Get(-272379172), Width = 100 });
                ResultGrid.Columns[0].Width = 110;
            }
            else
            {
                ResultGrid.Columns[0].Width = 220;
            }
        }

        private async void Refresh(bool fromExpression)
        {
            // Cancels reading process of the datasource:
            CancelReadingSourceFile();

            // && binds tighter than ||, so an empty column or expression always clears the grid,
            // while a null _field clears it only when fromExpression is false.
            if (string.IsNullOrEmpty(ColumnName) || string.IsNullOrEmpty(CurrentExpression()) || _field == null && !fromExpression)
            {
                ResultGrid.SetItemCount(0);
                ResultGrid.Configure(true);
                ShowItemCount(ResultGrid.GetItemCount());
                return;
            }

            _refreshTokenSource = new CancellationTokenSource();
            _messageTokenSource = new CancellationTokenSource();
            WpfUtil.SetVisibility(false, ErrorPanel);
            ShowLoadingMessageWithDelay(_messageTokenSource.Token);

            ResultGrid.SetItemCount(0);
            // These values are copied on the UI thread because the worker task must not read WPF
            // controls. A newer refresh may also change the controls before the read finishes.
            var expression = CurrentExpression();
            var columnName = ColumnName;
            var progressText = ValueBox.Text;
            var cancelToken = _refreshTokenSource.Token;
            IList<Cell> cells = null;
            _latestExpression = expression;

            try
            {
                // We need to AWAIT the task so any exception is synchronized to the MAIN thread.
                // This means on behaviors when a certain exception is observed in the middle of a potentially long refresh the latter is not interrupted
                // but expected to finish then exception is handled:
                await Task.Factory.StartNew(() =>
                {
                    cells = _currentMetaDataset.Dataset.GetCells(expression, columnName, progressText, cancelToken, null);
                }, cancelToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (AggregateException ex)
            {
                // Faults may arrive wrapped. The inner message is shown unless the inner exception
                // is itself a cancellation.
                if (ex.InnerException != null)
                {
                    // if an inner exception is a cancellation then eat it:
                    if (!(ex.InnerException is OperationCanceledException))
                    {
                        ShowFilePreviewResult(ex.InnerException.Message);
                    }
                }
                else
                {
                    ShowFilePreviewResult(ex.Message);
                }
                return;
            }
            catch (Exception ex)
            {
                ShowFilePreviewResult(ex.Message);
                return;
            }

            // A newer Refresh may have cancelled this one while GetCells ran to completion.
            // Returning here keeps stale cells out of _cells.
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }

            _cells = cells;

            if (_cells != null)
            {
                // A null result leaves the item count at the zero set before the read.
                ResultGrid.SetItemCount(_cells.Count);
            }

            ResultGrid.Configure(true);
            ShowItemCount(ResultGrid.GetItemCount());

            // Shows preview tile control cells:
            ShowPreviewTileControlCells();
            // If this runs within 50 ms of the start, the delayed panel switch never happens.
            _messageTokenSource.Cancel();
        }

        /// <summary>
        /// After 50 ms, unless cancelled, shows ResultsPanel and hides LoadingBorder and
        /// LoadingText. Cancellation thrown by Task.Delay is swallowed.
        /// </summary>
        private async void ShowLoadingMessageWithDelay(CancellationToken cancelToken)
        {
            try
            {
                await Task.Delay(50, cancelToken);
                if (!cancelToken.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, ResultsPanel);
                    WpfUtil.SetVisibility(false, LoadingBorder, LoadingText);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Hides ResultsPanel and shows LoadingBorder with LoadingText, which holds the count
        /// written by ShowItemCount.
        /// </summary>
        private void ShowPreviewTileControlCells()
        {
            WpfUtil.SetVisibility(false, ResultsPanel);
            WpfUtil.SetVisibility(true, LoadingBorder, LoadingText);
        }

        /// <summary>
        /// Replaces the results and count display with the error text.
        /// </summary>
        private void ShowFilePreviewResult(string errorMessage)
        {
            ErrorPanel.Text = errorMessage;
            WpfUtil.SetVisibility(false, ResultsPanel, LoadingBorder, LoadingText);
            WpfUtil.SetVisibility(true, ErrorPanel);
        }

        public void CancelReadingSourceFile()
        {
            _refreshTokenSource?.Cancel();
            _messageTokenSource?.Cancel();
        }

        private void ShowItemCount(int count)
        {
            // A resource prefix is followed by the count formatted with a resource format string.
            LoadingText.Text = ResourceStrings.Get(-272427652) + count.ToString(ResourceStrings.Get(-272427709));
        }

        private void OnFieldsComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            AdjustLayoutToChosenTable();
            Refresh(true);
        }

        private void OnExpressionChanged(object sender, EventArgs e)
        {
            var expression = CurrentExpression();
            // Refreshes only when the expression differs from the one the last refresh read.
            if (expression != _latestExpression)
            {
                Refresh(true);
            }
        }

        private void OnExpressionTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Because fromExpression is false, typing starts a read only when _field is set.
            Refresh(false);
        }

        private void TileLoaded(object sender, RoutedEventArgs e)
        {
            Refresh(true);
        }

        private void OnRegisterTableTreeStateClick(object sender, RoutedEventArgs e)
        {
            ResultGrid.ExpandTree();
        }

        #endregion

        #region Properties

        public string ColumnName => ColumnBox.SelectedValue;

        public string CurrentExpression()
        {
            return ExpressionEditor.Expression;
        }

        #endregion

        #region Methods

        public bool IsExpressionValid()
        {
            // Validation runs in the expression editor, with a resource string as its argument.
            if (!ExpressionEditor.ValuesAreValid(ResourceStrings.Get(-272404997)))
            {
                return false;
            }
            return true;
        }

        public void Redo()
        {
            // Passes the current expression to the AppActions singleton.
            AppActions.Instance().RegisterExpression(CurrentExpression());
        }

        #endregion
    }
}
