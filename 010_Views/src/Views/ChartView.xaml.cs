/*
 * Shows one chart as a window in a workspace and turns its menu commands into undoable model
 * changes. The constructor stores the chart, gives chartBody a ChartUndo wrapper for it, binds
 * contentHost to this view and sets the title and initial size. Context-menu handlers enable items
 * from project and chart state and pass commands to WorkArea or the clipboard. Sorting and style
 * commands all go through ApplyPropertyChanges, which sets properties by reflection, records the
 * old values for undo, and then either re-runs the model or only redraws, depending on whether the
 * change is visual only. CopyDataAsText writes the chart's first output dataset as tab-separated
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    /// <summary>
    /// Interaction logic for ChartView.xaml
    /// </summary>
    internal sealed partial class ChartView : WorkspaceObjectControl
    {
        #region Private members

        /// <summary>
        /// Backing field for IsSelected; the setter also copies the value to the title bar and
        /// switches the border shadow.
        /// </summary>
        private bool _IsSelected;

        private Chart _chart;

        #endregion Private members

        #region Public methods

        public ChartView(Workspace workspace) : base(workspace)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chart is stored before chartBody and contentHost are bound, so GetChart and
        /// ModelObject already return it when they are bound; ChartUndo pairs the same chart with
        /// the current project from WorkArea.
        /// </summary>
        public ChartView(Chart chart, Workspace workspace) : this(workspace)
        {
            InitializeTitleBar(titleBar);

            SetChart(chart);

            Workspace = workspace;

            chartBody.SetChart(new ChartUndo(WorkArea.GetProject(), chart));

            contentHost.Bind(this);

            Title = chart.Name;

            SetInitialSize(chart);
        }

        public Chart GetChart()
        {
            return _chart;
        }

        private void SetChart(Chart value)
        {
            _chart = value;
        }

        /// <summary>
        /// A click on the title first clears any object selected inside the chart body, then lets
        /// the base class handle the click.
        /// </summary>
        protected override void OnTitleMouseDown(MouseButtonEventArgs e)
        {
            chartBody.SelectObject(null);

            base.OnTitleMouseDown(e);
        }

        private void ctrlMenuContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Menu items are enabled again on each opening: closing other tabs needs several tabs,
            // copying the image needs a valid transformation state, and copying data needs valid
            // transformation output, read through a cast to TransformationBase.
            MultipleTabsMenuItem.IsEnabled = WorkArea.GetProject().HasMultipleTabs;
            CopyImageMenuItem.IsEnabled = GetChartState().IsTransformationValid();
            CopyDataMenuItem.IsEnabled = ((TransformationBase)GetChart().Transformation).IsOutputValid;
        }

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WorkArea.OpenSelected();
        }

        private void CopyDataMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopyDataAsText();
        }

        private void MiCopyChartToClipboard_Click(object sender, RoutedEventArgs e)
        {
            CellFormatter.CopyImageToClipboard(chartBody.GetChartCanvas());
        }

        /// <summary>
        /// This handler starts editing the title in the title bar; it does not reload chart data.
        /// </summary>
        private void RefreshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            titleBar.BeginEdit();
        }

        private void MultipleTabsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WorkArea.CloseOtherTabs();
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WorkArea.CloseCurrentTab();
        }

        private void ChartStudio_CurrentSeriesSelectedChanging(object sender, CancelableEventArgs e)
        {
            // For series selection the chart is attached as the model object before the cancelable
            // change is raised, so handlers can see which chart it belongs to.
            e.SetModelObject(GetChart());
            OnSelectionChanging(e);
        }

        private void ChartStudio_CurrentSeriesSelectedChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        /// <summary>
        /// Category selection changes are raised without attaching a model object.
        /// </summary>
        private void ChartStudio_CurrentCategorySelectedChanging(object sender, CancelableEventArgs e)
        {
            OnSelectionChanging(e);
        }

        public object GetSelectedObject()
        {
            return chartBody.GetObjectSelected();
        }

        public void SetSelectedObject(object value)
        {
            chartBody.SelectObject(value);
        }

        #endregion Public methods

        #region Public properties

        public override bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // When selected, the border gets an orange drop shadow two units deep at 315
                // degrees; deselecting removes the effect.
                _IsSelected = value;
                titleBar.IsSelected = _IsSelected;
                if (_IsSelected)
                {
                    border.Effect = new DropShadowEffect()
                    {
                        Color = (Color)FindResource("MorphMediumOrangeColor"), ShadowDepth = 2, Direction = 315
                    };
                }
                else
                {
                    border.Effect = null;
                }
            }
        }

        public override ModelObject ModelObject
        {
            get { return GetChart(); }
        }

        public ChartState GetChartState()
        {
            return chartBody.GetChartState();
        }

        #endregion Public properties

        #region Sizing properties

        public override int MinWidth
        {
            get { return 50; }
        }

        public override int MinHeight
        {
            get
            {
                // Forces a layout pass so the desired height that MinContentHeight measures
                // reflects the current content.
                UpdateLayout();

                return TitleHeight + MinContentHeight;
            }
        }

        /// <summary>
        /// Passes true to StartRefreshAfterLiveDataSelected, while RefreshContent passes false;
        /// both then refresh contentHost's trees, and a minimized view also snaps its height to
        /// MinHeight.
        /// </summary>
        public override void Refresh()
        {
            chartBody.StartRefreshAfterLiveDataSelected(true);
            contentHost.RefreshTrees();

            if (IsMinimized)
            {
                // Change the displayed height to the minheight
                Height = MinHeight;
            }
        }

        public void RefreshContent()
        {
            chartBody.StartRefreshAfterLiveDataSelected(false);
            contentHost.RefreshTrees();
        }

        public override int MinContentHeight
        {
            get
            {
                // Measures contentHost at the view width minus 20 and adds ContentPanel's top and
                // bottom margins, truncating to int; for example, a desired height of 180.6 with
                // margins of 5 and 5 gives 190.
                return (int)(WpfUtil.GetElementDesiredHeight(contentHost, Width - 20) +
                    ContentPanel.Margin.Top + ContentPanel.Margin.Bottom);
            }
        }

        #endregion Sizing properties

        #region AddIn points

        public override System.Windows.UIElement ContentControl => chartBody;

        #endregion

        #region Menus

        #region Category

        /// <summary>
        /// Clears all six sort-related properties of the first category in one call, so they share
        /// one ChangeList and one undo action; only Categories[0] is touched.
        /// </summary>
        public void ResetSorting()
        {
            List<Tuple<string, object>> properties = new List<Tuple<string, object>>();
            properties.Add(new Tuple<string, object>("ColumnName", string.Empty));
            properties.Add(new Tuple<string, object>("CategorySortType", CategorySortType.DefaultOrder));
            properties.Add(new Tuple<string, object>("SortOrder", SortOrder.None));
            properties.Add(new Tuple<string, object>("ValueColumnName", null));
            properties.Add(new Tuple<string, object>("SeriesSortedByColumnName", string.Empty));
            properties.Add(new Tuple<string, object>("SeriesSortedByAggregation", Aggregation.Count));

            ApplyPropertyChanges(GetChart().Categories[0], properties, false);
        }

        /// <summary>
        /// Keeps the default category order and applies only the given direction.
        /// </summary>
        public void SortCategories(SortOrder sortOrder)
        {
            List<Tuple<string, object>> properties = new List<Tuple<string, object>>();
            properties.Add(new Tuple<string, object>("CategorySortType", CategorySortType.DefaultOrder));
            properties.Add(new Tuple<string, object>("SortOrder", sortOrder));

            ApplyPropertyChanges(GetChart().Categories[0], properties, false);
        }

        /// <summary>
        /// Sorts categories by a series' values; ValueColumnName receives the Series object itself,
        /// not a column name string.
        /// </summary>
        public void SortSeries(Series series, SortOrder sortOrder)
        {
            List<Tuple<string, object>> properties = new List<Tuple<string, object>>();
            properties.Add(new Tuple<string, object>("CategorySortType", CategorySortType.SeriesValueOrder));
            properties.Add(new Tuple<string, object>("ValueColumnName", series));
            properties.Add(new Tuple<string, object>("SortOrder", sortOrder));

            ApplyPropertyChanges(GetChart().Categories[0], properties, false);
        }

        public void SetSeriesStyle(Series series, SeriesStyle seriesStyle)
        {
            SetPropertyValue(series, "SeriesStyle", seriesStyle, false);
        }

        /// <summary>
        /// Wraps a single property change as a one-item list, so it follows the same undo, logging
        /// and refresh path as batch changes.
        /// </summary>
        public void SetPropertyValue(object categoryObject, string propertyName, object propertyValue, bool edited)
        {
            ApplyPropertyChanges(categoryObject, new List<Tuple<string, object>>() { new Tuple<string, object>(propertyName, propertyValue) }, edited);
        }

        /// <summary>
        /// Changes are applied in list order. Each property's current value is read by reflection
        /// before the new value is set, so the ChangeList can restore every property when the
        /// change is undone.
        /// </summary>
        public void ApplyPropertyChanges(object categoryObject, List<Tuple<string, object>> properties, bool edited)
        {
            ChangeList propertyChanged = new ChangeList(categoryObject, GetChart());

            foreach (Tuple<string, object> property in properties)
            {
                // Remember the previous value
                propertyChanged.SetPreviousValue(property.Item1, ReflectionUtil.GetPropertyValue(categoryObject, property.Item1), property.Item2);

                // Performs the actual setting of the value
                ReflectionUtil.SetPropertyValue(categoryObject, property.Item1, property.Item2);
            }

            // Store this in the undo stack and update the chart
            WorkArea.AddUndoAction(new CommandAction(WorkArea, propertyChanged, GetChart()));
            // The change is logged and the workspace is updated before the edited flag and
            // invalidation below are applied.
            ActionLogger.LogChange(propertyChanged);
            WorkArea.UpdateWorkspaceIgnoreNotCachedButNoAutoRun();
            // Only callers that pass edited as true mark the chart's transformation as
            // user-edited.
            if (edited)
            {
                ((TransformationBase)GetChart().Transformation).IsEdited = true;
            }

            // A visual-only change skips invalidating the chart, resetting results and re-running;
            // it only redraws this view.
            bool visualOnly = propertyChanged.IsVisualOnly();
            if (!visualOnly)
            {
                GetChart().Invalidate();
            }

            // The query switcher is marked as modified by the user in both the visual and
            // non-visual cases.
            WorkArea.GetQuerySwitcher().SetModifiedByUser();
            if (!visualOnly)
            {
                WorkArea.ResetResults();
                WorkArea.RefreshAll();
                // After results are reset and views refreshed, the whole model is re-run only when
                // the project has AutoRun enabled.
                if (WorkArea.GetProject().AutoRun)
                {
                    ModelRunner.RunAll();
                }
            }
            else
            {
                RefreshContent();
            }
        }

        private void CopyDataAsText()
        {
            try
            {
                // Nothing is copied when there is no dataset or it has no fields.
                Dataset ds = ((TransformationBase)GetChart().Transformation).FirstOutput.Dataset;

                if (ds == null || !ds.FieldNames.Any())
                {
                    return;
                }

                // Large copies ask for confirmation when rows times fields reaches 100000; for
                // example, 10000 rows with 10 fields asks, while 9999 rows with 10 fields copies
                // straight away.
                if ((ds.Length * ds.FieldNames.Length >= 100000) &&
                    (!DialogService.OKCancel("You've chosen to copy a large amount of data to the clipboard. This could take a while. Proceed?", null)))
                {
                    return;
                }

                // The wait cursor is cleared in finally, so it is reset on return, on cancel and
                // on error.
                Mouse.OverrideCursor = Cursors.Wait;

                // Maps each source column name to the dataset field index and the source Column,
                // whose Format is used for cell text; columns are written in the dictionary's
                // enumeration order.
                var columnIndexAndColumn = new Dictionary<string, Tuple<int, Column>>();

                var fieldNames = ds.FieldNames.ToList();

                // Check that the category is mapped before grabbing the column index
                if (!GetChart().Categories[0].IsMissing)
                {
                    // ColumnNameMapping translates the chart object and its "ColumnName" property
                    // into the field name in the output dataset, and IndexOf finds that field's
                    // position.
                    var key = GetChart().Transformation.ColumnNameMapping[new Tuple<object, string>(GetChart().Categories[0], "ColumnName")];

                    columnIndexAndColumn.Add(GetChart().Categories[0].ColumnName, new Tuple<int, Column>(fieldNames.IndexOf(key),
                        (GetChart().SourceTable.Columns).FindByKey(GetChart().Categories[0].ColumnName)));
                }

                foreach (var series in GetChart().Series)
                {
                    // The ContainsKey check skips a series whose column is already listed, for
                    // example one that uses the category column, so each column appears only once.
                    if (!series.IsMissing && !columnIndexAndColumn.ContainsKey(series.ColumnName))
                    {
                        var key = GetChart().Transformation.ColumnNameMapping[new Tuple<object, string>(series, "ColumnName")];

                        columnIndexAndColumn.Add(series.ColumnName, new Tuple<int, Column>(fieldNames.IndexOf(key), 
                            (GetChart().SourceTable.Columns).FindByKey(series.ColumnName)));
                    }
                }

                StringBuilder sbAllText = new StringBuilder();
                int count = 0;
                foreach (var keyValuePair in columnIndexAndColumn)
                {
                    sbAllText.Append(keyValuePair.Key);

                    // Tabs separate columns, with none after the last one.
                    if (++count < columnIndexAndColumn.Count)
                    {
                        sbAllText.Append('\t');
                    }
                }

                // A newline is added before a row only when the builder already holds text, so
                // rows follow the header line.
                for (int row = 0; row <= ds.Length - 1; row++)
                {
                    if (sbAllText.Length > 0)
                    {
                        sbAllText.Append(Environment.NewLine);
                    }

                    count = 0;
                    foreach (var keyValuePair in columnIndexAndColumn)
                    {
                        // Each cell is read by field index and row, then formatted with its source
                        // column's Format.
                        string text = ContractsUtil.GetCellText(ds.RefCell(keyValuePair.Value.Item1, row), keyValuePair.Value.Item2.Format);

                        // Escape newlines
                        text = text.Replace("\n", @"\n");

                        sbAllText.Append(text);

                        if (++count < columnIndexAndColumn.Count)
                        {
                            sbAllText.Append('\t');
                        }
                    }
                }

                string textToCopy = sbAllText.ToString();
                // The clipboard is only set when some text was built.
                if (!string.IsNullOrEmpty(textToCopy))
                {
                    CellFormatter.CopyTextToClipboard(textToCopy);
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged and shown as an error dialog instead of being passed on to
                // the caller.
                ActionLogger.LogException(ex, null);

                DialogService.Error("Error copying to clipboard: " + ex.Message, null);
            }
            finally { Mouse.OverrideCursor = null; }
        }
        #endregion Category
        #endregion Menus
    }
}
