/*
 * Previews an expression filter for one column. It evaluates the editor's expression against the
 * current action's first output, picks the field named after the chosen column, and lists that
 * field's unique values in a grid with a hit count, optionally narrowed by the search box.
 * ShowData(action, column) must run first, because it sets the action, column name and column
 * format that UpdateData and the cell callback read. Each UpdateData run cancels the one before
 * it, does the evaluation on a pool thread, and applies the results back on the UI thread.
 * ApplyFilter adds the expression through ActionAccelerator and raises FilterApplied.
 */
using Morph.Controls.DataGrid;
using Morph.CSContracts.Actions;
using Morph.DataDrivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Engine;
using Morph.CSContracts;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.Workflow;
using System.Windows.Media;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
	internal sealed partial class FilterPanel : UserControl, IFilterHost
	{
		#region members

		private ActionBase? _currentAction;
		private ColumnFormat _columnFormat;
		/// <summary>
		/// Grid rows index into this list; the grid's row count is set from its Count only when it
		/// is non-null, and is zero otherwise.
		/// </summary>
		private IList<Cell>? _uniqueCellValues;
		private Field? _fieldToFilterOn;
		/// <summary>
		/// Cancels the background evaluation of a run; replaced on every UpdateData call.
		/// </summary>
		private CancellationTokenSource? _updateDataCancelAction;
		/// <summary>
		/// Cancelling this only stops the delayed "will be verified" message of the same run from
		/// appearing.
		/// </summary>
		private CancellationTokenSource? _optionalCancelTokenSource;
		private string? _previousFilter;
		private string _columnName = string.Empty;

		#endregion

		#region c'tor + main methods

		public FilterPanel()
		{
			InitializeComponent();
			
			// The grid asks this callback for each cell's text, alignment and brushes instead of
			// binding to data.
			resultGrid.SetCellStyleProvider(SetDataGridCellText);
		}

		public void ShowData(ActionBase action, string columnName)
		{
			_currentAction = action;
			_columnName = columnName;

			if (_currentAction.FirstOutput.IsCalculated())
			{
				expressionEditor.SetVariableNames(_currentAction.FirstOutput!.Dataset.FieldNames);
			}

			ShowData();

			UpdateData(true);
		}

		/// <summary>
		/// Column 0 shows the raw value. Column 1 exists only for date formats and shows the same
		/// value formatted with _columnFormat; otherwise the text stays empty. Both brushes are
		/// returned as null.
		/// </summary>
		private Tuple<string, TextAlignment, Brush, Brush> SetDataGridCellText(int colIndx, int rowIndx)
		{
			var text = string.Empty;
			var alignment = TextAlignment.Left;
			if (colIndx == 0)
			{
				text = _uniqueCellValues![rowIndx].ToString();
				alignment = CellFormatting.GetCellAlignment(_uniqueCellValues![rowIndx]);
			}
			else
			{
				if (_columnFormat.IsDateColumnFormat())
				{
					text = _uniqueCellValues![rowIndx].GetCellText(_columnFormat);
				}
			}

			return new Tuple<string, TextAlignment, Brush, Brush>(text, alignment, null!, null!);
		}

		/// <summary>
		/// Columns are rebuilt each time this runs. A date column gets 110 + 100 width and other
		/// columns get one column of 220.
		/// </summary>
		private void ShowData()
		{
			resultGrid.ApplyOptions(true, true);
			resultGrid.Columns.Clear();
			resultGrid.Columns.Add(new DataGridColumn(_columnName));

			// Stored for SetDataGridCellText, so the columns and format stay consistent until the
			// next ShowData call.
			_columnFormat = _currentAction!.FirstOutput.GetColumnFormat(_columnName);
			if (_columnFormat.IsDateColumnFormat())
			{
				resultGrid.Columns.Add(new DataGridColumn(DataGridStrings.HeaderColumnName_Occurrences, 100));
				resultGrid.Columns[0].Width = 110;
			}
			else
			{
				resultGrid.Columns[0].Width = 220;
			}
		}

		private async void UpdateData(bool initField)
		{
			// Cancelling first makes an older run that is still awaiting see its token cancelled,
			// so it returns without overwriting this run's results.
			Cancel();

			// Empties the grid when there is no column or expression, when a search-box change
			// arrives before any field was resolved, or when the output is not calculated.
			if (string.IsNullOrEmpty(_columnName) || string.IsNullOrEmpty(expressionEditor.Expression) ||
				(_fieldToFilterOn is null && !initField) || !_currentAction!.FirstOutput.IsCalculated())
			{
				resultGrid.SetRowCount(0);
				resultGrid.Refresh();
				SetTextMessage(resultGrid.GetRowCount());

				return;
			}

			_updateDataCancelAction = new CancellationTokenSource();
			_optionalCancelTokenSource = new CancellationTokenSource();
			
			WpfUtil.SetVisibility(false, FilterFailureMessage);

			// Not awaited; it runs alongside the evaluation and is silenced through the optional
			// token.
			VerifyExpressionInBackgroundIfNotAlreadyVerified(_optionalCancelTokenSource.Token);

			resultGrid.SetRowCount(0);

			// WPF controls and fields are copied to locals here on the UI thread, because the
			// pool-thread body must not read controls.
			var expression = expressionEditor.Expression;
			var columnName = _columnName;
			var quickFilterText = searchBox.Text;
			var isUpdatingCancelToken = _updateDataCancelAction.Token;
			var optionalCancelTokenSource = _optionalCancelTokenSource;
			// A null field makes the body evaluate the expression again and look up the field by
			// column name.
			var fieldToFilterOn = initField ? null : _fieldToFilterOn;
			IList<Cell>? uniqueCellValues = null;

			// Remembered so that expression text-changed events with unchanged text do not start a
			// new run.
			_previousFilter = expression;

			try
			{ 
				// The body runs on a pool thread and writes only locals; the code after the await,
				// back on the UI thread, stores them and touches the grid unless a newer run
				// superseded this one.
				await Task.Factory.StartNew(() =>
				{
					if (initField)
					{
						var module = new Model(_currentAction.Module);
						var fields = ExpressionFilter.RunWith(FSharpOption<Morph.CSContracts.Actions.ActionBase>.None, expression, module,
							_currentAction!.FirstOutput!.Dataset, isUpdatingCancelToken)!.Fields;
						// Null when no field has the column's name, so no rows are shown. Two
						// fields with the same name make SingleOrDefault throw, and the general
						// catch below shows that message.
						fieldToFilterOn = fields.SingleOrDefault(f => f.Name == columnName);
					}

					if (fieldToFilterOn is not null)
					{
						var projectionFilter = new Projection<Cell>(fieldToFilterOn!.GetUniqueValues(isUpdatingCancelToken));
						if (!string.IsNullOrEmpty(quickFilterText))
						{
							// Case-insensitive substring match: "ab" matches "xABy".
							projectionFilter.ApplyFilter(x => x.ToString()!.ToLower().Contains(quickFilterText.ToLower()), isUpdatingCancelToken);
						}
						else
						{
							projectionFilter.ClearFilter();
						}

						// this is the filtered result
						uniqueCellValues = projectionFilter;
					}

				}, isUpdatingCancelToken);

				if (isUpdatingCancelToken.IsCancellationRequested)
				{
					return;
				}

				_fieldToFilterOn = fieldToFilterOn;
				_uniqueCellValues = uniqueCellValues;

				// Null when no field was resolved; the grid then keeps the zero row count set
				// above.
				if (_uniqueCellValues != null) 
				{
					resultGrid.SetRowCount(_uniqueCellValues!.Count);
				}

				resultGrid.Refresh();
				SetTextMessage(resultGrid.GetRowCount());

				ShowResultArea();
				// Cancels the pending delay so the verification message never shows over the
				// results.
				optionalCancelTokenSource.Cancel();
			}
			catch (OperationCanceledException)
			{
				// A cancelled run leaves the UI to the run that replaced it.
				return;
			}
			catch (AggregateException ae) 
			{
				// Only the first inner exception is shown; an inner cancellation is ignored like a
				// direct one.
				if (ae.InnerException is not null)
				{
					if (ae.InnerException is not OperationCanceledException)
					{
						ShowErrorMessage(ae.InnerException.Message);
					}
				}
				else
				{
					ShowErrorMessage(ae.Message);
				}
			}
			catch (Exception e)
			{
				ShowErrorMessage(e.Message);
			}
			finally
			{
				// Also runs on errors, so the verification message cannot appear over an error.
				optionalCancelTokenSource.Cancel();
			}
		}

		/// <summary>
		/// Shows the verification message after a short delay, unless the token is cancelled before that.
		/// </summary>
		/// <param name="updateCancelToken"></param>
		private async void VerifyExpressionInBackgroundIfNotAlreadyVerified(CancellationToken updateCancelToken)
		{
			try
			{
				await Task.Delay(50, updateCancelToken); // gives it a chance to be immediatly cancelled rather than having it flash up briefly if the user is quickly modifying the expression
				// Task.Delay throws on cancellation, but this check also covers a cancellation
				// that arrives just as the delay completes.
				if (!updateCancelToken.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(true, FilterMessageWillBeVerifiedMesage);
					WpfUtil.SetVisibility(false, ResultBorder, countText);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void ShowResultArea()
		{
			WpfUtil.SetVisibility(false, FilterMessageWillBeVerifiedMesage);
			WpfUtil.SetVisibility(true, ResultBorder, countText);
		}

		private void ShowErrorMessage(string msg)
		{
			FilterFailureMessage.Text = msg;
			WpfUtil.SetVisibility(false, FilterMessageWillBeVerifiedMesage, ResultBorder, countText);
			WpfUtil.SetVisibility(true, FilterFailureMessage);
		}

		public void Cancel()
		{
			_updateDataCancelAction?.Cancel();
			_optionalCancelTokenSource?.Cancel();
		}

		private void SetTextMessage(int hitCount)
		{
			countText.Text = DataGridStrings.DataGridHitText + hitCount.ToString(DataGridStrings.DataGridHitFormatting);
		}


		#endregion

		#region event handlers

		private void ColumnSelection_SelectionChanged(object? sender, System.Windows.Controls.SelectionChangedEventArgs? e)
		{
			ShowData();
			// Rebuilds the columns for the new column's format, then resolves that column's field
			// again.
			UpdateData(true);
		}

		private void QuickText_TextChanged(object? sender, System.Windows.Controls.TextChangedEventArgs? e)
		{
			// Only re-filters the field that is already resolved, so the expression is not
			// evaluated again.
			UpdateData(false);
		}

		private void QuickFilterExpressionText_TextChanged(object? sender, EventArgs? e)
		{
			if (GetExpression() != _previousFilter)
			{
				UpdateData(true);
			}
		}
		
		private void ClearExpression(object? sender, System.Windows.RoutedEventArgs? e)
		{
			UpdateData(true);
		}

		private void CopyMenuItem_Click(object? sender, System.Windows.RoutedEventArgs? e)
		{
			ClipboardActions.CopyItem(resultGrid);
		}

		#endregion

		public bool IsExpressionValid()
		{
			// The empty-expression check reports the no-input status text; the false argument is
			// passed through to the editor unchanged.
			if (expressionEditor.ValidateNotEmpty(IntegratedWorkflow_Strings.Status_FilterError_NoInput, false) == false)
			{
				return false;
			}

			return true;
		}

		public string GetExpression() => expressionEditor.Expression;

		public void ApplyFilter()
		{
			ActionAccelerator.AddExpressionFilterAction(GetExpression());

			RaiseFilterApplied();
		}

		private void ApplyFilterButton_Click(object? sender, System.Windows.RoutedEventArgs? e)
		{
			if (IsExpressionValid() == false)
			{
				return;
			}

			ApplyFilter();
		}

		#region events

		public event EventHandler? FilterApplied;

		protected void RaiseFilterApplied() => FilterApplied?.Invoke(this, EventArgs.Empty);

		#endregion
	}
}
