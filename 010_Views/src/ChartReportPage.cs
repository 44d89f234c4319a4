/*
 * Hosts a chart report as a grid with the chart image above and a legend below, and can also draw
 * both onto a PDF page. LoadContentAsync shows a placeholder message when the table or the
 * analysis object is missing. Otherwise it calls LoadChartDataAsync, which validates the chart
 * settings and runs the calculation on a worker thread under a cancellable token. It then hands
 * the source data, results and errors to a ChartSeriesBuilder that draws into the image control.
 * DrawPdf splits the page height between a PNG snapshot of the chart and the legend, using the
 * on-screen row proportions.
 */
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;
using PdfSharp.Drawing;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

#nullable enable

internal sealed class ChartReportPage : ReportHostControl
{
	private readonly Grid _MainGrid;
	private readonly ScrollHostControl _ImageControl;
	private readonly ChartLegend _LegendControl;
	/// <summary>
	/// Builder from the last load that reached the build step; set to null whenever a placeholder
	/// message is shown instead of a chart.
	/// </summary>
	private ChartSeriesBuilder? _ExpressionProvider;
	/// <summary>
	/// Token source for the calculation in flight: LoadChartDataAsync replaces it on each run,
	/// CancelLoading cancels it, and Calculate reads its token on the worker thread.
	/// </summary>
	private CancellationTokenSource? _CTS;

	public ChartReportPage(ReportTablePresenter presenter, ReportViewBase view) : base(presenter, view)
	{
		_MainGrid = new Grid();
		// Row 0 takes the remaining height for the chart image, and row 1 sizes itself to the
		// legend.
		WpfUtil.AddGridRows(_MainGrid, [new GridLength(1, GridUnitType.Star), GridLength.Auto]);

		_ImageControl = new ScrollHostControl();
		_ImageControl.DisableScrolling();
		WpfUtil.AddToGrid(_ImageControl, _MainGrid, 0, 0, 1, 1);

		_LegendControl = new ChartLegend();
		WpfUtil.AddToGrid(_LegendControl, _MainGrid, 0, 1, 1, 1);

		SizeChanged += ReportChartReportViewVisual_SizeChanged;
		Content = _MainGrid;
	}

	public ReportChartView GetChartView() => (ReportChartView)View;

	public Morph.CSContracts.Table Table => GetReportTable()?.Table;

	public ChartCore? GetChartCore() => GetChartView()?.Chart?.Core;

