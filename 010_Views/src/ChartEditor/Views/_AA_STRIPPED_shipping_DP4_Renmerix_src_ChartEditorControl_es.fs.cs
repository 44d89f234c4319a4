/*
 * A WPF panel that hosts a chart legend, a legend expand/collapse toggle and a framed
 * ChartViewModel, and turns edits to series and category columns into change notifications. Each
 * editing method clones the chart before and after it mutates it, and raises ChartChanged,
 * SeriesInserted or CategoryAdded with a ChartChangeRecord that carries both snapshots and the
 * attached context. Attach must run before most other calls, because it supplies the chart, the
 * context and the ChartUpdater; ApplyRefresh and LoadDatasets return early until it has. A refresh
 * passes the datasets and errors to the updater, rebuilds or updates its items, refreshes the view
 * model, finishes the update and then refreshes the legend.
 */
namespace ChartEditor.Views {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph;
    using Morph.Charting;
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;

    internal sealed class ChartEditorPanel : UserControl {
        /// <summary>
        /// Set by Attach and UpdateChart; most methods dereference it with no null check, so they
        /// need Attach to have run first.
        /// </summary>
        private ChartCore Chart;
        /// <summary>
        /// Only SetInputDataset stores this; InsertSeries reads it to assign column mappings and
        /// formats, while LoadDatasets gives its input dataset to the updater without storing it
        /// here.
        /// </summary>
        private IDataset InputDataset;
        /// <summary>
        /// Set by LoadDatasets and AssignDataset, and read by HasFields and CopyDataToClipboard.
        /// </summary>
        private IDataset CurrentDataset;
        private readonly ChartLegendControl Legend;
        private readonly LegendToggleButton LegendToggle;
        private ChartViewModel ViewModel;
        /// <summary>
        /// Stays null until Attach; ApplyRefresh and LoadDatasets check for null, but UpdateChart
        /// does not.
        /// </summary>
        private ChartUpdater Updater;
        /// <summary>
        /// Opaque value stored by Attach and passed unchanged into every ChartChangeRecord this
        /// panel builds.
        /// </summary>
        private object Context;

        public event CancelObjectEventHandler SelectionChanging;
        public event EventHandler DataChanged;
        public event EventHandler LegendExpanded;
        public event EventHandler LegendCollapsed;
        public event EventHandler LegendChanged;
        /// <summary>
        /// The bool is the isAntialiased argument of RaiseChartChanged; every raise site in this
        /// class passes true.
        /// </summary>
        public event ObjectEventHandler<Tuple<ChartChangeRequest, bool>> ChartChanged;
        /// <summary>
        /// The Table comes from InsertSeries and is null when the insert started in AddSeries.
        /// </summary>
        public event ObjectEventHandler<Tuple<ChartChangeRequest, Table>> SeriesInserted;
        public event ObjectEventHandler<Tuple<ChartChangeRequest, Table>> CategoryAdded;

        public ChartEditorPanel() {
            base.Background = (Brush)base.FindResource(ResourceStrings.Get(-251426670));
            Grid grid1 = new Grid();
            // Three rows: the legend and the toggle size to their content, and the framed view
            // model takes the remaining height.
            WpfUtil.AddGridRows(grid1, new GridLength[] { GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star) });
            Legend = new ChartLegendControl();
            Legend.LegendChanged += Legend_LegendChanged;
            Legend.SelectionChanging += Legend_SelectionChanging;
            WpfUtil.AddToGrid(Legend, grid1, 0, 0, 1, 1);
            LegendToggle = new LegendToggleButton {
                Direction = ExpandDirection.Down,
                FocusVisualStyle = null,
                Height = 9.0,
                ExpandedToolTip = ResourceStrings.Get(-251426439),
                CollapsedToolTip = ResourceStrings.Get(-251426485)
            };
            WpfUtil.AddToGrid(LegendToggle, grid1, 0, 1, 1, 1);
            // The view model is created once, in the constructor, so its two handlers are
            // subscribed once for the panel's lifetime, and later Attach calls reuse it.
            this.SetViewModel(new ChartViewModel());
            this.GetViewModel().AddSelectionChangingHandler(ViewModel_SelectionChanging);
            this.GetViewModel().AddDataChangedHandler(ViewModel_DataChanged);
            // The view model is placed inside framed content in the third row; SetViewVisible and
            // IsViewVisible act on the view model itself, not on this frame.
            WpfUtil.AddToGrid(ControlFactory.CreateFramedContent(this.GetViewModel(), ResourceStrings.Get(-251435578), ResourceStrings.Get(-251426467), null, null, null, null), grid1, 0, 2, 1, 1);
            base.Content = grid1;
        }

