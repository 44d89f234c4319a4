/*
 * Hosts a chart editor panel for one analysis chart and recalculates its data in the background.
 * The constructor builds the panel and routes its drop, double-click and selection events into
 * ApplyChangesAsync or EditSeries, which report the change through the callbacks and then either
 * relayout the chart or start a full Update. Update cancels any earlier run, validates the chart,
 * runs Execute on the thread pool with a fresh token and feeds the resulting fields back into the
 * panel. The cancellation token source is the state shared between Update, Cancel and Close.
 */
using Views;
using Morph;
using Morph.Charting;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.Analysis;
using Morph.Controls;
using Morph.Controls.DataGrid;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

internal sealed class AnalysisChartControl : AnalysisObjectControlBase
{
    private ChartEditorPanel uiControl;
    private AnalysisChart analysisChart;

    /// <summary>
    /// Replaced by every Update that gets past validation setup; Cancel and Close signal whichever
    /// source is current, which stops the latest run only.
    /// </summary>
    private System.Threading.CancellationTokenSource cancellationTokenSource;

    public AnalysisChartControl(AnalysisChart analysisChart)
    {
        this.SetAnalysisChart(analysisChart);
        // The panel must exist before the handlers below can be attached to it.
        this.SetModel(new ChartEditorPanel());
        this.GetModel().Initialize(analysisChart.Core, analysisChart);
        // Legend expand and collapse only change layout, so they report a model change without
        // touching the properties.
        this.GetModel().LegendExpanded += new EventHandler((s, e) =>
        {
            this.ModelChangedCallback?.Invoke();
        });
        this.GetModel().LegendCollapsed += new EventHandler((s, e) =>
        {
            this.ModelChangedCallback?.Invoke();
        });
        this.GetModel().SeriesDropped += new ObjectEventHandler<Tuple<NamedItemCollection, List<DataGridColumn>>>(this.UIControl_ViewPropertiesRequested);
        this.GetModel().SeriesDoubleClick += new ObjectEventHandler<int>(this.UIControl_OpenSeriesPropertiesRequested);
        this.GetModel().CategoryDropped += new ObjectEventHandler<Tuple<NamedItemCollection, List<DataGridColumn>>>(this.UIControl_CategoryDropped);
        this.GetModel().SelectionChanged += new ObjectEventHandler<Tuple<NamedItemCollection, bool>>(this.UIControl_SelectionChanged);
        // Fires before the selection changes and pushes the pending object into the panel's
        // selected item straight away.
        this.GetModel().SelectionChanging += new CancelObjectEventHandler(this.UIControl_SelectionChanging);
        this.Content = this.GetModel();
    }

    #region Properties

    public ChartEditorPanel GetModel() => this.uiControl;

    private void SetModel(ChartEditorPanel value) =>
        this.uiControl = value;

    public AnalysisChart GetAnalysisChart() => this.analysisChart;

    private void SetAnalysisChart(AnalysisChart value) =>
        this.analysisChart = value;

    public override AnalysisObject AnalysisObject => this.GetAnalysisChart();

    public ChartCore GetChartCore()
    {
        return this.GetModel().GetChart();
    }

    public GraphCanvasRenderer GetChartSource()
    {
        return this.GetModel().GetChartHistory();
    }

    #endregion Properties

