/*
 * A WPF user control that stacks a chart legend, a legend toggle and a ChartController editor
 * panel in one grid, and offers editing operations on a bound ChartCore. Bind must run before
 * members that read the chart. It stores the chart and tag, creates the ChartDataBinder that
 * LoadData and ToggleLegend use to push datasets and render, and hooks up the legend toggle. Each
 * chart edit clones the chart before and after the change and wraps the pair in a
 * ChartChangeRecord. It then raises ChangeApplied, SeriesInserted or CategoryAdded so a listener
 * can keep undo history. The pending dataset feeds HasFields and a tab-separated clipboard export,
 * and cancel requests from the controller and the legend both surface as Closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;

namespace Editors
{
    sealed class ChartEditorControl : UserControl
    {
        Morph.CSContracts.Charting.ChartCore chart;  // chart
        /// <summary>
        /// Changed only through SetDataset; InsertSeries reads it when assigning colors and icons,
        /// and LoadData does not touch it.
        /// </summary>
        IDataset dataset; // current input dataset
        /// <summary>
        /// Set from LoadData's selection argument or from UpdatePendingDataset; this, not dataset,
        /// drives HasFields and CopyDataToClipboard.
        /// </summary>
        IDataset pendingDataset; // dataset that contains the data from which the selected items will be chosen.
        ChartLegendPanel legend;
        LegendToggle legendToggle;
        ChartController controller; // editor panel
        /// <summary>
        /// Null until Bind runs, and LoadData and ToggleLegend return without doing anything while
        /// it is null.
        /// </summary>
        ChartDataBinder binder; // presenter

        /// <summary>
        /// Passed as the first argument of every ChartChangeRecord this control builds.
        /// </summary>
        object tag;

        /// <summary>
        /// Raised both when the controller reports Closing and when the legend cancels an object,
        /// with the same args passed on, so a handler's choice reaches the original sender.
        /// </summary>
        public event CancelObjectEventHandler Closing;
        public event EventHandler Refreshed;
        public event EventHandler Expanded; // Legend Expanded
        public event EventHandler Collapsed; // Legend Collapsed
        /// <summary>
        /// Raised whenever the legend panel reports a change.
        /// </summary>
        public event EventHandler LegendChanged;

        // Undoable
        public event ObjectEventHandler<Tuple<ChangeRecorder, bool>> ChangeApplied; // Chart modified
        /// <summary>
        /// Carries the recorder plus the table passed to InsertSeries, which is null when the
        /// single-series overload is used.
        /// </summary>
        public event ObjectEventHandler<Tuple<ChangeRecorder, Table>> SeriesInserted;
        public event ObjectEventHandler<Tuple<ChangeRecorder, Table>> CategoryAdded;

        public ChartEditorControl()
        {
            Background = (Brush)FindResource("chartsDarkBackgroundBrush");

            Grid grid = new Grid();
            // Two auto-height rows followed by one star row that takes the remaining height; the
            // legend, the toggle and the controller container are placed into these three rows in
            // that order below.
            WpfUtil.AddGridRows(grid, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

            // Legend
            legend = new ChartLegendPanel();
            legend.AddChanged((sender, args) => OnLegendChanged(args));
            legend.AddObjectCanceled(new CancelObjectEventHandler(Legend_ObjectCanceled));
            WpfUtil.AddToGrid(legend, grid, 0, 0, 1, 1);

            // Legend toggle
            legendToggle = new LegendToggle();
            legendToggle.Direction = ArrowDirection.Down;
            legendToggle.FocusVisualStyle = null;
            legendToggle.Height = 9;
            legendToggle.SelectedBrushKey = "chartsDarkSelectionColorBrush";
            legendToggle.BackgroundBrushKey = "chartsDarkItemDarkBackgroundBrush";
            WpfUtil.AddToGrid(legendToggle, grid, 0, 1, 1, 1);

            // Editor
            SetController(new ChartController());
            // The controller is created only here and SetController is private, so these handlers
            // are attached exactly once.
            GetController().AddClosing(new CancelObjectEventHandler(Controller_Closing));
            GetController().AddRefreshed(new EventHandler(Controller_Refreshed));
            // The controller is wrapped in a dock panel container, and that container rather than
            // the controller itself goes into the grid.
            UIElement container = ControlFactory.AddControlToDockPanel(GetController(), "lightDialogBackgroundBrush", "chartsDarkTopBorderBrush");
            WpfUtil.AddToGrid(container, grid, 0, 2, 1, 1);

            Content = grid;
        }

        //--------------------------
        // Property
        //--------------------------

        /// <summary>
        /// 表示している Chart を返す。
        /// </summary>
        public Morph.CSContracts.Charting.ChartCore GetChart()
        {
            return chart;
        }

        private void SetChart(Morph.CSContracts.Charting.ChartCore value)
        {
            chart = value;
        }

        public IDataset GetDataset()
        {
            return dataset;
        }

        public void SetDataset(IDataset value)
        {
            dataset = value;
        }

        public IDataset GetPendingDataset()
        {
            return pendingDataset;
        }

        private void SetPendingDataset(IDataset value)
        {
            pendingDataset = value;
        }

        public ChartController GetController()
        {
            return controller;
        }

        private void SetController(ChartController value)
        {
            controller = value;
        }

        public object GetTag()
        {
            return tag;
        }

        private void SetTag(object value)
        {
            tag = value;
        }

        //--------------------------
        // Public method
        //--------------------------

        public void Bind(Morph.CSContracts.Charting.ChartCore chartCore, object chartTag)
        {
            SetChart(chartCore);
            SetTag(chartTag);
            // A new binder is created on every Bind, tying the existing controller to the newly
            // bound chart.
            binder = new ChartDataBinder(GetController(), chartCore);
            
            // The legend receives this control as its model.
            legend.BindModel(this);
            // The toggle handlers are attached here; any pair from an earlier Bind is detached
            // first, so Expanded/Collapsed fire once per toggle.
            InitializeLegendToggle();
            // Any selection left from a previously bound chart is cleared.
            GetController().SetSelectedItem(null);
        }

        public void ToggleLegend(bool reset)
        {
            // Without a binder, that is before Bind, this is a no-op.
            if (binder == null) {
                return;
            }

            // When reset is true the binder discards its layout; otherwise it keeps it. This
            // happens before the view refresh and render, so they see the chosen layout.
            if (reset)
            {
                binder.ResetLayout();
            }
            else
            {
                binder.KeepLayout();
            }

            // The order is refresh the controller view, render through the binder, then rebuild
            // the legend panels, the same sequence LoadData uses.
            GetController().RefreshView();
            binder.Render();

            RefreshLegend();
        }

        public void LoadData(IDataset input, IDataset selection, IEnumerable<Morph.CSContracts.Errors.Error> errors, bool reset)
        {
            if (binder == null)
            {
                return;
            }

            // The selection dataset becomes the pending dataset that clipboard export reads.
            SetPendingDataset(selection);

            binder.SetInputDataset(input);
            binder.SetSelectionDataset(selection);
            // The errors sequence is copied into an array, and a null sequence is passed on as
            // null.
            binder.SetErrors(errors == null ? null : errors.ToArray());

            if (reset)
            {
                binder.ResetLayout();
            }
            else
            {
                binder.KeepLayout();
            }

            GetController().RefreshView();

            binder.Render();

            RefreshLegend();
        }

        public void RefreshLegend()
        {
            legend.RebuildPanels();
        }

        public void UpdatePendingDataset(IDataset value)
        {
            SetPendingDataset(value);
        }

        public int GetPreferredHeight()
        {
            // The toggle height and the control's top and bottom margins are each truncated to int
            // separately. For example, a 9 high toggle with margins 2 and 2 gives 13.
            int result = (int)WpfUtil.GetElementHeight(legendToggle) + (int)Margin.Top + (int)Margin.Bottom;
            if (IsLegendVisible())
            {
                // Added only while the legend is visible, and the whole sum is truncated at once.
                // For example, a desired height of 40.5 with margins 3 and 3 gives 46.5, which
                // becomes 46, for a total of 59.
                result += (int)(GetLegendDesiredHeight() + legend.Margin.Top + legend.Margin.Bottom);
            }
            return result;
        }

        public bool IsControllerVisible()
        {
            return GetController().Visibility == Visibility.Visible;
        }

        public void SetControllerVisible(bool visible)
        {
            WpfUtil.SetVisibility(visible, GetController());
        }

        private void Controller_Closing(object sender, CancelObjectEventArgs e)
        {
            OnClosing(e);
        }

        private void Controller_Refreshed(object sender, EventArgs e)
        {
            OnRefreshed();
        }

        public void RunFireAndForget()
        {
            // Starts the controller's RunAsync without awaiting it, so this call returns before
            // the run finishes.
            ActionHelpers.FireAndForget(GetController().RunAsync(), null);
        }

        public object GetSelectedItem()
        {
            return GetController().GetSelectedItem();
        }

        public void SetSelectedItem(object item)
        {
            GetController().SetSelectedItem(item);
        }

        public ChartViewState GetViewState()
        {
            return GetController().GetViewState();
        }

        public void InsertSeries(Series series, int index)
        {
            // Wraps the single series in a list and passes no table.
            InsertSeries(new List<Series>() { series }, index, null);
        }

        public void InsertSeries(List<Series> seriesList, int index, Table table)
        {
            try
            {
                // Snapshot taken before the series are styled and inserted, so the record spans
                // the whole operation.
                ChartCore before = GetChart().Clone();

                foreach (Series series in seriesList)
                {
                    // Color, icon and display options are assigned while the chart does not yet
                    // contain the new series.
                    IconCatalog.AssignColor(series, GetChart(), GetDataset());
                    IconCatalog.AssignIcon(series, GetChart(), GetDataset());
                    IconCatalog.AssignDisplayOptions(series, GetController().GetViewState());
                }

                // All series are inserted as one block starting at index.
                GetChart().Series.InsertMultiple(seriesList, index);
                // The first new series becomes the selection. An empty list makes this index
                // throw, and the catch below reports it.
                GetController().SetSelectedItem(seriesList[0]);

                // This raises SeriesInserted rather than ChangeApplied, so listeners receive the
                // table along with the change record.
                OnSeriesInserted(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), table);
            }
            catch (Exception ex)
            {
                AppHost.ShowError(ex, "シリーズの追加に失敗しました。");
            }
        }

        public void RemoveSeries(Series series)
        {
            // A series not in the chart ends the call with no change and no event. Unlike its
            // neighbours, this method has no try/catch.
            if (GetChart().Series.IndexOf(series) == -1)
            {
                return;
            }
            ChartCore before = GetChart().Clone();
            GetChart().Series.Remove(series);
            // Category data tied to the removed series is also dropped from Categories.
            GetChart().Categories.RemoveSeries(series);
            // The selection is cleared only if it pointed at the series just removed.
            if (GetSelectedItem() == series)
            {
                SetSelectedItem(null);
            }
            OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
        }

        public void MoveSeries(Series series, int index)
        {
            try
            {
                ChartCore before = GetChart().Clone();
                // Errors from ChangeIndex, such as an unusable index, are caught and shown instead
                // of propagating.
                GetChart().Series.ChangeIndex(series, index);
                OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                AppHost.ShowError(ex, "移動に失敗しました。");
            }
        }

        public void ConvertSeriesToCategory(Series series)
        {
            try
            {
                if (GetChart().Series.IndexOf(series) == -1)
                {
                    return;
                }

                ChartCore before = GetChart().Clone();
                GetChart().Series.Remove(series);
                // The removed series' column name becomes the category column. If it is already
                // listed, it is only selected and not added again.
                int columnIndex = GetChart().Category.ColumnNames.IndexOf(series.ColumnName);

                if (columnIndex == -1)
                {
                    GetChart().Category.ColumnNames.Add(series.ColumnName);
                    // The new name sits at the end, so it is selected by Count - 1. For example,
                    // ["Region"] with series "Year" becomes ["Region","Year"] with index 1.
                    GetChart().Category.SelectedColumnIndex = GetChart().Category.ColumnNames.Count - 1;
                }
                else
                {
                    GetChart().Category.SelectedColumnIndex = columnIndex;
                }

                // Sorting falls back to column value and the series and column sort keys are
                // cleared, so no sort setting can refer to the series that was just removed.
                GetChart().Category.SortType = CategorySortType.ColumnValue;
                GetChart().Category.SortColumnName = string.Empty;
                GetChart().Category.SortSeries = null;
                GetController().SetSelectedItem(GetChart().Category);

                OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                AppHost.ShowError(ex, "カテゴリへの変更に失敗しました。");
            }
        }

        public void ConvertCategoryToSeries(int index)
        {
            try
            {
                // The column currently selected as the category is the one that gets converted.
                string columnName = GetChart().Category.ColumnName;

                // An empty or null selected column name leaves the chart untouched and raises no
                // event.
                if (string.IsNullOrEmpty(columnName))
                {
                    return;
                }

                if (GetChart().Category.ColumnNames.IndexOf(columnName) == -1)
                {
                    return;
                }

                ChartCore before = GetChart().Clone();

                GetChart().Category.ColumnNames.Remove(columnName);
                // After the removal, the selection goes back to the first remaining column.
                GetChart().Category.SelectedColumnIndex = 0;

                Series series = new Series(columnName);

                // An index of -1 appends the new series at the end; any other value inserts it at
                // that position.
                if (index == -1) {
                    GetChart().Series.Add(series);
                } else {
                    GetChart().Series.Insert(index, series);
                }

                GetController().SetSelectedItem(series);

                OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
            }
            catch (Exception ex)
            {
                AppHost.ShowError(ex, "シリーズへの変更に失敗しました。");
            }
        }

        public void AddCategoryColumn(string columnName, Table table)
        {
            try
            {
                // The snapshot is taken even when the column already exists and only the selection
                // changes, so an event is still raised.
                ChartCore before = GetChart().Clone();

                if (!GetChart().Category.ColumnNames.Contains(columnName))
                {
                    GetChart().Category.ColumnNames.Add(columnName);
                    GetChart().Category.SelectedColumnIndex = GetChart().Category.ColumnNames.Count - 1;
                }
                else {
                    int columnIndex = GetChart().Category.ColumnNames.IndexOf(columnName);
                    GetChart().Category.SelectedColumnIndex = columnIndex;
                }

                GetController().SetSelectedItem(GetChart().Category);

                // Raises CategoryAdded so listeners get the table along with the change record.
                OnCategoryAdded(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), table);
            }
            catch (Exception ex)
            {
                AppHost.ShowError(ex, "カテゴリの変更に失敗しました。");
            }
        }

        public bool HasMultipleCategories()
        {
            // True only when more than one category column is listed.
            return GetChart().Category.ColumnNames.Count > 1;
        }

        public void RemoveCategory()
        {
            // With two or more columns only the selected one is removed. For example, ["A","B"]
            // with B selected becomes ["A"] with index 0. With one column or none, everything is
            // cleared.
            if (HasMultipleCategories())
            {
                RemoveSelectedCategory();
                return;
            }
            ClearCategories();
        }

        public void RemoveSelectedCategory()
        {
            // With one column or none this does nothing and raises no event.
            if (HasMultipleCategories())
            {
                ChartCore before = GetChart().Clone();
                GetChart().Category.ColumnNames.Remove(GetChart().Category.ColumnName);
                GetChart().Category.SelectedColumnIndex = 0;
                OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
            }
        }

        public void ClearCategories()
        {
            ChartCore before = GetChart().Clone();
            // The column list is replaced with a new empty collection, and every sort setting
            // below returns to its default.
            GetChart().Category.ColumnNames = new Morph.CSContracts.StringCollection();
            GetChart().Category.SelectedColumnIndex = 0;
            GetChart().Category.SortType = CategorySortType.ColumnValue;
            GetChart().Category.SortOrder = Morph.CSContracts.SortOrder.Asceding;
            GetChart().Category.SortSeries = null;
            GetChart().Category.SortColumnName = string.Empty;
            GetChart().Category.SortColumnAggregation = Aggregation.None;

            // The selection is cleared when it was the category object itself.
            if (GetSelectedItem() == GetChart().Category)
            {
                SetSelectedItem(null);
            }
            // ChangeApplied fires even if the categories were already empty.
            OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
        }

        public void SetCategorySortOrder(Morph.CSContracts.SortOrder sortOrder)
        {
            ChartCore before = GetChart().Clone();
            // Choosing an order also switches the sort type back to column value, replacing any
            // series-based sort.
            GetChart().Category.SortType = CategorySortType.ColumnValue;
            GetChart().Category.SortOrder = sortOrder;
            OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
        }

        public void SelectCategoryColumn(int columnIndex)
        {
            ChartCore before = GetChart().Clone();
            // The index is stored as given, with no range check here.
            GetChart().Category.SelectedColumnIndex = columnIndex;
            OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
        }

        public void SortBySeries(Series series, Morph.CSContracts.SortOrder sortOrder)
        {
            ChartCore before = GetChart().Clone();
            // Switches to series-value sorting, keeping the series reference and the order
            // together.
            GetChart().Category.SortType = CategorySortType.SeriesValue;
            GetChart().Category.SortSeries = series;
            GetChart().Category.SortOrder = sortOrder;
            OnChangeApplied(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()), true);
        }

        public void SetSeriesStyle(Series series, SeriesStyle style)
        {
            ChartCore before = GetChart().Clone();
            // The style is set on the series object passed in, whether or not it belongs to the
            // bound chart.
            series.Style = style;
            ChangeRecorder recorder = new ChangeRecorder(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()));
            // Style changes are flagged as orientation changes on the recorder and are always
            // reported as undoable.
            recorder.SetOrientationChanged(true);
            OnChangeApplied(recorder, true);
        }

        public void SetChartStyle(ChartStyle style, bool undoable)
        {
            ChartCore before = GetChart().Clone();
            GetChart().Style = style;
            // Same pattern as SetSeriesStyle, but the caller decides whether the change counts as
            // undoable.
            ChangeRecorder recorder = new ChangeRecorder(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()));
            recorder.SetOrientationChanged(true);
            OnChangeApplied(recorder, undoable);
        }

        public void SetBarComposition(BarCompositionType compositionType, bool undoable)
        {
            ChartCore before = GetChart().Clone();
            GetChart().BarCompositionType = compositionType;
            // Flagged as an orientation change like the style setters, and undoability is left to
            // the caller.
            ChangeRecorder recorder = new ChangeRecorder(new ChartChangeRecord(GetTag(), "Chart", before, GetChart().Clone()));
            recorder.SetOrientationChanged(true);
            OnChangeApplied(recorder, undoable);
        }

        private void InitializeLegendToggle()
        {
            // The legend's visibility and the toggle's state both start from the chart's stored
            // IsLegendExpanded value.
            WpfUtil.SetVisibility(GetChart().IsLegendExpanded, legend);
            legendToggle.SetExpanded(GetChart().IsLegendExpanded);
            legendToggle.Expanded -= new EventHandler(LegendToggle_Expanded);
            legendToggle.Collapsed -= new EventHandler(LegendToggle_Collapsed);
            legendToggle.Expanded += new EventHandler(LegendToggle_Expanded);
            legendToggle.Collapsed += new EventHandler(LegendToggle_Collapsed);
        }

        private void LegendToggle_Expanded(object sender, EventArgs e)
        {
            SetLegendExpanded(true);
        }

        private void LegendToggle_Collapsed(object sender, EventArgs e)
        {
            SetLegendExpanded(false);
        }

        private void SetLegendExpanded(bool expanded)
        {
            WpfUtil.SetVisibility(expanded, legend);
            // The expanded state is written straight onto the chart without a change record, so no
            // ChangeApplied is raised for it.
            GetChart().IsLegendExpanded = expanded;

            // Expanded or Collapsed is raised only after the legend visibility and the chart flag
            // have both been updated.
            if (expanded)
            {
                OnExpanded();
            }
            else
            {
                OnCollapsed();
            }
        }

        public bool IsLegendVisible()
        {
            // Compares against Visible only, so both Collapsed and Hidden count as not visible.
            return legend.Visibility == Visibility.Visible;
        }

        public double GetLegendDesiredHeight()
        {
            // The legend is measured at the control's actual width minus 20.
            return WpfUtil.GetElementDesiredHeight(legend, this.ActualWidth - 20);
        }

        public double GetLegendTopMargin()
        {
            return legend.Margin.Top;
        }

        /// <summary>
        /// 入力スプレッドシートの範囲が選ばれているか否かを返す
        /// </summary>
        /// <returns>範囲が選ばれていればtrue、そうでなければfalseを返す</returns>
        public bool HasFields()
        {
            // False when there is no pending dataset or it has no field names.
            return GetPendingDataset() != null && GetPendingDataset().FieldNames.Any();
        }

        /// <summary>
        /// 入力スプレッドシートの、選択範囲をクリップボードへコピーする
        /// </summary>
        public void CopyDataToClipboard()
        {
            if (!HasFields())
            {
                return;
            }

            try
            {
                IDataset selectedInputArea = GetPendingDataset();

                // Repeats the HasFields check on the local reference before using it.
                if (selectedInputArea == null || !selectedInputArea.FieldNames.Any())
                {
                    return;
                }

                // Counts every field in the dataset, not only the exported columns. For example,
                // 2,000 rows by 50 fields is 100,000 cells, which needs confirmation, and
                // declining stops the copy.
                if (selectedInputArea.Length * selectedInputArea.FieldNames.Length >= 100000 && !MessageDialog.Confirm("多くのセルがコピーされます。よろしいですか？", this))
                {
                    return;
                }

                // The wait cursor is reset to null in the finally block, whatever the outcome.
                Mouse.OverrideCursor = Cursors.Wait;

                // Key:変数名, Value1:変数のインデックス, Value2:列書式
                Dictionary<string, Tuple<int, ColumnFormat>> columnVariableIdDic = new Dictionary<string, Tuple<int, ColumnFormat>>();

                // Used to turn a mapped field name into its index in the dataset.
                List<string> idList = selectedInputArea.FieldNames.ToList();

                // When present, the category column is added first, followed by the series
                // columns.
                if (!GetChart().Category.IsMissing)
                {
                    // ColumnNameMappings, keyed by the chart object and "FieldName", gives the
                    // dataset field name behind the category.
                    string categoryFieldName = GetChart().ColumnNameMappings[new Tuple<object, string>(GetChart().Category, "FieldName")];

                    int categoryVariableInputIndex = idList.IndexOf(categoryFieldName);
                    ColumnFormat categoryVariableColumnFormat = selectedInputArea.Fields[categoryVariableInputIndex].MetaColumn.Format;

                    columnVariableIdDic.Add(GetChart().Category.ColumnName, new Tuple<int, ColumnFormat>(categoryVariableInputIndex, categoryVariableColumnFormat));
                }

                foreach (Series series in GetChart().Series)
                {
                    // Missing series are skipped, as is any series whose column name is already in
                    // the dictionary, such as one shared with the category. Each column is
                    // exported once, and Add never meets a duplicate key.
                    if (series.IsMissing || columnVariableIdDic.ContainsKey(series.ColumnName))
                    {
                        continue;
                    }

                    string seriesFieldName = GetChart().ColumnNameMappings[new Tuple<object, string>(series, "FieldName")];

                    int seriesVariableInputIndex = idList.IndexOf(seriesFieldName);
                    ColumnFormat seriesVariableColumnFormat = selectedInputArea.Fields[seriesVariableInputIndex].MetaColumn.Format;

                    columnVariableIdDic.Add(series.ColumnName, new Tuple<int, ColumnFormat>(seriesVariableInputIndex, seriesVariableColumnFormat));
                }

                StringBuilder sb = new StringBuilder();

                // ヘッダ部分
                int j = 0;

                // Header cells are joined by tabs with no tab after the last one, and the value
                // rows are built the same way.
                foreach (KeyValuePair<string, Tuple<int, ColumnFormat>> kvp in columnVariableIdDic)
                {
                    sb.Append(kvp.Key);

                    j++;
                    if (j < columnVariableIdDic.Count)
                    {
                        sb.Append('\t');
                    }
                }

                // 値部分
                for (int i = 0; i <= selectedInputArea.Length - 1; i++)
                {
                    // A CRLF goes before each row once something has been written. With no columns
                    // nothing is ever written, so the result stays empty.
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }

                    j = 0;

                    // The header and each row enumerate the same dictionary, so values stay under
                    // their headers.
                    foreach (KeyValuePair<string, Tuple<int, ColumnFormat>> kvp in columnVariableIdDic)
                    {
                        // Each cell is read by field index and row, then formatted as text using
                        // that field's column format.
                        string item = ContractsUtil.GetCellText(selectedInputArea.RefCell(kvp.Value.Item1, i), kvp.Value.Item2, null);
                        item = item.Replace("\"", "\"\"");     // ダブルクォーテーションが入ってきたらエスケープ
                        sb.Append(item);

                        j++;
                        if (j < columnVariableIdDic.Count)
                        {
                            sb.Append('\t');
                        }
                    }
                }

                // クリップボードに記録
                string str = sb.ToString();
                // An empty result, for example when no columns qualified, leaves the clipboard
                // unchanged.
                if (!string.IsNullOrEmpty(str))
                {
                    ClipboardHelper.SetText(str);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before its message is shown in a dialog owned by this
                // control.
                ErrorLogger.Log(ex, null);
                MessageDialog.ShowError("失敗しました\n" + ex.Message, this);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        //--------------------------
        // Event raising
        //--------------------------

        protected void OnClosing(CancelObjectEventArgs e)
        {
            // Raised only when there are subscribers; the args object is passed through unchanged.
            Closing?.Invoke(this, e);
        }

        protected void OnRefreshed()
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
        }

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

        protected void OnLegendChanged(EventArgs e)
        {
            LegendChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Unlike the other raisers, both SeriesInserted overloads are public.
        /// </summary>
        public void OnSeriesInserted(ObjectEventArgs<Tuple<ChangeRecorder, Table>> e)
        {
            SeriesInserted?.Invoke(this, e);
        }

        public void OnSeriesInserted(ChartChangeRecord record, Table table)
        {
            // The record is wrapped in a new ChangeRecorder and paired with the table.
            OnSeriesInserted(new ObjectEventArgs<Tuple<ChangeRecorder, Table>>(new Tuple<ChangeRecorder, Table>(new ChangeRecorder(record), table)));
        }

        protected void OnCategoryAdded(ObjectEventArgs<Tuple<ChangeRecorder, Table>> e)
        {
            CategoryAdded?.Invoke(this, e);
        }

        protected void OnCategoryAdded(ChartChangeRecord record, Table table)
        {
            // Builds the same recorder and table pair as OnSeriesInserted.
            OnCategoryAdded(new ObjectEventArgs<Tuple<ChangeRecorder, Table>>(new Tuple<ChangeRecorder, Table>(new ChangeRecorder(record), table)));
        }

        protected void OnChangeApplied(ObjectEventArgs<Tuple<ChangeRecorder, bool>> e)
        {
            ChangeApplied?.Invoke(this, e);
        }

        protected void OnChangeApplied(ChangeRecorder recorder, bool undoable)
        {
            // The recorder and the undoable flag travel together as the event payload.
            OnChangeApplied(new ObjectEventArgs<Tuple<ChangeRecorder, bool>>(new Tuple<ChangeRecorder, bool>(recorder, undoable)));
        }

        protected void OnChangeApplied(ChartChangeRecord record, bool undoable)
        {
            // Plain records get a recorder with no extra flags. Only the style setters mark
            // orientation changes.
            OnChangeApplied(new ChangeRecorder(record), undoable);
        }

        private void Legend_ObjectCanceled(object sender, CancelObjectEventArgs e)
        {
            // A cancel request from the legend is reported as Closing, with the same args, so a
            // handler's cancel reaches the legend.
            OnClosing(e);
        }
    }
}
