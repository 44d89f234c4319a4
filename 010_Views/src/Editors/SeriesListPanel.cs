/*
 * Shows one row per series of a chart: a wide button that opens that series' editor in the chart
 * host, and a small remove button. A final row holds the add button. The host and registry come in
 * through setters and must be set before RebuildSeriesButtons or any click handler runs, since
 * these use them directly. Adding or removing goes through the registry, rebuilds the whole grid
 * and then raises SeriesAdded or SeriesRemoved.
 */
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed class SeriesListPanel : UserControl
    {
        Grid MainGrid;
        ActionButton AddButton;
        /// <summary>
        /// Supplies the chart whose Series are listed and shows the series editor when a row is
        /// clicked.
        /// </summary>
        ChartHost Host;
        /// <summary>
        /// Receives the inserts and removals made from this panel.
        /// </summary>
        ChartEditorControl Registry;

        #region Events
        public event ObjectEventHandler<Series> SeriesAdded;
        public event ObjectEventHandler<Series> SeriesRemoved;
        #endregion

        #region Ctor

        public SeriesListPanel()
        {
            MainGrid = new Grid();
            // The star column holds the series buttons, and the auto column holds the remove
            // icons, sized to their content.
            MainGrid.AddGridColumns(new GridLength(1, GridUnitType.Star), GridLength.Auto);

            Content = MainGrid;
        }
        #endregion

        #region Public methods

        public ChartHost GetChartHost()
        {
            return Host;
        }

        public void SetChartHost(ChartHost host)
        {
            Host = host;
        }

        public ChartEditorControl GetSeriesRegistry()
        {
            return Registry;
        }

        public void SetSeriesRegistry(ChartEditorControl registry)
        {
            Registry = registry;
        }

        /// <summary>
        /// Returns null while no host is set.
        /// </summary>
        public ChartCore GetChart()
        {
            return GetChartHost()?.GetChart();
        }

        /// <summary>
        /// Rebuilds from scratch in the chart's Series order. Three series give four rows: three
        /// series rows and the add row. An empty chart gives a text row spanning both columns plus
        /// the add row.
        /// </summary>
        public void RebuildSeriesButtons()
        {
            MainGrid.Children.Clear();
            MainGrid.RowDefinitions.Clear();

            if (GetChart().Series.Any())
            {
                foreach (var ser in GetChart().Series)
                {
                    MainGrid.AddGridRow(null, null);

                    var button = new SeriesItem()
                    {
                        Text = ser.DisplayName,
                        ToolTip = ser.DisplayName,
                        Image = IconCatalog.GetImage(ser.Style)
                    };
                    button.SetButtonHeight(24);
                    button.SetButtonWidth(24);
                    button.Margin = new Thickness(0, 3, 5, 3);
                    button.Padding = new Thickness(3);
                    // The tag carries the series so OnSeriesItemSelected can recover it by
                    // casting.
                    button.Tag = ser;
                    button.ContentSpacing = 2;

                    // A missing series gets a warning icon but keeps its editor and remove
                    // buttons.
                    if (ser.IsMissing)
                    {
                        button.SetWarning(AppIcons.GetWarningIcon());
                    }

                    button.Click += new RoutedEventHandler(OnSeriesItemSelected);
                    button.AddToGrid(MainGrid, 0, -1);

                    // OnRemoveSeries reads the series back from the sender's Tag and casts the
                    // sender to ImageButton.
                    var imgRemove = ControlFactory.CreateIconButton(IconLibrary.GetImage(StringTable.Get(1647294133)), StringTable.Get(1647254323),
                        null, null, 16, 16, null, null, HorizontalAlignment.Center, VerticalAlignment.Center, null, ser, new RoutedEventHandler(OnRemoveSeries));
                    imgRemove.AddToGrid(MainGrid, 1, -1);
                }
            }
            else
            {
                MainGrid.AddGridRow(null, null);

                var tblNoSeries = ControlFactory.CreateTextBlock(StringTable.Get(1647254343), new Thickness(0, 10, 0, 5),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
                tblNoSeries.AddToGrid(MainGrid, 0, -1, 2);
            }

            MainGrid.AddGridRow(null, null);

            AddButton = ControlFactory.CreateActionButton(StringTable.Get(1647254444), IconLibrary.GetImage(StringTable.Get(1647254454)), null,
                    null, 16, 16, new Thickness(0, 5, 0, 0), new Thickness(10, 5, 10, 5), HorizontalAlignment.Center, VerticalAlignment.Center,
                    StringTable.Get(1647251031), Orientation.Horizontal, null, new RoutedEventHandler(OnAddSeries)
                );
            AddButton.DisplayStyle = 3;
            AddButton.AddToGrid(MainGrid, 0, -1, 2);
        }

        /// <summary>
        /// The Series overloads wrap the series in ObjectEventArgs and forward here.
        /// </summary>
        public void RaiseSeriesAdded(ObjectEventArgs<Series> e)
        {
            SeriesAdded?.Invoke(this, e);
        }

        public void RaiseSeriesAdded(Series series)
        {
            RaiseSeriesAdded(new ObjectEventArgs<Series>(series));
        }

        public void RaiseSeriesRemoved(ObjectEventArgs<Series> e)
        {
            SeriesRemoved?.Invoke(this, e);
        }

        public void RaiseSeriesRemoved(Series series)
        {
            RaiseSeriesRemoved(new ObjectEventArgs<Series>(series));
        }
        #endregion

        #region Private methods

        private void OnAddSeries(object sender, RoutedEventArgs e)
        {
            var newSeries = new Series();
            // The registry is updated and the list rebuilt before the event is raised, so
            // SeriesAdded handlers run after the rebuild.
            GetSeriesRegistry().InsertSeries(newSeries, -1);
            RebuildSeriesButtons();
            RaiseSeriesAdded(newSeries);
        }

        private void OnRemoveSeries(object sender, RoutedEventArgs e)
        {
            // Removing rebuilds every row, so the clicked button is discarded along with the rest.
            var ser = (Series)((ImageButton)sender).Tag;
            GetSeriesRegistry().RemoveSeries(ser);

            RebuildSeriesButtons();
            RaiseSeriesRemoved(ser);
        }

        private void OnSeriesItemSelected(object sender, RoutedEventArgs e)
        {
            var ser = (Series)((SeriesItem)sender).Tag;
            // Each click opens a new SeriesEditor for the clicked series on the current chart.
            GetChartHost().ShowEditor(new SeriesEditor(ser, GetChart()));
        }
        #endregion
    }
}
