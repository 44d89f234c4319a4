/*
 * Hosts a cross table view as a WPF control: a legend panel on top, a toggle that shows or hides
 * it, and a data grid below that renders the bound dataset. The grid is driven by callbacks
 * registered in the constructor, which ask this class for cell formats, backgrounds, foregrounds,
 * column widths and whether a column holds row headers. The first columns, as many as the cross
 * table has rows, hold row headers; every column after them holds metric values and may be tinted
 * from a precomputed colour gradient. BindCrossTable must run before BindDataset, SetMetricDataset
 * or any grid callback, because those read CrossTable() without a null check. Legend, toggle and
 * grid changes are passed on to outside listeners through this control's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls.DataGrid;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
    internal sealed class CrossTableHost : UserControl
    {
        /// <summary>
        /// Set only through BindCrossTable; many members dereference it, so it must be non-null
        /// before the grid renders.
        /// </summary>
        private CrossTableCore crossTable;
        private IDataset dataset;
        private readonly CrossTableLegendControl legendControl;
        private readonly LegendToggle legendToggle;
        private readonly CrossTableGrid grid;
        private ColumnCollection layout;
        /// <summary>
        /// Colour steps from CalculateGradient, indexed by a cell's position between gradientMin
        /// and gradientMax.
        /// </summary>
        private List<Color> gradientColors;
        private decimal? gradientMin;
        private decimal? gradientMax;
        private IDataset metricDataset;
        private static readonly Brush emptyBrush;

        public CrossTableCore CrossTable()
        {
            return this.crossTable;
        }

        private void SetCrossTable(CrossTableCore value)
        {
            this.crossTable = value;
        }

        public IDataset Dataset()
        {
            return this.dataset;
        }

        private void SetDataset(IDataset value)
        {
            this.dataset = value;
        }

        /// <summary>
        /// Stores the cross table first, because both the legend initialization and the toggle
        /// setup read it.
        /// </summary>
        public void BindCrossTable(CrossTableCore value)
        {
            this.SetCrossTable(value);
            this.legendControl.Initialize(this);
            this.InitializeLegendToggle();
        }

        public void RefreshView()
        {
            this.legendControl.Refresh();
            this.grid.qer();
        }

        /// <summary>
        /// Rebuilds the gradient on every non-null dataset. When the dataset is null, dropping
        /// gradientColors is enough to stop tinting, since GetGradientColor returns null on an
        /// empty colour list even while gradientMin and gradientMax keep old values.
        /// </summary>
        public void BindDataset(IDataset value)
        {
            this.SetDataset(value);
            this.grid.qhs(value);
            if (value != null)
            {
                this.CalculateGradient();
            }
            else
            {
                this.gradientColors = null;
            }
        }

        public void ResetSelection()
        {
            this.grid.qes();
        }

        /// <summary>
        /// Clears the grid's dataset before showing the joined error messages, but leaves the
        /// stored dataset field untouched, so Dataset() still returns the last bound value.
        /// </summary>
        public void ShowErrors(Error[] errors)
        {
            this.grid.qhs(null);
            this.grid.qfb(string.Join(ResourceStrings.hzz(-1197617086), from error in errors select error.Message));
        }

        public void SetCellSpan(int column, int row)
        {
            this.grid.qfm(column, row);
        }

        public string GetDisplayText()
        {
            return this.grid.qfa();
        }

        public void SetDisplayText(string text)
        {
            this.grid.qfb(text);
        }

        public LegendItemTag GetSelectedTag()
        {
            return this.legendControl.SelectedTag;
        }

        public event EventHandler LegendExpanded;
        public event EventHandler LegendCollapsed;
        public event ObjectEventHandler<List<DataGridColumn>> ColumnsDropped;

        public event ObjectEventHandler<LegendItemTag> SelectionChanged;

        public event ObjectEventHandler<int> ColumnWidthChanged;

        private void UnselectLegend()
        {
            this.legendControl.UnselectAll();
        }

        /// <summary>
        /// Stores the new width in the cross table, then, if a metric column was resized, sets
        /// every metric column to the table's MetricColumnWidth as read after that call. For
        /// example, with 2 row columns and 5 grid columns, resizing column 3 rewrites columns 2, 3
        /// and 4.
        /// </summary>
        private void OnColumnWidthChanged(int column, int width)
        {
            this.CrossTable().SetColumnWidth(column, width);
            // The second test skips the loop when the grid has no metric columns.
            if (column > this.CrossTable().Rows.Count - 1 && this.grid.Columns.Count > this.CrossTable().Rows.Count)
            {
                for (var index = this.CrossTable().Rows.Count; index <= this.grid.Columns.Count - 1; index++)
                {
                    this.grid.Columns[index].Width = this.CrossTable().MetricColumnWidth;
                }
            }
            // Called after the widths are applied so the grid reflects them before listeners hear
            // of the change.
            this.grid.qer();
            this.RaiseColumnWidthChanged(column);
        }

        /// <summary>
        /// Row header columns always get the shared empty brush; metric cells get a gradient colour
        /// only when the metric defines a background gradient and a colour can be found, otherwise
        /// null.
        /// </summary>
        private Brush GetCellBackground(int column, int row)
        {
            if (column <= this.CrossTable().Rows.Count - 1)
            {
                return CrossTableHost.GetEmptyBrush();
            }
            if (this.CrossTable().Metric?.BackgroundGradient != null)
            {
                var color = this.GetGradientColor(column, row);
                if (color.HasValue)
                {
                    return new SolidColorBrush(color.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Row is ignored; the row header test depends only on the column index and the cross
        /// table's row count.
        /// </summary>
        private bool IsRowHeaderColumn(int column, int row)
        {
            return column <= this.CrossTable().Rows.Count - 1;
        }

        public Func<List<DataGridColumn>, bool> GetCanDropToColumnsPanel()
        {
            return this.legendControl.CanDropDataGridColumnsToColumnsPanelCallback;
        }

        public void SetCanDropToColumnsPanel(Func<List<DataGridColumn>, bool> callback)
        {
            this.legendControl.CanDropDataGridColumnsToColumnsPanelCallback = callback;
        }

        public Func<List<DataGridColumn>, bool> GetCanDropToRowsPanel()
        {
            return this.legendControl.CanDropDataGridColumnsToRowsPanelCallback;
        }

        public void SetCanDropToRowsPanel(Func<List<DataGridColumn>, bool> callback)
        {
            this.legendControl.CanDropDataGridColumnsToRowsPanelCallback = callback;
        }

        public Func<List<DataGridColumn>, bool> GetCanDropToMetricsPanel()
        {
            return this.legendControl.CanDropDataGridColumnsToMetricsPanelCallback;
        }

        public void SetCanDropToMetricsPanel(Func<List<DataGridColumn>, bool> callback)
        {
            this.legendControl.CanDropDataGridColumnsToMetricsPanelCallback = callback;
        }

        public Action<List<DataGridColumn>> GetDropColumnsCallback()
        {
            return this.legendControl.DropDataGridColumnsCallback;
        }

        public void SetDropColumnsCallback(Action<List<DataGridColumn>> callback)
        {
            this.legendControl.DropDataGridColumnsCallback = callback;
        }

        public ColumnCollection GetLayout()
        {
            return this.layout;
        }

        public void SetLayout(ColumnCollection value)
        {
            this.layout = value;
            // Applies the stored layout to the grid immediately, so setting the layout before the
            // grid has columns has no later effect from this call.
            LayoutPersistence.pzt(this.grid.qep, this.layout);
        }

        /// <summary>
        /// Asks ColorGradientUtils for 1000 steps between the metric's configured bounds and keeps
        /// the actual min and max it reports. With no metric, clearing min and max is enough to
        /// stop GetGradientColor from returning colours.
        /// </summary>
        private void CalculateGradient()
        {
            if (this.CrossTable().Metric != null)
            {
                this.gradientColors = ColorGradientUtils.Calculate(this.CrossTable().Metric.BackgroundGradient, this.CrossTable().Metric.GradientMinValue, this.CrossTable().Metric.GradientMaxValue, 1000, out var min, out var max);
                this.gradientMin = min;
                this.gradientMax = max;
            }
            else
            {
                this.gradientMin = null;
                this.gradientMax = null;
            }
        }

        /// <summary>
        /// Returns null for an invalid cell location, no colours, missing bounds, an empty cell or
        /// a non-numeric cell.
        /// </summary>
        private Color? GetGradientColor(int column, int row)
        {
            if (!ContractsUtil.IsCellLocationValid(this.Dataset(), column, row) || CollectionUtil.IsListNullOrEmpty(this.gradientColors) || !this.gradientMin.HasValue || !this.gradientMax.HasValue)
            {
                return null;
            }
            var cell = ContractsUtil.GetCell(this.Dataset(), column, row);
            if (cell == null || !cell.IsNumber)
            {
                return null;
            }
            // Maps the value linearly onto the colour list. With min 0, max 100 and 1000 colours,
            // a value of 25 gives ratio 0.25, scaled 250, index 250.
            var value = ((Cell.Number) cell).Item;
            decimal? offset = value - this.gradientMin;
            var range = this.gradientMax - this.gradientMin;
            // A zero range would divide by zero, so every value then maps to the first colour.
            decimal? ratio = range == 0 ? 0m : offset / range;
            decimal? scaled = ratio * this.gradientColors.Count;
            // The cast truncates toward zero, so small negative results become index 0.
            var index = (int) scaled;
            // Keeps out-of-range values on the ends of the list: a value equal to max gives index
            // Count, brought down to Count - 1, and values below min land at 0.
            NumberUtil.MakeBetween(ref index, 0, this.gradientColors.Count - 1);
            return this.gradientColors[index];
        }

        public IDataset GetMetricDataset()
        {
            return this.metricDataset;
        }

        /// <summary>
        /// The metric column format is derived from this dataset, so it is pushed to the cross
        /// table as soon as the dataset is stored.
        /// </summary>
        public void SetMetricDataset(IDataset value)
        {
            this.metricDataset = value;
            this.CrossTable().SetMetricColumnFormat(this.metricDataset);
        }

        public void AddRowsMenuItem(int index, MenuItem item)
        {
            this.legendControl.InsertRowsMenuItem(index, item);
        }

        public void AddColumnsMenuItem(int index, MenuItem item)
        {
            this.legendControl.InsertColumnsMenuItem(index, item);
        }

        public void AddMetricsMenuItem(int index, MenuItem item)
        {
            this.legendControl.InsertMetricsMenuItem(index, item);
        }

        public void AddRowsMenu(int index, string header, Action<string> action)
        {
            this.legendControl.InsertRowsMenu(index, header, action);
        }

        public void AddRowsMenuSeparator(int index)
        {
            this.legendControl.InsertRowsMenuSeparator(index);
        }

        public void AddColumnsMenu(int index, string header, Action<string> action)
        {
            this.legendControl.InsertColumnsMenu(index, header, action);
        }

        public void AddColumnsMenuSeparator(int index)
        {
            this.legendControl.InsertColumnsMenuSeparator(index);
        }

        public void AddMetricsMenu(int index, string header, Action<string> action)
        {
            this.legendControl.InsertMetricsMenu(index, header, action);
        }

        public void AddMetricsMenuSeparator(int index)
        {
            this.legendControl.InsertMetricsMenuSeparator(index);
        }

        /// <summary>
        /// Sets the legend's visibility and the toggle's state from the cross table's saved
        /// expansion flag.
        /// </summary>
        private void InitializeLegendToggle()
        {
            WpfUtil.SetVisibility(this.CrossTable().IsLegendExpanded, this.legendControl);
            this.legendToggle.uji(this.CrossTable().IsLegendExpanded);
            // Removing the handlers first keeps repeated BindCrossTable calls from attaching them
            // twice.
            this.legendToggle.dje_z559TVWHR_ejd -= this.OnLegendToggleExpanded;
            this.legendToggle.dje_zAHFTSKN3_ejd -= this.OnLegendToggleCollapsed;
            this.legendToggle.dje_z559TVWHR_ejd += this.OnLegendToggleExpanded;
            this.legendToggle.dje_zAHFTSKN3_ejd += this.OnLegendToggleCollapsed;
        }

        private void OnLegendToggleExpanded(object sender, EventArgs args)
        {
            this.SetLegendExpanded(true);
        }

        private void OnLegendToggleCollapsed(object sender, EventArgs args)
        {
            this.SetLegendExpanded(false);
        }

        /// <summary>
        /// Updates visibility and persists the flag on the cross table before raising the event, so
        /// listeners see the new state.
        /// </summary>
        private void SetLegendExpanded(bool expanded)
        {
            WpfUtil.SetVisibility(expanded, this.legendControl);
            this.CrossTable().IsLegendExpanded = expanded;
            if (expanded)
            {
                this.RaiseLegendExpanded();
                return;
            }
            this.RaiseLegendCollapsed();
        }

        public void RemoveLegendItem(LegendItemTag tag)
        {
            this.legendControl.Remove(tag);
        }

        public bool IsLegendVisible()
        {
            return this.legendControl.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Measures the legend's desired height at the control width minus 20, not at its current
        /// rendered size.
        /// </summary>
        public double GetLegendHeight()
        {
            return WpfUtil.GetElementDesiredHeight(this.legendControl, this.ActualWidth - 20.0);
        }

        public double GetLegendMarginTop()
        {
            return this.legendControl.Margin.Top;
        }

        /// <summary>
        /// False both for a missing dataset and for one with no field names.
        /// </summary>
        public bool HasFieldNames()
        {
            return this.Dataset() != null && this.Dataset().FieldNames.Any();
        }

        /// <summary>
        /// Does nothing until a dataset with at least one field name is bound; the dialog is owned
        /// by the window containing this control.
        /// </summary>
        public async void RefreshAsync()
        {
            if (this.HasFieldNames())
            {
                await DialogService.gjc(this.grid.qhq(), Window.GetWindow(this));
            }
        }

        public Func<int, int, bool> GetCanSelectCell()
        {
            return this.grid.qhi();
        }

        public void SetCanSelectCell(Func<int, int, bool> callback)
        {
            this.grid.qhj(callback);
        }

        public bool HasColumns()
        {
            return !CollectionUtil.IsListNullOrEmpty(this.grid.Columns);
        }

        /// <summary>
        /// Passes a fixed value of 1000 to the grid.
        /// </summary>
        public void SetColumnLimit()
        {
            this.grid.qfc(1000);
        }

        public static Brush GetEmptyBrush()
        {
            return CrossTableHost.emptyBrush;
        }

        public event MouseButtonEventHandler GridMouseDown;

        /// <summary>
        /// Builds a three-row layout: the legend in the first auto-sized row, the toggle in the
        /// second, and the grid filling the remaining space in the third.
        /// </summary>
        public CrossTableHost()
        {
            this.Background = (Brush) this.FindResource(ResourceStrings.hzz(-1197684973));
            var root = new Grid();
            WpfUtil.AddGridRows(root, GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));
            this.legendControl = new CrossTableLegendControl();
            // Legend changes are forwarded as ColumnsDropped, carrying the legend's column list
            // unchanged.
            this.legendControl.LegendChanged += (sender, args) => this.RaiseColumnsDropped(args);
            this.legendControl.SelectionChanged += (sender, args) => this.RaiseSelectionChanged(args);
            WpfUtil.AddToGrid(this.legendControl, root, 0, 0, 1, 1);
            // The toggle is 9 units high and is placed between legend and grid.
            this.legendToggle = new LegendToggle
            {
                dje_z2JBAWNVK94EXL4Q_ejd = MoveDirection.Down,
                FocusVisualStyle = null,
                Height = 9.0,
                dje_zWUV4SJQZJVQQQKQ_ejd = ResourceStrings.hzz(-1197684746),
                dje_zZBDGGAGR5N5WJ6A_ejd = ResourceStrings.hzz(-1197684764)
            };
            WpfUtil.AddToGrid(this.legendToggle, root, 0, 1, 1, 1);
            this.grid = new CrossTableGrid
            {
                dje_z5G8UQXB582H4H6Z_ejd = true
            };
            this.grid.qif(this.OnGridMouseDown);
            this.grid.qgz(this.UnselectLegend);
            this.grid.qgx(this.OnColumnWidthChanged);
            // Cell formats come from the cross table for the dataset stored when the cell is
            // formatted.
            this.grid.qgr((column, row) => this.CrossTable().GetCellFormat(this.Dataset(), column, row));
            this.grid.qhn(this.IsRowHeaderColumn);
            this.grid.qgn(this.GetCellBackground);
            // Foreground callback: for metric cells with a gradient, switches the text to white
            // when ColorContrast.gdo returns true for the cell's gradient colour; otherwise
            // returns null.
            this.grid.qgp((column, row) =>
            {
                if (column > this.CrossTable().Rows.Count - 1)
                {
                    if (this.CrossTable().Metric?.BackgroundGradient != null)
                    {
                        var color = this.GetGradientColor(column, row);
                        if (color.HasValue && ColorContrast.gdo(color.Value))
                        {
                            return new SolidColorBrush(Colors.White);
                        }
                    }
                }
                return null;
            });
            // Every metric column shares MetricColumnWidth; row header columns take the width of
            // their matching cross table row.
            this.grid.qgl(column => column > this.CrossTable().Rows.Count - 1 ? this.CrossTable().MetricColumnWidth : this.CrossTable().Rows[column].Width);
            WpfUtil.AddToGrid(this.grid, root, 0, 2, 1, 1);
            this.Content = root;
        }

        /// <summary>
        /// Each Raise helper uses a null-conditional invoke, so raising with no subscribers does
        /// nothing.
        /// </summary>
        protected void RaiseLegendExpanded(EventArgs args)
        {
            this.LegendExpanded?.Invoke(this, args);
        }

        protected void RaiseLegendExpanded()
        {
            this.RaiseLegendExpanded(EventArgs.Empty);
        }

        protected void RaiseLegendCollapsed(EventArgs args)
        {
            this.LegendCollapsed?.Invoke(this, args);
        }

        protected void RaiseLegendCollapsed()
        {
            this.RaiseLegendCollapsed(EventArgs.Empty);
        }

        protected void RaiseColumnsDropped(ObjectEventArgs<List<DataGridColumn>> args)
        {
            this.ColumnsDropped?.Invoke(this, args);
        }

        protected void RaiseSelectionChanged(ObjectEventArgs<LegendItemTag> args)
        {
            this.SelectionChanged?.Invoke(this, args);
        }

        protected void RaiseColumnWidthChanged(ObjectEventArgs<int> args)
        {
            this.ColumnWidthChanged?.Invoke(this, args);
        }

        protected void RaiseColumnWidthChanged(int column)
        {
            this.RaiseColumnWidthChanged(new ObjectEventArgs<int>(column));
        }

        protected void RaiseGridMouseDown(MouseButtonEventArgs args)
        {
            this.GridMouseDown?.Invoke(this, args);
        }

        /// <summary>
        /// Forwards the grid's mouse down with its original arguments, so GridMouseDown listeners
        /// see this control as the sender.
        /// </summary>
        private void OnGridMouseDown(object sender, MouseButtonEventArgs args)
        {
            this.RaiseGridMouseDown(args);
        }
    }
}