        public ChartCore GetChart() {
            return this.Chart;
        }

        private void SetChart(ChartCore v) {
            this.Chart = v;
        }

        public IDataset GetInputDataset() {
            return this.InputDataset;
        }

        public void SetInputDataset(IDataset v) {
            this.InputDataset = v;
        }

        public IDataset GetCurrentDataset() {
            return this.CurrentDataset;
        }

        private void SetCurrentDataset(IDataset v) {
            this.CurrentDataset = v;
        }

        public ChartViewModel GetViewModel() {
            return this.ViewModel;
        }

        private void SetViewModel(ChartViewModel v) {
            this.ViewModel = v;
        }

        public object GetContext() {
            return this.Context;
        }

        private void SetContext(object v) {
            this.Context = v;
        }

        /// <summary>
        /// Stores the chart and context, replaces any earlier updater, binds the legend to this
        /// panel, syncs the toggle with the chart's legend flag and clears the selection.
        /// </summary>
        public void Attach(ChartCore chart, object context) {
            this.SetChart(chart);
            this.SetContext(context);
            this.Updater = new ChartUpdater(this.GetViewModel(), chart);
            this.Legend.Initialize(this);
            // InitializeLegendToggle removes its handlers before adding them, so calling Attach
            // more than once does not stack duplicate Expanded or Collapsed handlers.
            this.InitializeLegendToggle();
            this.GetViewModel().SetSelectedItem(null);
        }

        /// <summary>
        /// Points both the panel and the current updater at the new chart; this assumes Attach has
        /// already created the updater.
        /// </summary>
        public void UpdateChart(ChartCore chart) {
            this.SetChart(chart);
            this.Updater.SetChart(chart);
        }

        /// <summary>
        /// A full refresh calls ResetItems directly. A partial refresh first rebuilds the chart's
        /// column name mappings and then calls UpdateItems. Both paths then refresh the view model,
        /// finish the update and refresh the legend, in that order.
        /// </summary>
        public void ApplyRefresh(bool fullRefresh) {
            if (this.Updater == null) {
                return;
            }
            if (fullRefresh) {
                this.Updater.ResetItems();
            }
            else {
                this.GetChart().BuildColumnNameMappings();
                this.Updater.UpdateItems();
            }
            this.GetViewModel().RefreshItems();
            this.Updater.FinishUpdate();
            this.RefreshLegend();
        }

        /// <summary>
        /// Only the current dataset is kept on the panel; the input dataset and the errors go only
        /// to the updater. A null error sequence reaches the updater as null, while any other
        /// sequence is copied to an array. The rest of the sequence matches ApplyRefresh, except
        /// that a partial load does not rebuild column name mappings.
        /// </summary>
        public void LoadDatasets(IDataset inputDataset, IDataset currentDataset, IEnumerable<Error> errors, bool fullRefresh) {
            if (this.Updater == null) {
                return;
            }
            this.SetCurrentDataset(currentDataset);
            this.Updater.SetInputDataset(inputDataset);
            this.Updater.SetCurrentDataset(currentDataset);
            this.Updater.SetErrors(errors != null ? errors.ToArray() : null);
            if (fullRefresh) {
                this.Updater.ResetItems();
            }
            else {
                this.Updater.UpdateItems();
            }
            this.GetViewModel().RefreshItems();
            this.Updater.FinishUpdate();
            this.RefreshLegend();
        }

        public void RefreshLegend() {
            this.Legend.Refresh();
        }

        public void AssignDataset(IDataset dataset) {
            this.SetCurrentDataset(dataset);
        }

