/*
 * Builds chart series for a chart view from a chart model plus two datasets, and keeps the model's
 * missing-column flags up to date. BuildChart marks each series and the category as missing when
 * the main dataset lacks its column. It then copies the model's settings onto the view and points
 * the ruler at the category column. It makes the view active or shows a message, and creates one
 * renderer per present series. BuildChartSeries repeats that path but reuses the flags already
 * set, UpdateSeriesStyles restyles the renderers that already exist, and ApplySortOrder scrolls
 * the host. The datasets and errors must be set before the build methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Color = System.Windows.Media.Color;

internal sealed class ChartSeriesBuilder
{
	private ScrollHostControl chartHost;
	private ChartCore chartModel;
	/// <summary>
	/// The main dataset only supplies field names for the missing checks; the series and ruler read
	/// their values from categoryDataset, and errors are shown only when categoryDataset is null.
	/// </summary>
	private IDataset? dataset;
	private IDataset? categoryDataset;
	private Error[]? errors;
	public ChartSeriesBuilder(
		ScrollHostControl host,
		ChartCore model
	)
	{
		SetChartHost(host);
		SetChartModel(model);
	}

	public ScrollHostControl GetChartHost()
	{
		return chartHost;
	}

	private void SetChartHost(ScrollHostControl host)
	{
		chartHost = host;
	}

	public ChartCore GetChartModel()
	{
		return chartModel;
	}

	public void SetChartModel(ChartCore model)
	{
		chartModel = model;
	}

	/// <summary>
	/// The build methods use this result with the null-forgiving operator, so the host must already
	/// have a viewport when they are called.
	/// </summary>
	public GraphCanvasRenderer? GetChartView()
	{
		return GetChartHost()?.GetViewport();
	}

	public IDataset? GetDataset()
	{
		return dataset;
	}

	public void SetDataset(IDataset? value)
	{
		dataset = value;
	}

	public IDataset? GetCategoryDataset()
	{
		return categoryDataset;
	}

	public void SetCategoryDataset(IDataset? value)
	{
		categoryDataset = value;
	}

	public Error[]? GetErrors()
	{
		return errors;
	}

	public void SetErrors(Error[]? value)
	{
		errors = value;
	}

	public void BuildChart()
	{
		// The set is only a snapshot for the membership checks below; when there is no dataset it
		// stays empty, but then nothing is flagged missing anyway.
		HashSet<string?> fieldNames = GetDataset() is null
			? new HashSet<string?>()
			: new HashSet<string?>(GetDataset()!.FieldNames);
		GetChartView()!.SetOrientation(GetChartModel()!.Style);
		GetChartView()!.SetSeriesData(GetChartModel()!.BarCompositionType);
		GetChartView()!.GetPlotArea()!.SetIncludesZero(GetChartModel()!.YAxisIncludes0);
		GetChartView()!.SetIntegerStep(GetChartModel()!.AutoScroll);
		GetChartView()!.SetMinimumStep(GetChartModel()!.MinPointDistance);
		// Old renderers are cleared here, so if the view ends up inactive its plot area has no
		// series at all.
		GetChartView()!.ClearSeries();
		int rowCount = 0;
		if (GetCategoryDataset() is not null)
		{
			// The mapped name, keyed by the Category object and a resource string, is what the
			// ruler reads from the category dataset, while the ruler's Name shows the model's own
			// ColumnName.
			string categoryColumn = GetChartModel()!.ColumnNameMappings![
				Tuple.Create<object, string>(
					GetChartModel()!.Category,
					ResourceStrings.GetString(548613856)
				)
			];
			GetChartView()!.GetRuler()!.Name = GetChartModel()!.Category!.ColumnName;
			GetChartView()!.GetRuler()!.SetSource(new DatasetCellReader(GetCategoryDataset()!, categoryColumn));
			// rowCount stays 0 without a category dataset, so the point limit below can only trip
			// when one is present.
			rowCount = GetChartView()!.GetRuler()!.GetSource()!.GetRowCount();
		}
		foreach (Series series in GetChartModel()!.Series!)
		{
			// A series is missing only when a dataset exists and its column is empty or not among
			// the field names; with no dataset, every series counts as present.
			series.IsMissing = GetDataset() is not null &&
			              (string.IsNullOrEmpty(series.ColumnName) || !fieldNames.Contains(series.ColumnName));
		}
		List<Series> presentSeries = GetChartModel()!.Series!
			.Where(item => !item.IsMissing)
			.ToList();
		// The checks run in order: no dataset, then the point limit, then no category dataset. For
		// example, 20001 rows × 5 series = 100005 is over the limit and deactivates the view,
		// while 20000 × 5 = 100000 is not.
		if (GetDataset() is null)
		{
			GetChartView()!.SetActive(false);
			GetChartView()!.SetDisplayText(ResourceStrings.GetString(548539072));
		}
		else if (rowCount * presentSeries.Count > 100000)
		{
			GetChartView()!.SetActive(false);
			GetChartView()!.SetDisplayText($"{ResourceStrings.GetString(548539034)}{100000}{ResourceStrings.GetString(548539060)}");
		}
		else if (GetCategoryDataset() is null)
		{
			GetChartView()!.SetActive(false);
			if (!CollectionUtil.IsListNullOrEmpty(GetErrors()))
			{
				GetChartView()!.SetDisplayText(new ErrorCollection(GetErrors()!).ConcatMessages(ResourceStrings.GetString(548628672)));
			}
			else
			{
				GetChartView()!.SetDisplayText(ResourceStrings.GetString(548538969));
			}
		}
		else
		{
			GetChartView()!.SetDisplayText(string.Empty);
			GetChartView()!.SetActive(true);
		}
		// Renderers are created only on the active path, so each is backed by the category
		// dataset, which is non-null there.
		if (GetChartView()!.IsActive())
		{
			foreach (Series series in presentSeries)
			{
				string columnName = GetChartModel()!.ColumnNameMappings![
					Tuple.Create<object, string>(series, ResourceStrings.GetString(548613856))
				];
				SeriesRenderer renderer = GetChartView()!.GetPlotArea()!.CreateSeries();
				renderer.Name = series.ColumnName;
				renderer.SetColor(Color.FromArgb(series.Color.A, series.Color.R, series.Color.G, series.Color.B));
				renderer.SetData(new ColumnRangeCalculator(GetCategoryDataset()!, columnName));
				renderer.SetKind(series.Style);
				renderer.SetDotSize(HelperUtil.Choose((int)series.Size, [1, 3, 5]));
				renderer.Tag = series;
				renderer.SetFormat(ColumnFormat.NoFormat);
				// A series takes the column's format unless it is a date format.
				ColumnFormat format = ContractsUtil.GetColumnFormat(GetCategoryDataset()!, columnName);
				if (!ContractsUtil.IsDateColumnFormat(format))
				{
					renderer.SetFormat(format);
				}
				// The range is computed before the renderer is added, so the series enters the
				// plot area with its range ready.
				renderer.GetData()!.CalculateRange();
				GetChartView()!.GetPlotArea()!.GetSeries()!.Add(renderer);
			}
		}
		// The category's flag follows the same rule as the series flags and is written last;
		// nothing in this method reads it.
		GetChartModel().Category!.IsMissing = GetDataset() is not null &&
		                            (string.IsNullOrEmpty(GetChartModel().Category!.ColumnName) ||
		                             !fieldNames.Contains(GetChartModel().Category!.ColumnName));
	}

	/// <summary>
	/// Rebuilds the renderers like BuildChart but trusts the IsMissing flags already on the model
	/// and has no separate branch for a null main dataset. A null category dataset without errors
	/// shows a different resource message here.
	/// </summary>
	public void BuildChartSeries()
	{
		GetChartView()!.SetOrientation(GetChartModel()!.Style);
		GetChartView()!.SetSeriesData(GetChartModel()!.BarCompositionType);
		GetChartView()!.GetPlotArea()!.SetIncludesZero(GetChartModel()!.YAxisIncludes0);
		GetChartView()!.SetIntegerStep(GetChartModel()!.AutoScroll);
		GetChartView()!.SetMinimumStep(GetChartModel()!.MinPointDistance);
		GetChartView()!.ClearSeries();
		int rowCount = 0;
		if (GetCategoryDataset() is not null)
		{
			string categoryColumn = GetChartModel()!.ColumnNameMappings!
				[
					Tuple.Create<object, string>(GetChartModel()!.Category, ResourceStrings.GetString(548613856))
				];
			GetChartView()!.GetRuler()!.Name = GetChartModel()!.Category!.ColumnName;
			GetChartView()!.GetRuler()!.SetSource(new DatasetCellReader(GetCategoryDataset()!, categoryColumn));
			rowCount = GetChartView()!.GetRuler()!.GetSource()!.GetRowCount();
		}
		List<Series> presentSeries = GetChartModel()!.Series!
			.Where(item => !item.IsMissing)
			.ToList();
		if (rowCount * presentSeries.Count > 100000)
		{
			GetChartView()!.SetActive(false);
			GetChartView()!.SetDisplayText($"{ResourceStrings.GetString(548539034)}{100000}{ResourceStrings.GetString(548539060)}");
		}
		else if (GetCategoryDataset() is null)
		{
			GetChartView()!.SetActive(false);
			if (!CollectionUtil.IsListNullOrEmpty(GetErrors()))
			{
				GetChartView()!.SetDisplayText(new ErrorCollection(GetErrors()!).ConcatMessages(ResourceStrings.GetString(548628672)));
			}
			else
			{
				GetChartView()!.SetDisplayText(ResourceStrings.GetString(548538942));
			}
		}
		else
		{
			GetChartView()!.SetDisplayText(string.Empty);
			GetChartView()!.SetActive(true);
		}
		if (GetChartView()!.IsActive())
		{
			foreach (Series series in presentSeries)
			{
				string columnName = GetChartModel()!.ColumnNameMappings![
					Tuple.Create<object, string>(series, ResourceStrings.GetString(548613856))
				];
				SeriesRenderer renderer = GetChartView()!.GetPlotArea()!.CreateSeries();
				renderer.Name = series.ColumnName;
				renderer.SetColor(Color.FromArgb(series.Color.A, series.Color.R, series.Color.G, series.Color.B));
				renderer.SetData(new ColumnRangeCalculator(GetCategoryDataset()!, columnName));
				renderer.SetKind(series.Style);
				renderer.SetDotSize(HelperUtil.Choose((int)series.Size, [1, 3, 5]));
				renderer.Tag = series;
				renderer.SetFormat(ColumnFormat.NoFormat);
				ColumnFormat format = ContractsUtil.GetColumnFormat(GetCategoryDataset()!, columnName);
				if (!ContractsUtil.IsDateColumnFormat(format))
				{
					renderer.SetFormat(format);
				}
				renderer.GetData()!.CalculateRange();
				GetChartView()!.GetPlotArea()!.GetSeries()!.Add(renderer);
			}
		}
	}

	/// <summary>
	/// Reapplies the view settings and each series's colour, kind, dot size and format to renderers
	/// that already exist, without clearing them or replacing their data.
	/// </summary>
	public void UpdateSeriesStyles()
	{
		GetChartView()!.SetOrientation(GetChartModel()!.Style);
		GetChartView()!.SetSeriesData(GetChartModel()!.BarCompositionType);
		GetChartView()!.GetPlotArea()!.SetIncludesZero(GetChartModel()!.YAxisIncludes0);
		GetChartView()!.SetIntegerStep(GetChartModel()!.AutoScroll);
		GetChartView()!.SetMinimumStep(GetChartModel()!.MinPointDistance);
		GetChartView()!.GetRuler()!.ResetMeasure();
		// Renderers exist only after an active build, so an inactive view has nothing to restyle.
		if (GetChartView()!.IsActive())
		{
			List<Series> presentSeries = GetChartModel()!.Series!
				.Where(item => !item.IsMissing)
				.ToList();
			foreach (Series series in presentSeries)
			{
				_ = GetChartModel()!.ColumnNameMappings![
					Tuple.Create<object, string>(series, ResourceStrings.GetString(548613856))
				];
				// Renderers are matched by Series.Id through their Tag, not by reference, so
				// replaced Series objects still find their renderer; a series with no renderer is
				// skipped and none is created.
				SeriesRenderer? renderer = GetChartView()!.GetPlotArea()!.GetSeries()!.FirstOrDefault(item =>
					item.Tag is Series tagged && tagged.Id == series.Id
				);
				if (renderer is not null)
				{
					renderer.Tag = series;
					renderer.SetColor(Color.FromArgb(series.Color.A, series.Color.R, series.Color.G, series.Color.B));
					renderer.SetKind(series.Style);
					renderer.SetDotSize(HelperUtil.Choose((int)series.Size, [1, 3, 5]));
					renderer.SetFormat(ColumnFormat.NoFormat);
					ColumnFormat format = ContractsUtil.GetColumnFormat(GetCategoryDataset()!, series.ColumnName!);
					if (!ContractsUtil.IsDateColumnFormat(format))
					{
						renderer.SetFormat(format);
					}
				}
			}
		}
	}

	/// <summary>
	/// A descending sort with at least one category scrolls to the start; every other case,
	/// including null or empty Categories, scrolls to the end.
	/// </summary>
	public void ApplySortOrder()
	{
		if (!CollectionUtil.IsListNullOrEmpty(GetChartModel().Categories) && GetChartModel().Category!.SortOrder == SortOrder.Descending)
		{
			GetChartHost().ScrollToStart();
		}
		else
		{
			GetChartHost().ScrollToEnd();
		}
	}
}
