using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// A user control that lists the unique values of a column that match a filter.
    /// </summary>
    internal sealed partial class UniqueValuesPanel : UserControl, IFilterPanel
    {
        private MetaDataset _metaDataset;

        private Table _table;

        private ColumnFormat _columnFormat;

        private Field _valueField;

        /// <summary>
        /// Cancels the filtering work and the unique-value reads made with its token.
        /// </summary>
        private CancellationTokenSource _changeFieldTask;
        /// <summary>
        /// Cancels only the delayed loading indicator; it is cancelled once results are shown or
        /// when a new load starts.
        /// </summary>
        private CancellationTokenSource _changeDataTask;

        #region Constructor, Initialization and Reinitialization

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueValuesPanel" /> class.
        /// </summary>
        public UniqueValuesPanel()
        {
            this.InitializeComponent();

            this.ResultsGrid.SetFormatCellValueCallback(this.GetCellToDisplay);
        }

        /// <summary>
        /// Initializes the control with a source table, metadataset, and any existing expression.
        /// </summary>
        /// <param name="table">The table description for the source of the dataset that the control will work with.</param>
        /// <param name="metaDataset">The metaDataset that contains the data to work with.</param>
        /// <param name="expression">The initial column selection, if any.</param>
        public void Initialize(Table table, MetaDataset metaDataset, string expression)
        {
            this._metaDataset = metaDataset;
            this._table = table;

            // The column list is filled only for a calculated dataset; otherwise the picker keeps
            // its current items.
            if (MetaDataset.IsCalculated(this._metaDataset))
            {
                this.ColumnPicker.Initialize(this._metaDataset.Dataset.FieldNames, expression);
            }

            this.ReInitializePreview();
            this.ReInitializeDataGrid();
        }

        /// <summary>
        /// Reinitializes the columns of the results grid.
        /// </summary>
        private void ReInitializePreview()
        {
            this.ResultsGrid.SetDataGridColumns(true, true);
            this.ResultsGrid.Columns.Add(new Morph.Controls.DataGridColumn { Name = "Data" });

            // A missing column gives the default format, so the extra text column is not added.
            Column column = this._table.Columns.FindByKey(this.ColumnName);

            // The format is cached here, so GetCellToDisplay must run only after this method has
            // run for the current column.
            this._columnFormat = (column != null) ? column.Format : default(ColumnFormat);

            if (ContractsUtil.IsDateColumnFormat(this._columnFormat))
            {
                this.ResultsGrid.Columns.Add(new Morph.Controls.DataGridColumn { Name = "Text", Width = 100 });
                // Date columns split the width 110 and 100 across two columns, close to the 220
                // used for a single column.
                this.ResultsGrid.Columns[0].Width = 110;
                return;
            }

            this.ResultsGrid.Columns[0].Width = 220;
        }

        /// <summary>
        /// Loads the unique values of the selected column and shows them in the results grid.
        /// </summary>
        private async void ReInitializeDataGrid()
        {
            // Any previous load is cancelled first, so an older result does not overwrite a newer
            // one.
            this.CancelLoading();

            // An empty column name or filter clears the grid instead of running a query.
            if (string.IsNullOrEmpty(this.ColumnName) || string.IsNullOrEmpty(this.GetFilterText()))
            {
                this.ResultsGrid.SetRowCount(0);
                this.ResultsGrid.RefreshRows(true);
                this.ShowRowCount(this.ResultsGrid.GetRowCount());

                return;
            }

            this._changeFieldTask = new CancellationTokenSource();
            this._changeDataTask = new CancellationTokenSource();

            WpfUtil.SetVisibility(false, this.MessageView);

            this.SpinUpProgressTimer(this._changeDataTask.Token);

            // The inputs are captured on the UI thread, because the background task must not touch
            // controls.
            string filterText = this.GetFilterText();
            string columnName = this.ColumnName;
            bool useValues = this.UseValues;
            CancellationToken changeFieldTaskCancelToken = this._changeFieldTask.Token;
            Field valueField = null;

            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Func<Field, bool> fieldFinder = candidate => candidate.Name == columnName;

                    // First throws if no field has that name; the catch blocks below turn the
                    // exception into a message.
                    Field sourceField = this._metaDataset.Dataset.Fields.First(fieldFinder);
                    valueField = sourceField.Filter(filterText, useValues, changeFieldTaskCancelToken);
                }, changeFieldTaskCancelToken);
            }
            catch (OperationCanceledException)
            {
                // A cancelled load returns quietly and leaves the display to the load that
                // replaced it.
                return;
            }
            catch (AggregateException e)
            {
                if (e.InnerException != null)
                {
                    if (!(e.InnerException is OperationCanceledException))
                    {
                        this.ShowMessage(e.InnerException.Message);
                    }
                }
                else
                {
                    this.ShowMessage(e.Message);
                }

                return;
            }
            catch (Exception e1)
            {
                this.ShowMessage(e1.Message);
                return;
            }

            if (changeFieldTaskCancelToken.IsCancellationRequested)
            {
                return;
            }

            this._valueField = valueField;

            if (this._valueField != null)
            {
                // The row count comes from the same unique-value array that GetCellToDisplay
                // indexes, so the row indices stay in range.
                this.ResultsGrid.SetRowCount(this._valueField.GetUniqueValues(changeFieldTaskCancelToken).Length);
                this.ResultsGrid.RefreshRows(true);
            }
            else
            {
                this.ResultsGrid.SetRowCount(0);
                this.ResultsGrid.RefreshRows(true);
            }

            this.ShowRowCount(this.ResultsGrid.GetRowCount());
            this.ShowResults();

            // Cancelling here stops the loading indicator if its 50 ms delay has not yet finished.
            this._changeDataTask.Cancel();
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.ReInitializeDataGrid();
        }

        /// <summary>
        /// Cancels any load in progress.
        /// </summary>
        public void CancelLoading()
        {
            if (this._changeFieldTask != null)
            {
                this._changeFieldTask.Cancel();
            }

            if (this._changeDataTask != null)
            {
                this._changeDataTask.Cancel();
            }
        }

        private void ShowMessage(string message)
        {
            this.MessageView.Text = message;
            WpfUtil.SetVisibility(false, this.LoadingIndicator, this.ResultBorder, this.StatusText);
            WpfUtil.SetVisibility(true, this.MessageView);
        }

        private void ShowResults()
        {
            WpfUtil.SetVisibility(false, this.LoadingIndicator);
            WpfUtil.SetVisibility(true, this.ResultBorder, this.StatusText);
        }

        /// <summary>
        /// Shows the loading indicator if the load takes longer than a moment.
        /// </summary>
        private async void SpinUpProgressTimer(CancellationToken token)
        {
            try
            {
                // The indicator appears only if loading takes longer than 50 ms, which avoids a
                // flicker on fast loads.
                await Task.Delay(50, token);

                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, this.LoadingIndicator);
                    WpfUtil.SetVisibility(false, this.ResultBorder, this.StatusText);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Shows the number of rows in the status line.
        /// </summary>
        /// <param name="count">The number of rows.</param>
        private void ShowRowCount(int count)
        {
            // The count is formatted with a format string taken from resources.
            this.StatusText.Text = ResourceStrings.Get(-272427652) + count.ToString(ResourceStrings.Get(-272427709));
        }

        /// <summary>
        /// Gets the cell text and alignment to display, given column and row indices.
        /// </summary>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>The text, alignment and brushes of the cell.</returns>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellToDisplay(int columnIndex, int rowIndex)
        {
            string value = string.Empty;
            TextAlignment alignment = TextAlignment.Left;

            // Relies on _valueField being set by a finished load; the grid only asks for cells
            // once the row count is greater than zero.
            Cell[] uniqueValues = this._valueField.GetUniqueValues(this._changeFieldTask.Token);

            if (columnIndex == 0)
            {
                value = uniqueValues[rowIndex].ToString();
                alignment = ConversionHelper.GetAlignment(uniqueValues[rowIndex]);
            }
            else if (ContractsUtil.IsDateColumnFormat(this._columnFormat))
            {
                value = ContractsUtil.GetCellText(uniqueValues[rowIndex], this._columnFormat);
            }

            return new Tuple<string, TextAlignment, Brush, Brush>(value, alignment, null, null);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the column picker.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ColumnPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ReInitializePreview();
            this.ReInitializeDataGrid();
        }

        /// <summary>
        /// Handles the Click event of the MenuItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItemNextMissing_Click(object sender, RoutedEventArgs e)
        {
            this.ResultsGrid.FindNextMissingValue();
        }

        #region GET/SET Properties

        /// <summary>
        /// Gets a value indicating whether the second selection mode is chosen.
        /// </summary>
        private bool UseValues
        {
            get
            {
                // Index 1 selects value mode; any other index, including -1, means false.
                return this.SelectionModeBox.SelectedIndex == 1;
            }

            set
            {
                this.SelectionModeBox.SelectedIndex = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets the name of the selected column.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this.ColumnPicker.SelectedValue;
            }
        }

        public string GetFilterText()
        {
            return this.FilterTextBox.Text;
        }

        public void SetFilterText(string value)
        {
            this.FilterTextBox.Text = value;
        }

        /// <summary>
        /// Determines whether a column is selected and a filter text is entered.
        /// </summary>
        /// <returns>True if the input is valid.</returns>
        public bool IsValid()
        {
            if (!this.ColumnPicker.Validate(ResourceStrings.Get(-272428386), null))
            {
                return false;
            }

            if (!ValidationHelper.ValidateText(this.FilterTextBox, ResourceStrings.Get(-272384518), false, null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the current column, filter text and selection mode.
        /// </summary>
        public void SaveSettings()
        {
            AppActions.GetInstance().SaveFilterSettings(this.ColumnName, this.GetFilterText(), this.UseValues);
        }

        #endregion

        #endregion
    }
}