	private void ReportChartReportViewVisual_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		// The legend shows only when it is not hidden and the grid is taller than 200; at a height
		// of 180 it is collapsed whatever its location.
		WpfUtil.SetVisibility(GetChartView().LegendLocation != ReportChartLegendLocation.Hidden && _MainGrid.ActualHeight > 200, _LegendControl);
	}

	public async override Task LoadContentAsync()
	{
		// Both missing-input branches do the same reset with different messages: deactivate the
		// viewport, show the text and detach the legend from any chart.
		if (GetReportTable().IsTableMissing)
		{
			_ExpressionProvider = null;
			_ImageControl.GetViewport().SetActive(false);
			_ImageControl.GetViewport().SetDisplayText(ResourceStrings.GetString(548522725));
			_ImageControl.RefreshScroll();
			_LegendControl.SetChart(null);
			_LegendControl.Refresh();
		}
		else if (GetReportTable().IsAnalysisObjectMissing)
		{
			_ExpressionProvider = null;
			_ImageControl.GetViewport().SetActive(false);
			_ImageControl.GetViewport().SetDisplayText(ResourceStrings.GetString(548522625));
			_ImageControl.RefreshScroll();
			_LegendControl.SetChart(null);
			_LegendControl.Refresh();
		}
		else
		{
			await LoadChartDataAsync();
		}

		ResetContentMaxSize();
	}

	private double GetChartHeightRatio()
	{
		// Share of the grid given to the chart row; a 400-high grid with a 320-high chart row
		// gives 0.8, while a short grid or a hidden legend gives the chart the whole height.
		if (_MainGrid.ActualHeight >= 200 && GetChartView().LegendLocation != ReportChartLegendLocation.Hidden)
			return _MainGrid.RowDefinitions[0].ActualHeight / _MainGrid.ActualHeight;

		return 1;
	}

	public override bool IsReportAvailable() => _ImageControl.GetViewport().GetSampleCount() > 0;

	public override void DrawPdf(XGraphics g, PageSetupBase pageSetup, double left, double top, double width, double height)
	{
		// chartTop is the chart's height on the page, not a coordinate: with height 500 and ratio
		// 0.8 the image gets 400 and the legend the remaining 100, drawn from top + 400.
		double chartTop = height * GetChartHeightRatio();
		double legendTop = height - chartTop;

		if (_ImageControl.GetSnapshot() != null)
		{
			// PDFsharp reads the snapshot as a PNG stream.
			using (var png = new System.IO.MemoryStream())
			{
				var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
				encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(_ImageControl.GetSnapshot()));
				encoder.Save(png);
				// Rewind after Save, otherwise XImage would start reading at the end of the
				// stream.
				png.Position = 0;
				using (XImage image = XImage.FromStream(png))
				{
					g.DrawImage(image, new XRect(PageLayoutHelper.GetHeightWithMargin(left, pageSetup), PageLayoutHelper.GetWidthWithMargin(top, pageSetup), FreeVersionNotice.ConvertWidth(width), FreeVersionNotice.ConvertHeight(chartTop)));
				}
			}
		}

		// Same visibility rule as on screen, so the PDF carries the legend only when the view
		// shows it.
		if (_MainGrid.ActualHeight > 200 && GetChartView().LegendLocation != ReportChartLegendLocation.Hidden)
		{
			_LegendControl.DrawToPdf(g, pageSetup, left, top + chartTop, width, legendTop);
		}
	}

	protected override FrameworkElement? CreateDefaultContent() => _MainGrid;

	private void ResetContentMaxSize()
	{
		GetReportSource().GetContentRow().MaxHeight = double.PositiveInfinity;
		GetReportSource().GetContentColumn().MaxWidth = double.PositiveInfinity;
	}

	public async Task LoadChartDataAsync()
	{
		// Clear the loading state and signal the previous run's token before anything else, so a
		// new load starts after the old calculation has been told to stop.
		SetIsLoading(false);
		CancelLoading();

		// Without a calculated source dataset or a chart core there is nothing to draw; this
		// return comes before the try, so the legend update in the finally block does not run.
		if (!MetaDataset.IsCalculated(GetSourceDataset()) || GetChartCore() is null)
		{
			ClearLoading();
			return;
		}

		try
		{
			_CTS = new CancellationTokenSource();

			ShowLoadingAsync();

			ErrorCollection errors = new();
			GetChartCore().ValidateProperties(errors);
			// Invalid chart properties skip both calculation and building; only the loading flag
			// and the finally block run.
			if (errors.IsSuccess)
			{
				GetChartCore().BuildColumnNameMappings();
				Morph.FSContracts.Field[]? result = null;
				Error[]? calculationErrors = null;
				try
				{
					// Cancellation leaves result null with no error, and any other exception is
					// kept as an error. The token given to Task.Run only stops a task that has not
					// started yet, which is why Calculate passes it on to the calculation as well.
					result = await Task.Run(Calculate, _CTS.Token);
				}
				catch (OperationCanceledException)
				{
				}
				catch (Exception ex)
				{
					// The error goes to the builder made below, which shows it in place of the chart.
					calculationErrors = [new Error(ex)];
				}

				// A null result (cancelled or failed) still builds a chart, just without a
				// category dataset.
				Morph.FSContracts.Dataset? chartDataset = result is not null ? new Morph.FSContracts.Dataset(result) : null;

				var builder = new ChartSeriesBuilder(_ImageControl, GetChartCore());
				builder.SetDataset(GetSourceDataset().Dataset);
				builder.SetCategoryDataset(chartDataset);
				builder.SetErrors(calculationErrors);
				_ExpressionProvider = builder;
				_ExpressionProvider.BuildChart();

				_ImageControl.RefreshScroll();
			}

			SetIsLoading(true);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception)
		{
			SetIsLoading(true);
		}
		finally
		{
			// Runs on every path once the try has begun, cancelled or not, then attaches the
			// legend or collapses it according to its location.
			CancelAndShowDefault();

			if (GetChartView().LegendLocation != ReportChartLegendLocation.Hidden)
			{
				_LegendControl.SetChart(GetChartCore());
				_LegendControl.Visibility = Visibility.Visible;
				_LegendControl.Refresh();
			}
			else
			{
				_LegendControl.Visibility = Visibility.Collapsed;
			}
		}
	}

	public void ClearLoading()
	{
		SetIsLoading(false);
	}

	public void CancelLoading()
	{
		_CTS?.Cancel();
	}

	private Morph.FSContracts.Field[] Calculate()
	{
		// Runs on a thread-pool thread and relies on _CTS having been assigned before Task.Run was
		// called.
		return Morph.DataServices.Charting.Execute(GetSourceDataset().Dataset, GetChartCore().ToChartConfig(), _CTS.Token);
	}
}
