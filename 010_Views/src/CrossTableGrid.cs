/*
 * Shows a cross table in the report grid. QueryCrossTableAsync builds a config from the view's
 * cross-table settings, runs the calculation on a background task and passes the resulting dataset
 * to SetDataset, which rebuilds the gradient colours. The grid then asks for cell content, widths
 * and highlighting for each cell. Columns whose index is below the number of row fields are
 * row-header columns, and the rest hold metric values coloured by the gradient.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.CrossTableConfig;
using Morph.FSContracts.SortTypes;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using static Morph.DataServices.CrossTable;
using TextAlignment = System.Windows.TextAlignment;
using SortOrder = Morph.FSContracts.SortTypes.SortOrder;

internal sealed class CrossTableGrid : ReportElement
{
	/// <summary>
	/// Gradient colours, where index 0 is used for values at the minimum. When this is null or
	/// empty, no gradient colouring is applied.
	/// </summary>
	private List<Color> gradientColors;

	private decimal? gradientMin;

	private decimal? gradientMax;

	/// <summary>
	/// Replaced on each query, so CancelQuery only reaches the most recent query.
	/// </summary>
	private CancellationTokenSource cancellation;

	public static Brush HeaderBrush;

	public CrossTableGrid(ReportTablePresenter presenter, ReportViewBase view)
		: base(presenter, view)
	{
	}

	public ReportCrossTableView GetReportView()
	{
		return (ReportCrossTableView)base.View;
	}

	public CrossTableCore GetCrossTable()
	{
		return GetReportView()?.CrossTable?.Core;
	}

	public Table Table => GetReportTable()?.Table;

	[SpecialName]
	protected override string GetEmptyMessage()
	{
		return "Cross Table";
	}

	protected override Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int columnIndex, int rowIndex)
	{
		// Cells stay blank until the dataset is calculated. When neither brush applies,
		// CellFormatting supplies the content, using the default brush except while rendering.
		if (MetaDataset.IsCalculated(GetMetaDataset()))
		{
			Brush brush = (isRendering ? null : ReportElement.GetDefaultBrush());
			Brush text = GetCellBrush(columnIndex, rowIndex);
			Brush back = GetContrastBrush(columnIndex, rowIndex);
			if (text == null && back == null)
			{
				return CellFormatting.GetCellTextAndAlignmentColorWithFormat(GetMetaDataset().Dataset, GetCrossTable().GetCellFormat(GetMetaDataset().Dataset, columnIndex, rowIndex), columnIndex, rowIndex, brush, ReportElement.GetSharedBrush());
			}
			Cell tablefieldsData = ContractsUtil.GetCell(GetMetaDataset().Dataset, columnIndex, rowIndex);
			if (tablefieldsData != null)
			{
				// An error cell gets the shared brush in place of the contrast brush.
				return new Tuple<string, TextAlignment, Brush, Brush>(ContractsUtil.GetCellText(tablefieldsData, GetCrossTable().GetCellFormat(GetMetaDataset().Dataset, columnIndex, rowIndex), null), CellFormatting.GetCellAlignment(tablefieldsData), text, tablefieldsData.IsError ? ReportElement.GetSharedBrush() : back);
			}
		}
		return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
	}

	protected override bool IsHighlighted(int columnIndex, int rowIndex)
	{
		// With two row fields, columns 0 and 1 are highlighted, and metric columns start at column
		// 2.
		return columnIndex <= GetCrossTable().Rows.Count - 1;
	}

	private Brush GetCellBrush(int columnIndex, int rowIndex)
	{
		// Row-header columns always use HeaderBrush. A metric column gets a brush only when a
		// background gradient is set and its cell yields a colour.
		if (columnIndex <= GetCrossTable().Rows.Count - 1)
		{
			return HeaderBrush;
		}
		if (GetCrossTable().Metric?.BackgroundGradient != null)
		{
			Color? color = GetGradientColor(columnIndex, rowIndex);
			if (color.HasValue)
			{
				return new SolidColorBrush(color.Value);
			}
		}
		return null;
	}

	private Brush GetContrastBrush(int columnIndex, int rowIndex)
	{
		// Only metric cells whose gradient colour is dark get a white contrast brush.
		if (columnIndex > GetCrossTable().Rows.Count - 1 && GetCrossTable().Metric?.BackgroundGradient != null)
		{
			Color? color = GetGradientColor(columnIndex, rowIndex);
			if (color.HasValue && WpfHelpers.IsDarkColor(color.Value))
			{
				return new SolidColorBrush(Colors.White);
			}
		}
		return null;
	}

	protected override void OnCellActivated(int columnIndex, int width)
	{
		// Row-header widths are saved in the view by row field name, and an entry is added the
		// first time a field is resized.
		if (columnIndex <= GetCrossTable().Rows.Count - 1)
		{
			string name = GetCrossTable().Rows[columnIndex].Name;
			Column column = GetReportView().RowsColumns.FindByKey(name);
			if (column != null)
			{
				column.Width = width;
			}
			else
			{
				GetReportView().RowsColumns.Add(new Column(name, width));
			}
		}
		else
		{
			// All metric columns share one width, which is copied to every column from the first
			// metric column onward.
			GetReportView().MetricColumnWidth = width;
			for (int index = GetCrossTable().Rows.Count; index <= reportGrid.Columns.Count - 1; index++)
			{
				reportGrid.Columns[index].Width = GetReportView().MetricColumnWidth;
			}
		}
		reportGrid.RefreshLayout();
		UpdateMaxWidth();
	}

	protected override void OnCellEdited(int columnIndex, int rowIndex)
	{
		OnSelectionChanged(columnIndex);
	}

	protected override int GetColumnWidth(int columnIndex)
	{
		// A width saved in the view for a row field takes precedence over the field's own width.
		// Metric columns use the view's width unless it is 0.
		if (columnIndex <= GetCrossTable().Rows.Count - 1)
		{
			Column column = GetReportView().RowsColumns.FindByKey(GetCrossTable().Rows[columnIndex].Name);
			if (column != null)
			{
				return column.Width;
			}
			return GetCrossTable().Rows[columnIndex].Width;
		}
		if (GetReportView().MetricColumnWidth != 0)
		{
			return GetReportView().MetricColumnWidth;
		}
		return GetCrossTable().MetricColumnWidth;
	}

	private void CalculateGradient()
	{
		// With no metric, both bounds become null, so GetGradientColor returns null.
		if (GetCrossTable().Metric != null)
		{
			gradientColors = ColorGradientUtils.Calculate(GetCrossTable().Metric.BackgroundGradient, GetCrossTable().Metric.GradientMinValue, GetCrossTable().Metric.GradientMaxValue, 1000, out var gradientMinValueAsDecimal, out var gradientMaxValueAsDecimal);
			gradientMin = gradientMinValueAsDecimal;
			gradientMax = gradientMaxValueAsDecimal;
		}
		else
		{
			gradientMin = null;
			gradientMax = null;
		}
	}

	private Color? GetGradientColor(int columnIndex, int rowIndex)
	{
		if (ContractsUtil.IsCellLocationValid(GetMetaDataset().Dataset, columnIndex, rowIndex) && !CollectionUtil.IsListNullOrEmpty(gradientColors) && gradientMin.HasValue && gradientMax.HasValue)
		{
			Cell cell = ContractsUtil.GetCell(GetMetaDataset().Dataset, columnIndex, rowIndex);
			if (cell != null && cell.IsNumber)
			{
				decimal value = ((Cell.Number)cell).Item;
				// For example, with 10 colours and bounds of 0 and 100, a value of 25 gives a
				// ratio of 0.25, a position of 2.5 and index 2. A value of 100 gives position 10,
				// which lies past the list.
				decimal? offset = value - gradientMin;
				decimal? range = gradientMax - gradientMin;
				// If max equals min the range is zero, so the first colour is used.
				decimal? ratio = range == 0 ? 0m : offset / range;
				decimal? position = ratio * gradientColors.Count;
				int index = (int)position.Value;
				// The bounds 0 and Count-1 keep values at the maximum, or outside the range, on
				// the colour list.
				NumberUtil.MakeBetween(ref index, 0, gradientColors.Count - 1);
				return gradientColors[index];
			}
		}
		return null;
	}

	public override async Task RefreshAsync()
	{
		await base.RefreshAsync();
		await QueryCrossTableAsync();
	}

	public async Task QueryCrossTableAsync()
	{
		SetIsLoading(false);
		// Any query that is still running is told to cancel before the new one starts.
		CancelQuery();
		// With no calculated source dataset or no cross-table definition, there is nothing to
		// query.
		if (!MetaDataset.IsCalculated(GetSourceDataset()) || GetCrossTable() == null)
		{
			Reset();
			return;
		}
		try
		{
			try
			{
				ShowLoadingAsync();
				// An empty column name, a missing metric or sorting that is switched off each
				// become None. The totals flags are passed through unchanged.
				CrossTableConfig config = new CrossTableConfig(GetSourceDataset().Dataset, GetCrossTable().Rows.Names.ToArray(), !string.IsNullOrEmpty(GetCrossTable().Column) ? FSharpOption<string>.Some(GetCrossTable().Column) : FSharpOption<string>.None, (GetCrossTable().Metric != null) ? FSharpOption<Metric>.Some(new Metric(GetCrossTable().Metric.ColumnName, CrossTableAnalysisControl.ToMetricAggregation(GetCrossTable().Metric.Aggregation))) : FSharpOption<Metric>.None, GetCrossTable().SortColumns ? FSharpOption<SortOrder>.Some(CrossTableAnalysisControl.ToSortOrder(GetCrossTable().ColumnsSortOrder)) : FSharpOption<SortOrder>.None, GetCrossTable().SortRows ? FSharpOption<RowsSort>.Some(new RowsSort(CrossTableAnalysisControl.ToSortOrder(GetCrossTable().RowsSortOrder), GetCrossTable().RowsSortColumn, CrossTableAnalysisControl.ToMetricAggregation(GetCrossTable().RowsSortAggregation))) : FSharpOption<RowsSort>.None, GetCrossTable().AddRowWithColumnTotals, GetCrossTable().AddColumnWithRowTotals);
				cancellation = new CancellationTokenSource();
				var token = cancellation.Token;
				// The token is captured in a local variable, so this task keeps its own token
				// after a later query replaces the field.
				CrossTableResult crossTableResult = await new TaskFactory(cancellation.Token, TaskCreationOptions.LongRunning, TaskContinuationOptions.None, TaskScheduler.Default).StartNew(() => Execute(config, token), token);
				Dataset dataset = new Dataset(crossTableResult.Dataset);
				// The result's gradient information is stored on the metric before SetDataset
				// rebuilds the colour list from it.
				if (GetCrossTable().Metric != null)
				{
					GetCrossTable().Metric.GradientInfo = crossTableResult.Gradient;
				}
				SetDataset(dataset);
				SetIsLoading(true);
			}
			catch (OperationCanceledException)
			{
			}
			catch (AggregateException ex)
			{
				// An AggregateException whose first inner exception is a cancellation is ignored,
				// just as a cancellation is above. Any other failure clears the grid and shows the
				// error message.
				if (ex.InnerExceptions.Count <= 0 || !(ex.InnerExceptions[0] is OperationCanceledException))
				{
					SetDataset(null);
					reportGrid.ShowError(ex.Message);
					SetIsLoading(true);
				}
			}
			catch (Exception ex2)
			{
				SetDataset(null);
				reportGrid.ShowError(ex2.Message);
				SetIsLoading(true);
			}
		}
		finally
		{
			// This runs after success, cancellation and failure alike.
			await base.RefreshAsync();
			CancelAndShowDefault();
		}
	}

	public void SetDataset(Dataset b)
	{
		// Setting only the colour list to null is enough to stop gradient colouring, because
		// GetGradientColor requires a non-empty list.
		SetMetaDataset(new MetaDataset(b));
		if (b != null)
		{
			CalculateGradient();
		}
		else
		{
			gradientColors = null;
		}
	}

	public void Reset()
	{
		SetDataset(null);
		SetIsLoading(false);
		base.RefreshAsync();
	}

	public void CancelQuery()
	{
		cancellation?.Cancel();
	}
}