        public int GetRequiredHeight() {
            // Each part is cast to int separately before it is added. For example, a toggle height
            // of 9 and panel margins of 2 and 2 give 13; a visible legend with a desired height of
            // 40.5 and margins of 3 and 3 adds (int)46.5 = 46, for 59.
            int height = (int)WpfUtil.GetElementHeight(this.LegendToggle) + (int)base.Margin.Top + (int)base.Margin.Bottom;
            if (this.IsLegendVisible()) {
                height += (int)(this.GetLegendDesiredHeight() + this.Legend.Margin.Top + this.Legend.Margin.Bottom);
            }
            return height;
        }

        public bool IsViewVisible() {
            return this.GetViewModel().Visibility == Visibility.Visible;
        }

        public void SetViewVisible(bool visible) {
            // Only the view model's visibility changes; the legend and the toggle are not
            // affected.
            WpfUtil.SetVisibility(visible, new UIElement[] { this.GetViewModel() });
        }

        private void ViewModel_SelectionChanging(object sender, CancelObjectEventArgs arg) {
            this.RaiseSelectionChanging(arg);
        }

        private void ViewModel_DataChanged(object sender, EventArgs arg) {
            this.RaiseDataChanged();
        }

        public void RunViewModelTask() {
            // Runs the view model's refresh task with no error callback.
            TaskRunner.Run(this.GetViewModel().GetRefreshTask(), (Action<Exception>)null);
        }

        public object GetSelectedItem() {
            return this.GetViewModel().GetSelectedItem();
        }

        public void SetSelectedItem(object item) {
            this.GetViewModel().SetSelectedItem(item);
        }

        public DataSourceModel GetDataSourceModel() {
            return this.GetViewModel().GetDataSourceModel();
        }

        /// <summary>
        /// Wraps the single series in a list and inserts it with no Table, so the SeriesInserted
        /// event carries null for the table.
        /// </summary>
        public void AddSeries(Series series, int index) {
            this.InsertSeries(new List<Series> { series }, index, null);
        }

