/*
 * Shows a cross table analysis in a CrossTableView and recomputes it in the background. The
 * constructor wires the view's events: legend changes and command requests notify the model and
 * property callbacks, refresh the stored core snapshot and then call Update. Update turns the
 * core's sort, column and metric settings into F# options for a CrossTableConfig. It runs the
 * cross table as a long-running task with a cancellation token, then passes the resulting dataset
 * and gradient back to the view. Update, Close and Cancel all cancel the current run through the
 * shared token source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.Analysis;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.CrossTables;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.CrossTableConfig;
using Morph.Wpf.Common.Utils;
using Views;
using SortOrder = Morph.FSContracts.SortTypes.SortOrder;

internal sealed class CrossTableAnalysisControl : AnalysisObjectControlBase
{
    private CrossTableView _crossTable;
    private AnalysisCrossTable _analysisCrossTable;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// A snapshot of the core taken after each change. HandleColumnsChanged reports it as the old
    /// value, and HandleCoreChanged resets it.
    /// </summary>
    private CrossTableCore _previousCore;
    private MenuItem _sortRowsAscendingMenu;
    private MenuItem _sortRowsDescendingMenu;
    private MenuItem _setSortRowsValuesMenu;

	public CrossTableAnalysisControl(AnalysisCrossTable analysisCrossTable)
    {
        SetAnalysisTable(analysisCrossTable);
        SetView(new CrossTableView());
        GetView().Initialize(analysisCrossTable.Core, GetAnalysisTable());

        GetView().MouseDown += HandleOnMouseDown;
        GetView().LegendChanged += HandleColumnsChanged;
        // Expanding or collapsing only marks the model as changed and does not start a recompute.
        GetView().Expanded += (_, _) => ModelChangedCallback?.Invoke();
        GetView().Collapsed += (_, _) => ModelChangedCallback?.Invoke();
        GetView().GridLoaded += HandleLoaded;
        GetView().CommandRequested += HandleConfigurationHasChanged;

        Content = GetView();

        // Cloned, so the snapshot is a separate object from the live core.
        _previousCore = GetAnalysisTable().Core.Clone();
        InitialiseToolsMenu();
    }

    public CrossTableView GetView()
    {
        return _crossTable;
    }

    private void SetView(CrossTableView crossTable)
    {
        _crossTable = crossTable;
    }

    public AnalysisCrossTable GetAnalysisTable()
    {
        return _analysisCrossTable;
    }

    private void SetAnalysisTable(AnalysisCrossTable analysisCrossTable)
    {
        _analysisCrossTable = analysisCrossTable;
    }

    public override AnalysisObject AnalysisObject => GetAnalysisTable();

    public CrossTableCore GetCore()
    {
        return GetView().GetCrossTable();
    }

    private void HandleOnMouseDown(object sender, MouseButtonEventArgs e)
    {
        GetView().Focus();
    }

    /// <summary>
    /// The first item of the event payload is forwarded as the property change arguments. The
    /// snapshot is refreshed before the recompute starts.
    /// </summary>
    private async void HandleConfigurationHasChanged(object sender, ObjectEventArgs<Tuple<NamedItemCollection, bool>> e)
    {
        ModelChangedCallback?.Invoke();
        PropertiesChangedCallback?.Invoke(e.Object.Item1);
        _previousCore = GetAnalysisTable().Core.Clone();

        await Update();
    }

    private async void HandleColumnsChanged(object sender, EventArgs e)
    {
        ModelChangedCallback?.Invoke();

        // Reports a Core change from a clone of the previous snapshot to this clone of the current
        // core, then keeps the current clone as the new snapshot.
        var core = GetAnalysisTable().Core.Clone();

        var arguments = new NamedItemCollection(GetAnalysisTable());
        arguments.AddItem(nameof(AnalysisCrossTable.Core), _previousCore.Clone(), core);

        PropertiesChangedCallback?.Invoke(arguments);

        _previousCore = core;

        await Update();
    }

    private void InitialiseToolsMenu()
    {
        // Adds two header items at positions 0 and 1 and one footer item at position 2. Each click
        // only clears or resets the grid selection.
        _sortRowsAscendingMenu = GetView().AddHeaderMenuItem(0, ResourceStrings.ResolveString(548664008), () => { GetView().ClearSelection(); });
        _sortRowsDescendingMenu = GetView().AddHeaderMenuItem(1, ResourceStrings.ResolveString(548664061), () => { GetView().ResetGridSelection(); });
        _setSortRowsValuesMenu = GetView().AddFooterMenuItem(2, ResourceStrings.ResolveString(548664043), () => { GetView().ResetGridSelection(); });
    }

    private void HandleLoaded(object sender, RoutedEventArgs e)
    {
        SetToolsMenu();
    }

    private void SetToolsMenu()
    {
        var rowsSortLimit = GetView().GetSelectedRow();
        var rowsCore = GetView().GetCrossTable();
        // The last row index, or null when the view has no core. The footer item's visibility
        // comes from whether the selected row is past that index. For example, 5 rows give 4, so
        // selected row 5 passes the check. Comparing with null yields false.
        var currentNumberOfRows = (rowsCore?.Rows.Count - 1) ?? null;
        WpfUtil.SetVisibility(rowsSortLimit > currentNumberOfRows, _setSortRowsValuesMenu);
    }

    public ColumnBinding GetSettings()
    {
        return GetView().GetSelectedTag();
    }

public async override Task Update()
{
    // IsUpdated stays false unless a result or an error message is shown. The finally block relies
    // on this to show the uncalculated indicator.
    IsUpdated = false;

    // Signals the previous run's token before a new token source replaces it.
    Cancel();

    GetView()
        .Initialize(
                GetAnalysisTable().Core,
                GetAnalysisTable());

    // Without a core or dataset the view is reset and nothing runs. This return comes before the
    // try, so the finally block and its indicators are skipped.
    if (GetCore() == null || Dataset == null)
    {
        GetView().ResetView();
        return;
    }

    try
    {
        ShowProgressIndicator();

        // A rows sort is passed only when SortRows is set, and it combines the order, the sort
        // column and the aggregation.
        var rowsSort = GetCore().SortRows ?
            new FSharpOption<RowsSort>(
            new RowsSort(
                ToSortOrder(GetCore().RowsSortOrder),
                GetCore().RowsSortColumn,
                ToMetricAggregation(GetCore().RowsSortAggregation))) : FSharpOption<RowsSort>.None;

        var columnsSortOrder = GetCore().SortColumns
        ? new FSharpOption<SortOrder>(
                ToSortOrder(GetCore().ColumnsSortOrder))
        : FSharpOption<SortOrder>.None;

        // A null or empty column name becomes None.
        var column = !string.IsNullOrEmpty(GetCore().Column)
                ? new FSharpOption<string>(GetCore().Column)
                : FSharpOption<string>.None;

        var metric = GetCore().Metric is not null
            ? new FSharpOption<Metric>(new Metric(
                GetCore().Metric.ColumnName,
                ToMetricAggregation(GetCore().Metric.Aggregation)))
            : FSharpOption<Metric>.None;

        var config =
            new CrossTableConfig(
                    Dataset,
                    GetCore().Rows.Names.ToArray(),
                    column,
                    metric,
                    columnsSortOrder,
                    rowsSort,
                    GetCore().AddRowWithColumnTotals,
                    GetCore().AddColumnWithRowTotals);

        // A new token source for each run, so Cancel always signals the latest one.
        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;

        // LongRunning moves the computation off the caller's thread. The token is also given to
        // StartNew, so a run cancelled before it starts never executes and the await throws a
        // cancellation.
        var task = new TaskFactory(
            _cancellationTokenSource.Token,
            TaskCreationOptions.LongRunning,
            TaskContinuationOptions.None,
            TaskScheduler.Default).StartNew(() =>
        {
        return Morph.DataServices.CrossTable.Execute(config, token);
        },
        _cancellationTokenSource.Token);

        // gets back a result (with a gradient)
        var result = await task;

        var dataset = new Dataset(result.Dataset);

        // The gradient is stored on the metric only when a metric is configured.
        if (GetCore().Metric is not null)
        {
            GetCore().Metric.GradientInfo = result.Gradient;
        }

        GetView().UpdateDataset(dataset);

        IsUpdated = true;
    }
    catch (OperationCanceledException)
    {
        // do nothing - expected exception when a request is cancelled
    }
    catch (AggregateException ae)
    {
        // An AggregateException whose first inner exception is a cancellation is treated like a
        // cancellation and changes nothing on the view.
        if (ae.InnerExceptions.Count > 0 && (ae.InnerExceptions[0] is OperationCanceledException))
        {
            // do nothing - exception caused when a request is cancelled
        }
        else
        {
            // Any other failure clears the dataset and shows the message as the selected text.
            // IsUpdated is set, so no uncalculated indicator appears.
            GetView().UpdateDataset(null);
            GetView().SetSelectedText(ae.Message);
            IsUpdated = true;
        }
    }
    catch (Exception e)
    {
        GetView().UpdateDataset(null);
        GetView().SetSelectedText(e.Message);
        IsUpdated = true;
    }
    finally
    {
        // Runs after success, failure and cancellation alike. A cancelled run leaves IsUpdated
        // false, so the uncalculated indicator is shown.
        GetView().SetMetricDataset(Dataset);
        GetView().Refresh();

        HideProgressIndicator();

        if (!IsUpdated)
            ShowUncalculatedIndicator();
    }
}

	public override void Clear()
	{
		GetView().ResetView();
	}

	protected override object ContentControl => GetView();

	/// <summary>
	/// Copying is offered only while the view reports field names.
	/// </summary>
	public override bool CanCopyData => GetView().HasFieldNames();

	public override void CopyData()
	{
		GetView().PromptLegendAsync();
	}

	public override void Close()
	{
		Cancel();
	}

	public override void Cancel()
	{
		base.Cancel();

		_cancellationTokenSource?.Cancel();
	}

	public override bool UsesMetaColumn(MetaColumn metaColumn)
	{
		// False when no dataset is shown; otherwise true if any field refers to the given meta
		// column.
		return GetView().GetDataset() != null &&
			GetView().GetDataset().Fields.Any(f => f.MetaColumn == metaColumn);
	}

	/// <summary>
	/// Resets the snapshot, so the next columns change is reported against the newly set core.
	/// </summary>
	public override void HandleCoreChanged()
	{
		_previousCore = GetAnalysisTable().Core.Clone();
	}

    /// <summary>
    /// Maps each pivot aggregation to the metric aggregation of the same name. Any value not listed
    /// gives null.
    /// </summary>
    public static MetricAggregation ToMetricAggregation(PivotAggregation aggregation)
    {
        switch (aggregation)
        {
                case PivotAggregation.Sum:
                    return MetricAggregation.Sum;
                case PivotAggregation.Count:
                    return MetricAggregation.Count;
                case PivotAggregation.CountDistinct:
                    return MetricAggregation.CountDistinct;
                case PivotAggregation.Min:
                    return MetricAggregation.Min;
                case PivotAggregation.Max:
                    return MetricAggregation.Max;
                case PivotAggregation.Any:
                    return MetricAggregation.Any;
                case PivotAggregation.Avg:
                    return MetricAggregation.Avg;
            }
            return null;
    }

    /// <summary>
    /// Ascending maps to Asc and Descending to Desc. Any other value gives null.
    /// </summary>
    public static SortOrder ToSortOrder(Morph.CSContracts.SortOrder sortOrder)
    {
        switch (sortOrder)
        {
                case Morph.CSContracts.SortOrder.Ascending:
                    return SortOrder.Asc;
                case Morph.CSContracts.SortOrder.Descending:
                    return SortOrder.Desc;
            }
            return null;
    }
}