    private void UIControl_ViewPropertiesRequested(object sender, ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
    {
        // Only Item1, the changed properties, is used; the dropped grid columns in Item2 are
        // ignored here.
        this.ApplyChangesAsync(e.Object.Item1);
    }

    private void UIControl_OpenSeriesPropertiesRequested(object state, ObjectEventArgs<int> e)
    {
        this.EditSeries(e.Object);

    }

    private void UIControl_CategoryDropped(object sender, ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
    {
        this.ApplyChangesAsync(e.Object.Item1);
    }

    private void UIControl_SelectionChanged(object sender, ObjectEventArgs<Tuple<NamedItemCollection, bool>> e)
    {
        this.ApplyChangesAsync(e.Object.Item1);
    }

    private void UIControl_SelectionChanging(object sender, CancelObjectEventArgs e)
    {
        this.GetModel().SetSelectedItem(e.Object);
    }

    public void EditSeries(int index)
    {
        // Returns early unless IsBetween accepts the index against the range 0 to Series.Count -
        // 1, so a stale index from the panel does not reach the indexer below.
        if (!NumberUtil.IsBetween(index, 0, this.GetChartCore().Series.Count - 1, true, true))
        {
            return;
        }
        Series series = this.GetChartCore().Series[index];
        // This clone is taken before the dialog opens, so it holds the chart as it was before the
        // edit.
        ChartCore newChart = this.GetChartCore().Clone();
        if (!ChartSeriesDialog.ShowDialog(series, this.MetaDataset, Window.GetWindow(this)))
        {
            // A cancelled dialog leaves the chart as it was and records no change.
            return;
        }
        // The binding carries the clone from before the dialog and a second clone taken after it
        // returned true, both tied to this analysis chart.
        this.ApplyChangesAsync(
            new NamedItemCollection(
                new PropertyBinding(
                   this.GetAnalysisChart(), ResourceStrings.ResolveString(548664106), newChart, this.GetChartCore().Clone())));
    }

    /// <summary>
    /// Runs as async void from event handlers, so callers do not wait for the recalculation that
    /// the await below may start.
    /// </summary>
    public async void ApplyChangesAsync(NamedItemCollection props)
    {
        if (CollectionUtil.IsListNullOrEmpty(props))
        {
            return;
        }

        // Listeners hear of the change before the panel is refreshed.
        this.ModelChangedCallback?.Invoke();
        this.PropertiesChangedCallback?.Invoke(props);

        // When GetFlag is false the chart is reinitialized and fully recalculated; when true only
        // the chart object and the legend layout are refreshed, with no new data run.
        if (!props.GetFlag())
        {
            this.GetModel().Initialize(this.GetAnalysisChart().Core, this.GetAnalysisChart());

            await this.Update();
            return;
        }
        this.GetModel().ReplaceChart(this.GetAnalysisChart().Core);
        this.GetModel().RefreshLegendLayout(false);

    }

    public override async Task Update()
    {
        // Cleared first so the finally block can tell whether this run reached a result or an
        // error display.
        this.IsUpdated = false;
        // Stops any earlier run so its result cannot overwrite this one.
        this.Cancel();
        // This return comes before the try, so the progress and uncalculated indicators are left
        // untouched when there is nothing to show.
        if (this.GetAnalysisChart() == null || this.Dataset == null)
        {
            this.Clear();
            return;
        }
        try
        {
            this.GetModel().Initialize(this.GetAnalysisChart().Core, this.GetAnalysisChart());
            this.cancellationTokenSource = new CancellationTokenSource();
            // Captured locally so a later Update that replaces the field cannot change the token
            // this run checks.
            CancellationToken token = this.cancellationTokenSource.Token;
            this.ShowProgressIndicator();
            ErrorCollection errors = new ErrorCollection();
            this.GetChartCore().ValidateProperties(errors);
            if (!errors.IsSuccess)
            {
                this.GetModel().RefreshWithDatasets(this.Dataset, null, errors, true);
                // Validation errors count as a finished update, so the uncalculated indicator
                // stays hidden.
                this.IsUpdated = true;
                return;
            }
            // Done on this thread before the background run starts.
            this.GetChartCore().BuildColumnNameMappings();
            var task = Task.Run(() => this.Execute(token), token);
            Field[] fields = await task;
            // Cancellation that arrives after Execute finished still discards its fields, so an
            // outdated result is never shown.
            token.ThrowIfCancellationRequested();
            Dataset resultDataset = new Dataset(fields);
            this.GetModel().RefreshWithDatasets(this.Dataset, resultDataset, null, true);
            this.IsUpdated = true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // A cancellation wrapped inside another exception is treated like a plain cancellation
            // and leaves IsUpdated false.
            if (exception.InnerException is OperationCanceledException)
            {
                return;
            }

            this.GetModel().RefreshWithDatasets(this.Dataset, null, new SingleItemList<Error>(new Error(exception, null)), true);
            this.IsUpdated = true;
        }
        finally
        {
            this.HideProgressIndicator();
            // Reached after a cancellation, since IsUpdated is still false, so a stopped run shows
            // as uncalculated.
            if (!this.IsUpdated)
            {
                this.ShowUncalculatedIndicator();
            }
        }
    }

    public override void Clear()
    {
        // Passing nulls for both datasets and the errors empties the panel.
        this.GetModel().RefreshWithDatasets(null, null, null, true);
    }

    public object? GetSelectedItem()
    {
        return this.GetModel().GetSelectedItem();
    }

    public void SetSelectedItem(object? chart)
    {
        this.GetModel().SetSelectedItem(chart);
    }

    protected override object ContentControl => this.GetModel();

    public override bool CanCopyImage => true;

    /// <summary>
    /// Data can be copied only once the panel holds field names from a calculated result.
    /// </summary>
    public override bool CanCopyData => this.GetModel().HasFieldNames();

    public override void CopyImage()
    {
        this.GetModel().CopyChartImageToClipboard();
    }

    public override void CopyData()
    {
        this.GetModel().CopyChartDataToClipboard();
    }

    public override void Close()
    {
        this.Cancel();
    }

    public override void Cancel()
    {
        base.Cancel();
        this.cancellationTokenSource?.Cancel();
    }

    public override bool UsesMetaColumn(MetaColumn metaColumn)
    {
        // Checks only the result dataset last shown in the panel, so it returns false before the
        // first successful run.
        return this.GetModel().GetCurrentDataset() != null &&
           this.GetModel().GetCurrentDataset().Fields.Any(f => f.MetaColumn == metaColumn);
    }

    /// <summary>
    /// Runs on a thread-pool thread with the token of the Update that started it, so a newer
    /// Update's token source does not reach it.
    /// </summary>
    private Field[] Execute(CancellationToken token)
    {
        // Dataset and the chart configuration are read here on the worker thread when it runs, not
        // when Update scheduled it.
        return Charting.Execute(
            this.Dataset,
            this.GetChartCore().ToChartConfig(),
            token);
    }
}