        /// <summary>
        /// Each series is bound to the chart and the input dataset before the whole list is
        /// inserted at index, and the first series then becomes the selection. An empty list fails
        /// at seriesList[0], and that exception, like any other here, goes to
        /// Global.HandleException, so nothing is raised.
        /// </summary>
        public void InsertSeries(List<Series> seriesList, int index, Table table) {
            try {
                // The snapshot is taken before binding or insertion, so the record's before state
                // has none of the new series.
                ChartCore before = this.GetChart().Clone();
                foreach (Series series in seriesList) {
                    SeriesBinder.AssignColumnMappings(series, this.GetChart(), this.GetInputDataset());
                    SeriesBinder.AssignFormat(series, this.GetChart(), this.GetInputDataset());
                    SeriesBinder.AssignDataSource(series, this.GetViewModel().GetDataSourceModel());
                }
                this.GetChart().Series.InsertMultiple(seriesList, index);
                this.GetViewModel().SetSelectedItem(seriesList[0]);
                this.RaiseSeriesInserted(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), table);
            }
            catch (Exception ex) {
                Global.HandleException(ex, ResourceStrings.Get(-251426497));
            }
        }

        /// <summary>
        /// Does nothing if the series is not in the chart. Otherwise it removes the series from
        /// both the series list and the categories, and clears the selection if that series was
        /// selected. There is no try/catch here, so exceptions reach the caller.
        /// </summary>
        public void RemoveSeries(Series series) {
            if (this.GetChart().Series.IndexOf(series) == -1) {
                return;
            }
            ChartCore before = this.GetChart().Clone();
            this.GetChart().Series.Remove(series);
            this.GetChart().Categories.RemoveSeries(series);
            if (ReferenceEquals(this.GetSelectedItem(), series)) {
                this.SetSelectedItem(null);
            }
            this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
        }

        public void MoveSeries(Series series, int index) {
            try {
                ChartCore before = this.GetChart().Clone();
                // ChangeIndex does the move; any exception it throws is passed to
                // Global.HandleException and no ChartChanged is raised.
                this.GetChart().Series.ChangeIndex(series, index);
                this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
            }
            catch (Exception ex) {
                Global.HandleException(ex, ResourceStrings.Get(-251426535));
            }
        }

        /// <summary>
        /// Moves a series' column into the category column list. For example, with category columns
        /// ["Region"] and a series on "Year", "Year" is appended and SelectedColumnIndex becomes 1;
        /// if "Year" were already listed, its existing index would be selected instead.
        /// </summary>
        public void ConvertSeriesToCategory(Series series) {
            try {
                if (this.GetChart().Series.IndexOf(series) == -1) {
                    return;
                }
                ChartCore before = this.GetChart().Clone();
                this.GetChart().Series.Remove(series);
                int index = this.GetChart().Category.ColumnNames.IndexOf(series.ColumnName);
                if (index == -1) {
                    this.GetChart().Category.ColumnNames.Add(series.ColumnName);
                    this.GetChart().Category.SelectedColumnIndex = this.GetChart().Category.ColumnNames.Count - 1;
                }
                else {
                    this.GetChart().Category.SelectedColumnIndex = index;
                }
                // Sorting goes back to by-category with no sort column or sort series, because the
                // sort settings could point at the removed series; SortOrder is left as it was.
                this.GetChart().Category.SortType = CategorySortType.ByCategory;
                this.GetChart().Category.SortColumnName = string.Empty;
                this.GetChart().Category.SortSeries = null;
                this.GetViewModel().SetSelectedItem(this.GetChart().Category);
                this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
            }
            catch (Exception ex) {
                Global.HandleException(ex, ResourceStrings.Get(-251426318));
            }
        }

        /// <summary>
        /// Turns the currently selected category column into a new series. It returns without
        /// changes if there is no selected name or if that name is not in ColumnNames. An index of
        /// -1 appends the series; any other index inserts it at that position.
        /// </summary>
        public void ConvertCategoryToSeries(int index) {
            try {
                string columnName = this.GetChart().Category.ColumnName;
                if (string.IsNullOrEmpty(columnName)) {
                    return;
                }
                if (this.GetChart().Category.ColumnNames.IndexOf(columnName) == -1) {
                    return;
                }
                ChartCore before = this.GetChart().Clone();
                this.GetChart().Category.ColumnNames.Remove(columnName);
                // After the removal the old index may be out of range, so the selection is reset
                // to the first remaining column.
                this.GetChart().Category.SelectedColumnIndex = 0;
                Series series = new Series(columnName);
                if (index == -1) {
                    this.GetChart().Series.Add(series);
                }
                else {
                    this.GetChart().Series.Insert(index, series);
                }
                this.GetViewModel().SetSelectedItem(series);
                this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
            }
            catch (Exception ex) {
                Global.HandleException(ex, ResourceStrings.Get(-251426352));
            }
        }

        /// <summary>
        /// The snapshot is taken before the duplicate check, so adding a column name that already
        /// exists still raises CategoryAdded, with only the selected index changed.
        /// </summary>
        public void AddCategoryColumn(string columnName, Table table) {
            try {
                ChartCore before = this.GetChart().Clone();
                if (!this.GetChart().Category.ColumnNames.Contains(columnName)) {
                    this.GetChart().Category.ColumnNames.Add(columnName);
                    this.GetChart().Category.SelectedColumnIndex = this.GetChart().Category.ColumnNames.Count - 1;
                }
                else {
                    int index = this.GetChart().Category.ColumnNames.IndexOf(columnName);
                    this.GetChart().Category.SelectedColumnIndex = index;
                }
                this.GetViewModel().SetSelectedItem(this.GetChart().Category);
                this.RaiseCategoryAdded(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), table);
            }
            catch (Exception ex) {
                Global.HandleException(ex, ResourceStrings.Get(-251426386));
            }
        }

        public bool HasMultipleCategoryColumns() {
            return this.GetChart().Category.ColumnNames.Count > 1;
        }

        /// <summary>
        /// With two or more category columns, only the selected column is removed; with zero or
        /// one, the whole category is reset.
        /// </summary>
        public void RemoveCategory() {
            if (this.HasMultipleCategoryColumns()) {
                this.RemoveCategoryColumn();
                return;
            }
            this.ResetCategory();
        }

        public void RemoveCategoryColumn() {
            // For example, ["A","B","C"] with "C" selected becomes ["A","B"] with index 0
            // selected. With one column or none, nothing happens and no event is raised.
            if (this.HasMultipleCategoryColumns()) {
                ChartCore before = this.GetChart().Clone();
                this.GetChart().Category.ColumnNames.Remove(this.GetChart().Category.ColumnName);
                this.GetChart().Category.SelectedColumnIndex = 0;
                this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
            }
        }

        /// <summary>
        /// Replaces the column list with a new empty collection and puts every sort setting back to
        /// its default: by category, no order, no series, empty column name and Sum aggregation.
        /// The selection is cleared only if the category object was selected.
        /// </summary>
        public void ResetCategory() {
            ChartCore before = this.GetChart().Clone();
            this.GetChart().Category.ColumnNames = new StringCollection();
            this.GetChart().Category.SelectedColumnIndex = 0;
            this.GetChart().Category.SortType = CategorySortType.ByCategory;
            this.GetChart().Category.SortOrder = SortOrder.None;
            this.GetChart().Category.SortSeries = null;
            this.GetChart().Category.SortColumnName = string.Empty;
            this.GetChart().Category.SortColumnAggregation = Aggregation.Sum;
            if (ReferenceEquals(this.GetSelectedItem(), this.GetChart().Category)) {
                this.SetSelectedItem(null);
            }
            this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
        }

        /// <summary>
        /// Changes only the sort type and order; SortSeries and SortColumnName keep their current
        /// values.
        /// </summary>
        public void SortCategoryByOrder(SortOrder order) {
            ChartCore before = this.GetChart().Clone();
            this.GetChart().Category.SortType = CategorySortType.ByCategory;
            this.GetChart().Category.SortOrder = order;
            this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
        }

        /// <summary>
        /// The index is stored without a range check; any validation is left to the Category
        /// setter.
        /// </summary>
        public void SelectCategoryColumn(int index) {
            ChartCore before = this.GetChart().Clone();
            this.GetChart().Category.SelectedColumnIndex = index;
            this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
        }

        /// <summary>
        /// Switches to series-based sorting; the series is stored as given, without checking that
        /// it belongs to the chart.
        /// </summary>
        public void SortBySeries(Series series, SortOrder order) {
            ChartCore before = this.GetChart().Clone();
            this.GetChart().Category.SortType = CategorySortType.BySeries;
            this.GetChart().Category.SortSeries = series;
            this.GetChart().Category.SortOrder = order;
            this.RaiseChartChanged(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()), true);
        }

        /// <summary>
        /// Changes the style on the series object directly. It is the only raiser here that marks
        /// its request with SetIsStyleChange(true); every other method raises a plain request.
        /// </summary>
        public void ChangeSeriesStyle(Series series, SeriesStyle style) {
            ChartCore before = this.GetChart().Clone();
            series.Style = style;
            ChartChangeRequest request = new ChartChangeRequest(new ChartChangeRecord(this.GetContext(), ResourceStrings.Get(-251426510), before, this.GetChart().Clone()));
            request.SetIsStyleChange(true);
            this.RaiseChartChanged(request, true);
        }

        private void InitializeLegendToggle() {
            // Legend visibility and the toggle state both come from the chart's stored flag, so a
            // newly attached chart shows the legend the way it was saved.
            WpfUtil.SetVisibility(this.GetChart().IsLegendExpanded, new UIElement[] { this.Legend });
            this.LegendToggle.SetExpanded(this.GetChart().IsLegendExpanded);
            this.LegendToggle.Expanded -= LegendToggle_Expanded;
            this.LegendToggle.Collapsed -= LegendToggle_Collapsed;
            this.LegendToggle.Expanded += LegendToggle_Expanded;
            this.LegendToggle.Collapsed += LegendToggle_Collapsed;
        }

        private void LegendToggle_Expanded(object sender, EventArgs arg) {
            this.SetLegendExpanded(true);
        }

        private void LegendToggle_Collapsed(object sender, EventArgs arg) {
            this.SetLegendExpanded(false);
        }

        /// <summary>
        /// Updates three things in order: the legend's visibility, the chart's persisted
        /// IsLegendExpanded flag, and then exactly one of LegendExpanded or LegendCollapsed.
        /// </summary>
        private void SetLegendExpanded(bool expanded) {
            WpfUtil.SetVisibility(expanded, new UIElement[] { this.Legend });
            this.GetChart().IsLegendExpanded = expanded;
            if (expanded) {
                this.RaiseLegendExpanded();
                return;
            }
            this.RaiseLegendCollapsed();
        }

        public bool IsLegendVisible() {
            return this.Legend.Visibility == Visibility.Visible;
        }

        public double GetLegendDesiredHeight() {
            // The legend is measured at the panel's actual width minus 20.
            return WpfUtil.GetElementDesiredHeight(this.Legend, base.ActualWidth - 20.0);
        }

        public double GetLegendTopMargin() {
            return this.Legend.Margin.Top;
        }

        public bool HasFields() {
            // False when there is no current dataset or when it has no field names.
            return this.GetCurrentDataset() != null && this.GetCurrentDataset().FieldNames.Any();
        }

        /// <summary>
        /// Copies the category column and the series columns of the current dataset as
        /// tab-separated text, with one header line followed by one line per dataset row.
        /// </summary>
        public void CopyDataToClipboard() {
            if (!this.HasFields()) {
                return;
            }
            try {
                IDataset dataset = this.GetCurrentDataset();
                if (dataset == null || !dataset.FieldNames.Any()) {
                    return;
                }
                // Large exports ask for confirmation first; for example, 5000 rows × 20 fields =
                // 100000 reaches the threshold and prompts the user, while 4999 rows do not.
                if (dataset.Length * dataset.FieldNames.Length >= 100000 && !UiHelper.Confirm(ResourceStrings.Get(-251426415), this)) {
                    return;
                }
                // The wait cursor is cleared in the finally block, so it is restored on every
                // path, including the early return inside the try and any exception.
                Mouse.OverrideCursor = Cursors.Wait;
                ChartCore chart = this.GetChart();
                // Keyed by the chart column name; each value holds the dataset field index and its
                // format. Keys and Values enumerate in matching order, so the header and the cells
                // stay aligned.
                Dictionary<string, Tuple<int, ColumnFormat>> columns = new Dictionary<string, Tuple<int, ColumnFormat>>();
                List<string> fieldNames = dataset.FieldNames.ToList();
                if (!chart.Category.IsMissing) {
                    // The chart column name is turned into the dataset's field name through
                    // ColumnNameMappings, keyed by the owning object and a resource key, and that
                    // field name is then looked up among the dataset's field names.
                    string mappedName = chart.ColumnNameMappings[new Tuple<object, string>(chart.Category, ResourceStrings.Get(-251440330))];
                    int fieldIndex = fieldNames.IndexOf(mappedName);
                    columns.Add(chart.Category.ColumnName, new Tuple<int, ColumnFormat>(fieldIndex, dataset.Fields[fieldIndex].MetaColumn.Format));
                }
                foreach (Series series in chart.Series) {
                    // Missing series are skipped, and so is any series whose column is already
                    // present, including the category's column, so each column appears only once.
                    if (series.IsMissing || columns.ContainsKey(series.ColumnName)) {
                        continue;
                    }
                    string mappedName = chart.ColumnNameMappings[new Tuple<object, string>(series, ResourceStrings.Get(-251440330))];
                    int fieldIndex = fieldNames.IndexOf(mappedName);
                    columns.Add(series.ColumnName, new Tuple<int, ColumnFormat>(fieldIndex, dataset.Fields[fieldIndex].MetaColumn.Format));
                }
                StringBuilder text = new StringBuilder();
                text.Append(string.Join("\t", columns.Keys));
                for (int row = 0; row < dataset.Length; row++) {
                    // The header is empty only when there are no columns; in that case no
                    // separator is written before the first data row.
                    if (text.Length > 0) {
                        text.Append(ResourceStrings.Get(-251435745));
                    }
                    List<string> cells = new List<string>();
                    foreach (Tuple<int, ColumnFormat> column in columns.Values) {
                        string cellText = ContractsUtil.GetCellText(dataset.RefCell(column.Item1, row), column.Item2, (CultureInfo)null);
                        // Each cell is formatted with its column's format and a null culture, and
                        // one resource-defined substring in it is replaced by another before the
                        // cells are joined with tabs.
                        cells.Add(cellText.Replace(ResourceStrings.Get(-251426220), ResourceStrings.Get(-251426212)));
                    }
                    text.Append(string.Join("\t", cells));
                }
                string result = text.ToString();
                // The clipboard is written only when the text is non-empty.
                if (!string.IsNullOrEmpty(result)) {
                    ClipboardExportHelper.CopyToClipboard(result);
                }
            }
            catch (Exception ex) {
                // Any failure is logged, and the exception message is shown to the user after a
                // resource-defined prefix.
                ErrorLogger.Log(ex, null);
                UiHelper.ShowError(ResourceStrings.Get(-251426263) + ex.Message, this);
            }
            finally {
                Mouse.OverrideCursor = null;
            }
        }

        protected void RaiseSelectionChanging(CancelObjectEventArgs arg) {
            // Used both for view model selection changes and for legend selection changes, so
            // subscribers see a single stream of cancellable selection changes.
            this.SelectionChanging?.Invoke(this, arg);
        }

        protected void RaiseDataChanged() {
            this.DataChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseLegendExpanded(EventArgs arg) {
            this.LegendExpanded?.Invoke(this, arg);
        }

        protected void RaiseLegendExpanded() {
            this.RaiseLegendExpanded(EventArgs.Empty);
        }

        protected void RaiseLegendCollapsed(EventArgs arg) {
            this.LegendCollapsed?.Invoke(this, arg);
        }

        protected void RaiseLegendCollapsed() {
            this.RaiseLegendCollapsed(EventArgs.Empty);
        }

        protected void RaiseLegendChanged(EventArgs arg) {
            this.LegendChanged?.Invoke(this, arg);
        }

        /// <summary>
        /// Public, unlike the other raise helpers, so code outside this class can raise
        /// SeriesInserted too.
        /// </summary>
        public void RaiseSeriesInserted(ObjectEventArgs<Tuple<ChartChangeRequest, Table>> arg) {
            this.SeriesInserted?.Invoke(this, arg);
        }

        /// <summary>
        /// Wraps the record in a new ChartChangeRequest and pairs it with the table, which may be
        /// null.
        /// </summary>
        public void RaiseSeriesInserted(ChartChangeRecord record, Table table) {
            this.RaiseSeriesInserted(new ObjectEventArgs<Tuple<ChartChangeRequest, Table>>(new Tuple<ChartChangeRequest, Table>(new ChartChangeRequest(record), table)));
        }

        protected void RaiseCategoryAdded(ObjectEventArgs<Tuple<ChartChangeRequest, Table>> arg) {
            this.CategoryAdded?.Invoke(this, arg);
        }

        protected void RaiseCategoryAdded(ChartChangeRecord record, Table table) {
            this.RaiseCategoryAdded(new ObjectEventArgs<Tuple<ChartChangeRequest, Table>>(new Tuple<ChartChangeRequest, Table>(new ChartChangeRequest(record), table)));
        }

        protected void RaiseChartChanged(ObjectEventArgs<Tuple<ChartChangeRequest, bool>> arg) {
            this.ChartChanged?.Invoke(this, arg);
        }

        /// <summary>
        /// Pairs the request with the flag, so callers that need to set flags on the request first,
        /// as ChangeSeriesStyle does, can build the request themselves.
        /// </summary>
        protected void RaiseChartChanged(ChartChangeRequest request, bool isAntialiased) {
            this.RaiseChartChanged(new ObjectEventArgs<Tuple<ChartChangeRequest, bool>>(new Tuple<ChartChangeRequest, bool>(request, isAntialiased)));
        }

        /// <summary>
        /// Convenience overload that wraps the record in a plain ChartChangeRequest with no flags
        /// set.
        /// </summary>
        protected void RaiseChartChanged(ChartChangeRecord record, bool isAntialiased) {
            this.RaiseChartChanged(new ChartChangeRequest(record), isAntialiased);
        }

        private void Legend_LegendChanged(object sender, EventArgs arg) {
            // Forwards the legend's change notification and passes the original event arguments
            // through unchanged.
            this.RaiseLegendChanged(arg);
        }

        private void Legend_SelectionChanging(object sender, CancelObjectEventArgs arg) {
            this.RaiseSelectionChanging(arg);
        }
    }
}
