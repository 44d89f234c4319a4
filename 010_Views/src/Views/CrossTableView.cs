/*
 * Hosts a cross table as a WPF control: a collapsible legend above a dataset grid, with the grid
 * calling back into this view for each cell's format, selectability, colours and column width.
 * Initialize must run first, because those callbacks and the legend toggle read the cross table it
 * stores. UpdateDataset loads the grid and recomputes a colour gradient that maps numeric metric
 * cells onto a list of colours between a minimum and a maximum. Aggregation, sort and gradient
 * edits clone the cross table before and after the change and raise CommandRequested with both
 * clones. Legend, toggle and grid events are re-raised as this view's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views;

internal sealed class CrossTableView : UserControl
{
    /// <summary>
    /// Returned for every cell whose index is within the cross table's Rows count, and exposed
    /// through GetEmptyBrush.
    /// </summary>
    private static readonly Brush EmptyBrush;
    private CrossTableCore crossTable;
    private IDataset dataset;
    private object tag;
    private readonly CrossTableLegendControl legend;
    private readonly SortArrowControl legendToggle;
    private readonly DatasetGridControl grid;
    /// <summary>
    /// Runs the gradient configuration in UpdateGradientAsync; ResetView cancels its pending
    /// gradients.
    /// </summary>
    private readonly CrossTableGradientService gradientService = new();
    private FontSizeSetting fontSize;
    /// <summary>
    /// Filled by RecalculateGradient. GetGradientColor uses these three fields only while the list
    /// is non-empty and both bounds have values, so clearing any one of them turns gradient
    /// colouring off.
    /// </summary>
    private List<Color> gradientColors;
    private decimal? gradientMinimum;
    private decimal? gradientMaximum;
    private IDataset metricDataset;

    public CrossTableView()
    {
        base.Background = (Brush)FindResource(ResourceStrings.ResolveString(548538847));
        Grid content = new Grid();
        // Two auto-sized rows and one star-sized row, so the last row takes whatever height the
        // first two leave.
        WpfUtil.AddGridRows(content, GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));
        legend = new CrossTableLegendControl();
        legend.LegendChanged += OnLegendLegendChanged;
        legend.SelectionChanged += OnLegendSelectionChanged;
        WpfUtil.AddToGrid(legend, content, 0, 0, 1, 1);
        legendToggle = new SortArrowControl
        {
            Direction = SortDirection.Down,
            FocusVisualStyle = null,
            Height = 9.0,
            CollapsedToolTip = ResourceStrings.ResolveString(548538874),
            ExpandedToolTip = ResourceStrings.ResolveString(548538856)
        };
        WpfUtil.AddToGrid(legendToggle, content, 0, 1, 1, 1);
        grid = new DatasetGridControl
        {
            HasBorder = true
        };
        // From here on the grid asks this view for formats, selectability, brushes and widths, and
        // each answer reads GetCrossTable. A cross table must therefore be set through Initialize
        // before the grid renders.
        grid.AddMouseDownHandler(OnGridMouseDown);
        grid.AddOpenedHandler(OnGridOpened);
        grid.SetSelectionChangedAction(OnGridSelectionChanged);
        // The callback passed here receives a column and a width. OnGridColumnWidthChanged stores
        // that width on the cross table and raises ColumnWidthChanged.
        grid.SetCellActivatedAction(OnGridColumnWidthChanged);
        grid.SetFormatProvider(GetCellFormat);
        grid.SetCanSelectCellProvider(CanSelectCell);
        grid.SetBackgroundProvider(GetCellBackground);
        grid.SetForegroundProvider(GetCellForeground);
        // Columns whose index is within the Rows count take that row field's own width, and all
        // later columns share MetricColumnWidth. With two row fields, columns 0 and 1 use
        // Rows[0].Width and Rows[1].Width, and column 2 onward uses MetricColumnWidth.
        grid.SetWidthProvider((int b) => (b <= GetCrossTable().Rows.Count - 1) ? GetCrossTable().Rows[b].Width : GetCrossTable().MetricColumnWidth);
        WpfUtil.AddToGrid(grid, content, 0, 2, 1, 1);
        base.Content = content;
    }

    public CrossTableCore GetCrossTable()
    {
        return crossTable;
    }

    private void SetCrossTable(CrossTableCore value)
    {
        crossTable = value;
    }

    public IDataset GetDataset()
    {
        return dataset;
    }

    private void SetDataset(IDataset value)
    {
        dataset = value;
    }

    public object GetTag()
    {
        return tag;
    }

    private void SetTag(object value)
    {
        tag = value;
    }

    /// <summary>
    ///  Raised when the legend is expanded.
    /// </summary>
    public event EventHandler Expanded;

    /// <summary>
    ///  Raised when the legend is collapsed.
    /// </summary>
    public event EventHandler Collapsed;

    /// <summary>
    ///  Raised when the legend has changed.
    /// </summary>
    public event ObjectEventHandler<List<DataGridColumn>> LegendChanged;

    /// <summary>
    ///  Raised when the legend selection is changed.
    /// </summary>
    public event ObjectEventHandler<ColumnBinding> SelectionChanged;

    /// <summary>
    ///  Raised when the column width have been changed.
    /// </summary>
    public event ObjectEventHandler<int> ColumnWidthChanged;

    /// <summary>
    ///  Raised when the cross table is clicked.
    /// </summary>
    public event MouseButtonEventHandler CellMouseDown;

    public event RoutedEventHandler GridLoaded;

    /// <summary>
    ///  Raised when the cross table has changed.
    /// </summary>
    public event ObjectEventHandler<Tuple<NamedItemCollection, bool>> CommandRequested;

    /// <summary>
    /// Stores the cross table and tag before anything else, because the legend toggle setup reads
    /// IsLegendExpanded through GetCrossTable and the tag is attached to every command raised
    /// later.
    /// </summary>
    public void Initialize(CrossTableCore value, object value2)
    {
        SetCrossTable(value);
        SetTag(value2);
        legend.Initialize(this);
        InitializeLegendToggle();
    }

    public void Refresh()
    {
        legend.Refresh();
        grid.RefreshGrid();
    }

    /// <summary>
    /// A null dataset empties the grid and clears gradientColors, so GetGradientColor returns null
    /// and metric cells get no gradient brushes until a dataset is loaded again.
    /// </summary>
    public void UpdateDataset(IDataset dataset)
    {
        SetDataset(dataset);
        grid.LoadDataset(dataset);
        if (dataset != null)
        {
            RecalculateGradient();
        }
        else
        {
            gradientColors = null;
        }
    }

    public void ResetView()
    {
        grid.ClearGrid();
        // The null-conditional call leaves the grid cleared even when no gradient service exists.
        gradientService?.CancelGradients();
    }

    /// <summary>
    /// The grid is emptied first, then each error's message is joined with the separator string and
    /// shown as the grid's search text. Each Error is cast to RuntimeEvent to read its message.
    /// </summary>
    public void ShowErrors(Error[] errors)
    {
        grid.LoadDataset(null);
        grid.SetSearchText(string.Join(ResourceStrings.ResolveString(548604065), errors.Select((Error e) => ((RuntimeEvent)e).Message)));
    }

    public void SetSelection(int columnIndex, int width)
    {
        grid.SelectCell(columnIndex, width);
    }

    public string GetSelectedText()
    {
        return grid.GetCurrentText();
    }

    public void SetSelectedText(string text)
    {
        grid.SetSearchText(text);
    }

    public int GetSelectedRow()
    {
        return grid.GetCurrentRow();
    }

    public string GetSelectedColumn()
    {
        return grid.GetCurrentCellText();
    }

    public Cell GetSelectedCell()
    {
        return grid.GetCurrentCell();
    }

    public ColumnBinding GetSelectedTag()
    {
        return legend.SelectedTag;
    }

    /// <summary>
    /// When a grid cell is selected, any legend selection is cleared, so at most one of the two
    /// holds a selection.
    /// </summary>
    private void OnGridSelectionChanged()
    {
        legend.UnselectAll();
    }

    /// <summary>
    /// After the width is stored, a resize of any metric column (index at or beyond the Rows count)
    /// copies MetricColumnWidth onto all metric columns so they stay equal. With 2 row fields and 5
    /// grid columns, resizing column 3 sets columns 2, 3 and 4 to MetricColumnWidth. The grid is
    /// then refreshed and ColumnWidthChanged is raised with the resized column.
    /// </summary>
    private void OnGridColumnWidthChanged(int col, int width)
    {
        GetCrossTable().SetColumnWidth(col, width);
        if (col > GetCrossTable().Rows.Count - 1 && grid.Columns.Count > GetCrossTable().Rows.Count)
        {
            for (int i = GetCrossTable().Rows.Count; i <= grid.Columns.Count - 1; i++)
            {
                grid.Columns[i].Width = GetCrossTable().MetricColumnWidth;
            }
        }
        grid.RefreshGrid();
        OnColumnWidthChanged(col);
    }

    /// <summary>
    /// Metric cells get a new solid brush of their gradient colour when the metric has a background
    /// gradient and GetGradientColor finds one. Otherwise null is returned.
    /// </summary>
    private Brush GetCellBackground(int row, int col)
    {
        if (row <= GetCrossTable().Rows.Count - 1)
        {
            return EmptyBrush;
        }
        if (GetCrossTable().Metric?.BackgroundGradient != null)
        {
            Color? num = GetGradientColor(row, col);
            if (num.HasValue)
            {
                return new SolidColorBrush(num.Value);
            }
        }
        return null;
    }

    /// <summary>
    /// Metric cells whose gradient colour is dark get white text so the value stays readable. Every
    /// other cell returns null.
    /// </summary>
    private Brush GetCellForeground(int row, int col)
    {
        if (row > GetCrossTable().Rows.Count - 1 && GetCrossTable().Metric?.BackgroundGradient != null)
        {
            Color? color = GetGradientColor(row, col);
            if (color.HasValue && WpfHelpers.IsDarkColor(color.Value))
            {
                return new SolidColorBrush(Colors.White);
            }
        }
        return null;
    }

    /// <summary>
    /// Only indices within the Rows count can be selected, so metric cells never take the grid
    /// selection.
    /// </summary>
    private bool CanSelectCell(int row, int col)
    {
        return row <= GetCrossTable().Rows.Count - 1;
    }

    private ColumnFormat GetCellFormat(int row, int col)
    {
        return GetCrossTable().GetCellFormat(GetDataset(), row, col);
    }

    public Func<List<DataGridColumn>, bool> GetCanDropToColumns()
    {
        return legend.CanDropDataGridColumnsToColumnsPanelCallback;
    }

    // The drop filters under the names the analysis tab control sets them.
    public void SetCanDropDataGridColumnsToColumnsPanelCallback(Func<List<DataGridColumn>, bool> value) => SetCanDropToColumns(value);

    public void SetCanDropDataGridColumnsToRowsPanelCallback(Func<List<DataGridColumn>, bool> value) => SetCanDropToRows(value);

    public void SetCanDropDataGridColumnsToMetricsPanelCallback(Func<List<DataGridColumn>, bool> value) => SetCanDropToMetrics(value);

    public void SetCanDropToColumns(Func<List<DataGridColumn>, bool> value)
    {
        legend.CanDropDataGridColumnsToColumnsPanelCallback = value;
    }

    public Func<List<DataGridColumn>, bool> GetCanDropToRows()
    {
        return legend.CanDropDataGridColumnsToRowsPanelCallback;
    }

    public void SetCanDropToRows(Func<List<DataGridColumn>, bool> value)
    {
        legend.CanDropDataGridColumnsToRowsPanelCallback = value;
    }

    public Func<List<DataGridColumn>, bool> GetCanDropToMetrics()
    {
        return legend.CanDropDataGridColumnsToMetricsPanelCallback;
    }

    public void SetCanDropToMetrics(Func<List<DataGridColumn>, bool> value)
    {
        legend.CanDropDataGridColumnsToMetricsPanelCallback = value;
    }

    public Action<List<DataGridColumn>> GetDropColumnsCallback()
    {
        return legend.DropDataGridColumnsCallback;
    }

    public void SetDropColumnsCallback(Action<List<DataGridColumn>> value)
    {
        legend.DropDataGridColumnsCallback = value;
    }

    /// <summary>
    /// The snapshot is cloned before the metric's aggregation changes, and a second clone is taken
    /// afterwards. The command therefore carries the cross table both before and after the edit.
    /// </summary>
    public void ChangeAggregation(CrossTableMetric metric, PivotAggregation pivotAggregation)
    {
        CrossTableCore copy = GetCrossTable().Clone();
        metric.Aggregation = pivotAggregation;
        OnCommandRequested(new NamedItemCollection(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), copy, GetCrossTable().Clone())), true);
    }

    /// <summary>
    /// Same snapshot pattern as ChangeAggregation. The four sort properties are set together, so
    /// rows are sorted by the given metric's column and aggregation in the given order.
    /// </summary>
    public void SortByMetric(CrossTableMetric metric, SortOrder sortOrder)
    {
        CrossTableCore copy = GetCrossTable().Clone();
        GetCrossTable().SortRows = true;
        GetCrossTable().RowsSortColumn = metric.ColumnName;
        GetCrossTable().RowsSortAggregation = metric.Aggregation;
        GetCrossTable().RowsSortOrder = sortOrder;
        OnCommandRequested(new NamedItemCollection(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), copy, GetCrossTable().Clone())), true);
    }

    public FontSizeSetting GetStyle()
    {
        return fontSize;
    }

    public void SetStyle(FontSizeSetting value)
    {
        fontSize = value;
        // The preset is applied to the inner grid at once. GetStyle returns only the stored value.
        GridSizeHelper.ApplySizePreset(grid.Grid, fontSize);
    }

    /// <summary>
    /// Asks ColorGradientUtils for a 1000-entry colour list from the metric's gradient and its
    /// optional bounds, and keeps the minimum and maximum it resolves. With no metric, only the
    /// bounds are cleared, which is enough to stop GetGradientColor from colouring.
    /// </summary>
    public void RecalculateGradient()
    {
        if (GetCrossTable().Metric != null)
        {
            gradientColors = ColorGradientUtils.Calculate(GetCrossTable().Metric.BackgroundGradient, GetCrossTable().Metric.GradientMinValue, GetCrossTable().Metric.GradientMaxValue, 1000, out var minimumValue, out var maximumValue);
            gradientMinimum = minimumValue;
            gradientMaximum = maximumValue;
        }
        else
        {
            gradientMinimum = null;
            gradientMaximum = null;
        }
    }

    /// <summary>
    /// Non-numeric cells, invalid locations and a missing list or bounds all give null. Worked
    /// example: with minimum 10, maximum 110 and 1000 colours, a value of 60 gives (50 / 100) ×
    /// 1000 = 500, so gradientColors[500] is used. A value of 110 gives 1000, which the clamp
    /// lowers to 999.
    /// </summary>
    private Color? GetGradientColor(int row, int col)
    {
        if (ContractsUtil.IsCellLocationValid(GetDataset(), row, col) && !CollectionUtil.IsListNullOrEmpty(gradientColors) && gradientMinimum.HasValue && gradientMaximum.HasValue)
        {
            Cell cell = ContractsUtil.GetCell(GetDataset(), row, col);
            if (cell != null && cell.IsNumber)
            {
                decimal value = ((Cell.Number)cell).Item;
                decimal? num = value - gradientMinimum;
                decimal? num2 = gradientMaximum - gradientMinimum;
                value = gradientColors.Count;
                // If maximum equals minimum the first colour is used. Values outside the range
                // give indexes below zero or at or above the list count, which the next line
                // clamps to the first or last colour.
                int value2 = (num2 == 0m) ? 0 : (int)(num / num2 * value);
                NumberUtil.MakeBetween(ref value2, 0, gradientColors.Count - 1);
                return gradientColors[value2];
            }
        }
        return null;
    }

    /// <summary>
    /// The cross table is cloned before the gradient service runs, because the service works on the
    /// live cross table. Only when ConfigureGradients returns true are the gradient recalculated,
    /// the view refreshed and a command raised with the before and after clones.
    /// </summary>
    public async Task UpdateGradientAsync()
    {
        if (GetCrossTable().Metric != null)
        {
            CrossTableCore copy = GetCrossTable().Clone();
            if (await gradientService.ConfigureGradients(GetCrossTable(), GetCrossTable().Metric, GetMetricDataset(), this))
            {
                RecalculateGradient();
                Refresh();
                OnCommandRequested(new NamedItemCollection(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), copy, GetCrossTable().Clone())), true);
            }
        }
    }

    public IDataset GetMetricDataset()
    {
        return metricDataset;
    }

    /// <summary>
    /// Besides storing the dataset, the metric column format on the cross table is updated from it,
    /// so a cross table must already be set.
    /// </summary>
    public void SetMetricDataset(IDataset value)
    {
        metricDataset = value;
        GetCrossTable().SetMetricColumnFormat(metricDataset);
    }

    public MenuItem AddCellMenuItem(int col, string text, Action clickCallback)
    {
        return grid.AddCellMenuItem(col, text, clickCallback);
    }

    public MenuItem AddHeaderMenuItem(int col, string text, Action clickCallback)
    {
        return grid.AddHeaderMenuItem(col, text, clickCallback);
    }

    public MenuItem AddFooterMenuItem(int type, string text, Action clickCallback)
    {
        return grid.AddRowMenuItem(type, text, clickCallback);
    }

    public void RemoveCellMenuItem(int col)
    {
        grid.InsertCellMenuSeparator(col);
    }

    public void RemoveHeaderMenuItem(int col)
    {
        grid.InsertHeaderMenuSeparator(col);
    }

    public void RemoveFooterMenuItem(int col)
    {
        grid.InsertRowMenuSeparator(col);
    }

    public MenuItem AddRowsMenuItem(int position, string text, Action<string> clickCallback)
    {
        return legend.InsertRowsMenu(position, text, clickCallback);
    }

    public void AddRowsMenuSeparator(int position)
    {
        legend.InsertRowsMenuSeparator(position);
    }

    public MenuItem AddColumnsMenuItem(int position, string text, Action<string> clickCallback)
    {
        return legend.InsertColumnsMenu(position, text, clickCallback);
    }

    public void AddColumnsMenuSeparator(int position)
    {
        legend.InsertColumnsMenuSeparator(position);
    }

    public MenuItem AddMetricsMenuItem(int position, string text, Action<string> clickCallback)
    {
        return legend.InsertMetricsMenu(position, text, clickCallback);
    }

    public void AddMetricsMenuSeparator(int position)
    {
        legend.InsertMetricsMenuSeparator(position);
    }

    /// <summary>
    /// Applies the stored expanded state to both the legend's visibility and the toggle's arrow, so
    /// they match after each Initialize.
    /// </summary>
    private void InitializeLegendToggle()
    {
        WpfUtil.SetVisibility(GetCrossTable().IsLegendExpanded, legend);
        legendToggle.SetExpanded(GetCrossTable().IsLegendExpanded);
        // Any pair from an earlier Initialize is detached first, so Expanded and Collapsed are
        // raised once per toggle.
        legendToggle.Expanded -= OnLegendToggleExpanded;
        legendToggle.Collapsed -= OnLegendToggleCollapsed;
        legendToggle.Expanded += OnLegendToggleExpanded;
        legendToggle.Collapsed += OnLegendToggleCollapsed;
    }

    private void OnLegendToggleExpanded(object? sender, EventArgs e)
    {
        SetLegendExpanded(isExpanded: true);
    }

    private void OnLegendToggleCollapsed(object? sender, EventArgs e)
    {
        SetLegendExpanded(isExpanded: false);
    }

    /// <summary>
    /// The flag is written back to the cross table, so the next Initialize restores the same state.
    /// The matching Expanded or Collapsed event is raised afterwards.
    /// </summary>
    private void SetLegendExpanded(bool isExpanded)
    {
        WpfUtil.SetVisibility(isExpanded, legend);
        GetCrossTable().IsLegendExpanded = isExpanded;
        if (isExpanded)
        {
            OnExpanded();
        }
        else
        {
            OnCollapsed();
        }
    }

    public void RemoveFromLegend(ColumnBinding tag)
    {
        legend.Remove(tag);
    }

    public bool IsLegendVisible()
    {
        return legend.Visibility == Visibility.Visible;
    }

    public double GetLegendHeight()
    {
        // Measures the legend's desired height at the view's actual width minus 20 pixels.
        return WpfUtil.GetElementDesiredHeight(legend, base.ActualWidth - 20.0);
    }

    public double GetLegendMarginTop()
    {
        return legend.Margin.Top;
    }

    /// <summary>
    /// Needs a dataset with at least one field name. PromptLegendAsync copies the grid's dataset to
    /// the clipboard only when this holds.
    /// </summary>
    public bool HasFieldNames()
    {
        return GetDataset() != null && !GetDataset().FieldNames.IsEmpty;
    }

    public async void PromptLegendAsync()
    {
        if (HasFieldNames())
        {
            await ClipboardExporter.CopyDatasetAsync(grid.GetDataset(), Window.GetWindow(this));
        }
    }

    public void ClearSelection()
    {
        grid.CopyCurrentCell();
    }

    public void ResetGridSelection()
    {
        grid.ExportCurrentCellAsync();
    }

    public Func<int, int, bool> GetCellFilter()
    {
        return grid.GetCanEditCellProvider();
    }

    public void SetCellFilter(Func<int, int, bool> value)
    {
        grid.SetCanEditCellProvider(value);
    }

    public bool HasColumns()
    {
        return !CollectionUtil.IsListNullOrEmpty(grid.Columns);
    }

    public void SetRefreshDelay()
    {
        grid.SetCurrentRow(1000);
    }

    public static Brush GetEmptyBrush()
    {
        return EmptyBrush;
    }

    /// <summary>
    /// Each raiser below uses a null-conditional invoke, so raising an event that has no
    /// subscribers does nothing.
    /// </summary>
    protected void OnExpanded(EventArgs e)
    {
        Expanded?.Invoke(this, e);
    }

    protected void OnExpanded()
    {
        OnExpanded(EventArgs.Empty);
    }

    protected void OnCollapsed(EventArgs e)
    {
        Collapsed?.Invoke(this, e);
    }

    protected void OnCollapsed()
    {
        OnCollapsed(EventArgs.Empty);
    }

    protected void OnLegendChanged(ObjectEventArgs<List<DataGridColumn>> e)
    {
        LegendChanged?.Invoke(this, e);
    }

    protected void OnSelectionChanged(ObjectEventArgs<ColumnBinding> e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    protected void OnColumnWidthChanged(ObjectEventArgs<int> e)
    {
        ColumnWidthChanged?.Invoke(this, e);
    }

    protected void OnColumnWidthChanged(int column)
    {
        OnColumnWidthChanged(new ObjectEventArgs<int>(column));
    }

    protected void OnCellMouseDown(MouseButtonEventArgs e)
    {
        CellMouseDown?.Invoke(this, e);
    }

    protected void OnGridLoaded(RoutedEventArgs e)
    {
        GridLoaded?.Invoke(this, e);
    }

    protected void OnCommandRequested(ObjectEventArgs<Tuple<NamedItemCollection, bool>> e)
    {
        CommandRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the change set and flag in one tuple so subscribers receive both through a single
    /// ObjectEventArgs.
    /// </summary>
    protected void OnCommandRequested(NamedItemCollection changes, bool value)
    {
        OnCommandRequested(new ObjectEventArgs<Tuple<NamedItemCollection, bool>>(new Tuple<NamedItemCollection, bool>(changes, value)));
    }

    protected void OnCommandRequested(PropertyBinding change, bool value)
    {
        OnCommandRequested(new NamedItemCollection(change), value);
    }

    /// <summary>
    /// The handlers below re-raise legend and grid events from this view, so callers subscribe only
    /// here and never to the inner controls.
    /// </summary>
    private void OnLegendLegendChanged(object sender, ObjectEventArgs<List<DataGridColumn>> e)
    {
        OnLegendChanged(e);
    }

    private void OnLegendSelectionChanged(object sender, ObjectEventArgs<ColumnBinding> e)
    {
        OnSelectionChanged(e);
    }

    private void OnGridMouseDown(object sender, MouseButtonEventArgs e)
    {
        OnCellMouseDown(e);
    }

    private void OnGridOpened(object sender, RoutedEventArgs e)
    {
        OnGridLoaded(e);
    }
}
