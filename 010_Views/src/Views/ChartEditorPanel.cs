/*
 * A WPF panel that shows a chart legend, a toggle that collapses or expands it, and a scrolling
 * chart host, and that edits the series and category of a ChartCore model. Initialize stores the
 * chart and an owner object and builds the ChartSeriesBuilder over the scroll host; both refresh
 * methods do nothing until that has happened. Each edit clones the chart before and after changing
 * it, wraps both clones in a PropertyBinding with the owner object, and raises SelectionChanged,
 * SeriesDropped or CategoryDropped. Edits do not redraw anything; the chart is redrawn only
 * through RefreshLegendLayout or RefreshWithDatasets. Exceptions caught by edits and clipboard
 * exports go to one static error reporter shared by every panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Charting;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
    /// <summary>
    /// The legend and expander are created once in the constructor. The chart, datasets, builder
    /// and owner tag stay null until Initialize and the refresh or dataset setters fill them.
    /// </summary>
    internal sealed class ChartEditorPanel : UserControl
    {
        // The model objects that define the configurations of the chart.
        private ChartCore chartCore = null;
        /// <summary>
        /// Set only through SetDataset. AddSeriesRange uses it for column style and aggregation,
        /// and RefreshWithDatasets does not update it.
        /// </summary>
        private IDataset dataset = null;
        /// <summary>
        /// Holds the originalDataset given to RefreshWithDatasets or UpdateCurrentDataset.
        /// GetCurrentDataset returns it, and HasFieldNames and the data copy read from it.
        /// </summary>
        private IDataset orgDataset = null;

        // Some controls that are used to show the chart:
        private readonly ChartLegendControl legendControl;
        /// <summary>
        /// The Expanded and Collapsed handlers are attached in InitializeLegendControl, not in the
        /// constructor, because they write into the chart model.
        /// </summary>
        private readonly SortArrowControl legendExpander;

        private ScrollHostControl scrollHost = null;
        /// <summary>
        /// Stays null until Initialize runs. Both refresh methods check it and return without doing
        /// anything while it is null.
        /// </summary>
        private ChartSeriesBuilder chartSeriesBuilder = null;
        /// <summary>
        /// The owner object passed to Initialize. It is the first argument of every PropertyBinding
        /// that an edit raises.
        /// </summary>
        private object tag = null;

        /// <summary>
        /// Static, so every panel shares it. When it is null, exceptions caught by edits and copies
        /// are dropped and nothing is reported.
        /// </summary>
        private static Action<Exception, string, string> errorReporter;

        public event CancelObjectEventHandler SelectionChanging;
        public event EventHandler Refreshed;
        public event ObjectEventHandler<int> SeriesDoubleClick;
        public event EventHandler LegendExpanded;
        public event EventHandler LegendCollapsed;
        public event ObjectEventHandler<Tuple<NamedItemCollection, bool>> SelectionChanged;
        public event ObjectEventHandler<Tuple<NamedItemCollection, List<DataGridColumn>>> SeriesDropped;
        public event ObjectEventHandler<Tuple<NamedItemCollection, List<DataGridColumn>>> CategoryDropped;

        public ChartEditorPanel()
        {
            // FindResource throws when the resolved key cannot be found, so the constructor fails
            // if the resource is not available.
            Background = (Brush)FindResource(ResourceStrings.ResolveString(548538847));

            Grid grid = new Grid();
            // Two auto-sized rows followed by one star row, which takes the height left over.
            WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

            // ChartLegendControl
            legendControl = new ChartLegendControl();
            // Selection attempts in the legend and in the scroll host both end up in the single
            // SelectionChanging event.
            legendControl.SelectionChanging += legendControl_SelectionChanging;
            legendControl.SeriesDoubleClick += legendControl_SeriesDoubleClick;

            WpfUtil.AddToGrid(legendControl, grid, 0, 0);

            // THE EXPANDER

            legendExpander = new SortArrowControl()
            {
                Direction = SortDirection.Down,
                FocusVisualStyle = null,
                Height = 9,
                CollapsedToolTip = ResourceStrings.ResolveString(548538874),
                ExpandedToolTip = ResourceStrings.ResolveString(548538856)
            };

            WpfUtil.AddToGrid(legendExpander, grid, 0, 1);

            // The scroll host must exist before the handlers below are attached, and before
            // Initialize passes it to ChartSeriesBuilder.
            SetScrollHost(new ScrollHostControl());
            GetScrollHost().AddObjectSelecting(scrollHost_ObjectSelecting);
            // Every content change in the scroll host is raised again as Refreshed with empty
            // arguments.
            GetScrollHost().AddContentChanged((s, e) => RaiseRefreshed());

            // CHART HOST
            WpfUtil.AddToGrid(ControlFactory.CreateBorder(
                GetScrollHost(),
                ResourceStrings.ResolveString(548603395),
                ResourceStrings.ResolveString(548538774),
                null, null, null, null
            ), grid, 0, 2);
            
            this.Content = grid;
        }

        public ChartCore GetChart()
        {
            return chartCore;
        }

        private void SetChart(ChartCore value)
        {
            chartCore = value;
        }

        public IDataset GetDataset()
        {
            return dataset;
        }

        public void SetDataset(IDataset value)
        {
            dataset = value;
        }

        public IDataset GetCurrentDataset()
        {
            return orgDataset;
        }

        private void SetCurrentDataset(IDataset value)
        {
            orgDataset = value;
        }

        public ScrollHostControl GetScrollHost()
        {
            return scrollHost;
        }

        private void SetScrollHost(ScrollHostControl value)
        {
            scrollHost = value;
        }

        public object GetTag()
        {
            return tag;
        }

        private void SetTag(object value)
        {
            tag = value;
        }

        public void Initialize(ChartCore chartCore, object ownerOfChart)
        {
            // The chart must be stored first: the builder below takes it, and
            // InitializeLegendControl reads IsLegendExpanded from it.
            SetChart(chartCore);
            SetTag(ownerOfChart);

            // From here on, the refresh methods stop returning early.
            chartSeriesBuilder = new ChartSeriesBuilder(GetScrollHost(), chartCore);

            // initialize the chart legend control so that it will show the chart legends
            legendControl.Initialize(this);

            // Applies the model's expanded state and subscribes to the expander's events. A second
            // call to Initialize adds another pair of handlers.
            InitializeLegendControl();

            // Clears the selection, so a newly initialized chart starts with nothing selected.
            GetScrollHost().SetSelectedItem(null);
        }

        /// <summary>
        /// Swaps the model in both the panel and the builder without redrawing; the new model
        /// appears after the next refresh. The builder must exist, so Initialize has to be called
        /// first.
        /// </summary>
        public void ReplaceChart(ChartCore chartCore)
        {
            SetChart(chartCore);
            chartSeriesBuilder.SetChartModel(chartCore);
        }

        /// <summary>
        /// With rebuildChart true, the builder rebuilds the whole chart. Otherwise only the
        /// column-name mappings are recomputed and the series styles are reapplied.
        /// </summary>
        public void RefreshLegendLayout(bool rebuildChart)
        {
            if (chartSeriesBuilder == null)
                return;

            if (rebuildChart)
            {
                chartSeriesBuilder.BuildChart();
            }
            else
            {
                // The mappings are rebuilt before styles are updated. CopyChartDataToClipboard
                // also reads ColumnNameMappings to find dataset fields.
                GetChart().BuildColumnNameMappings();
                chartSeriesBuilder.UpdateSeriesStyles();
            }

            // The same tail as RefreshWithDatasets: refresh the scroll, then apply the sort order,
            // then refresh the legend.
            GetScrollHost().RefreshScroll();
            chartSeriesBuilder.ApplySortOrder();
            legendControl.Refresh();
        }

        public void RefreshWithDatasets(IDataset dataset, IDataset originalDataset, IEnumerable<Error> errors, bool rebuildChart)
        {
            if (chartSeriesBuilder == null)
                return;

            // The original dataset becomes both the panel's current dataset and the builder's
            // category dataset. The other dataset goes only to the builder, not to the dataset
            // field.
            SetCurrentDataset(originalDataset);
            chartSeriesBuilder.SetDataset(dataset);
            chartSeriesBuilder.SetCategoryDataset(originalDataset);
            // ToArray evaluates the error sequence once, here. A null sequence stays null.
            chartSeriesBuilder.SetErrors(errors != null ? errors.ToArray() : null);

            // Unlike RefreshLegendLayout, the path without a rebuild does not recompute
            // column-name mappings.
            if (rebuildChart)
                chartSeriesBuilder.BuildChart();
            else
                chartSeriesBuilder.UpdateSeriesStyles();

            GetScrollHost().RefreshScroll();
            chartSeriesBuilder.ApplySortOrder();
            legendControl.Refresh();
        }

        public void UpdateCurrentDataset(IDataset dataset)
        {
            SetCurrentDataset(dataset);
        }

        /// <summary>
        /// The same argument instance is forwarded, so whatever a subscriber sets on it is seen by
        /// the scroll host that raised it.
        /// </summary>
        private void scrollHost_ObjectSelecting(object sender, CancelObjectEventArgs e)
        {
            RaiseSelectionChanging(e);
        }

        /// <summary>
        /// Forwards the legend's argument instance unchanged, just as the scroll-host handler does.
        /// </summary>
        private void legendControl_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            RaiseSelectionChanging(e); 
        }

        private void legendControl_SeriesDoubleClick(object sender, ObjectEventArgs<int> e)
        {
            RaiseSeriesDoubleClick(e);
        }

        public object GetSelectedItem()
        {
            return GetScrollHost().GetSelectedItem();
        }
        public void SetSelectedItem(object item)
        {
            GetScrollHost().SetSelectedItem(item);
        }
        /// <summary>
        /// Category and series names come from the legend's own selection, not from the scroll
        /// host's selected item.
        /// </summary>
        public string GetSelectedCategoryName()
        {
            return legendControl.SelectedCategoryColumnName;
        }
        public string GetSelectedSeriesName()
        {
            return legendControl.SelectedSeriesColumnName;
        }

        /// <summary>
        /// Passes the group index and raiseCommandOnly flag to the legend unchanged.
        /// </summary>
        public void InsertCategoriesMenu(MenuItem menuItem, int groupIndex, bool raiseCommandOnly)
        {
            legendControl.InsertCategoriesMenuItem(menuItem, groupIndex, raiseCommandOnly);
        }

        public void InsertSeriesMenu(MenuItem menuItem, int groupIndex, bool raiseCommandOnly)
        {
            legendControl.InsertSeriesMenuItem(menuItem, groupIndex, raiseCommandOnly);
        }

        // The drop filters under the names the analysis tab control sets them.
        public void SetCanDropDataGridColumnsToSeriesPanelCallback(Func<List<DataGridColumn>, bool> value) => SetCanDropToSeries(value);

        public void SetCanDropDataGridColumnsToCategoriesPanelCallback(Func<List<DataGridColumn>, bool> value) => SetCanDropToCategories(value);

        public Func<List<DataGridColumn>, bool> GetCanDropToSeries()
        {
            return legendControl.CanDropDataGridColumnsToSeriesPanelCallback;
        }

        public void SetCanDropToSeries(Func<List<DataGridColumn>, bool> value)
        {
            legendControl.CanDropDataGridColumnsToSeriesPanelCallback = value;
        }

        public Func<List<DataGridColumn>, bool> GetCanDropToCategories()
        {
            return legendControl.CanDropDataGridColumnsToCategoriesPanelCallback;
        }

        public void SetCanDropToCategories(Func<List<DataGridColumn>, bool> value)
        {
            legendControl.CanDropDataGridColumnsToCategoriesPanelCallback = value;
        }

        public Action<List<DataGridColumn>> GetDropColumnsCallback()
        {
            return legendControl.DropDataGridColumnsCallback;
        }

        public void SetDropColumnsCallback(Action<List<DataGridColumn>> value)
        {
            legendControl.DropDataGridColumnsCallback = value;
        }

        public GraphCanvasRenderer GetChartHistory()
        {
           return GetScrollHost().GetViewport();
        }

        /// <summary>
        /// Wraps the single series in a list and passes null source columns, so SeriesDropped
        /// carries a null column list.
        /// </summary>
        public void AddSeries(Series newSeries, int index)
        {
            var series = new List<Series> { newSeries };

            AddSeriesRange(series, index, null);
        }

        public void AddSeriesRange(List<Series> newSeries, int index, List<DataGridColumn> sourceDataGridColumns)
        {
            try
            {
                // save the prev config for the undo:
                var prevConfig = GetChart().Clone();
                // Seeded with the chart's series as they are before the insert.
                var colorAssigner = new SeriesColorAssigner(GetChart().Series);

                foreach (var series in newSeries)
                {
                    // Style and aggregation are taken from GetDataset(), the dataset field, not
                    // from the current dataset.
                    ChartHelpers.ApplyColumnStyle(series, GetChart(), GetDataset());
                    ChartHelpers.ApplyAggregation(series, GetChart(), GetDataset());

                    colorAssigner.AssignSeriesColor(series);
                }

                // All new series are inserted at one index, in list order.
                GetChart().Series.InsertMultiple(newSeries, index);
                
                // With an empty list, newSeries[0] throws after the insert, the catch reports it,
                // and no SeriesDropped is raised.
                GetScrollHost().SetSelectedItem(newSeries[0]);

                // The after-clone is taken once insertion and selection are done, so it holds the
                // new series.
                RaiseSeriesDroppedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), sourceDataGridColumns);
            }
            catch (Exception ex)
            {
                // Reports a resolved title with empty detail text. If no reporter is set, the
                // exception is dropped.
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538815), string.Empty);
            }
        }

        public void RemoveSeries(Series series)
        {
            // A series not in the chart ends the call: no clone is taken and no event is raised.
            if (GetChart().Series.IndexOf(series) == -1)
                return;

            var prevConfig = GetChart().Clone();

            GetChart().Series.Remove(series);
            // Also removes the series from the categories, not only from the series list.
            GetChart().Categories.RemoveSeries(series);
            
            // The selection is cleared only when the removed series was the one selected.
            if (GetSelectedItem() == series)
                SetSelectedItem(null);

            RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
        }

        public void MoveSeries(Series series, int index)
        {
            try
            {   
                var prevConfig = GetChart().Clone();

                // Any exception from ChangeIndex is reported and no event is raised, so the
                // listener sees no change.
                GetChart().Series.ChangeIndex(series, index);

                RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538789), string.Empty);
            }
        }

        public void ConvertSeriesToCategory(Series series)
        {
            try
            {
                if (GetChart().Series.IndexOf(series) == -1)
                    return;

                // save the prev config for the undo:
                var prevConfig = GetChart().Clone();

                GetChart().Series.Remove(series);

                // Example: with names ["Region","Year"], moving series "Month" appends it and
                // selects index 2, while moving "Year" selects index 1 and adds nothing.
                int index = GetChart().Category.ColumnNames.IndexOf(series.ColumnName);
                
                if (index == -1)
                {
                    GetChart().Category.ColumnNames.Add(series.ColumnName);
                    GetChart().Category.SelectedColumnIndex = GetChart().Category.ColumnNames.Count - 1;
                }
                else
                {
                    GetChart().Category.SelectedColumnIndex = index;
                }

                // Resets the sort to value order with no sort column or sort series, the same
                // values ResetCategory sets.
                GetChart().Category.SortType = CategorySortType.Values;
                GetChart().Category.SortColumnName = string.Empty;
                GetChart().Category.SortSeries = null;

                GetScrollHost().SetSelectedItem(GetChart().Category);

                RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538698), string.Empty);
            }
        }

        public void ConvertCategoryToSeries(int index)
        {
            try
            {
                // The category's ColumnName is the name that moves. If it is empty or missing from
                // ColumnNames, nothing changes and no event is raised.
                var columnName = GetChart().Category.ColumnName;

                if (string.IsNullOrEmpty(columnName))
                    return;

                if (GetChart().Category.ColumnNames.IndexOf(columnName) == -1)
                    return;

                // save the prev config for the undo:
                var prevConfig = GetChart().Clone();

                GetChart().Category.ColumnNames.Remove(columnName);
                // Example: removing "Year" from ["Region","Year"] leaves ["Region"] with index 0
                // selected. Index 0 is also set when the list becomes empty.
                GetChart().Category.SelectedColumnIndex = 0;

                var series = new Series(columnName);

                // An index of -1 appends the new series; any other value inserts it at that
                // position.
                if (index == -1)
                    GetChart().Series.Add(series);
                else
                    GetChart().Series.Insert(index, series);

                GetScrollHost().SetSelectedItem(series);

                RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538732), string.Empty);
            }
        }
        
        // THE CATEGORY
        public void AddCategory(string columnName, List<DataGridColumn> sourceDataGridColumns)
        {
            try
            {
                // save the prev config for the undo:
                var prevConfig = GetChart().Clone();

                // Example: with ["Region","Year"], adding "Month" appends it and selects 2, while
                // adding "Region" selects 0 and adds nothing. A before and after pair is raised in
                // both cases.
                if (!GetChart().Category.ColumnNames.Contains(columnName))
                {
                    GetChart().Category.ColumnNames.Add(columnName);
                    GetChart().Category.SelectedColumnIndex = GetChart().Category.ColumnNames.Count - 1;
                }
                else
                {
                    var index = GetChart().Category.ColumnNames.IndexOf(columnName);
                    GetChart().Category.SelectedColumnIndex = index;
                }
            
                GetScrollHost().SetSelectedItem(GetChart().Category);

                RaiseCategoryDroppedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), sourceDataGridColumns);
            }
            catch (Exception ex)
            {
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538638), string.Empty);
            }
        }

        /// <summary>
        /// True only with two or more column names; zero or one gives false.
        /// </summary>
        public bool HasMultipleCategories()
        {
            return GetChart().Category.ColumnNames.Count > 1;
        }

        /// <summary>
        /// With two or more names, only the active one is dropped. With one or none, ResetCategory
        /// clears names and sorting completely.
        /// </summary>
        public void RemoveCategory()
        {
            if (HasMultipleCategories())
            {
                RemoveActiveCategory();
            }
            else
            {
                ResetCategory();
            }
        }

        public void RemoveActiveCategory()
        {
            // With a single name this does nothing at all: no clone and no event.
            if (HasMultipleCategories())
            {
                // save the prev config for the undo:
                var prevConfig = GetChart().Clone();

                // Removes the active name by value, then selects the first remaining name.
                GetChart().Category.ColumnNames.Remove(GetChart().Category.ColumnName);
                GetChart().Category.SelectedColumnIndex = 0;
                
                RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
            }
        }
        public void ResetCategory()
        {
            // save the prev config for the undo:
            var prevConfig = GetChart().Clone();

            // Replaces the collection with a new empty one, and restores every sort setting to its
            // default below.
            GetChart().Category.ColumnNames = new StringCollection();
            GetChart().Category.SelectedColumnIndex = 0;
            GetChart().Category.SortType = CategorySortType.Values;
            GetChart().Category.SortOrder = SortOrder.Ascending;
            GetChart().Category.SortSeries = null;
            GetChart().Category.SortColumnName = string.Empty;
            GetChart().Category.SortColumnAggregation = Aggregation.Count;

            // The selection is cleared only when the category itself was selected.
            if (GetSelectedItem() == GetChart().Category)
                SetSelectedItem(null);

            RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);

        }

        public void SetCategorySortOrder(SortOrder order)
        {
            // save the prev config for the undo:
            var prevConfig = GetChart().Clone();

            // Switches to value sorting but leaves SortSeries and SortColumnName as they were.
            GetChart().Category.SortType = CategorySortType.Values;
            GetChart().Category.SortOrder = order;

            RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
        }
        
        public void SetCategoryColumnIndex(int selectedIndex)
        {
            // save the prev config for the undo:
            var prevConfig = GetChart().Clone();

            // The index goes to the model without any range check here.
            GetChart().Category.SelectedColumnIndex = selectedIndex;

            RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
        }

        public void SortCategoryBySeries(Series series, SortOrder order)
        {
            // save the prev config for the undo:
            var prevConfig = GetChart().Clone();

            // Sorting by a series uses SortSeries. The value sorts above reset the type to
            // Values.
            GetChart().Category.SortType = CategorySortType.Series;
            GetChart().Category.SortSeries = series; 
            GetChart().Category.SortOrder = order;

            RaiseSelectionChangedWithEdit(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()), true);
        }

        public void SetSeriesStyle(Series series, SeriesStyle style)
        {
            var prevConfig = GetChart().Clone();
        
            // Changes the series in place. If the series does not belong to this chart, the before
            // and after clones are equal.
            series.Style = style;

            var changes = new NamedItemCollection(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone()));
            // SetFlag(true) is set on this change collection; SetSeriesAggregation raises its
            // change without it.
            changes.SetFlag(true);
            RaiseSelectionChangedWithChange(changes, true);
        }

        public void SetSeriesAggregation(Series series, SeriesAggregation aggregation)
        {
            var prevConfig = GetChart().Clone();

            series.Aggregation = aggregation;

            RaiseSelectionChangedWithChange(new NamedItemCollection(new PropertyBinding(GetTag(), ResourceStrings.ResolveString(548664106), prevConfig, GetChart().Clone())), true);
        }

        // COLLAPSE AND EXPAND LEGEND AREA: 
        private void InitializeLegendControl()
        {
            // Visibility and the expander's state both start from the model's IsLegendExpanded.
            WpfUtil.SetVisibility(GetChart().IsLegendExpanded, legendControl);

            legendExpander.SetExpanded(GetChart().IsLegendExpanded);

            // The handlers write the new state back into the chart, so the expanded state is kept
            // in the model.
            legendExpander.Expanded += delegate
            {
                OnLegendExpanderExpanded(true);
            };
            legendExpander.Collapsed += delegate
            {
                OnLegendExpanderExpanded(false);
            };
        }

        private void OnLegendExpanderExpanded(bool isExpanding)
        {
            WpfUtil.SetVisibility(isExpanding, legendControl);
            // The model is updated before the event is raised, so handlers read the new value.
            GetChart().IsLegendExpanded = isExpanding;
            if (isExpanding)
                RaiseLegendExpandedDefault();
            else
                RaiseLegendCollapsedDefault();
        }

        public bool IsLegendVisible()
        {
            // Only Visible counts as shown; Collapsed and Hidden both return false.
            return legendControl.Visibility == Visibility.Visible;
        }

        public double GetLegendDesiredHeight()
        {
            // Measures at 20 less than the panel's width; for example, 400 gives 380. Before the
            // first layout, ActualWidth is 0, so -20 is passed.
            return WpfUtil.GetElementDesiredHeight(legendControl, ActualWidth - 20);
        }

        public double GetLegendMarginTop()
        {
            return legendControl.Margin.Top;
        }

        public bool HasFieldNames()
        {
            // A null current dataset returns false without touching FieldNames.
            return GetCurrentDataset() != null && GetCurrentDataset().FieldNames.Any();
        }

        /// <summary>
        /// Copies the current <see cref="IDataset"/> to the clipboard.
        /// </summary>
        public void CopyChartDataToClipboard()
        {
            if (!HasFieldNames())
                return;

            try
            {
                var originalDataSet = GetCurrentDataset();

                if (originalDataSet == null || originalDataSet.FieldNames.IsEmpty)
                    return;

                // Example: 5000 rows by 20 fields is 100000 cells, which reaches the limit and
                // asks for confirmation; 4999 by 20 is 99980 and copies without asking.
                const int onceMaxSize = 100000;

                if (originalDataSet.Length * originalDataSet.FieldNames.Length >= onceMaxSize && !MessageDialogs.ConfirmYesNo(ResourceStrings.ResolveString(548538669), this))
                    return;

                // The finally block sets the cursor back to null on every path that enters the
                // try, including the early returns above.
                Mouse.OverrideCursor = Cursors.Wait;

                // collect the series that we should copy the values from:
                var series = new Dictionary<string, Tuple<int, ColumnFormat>>();
                // Maps each column name to its field index and column format. Category and series
                // lookups find their index in this list of field names.
                var listOfNames = originalDataSet.FieldNames.ToList();

                if (!GetChart().Category.IsMissing)
                {
                    // ColumnNameMappings, keyed by the model object and a resolved string, gives
                    // the dataset field name that holds the category's values.
                    var categoryColumnName = GetChart().ColumnNameMappings[new Tuple<object, string>(GetChart().Category, ResourceStrings.ResolveString(548613856))];

                    var categoryColumnIndex = listOfNames.IndexOf(categoryColumnName);
                    var format = originalDataSet.Fields[categoryColumnIndex].MetaColumn.Format;

                    // Stored under the category's ColumnName, so a series with the same ColumnName
                    // is skipped in the loop below.
                    series.Add(GetChart().Category.ColumnName, new Tuple<int, ColumnFormat>(categoryColumnIndex, format));
                }

                foreach (var s in GetChart().Series)
                {
                    // Series marked missing are skipped, and so is any column name already
                    // collected.
                    if (!s.IsMissing && !series.ContainsKey(s.ColumnName))
                    {
                        var columnName = GetChart().ColumnNameMappings[new Tuple<object, string>(s, ResourceStrings.ResolveString(548613856))];

                        var columnIndex = listOfNames.IndexOf(columnName);
                        var format = originalDataSet.Fields[columnIndex].MetaColumn.Format;

                        series.Add(s.ColumnName, new Tuple<int, ColumnFormat>(columnIndex, format));
                    }
                }

                // Generate clipboard content:
                var sb = new StringBuilder();

                // The header row lists the keys joined by tabs with no trailing tab; three keys
                // give "A\tB\tC".
                int i = 0;
                foreach (var keyValuePair in series)
                {
                    sb.Append(keyValuePair.Key);

                    if (++i < series.Count)
                        sb.Append('\t');
                }
                {
                    // One line per dataset row. Because the header already fills the buffer, a
                    // resolved separator goes before every row.
                    for (var r = 0; r <= originalDataSet.Length - 1; r++)
                    {
                        if (sb.Length > 0)
                            sb.Append(ResourceStrings.ResolveString(548604065));

                        i = 0;
                        // The header and every row walk the same dictionary, so cells line up
                        // under their headers.
                        foreach (var keyValuePair in series)
                        {
                            // Each cell is rendered as text with the format stored for its column.
                            var text = ContractsUtil.GetCellText(originalDataSet.RefCell(keyValuePair.Value.Item1, r), keyValuePair.Value.Item2, null);

                            // In each cell's text, one resolved string is replaced with another
                            // before the cell is appended.
                            text = text.Replace(ResourceStrings.ResolveString(548604582), ResourceStrings.ResolveString(548538600));
                            sb.Append(text);

                            if (++i < series.Count)
                                sb.Append('\t');
                        }
                    }

                    var clipboardText = sb.ToString();
                    // Nothing is put on the clipboard when the built text is empty.
                    if (!string.IsNullOrEmpty(clipboardText))
                        Morph.Util.ClipboardHelper.Copy(clipboardText, this);
                }
            }
            catch (Exception ex)
            {
                // The reporter receives a resolved title and a resolved prefix followed by the
                // exception message.
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538525), ResourceStrings.ResolveString(548538503) + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Copies the content of the current chart to the clipboard.
        /// </summary>
        public void CopyChartImageToClipboard()
        {
            try
            {
                // Copy the content to the clipboard.
                Clipboard.SetImage(GetScrollHost().GetSnapshot());
            }
            catch (Exception ex)
            {
                GetErrorReporter()?.Invoke(ex, ResourceStrings.ResolveString(548538454), ResourceStrings.ResolveString(548538495) + ex.Message);
            }
        }

        protected void RaiseSelectionChanging(CancelObjectEventArgs e)
        {
            // Raised for selection attempts from both the scroll host and the legend.
            SelectionChanging?.Invoke(this, e);
        }

        protected void RaiseRefreshed()
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseSeriesDoubleClick(ObjectEventArgs<int> e)
        {
            SeriesDoubleClick?.Invoke(this, e);
        }

        protected void RaiseLegendExpanded(EventArgs e)
        {
            LegendExpanded?.Invoke(this, e);
        }

        protected void RaiseLegendExpandedDefault()
        {
            RaiseLegendExpanded(EventArgs.Empty);
        }

        protected void RaiseLegendCollapsed(EventArgs e)
        {
            LegendCollapsed?.Invoke(this, e);
        }

        protected void RaiseLegendCollapsedDefault()
        {
            RaiseLegendCollapsed(EventArgs.Empty);
        }

        public void RaiseSeriesDropped(ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
        {
            SeriesDropped?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the single binding in a NamedItemCollection and pairs it with the source columns,
        /// which may be null.
        /// </summary>
        public void RaiseSeriesDroppedWithEdit(PropertyBinding change, List<DataGridColumn> columns)
        {
            RaiseSeriesDropped(new ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>>(new Tuple<NamedItemCollection, List<DataGridColumn>>(new NamedItemCollection(change), columns)));
        }

        protected void RaiseCategoryDropped(ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
        {
            CategoryDropped?.Invoke(this, e);
        }

        protected void RaiseCategoryDroppedWithEdit(PropertyBinding change, List<DataGridColumn> columns)
        {
            // The same wrapping as the series variant, used by AddCategory.
            RaiseCategoryDropped(new ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>>(new Tuple<NamedItemCollection, List<DataGridColumn>>(new NamedItemCollection(change), columns)));
        }

        protected void RaiseSelectionChanged(ObjectEventArgs<Tuple<NamedItemCollection, bool>> e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected void RaiseSelectionChangedWithChange(NamedItemCollection changes, bool value)
        {
            // Pairs the change collection with the flag. Every caller in this class passes true.
            RaiseSelectionChanged(new ObjectEventArgs<Tuple<NamedItemCollection, bool>>(new Tuple<NamedItemCollection, bool>(changes, value)));
        }

        protected void RaiseSelectionChangedWithEdit(PropertyBinding change, bool value)
        {
            // Wraps the single binding in a NamedItemCollection without setting any flag on it.
            RaiseSelectionChangedWithChange(new NamedItemCollection(change), value);
        }

        public static Action<Exception, string, string> GetErrorReporter()
        {
            return errorReporter;
        }

        public static void SetErrorReporter(Action<Exception, string, string> value)
        {
            // Replaces the reporter for every panel; null turns reporting off.
            errorReporter = value;
        }
    }
}
