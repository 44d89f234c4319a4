/*
 * Previews the distinct values that one field takes when an edited expression is run over the
 * action's first output dataset, and lets the user narrow them with a search text. Load stores the
 * action and field name, builds the grid columns and starts a full test. Expression edits,
 * sequence changes and the checker button rerun the expression, while search-text edits reuse the
 * last Result and only refilter. Each test cancels the one before it through two token sources,
 * one for the background work and one for the delayed loading indicator. The grid reads cell text
 * on demand from the shared Values list, and ApplyExpression passes the expression to Dialogs and
 * raises ExpressionChanged.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Controls.DataGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    internal sealed partial class FieldValuesPanel : UserControl, IFieldPanel
    {
        #region Fields

        string FieldName = string.Empty;
        ActionBase Action;
        ColumnFormat ColumnFormat;
        /// <summary>
        /// Distinct values from the last test that finished without cancellation, indexed by grid
        /// row; it is replaced only at the end of TestExpression.
        /// </summary>
        IList<Cell> Values;
        /// <summary>
        /// Field found by the last full evaluation; search-only tests filter its values again, and
        /// while it is null they just clear the grid.
        /// </summary>
        Field Result;
        CancellationTokenSource cts;
        /// <summary>
        /// Cancels the 50 ms delayed loading indicator, so a test that ends within the delay never
        /// shows it.
        /// </summary>
        CancellationTokenSource cts2;
        /// <summary>
        /// Expression of the most recent test; OnProjectionGridEditorTextChanged compares against
        /// it to skip reruns when the text has not changed.
        /// </summary>
        string LastValidationExpression;
        #endregion

        #region Events

        public event EventHandler ExpressionChanged;
        #endregion

        #region Constructors

        public FieldValuesPanel()
        {
            InitializeComponent();
            // The grid holds no data of its own and asks DataGridCellText for the text of each
            // visible cell.
            valueGrid.SetCellFormatter(DataGridCellText);
        }
        #endregion

        public void Load(ActionBase action, string fieldName)
        {
            Action = action;
            FieldName = fieldName;

            // The expression box gets the field list only for calculated outputs; TestExpression
            // also clears the grid for any output that is not calculated.
            if (MetaDataset.IsCalculated(Action.FirstOutput))
            {
                expressionBox.InitWith(Action.FirstOutput.Dataset.FieldNames);
            }

            SetupDataGrid();
            TestExpression(disableFilterQuery: true);
        }

        /// <summary>
        /// Column 0 shows the raw value with the cell's own alignment, and column 1, which exists
        /// only for date formats, shows the same value formatted with ColumnFormat; any other case
        /// yields empty left-aligned text and null brushes.
        /// </summary>
        Tuple<string, TextAlignment, Brush, Brush> DataGridCellText(int colIdx, int rowIdx)
        {
            var value = string.Empty;
            var alignment = TextAlignment.Left;

            if (colIdx == 0)
            {
                value = Values[rowIdx].ToString();
                alignment = ContractsUtil.GetCellAlignment(Values[rowIdx]);
            }
            else if (ContractsUtil.IsDateColumnFormat(ColumnFormat))
            {
                value = ContractsUtil.GetCellText(Values[rowIdx], ColumnFormat, null);
            }

            return new Tuple<string, TextAlignment, Brush, Brush>(value, alignment, null, null);
        }

        void SetupDataGrid()
        {
            valueGrid.ApplyDisplayFlags(true, true);
            valueGrid.GetColumns().Clear();
            valueGrid.GetColumns().Add(new DataGridColumn(FieldName)); // add the FieldName column explicitly always

            // With a date format the two columns take 110 + 100 pixels; otherwise the single
            // column takes the full 220.
            ColumnFormat = ContractsUtil.GetColumnFormat(Action.FirstOutput, FieldName);
            if (ContractsUtil.IsDateColumnFormat(ColumnFormat))
            {
                valueGrid.GetColumns().Add(new DataGridColumn(StringTable.Get(1647196513), 100));  // create a new column to show the date format
                valueGrid.GetColumns()[0].Width = 110;
            }
            else
            {
                valueGrid.GetColumns()[0].Width = 220;
            }
        }

        /// <summary>
        /// With disableFilterQuery true the expression is run again and the field named FieldName
        /// is picked from its output; with false the stored Result is reused. Both lower-case the
        /// search text and each value before matching, so "ab" matches "Cab" and "ABC".
        /// </summary>
        async void TestExpression(bool disableFilterQuery)
        {
            // An older test that is still running sees its token cancelled after its await and
            // returns without writing Result, Values or the grid.
            CancelPending();

            if (string.IsNullOrEmpty(FieldName)
                || string.IsNullOrEmpty(GetExpression())
                || (null == Result && !disableFilterQuery)
                || !MetaDataset.IsCalculated(Action.FirstOutput)
                )
            {
                valueGrid.SetRowCount(0);
                valueGrid.ClearSelection();
                OnLookInValueFindTextChanged(valueGrid.GetRowCount());
                return;
            }

            cts = new CancellationTokenSource();
            cts2 = new CancellationTokenSource();

            WpfUtil.SetVisibility(false, errorMessage);
            // Not awaited: the indicator appears only if this test is still running after the
            // delay.
            TaskShortDelay(cts2.Token);

            valueGrid.SetRowCount(0);

            var expression = GetExpression();     // store the expression and search values so any later changes do not affect this test
            var fieldName = FieldName;
            var searchValues = nameBox.Text;
            var token = cts.Token;
            var indicatorCts = cts2;
            // A full evaluation starts from null and assigns result inside the task.
            var result = disableFilterQuery ? null : Result;
            IList<Cell> values = null;

            // Recorded before the work starts, so editor events that repeat the same text do not
            // start a second test.
            LastValidationExpression = expression;

            try
            {
                await Task.Factory.StartNew(() =>
                {
                    if (disableFilterQuery)
                    {
                        var model = new Model(Action.Module);
                        var fieldsResult = ExpressionFilter.RunWith(FSharpOption<ActionBase>.None, expression, model, Action.FirstOutput.Dataset, token).Fields;
                        // SingleOrDefault gives null when no output field has this name, which
                        // leaves values null and the grid empty; more than one match throws, and
                        // the message is shown through the general catch below.
                        result = fieldsResult.SingleOrDefault(f => f.Name == fieldName);
                    }

                    if (result != null)
                    {
                        // The unique values are wrapped in a Projection so the search filter can
                        // be applied or cleared without rebuilding the list.
                        var Results = new Projection<Cell>(result.GetUniqueValues(token));

                        if (!string.IsNullOrEmpty(searchValues))
                        {
                            Results.ApplyFilter(r => r.ToString().ToLower().Contains(searchValues.ToLower()), token);
                        }
                        else
                        {
                            Results.ClearFilter();
                        }
                        values = Results;
                    }
                }, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (AggregateException ex)
            {
                // Exceptions thrown inside the task arrive wrapped; an inner cancellation is
                // ignored, and any other inner error has its message shown.
                if (ex.InnerException != null)
                {
                    if (!(ex.InnerException is OperationCanceledException))
                    {
                        DisplayError(ex.InnerException.Message);
                    }
                }
                else
                {
                    DisplayError(ex.Message);
                }
                return;
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);  // display exception
                return;
            }
            finally
            {
                // Runs on every exit path, so an error or cancellation also stops the pending
                // loading indicator.
                indicatorCts.Cancel();
            }

            // Catches a newer test that started after this task completed but before this
            // continuation resumed; that newer test owns the grid.
            if (token.IsCancellationRequested)
            {
                return;
            }

            Result = result;
            Values = values;

            // Values is null when Result is null, so the grid keeps the zero row count set
            // above.
            if (Values != null)
            {
                valueGrid.SetRowCount(Values.Count);
            }

            valueGrid.ClearSelection();
            // The status count reflects the filtered row count, or zero when nothing was found.
            OnLookInValueFindTextChanged(valueGrid.GetRowCount());
            ShowResults();
            indicatorCts.Cancel();
        }

        /// <summary>
        /// This pauses for 50ms
        /// </summary>
        /// <param name="token"></param>
        async void TaskShortDelay(CancellationToken token)
        {
            try
            {
                // Cancellation during the delay throws and is caught below; the check that follows
                // covers cancellation landing just after the delay ends.
                await Task.Delay(50, token);
                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, loadingIndicator);
                    WpfUtil.SetVisibility(false, resultBorder, statusText);
                }

            }
            catch (OperationCanceledException)
            {
                // expected when the test is cancelled
            }
        }

        void ShowResults()
        {
            WpfUtil.SetVisibility(false, loadingIndicator);
            WpfUtil.SetVisibility(true, resultBorder, statusText);
        }

        void DisplayError(string errorMessage)
        {
            // The parameter hides the control of the same name, so the control is reached through
            // this.
            this.errorMessage.Text = errorMessage;

            WpfUtil.SetVisibility(false, loadingIndicator, resultBorder, statusText); // hide
            WpfUtil.SetVisibility(true, this.errorMessage);
        }

        /// <summary>
        /// Cancelling both sources makes any running test return without touching Result or Values
        /// and keeps its indicator hidden.
        /// </summary>
        public void CancelPending()
        {
            cts?.Cancel();
            cts2?.Cancel();
        }

        void OnLookInValueFindTextChanged(int value)
        {
            statusText.Text = StringTable.Get(1647294061) + value.ToString(StringTable.Get(1647294046));
        }

        #region Event handlers

        void OnSelectSequenceChanged(object sender, SelectionChangedEventArgs e)
        {
            SetupDataGrid();
            TestExpression(disableFilterQuery: true);
        }

        void OnProjectionGridEditorTextChanged(object sender, EventArgs e)
        {
            // The editor can raise this event without a text change; the comparison avoids
            // rerunning an identical expression.
            if (GetExpression() != LastValidationExpression)
            {
                TestExpression(disableFilterQuery: true);
            }
        }

        void OnTestTextChanged(object sender, TextChangedEventArgs e)
        {
            // A search edit does not run the expression again; it only filters the values of the
            // stored Result.
            TestExpression(disableFilterQuery: false);
        }

        void OnExpressionChecker_Click(object sender, RoutedEventArgs e)
        {
            TestExpression(disableFilterQuery: true);
        }

        void OnCopy_Click(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.Copy(valueGrid);
        }

        public bool IsExpressionValid()
        {
            var result = expressionBox.IsValid(StringTable.Get(1647308184), false);
            return result;
        }

        public string GetExpression()
        {
            return expressionBox.Expression;
        }

        public void ApplyExpression()
        {
            Dialogs.SetResult(GetExpression());
            OnExpressionChanged();
        }

        void OnOkCommand(object sender, RoutedEventArgs e)
        {
            // When the expression is invalid nothing is applied and no event is raised.
            if (IsExpressionValid())
            {
                ApplyExpression();
            }
        }

        protected void OnExpressionChanged()
        {
            ExpressionChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
