using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Charting;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Lists the series of a chart and allows adding, editing and removing them.
    /// </summary>
    internal sealed class ChartSeriesListView : UserControl
    {
        /// <summary>
        /// The outer grid.
        /// </summary>
        private readonly Grid grid;

        /// <summary>
        /// Add new series button image.
        /// </summary>
        private ImageLabel addButton;

        /// <summary>
        /// The current meta-dataset.
        /// </summary>
        private MetaDataset metaDataset;

        /// <summary>
        /// The current context chart.
        /// </summary>
        private ChartCore chart;

        /// <summary>
        /// The current color palette to use.
        /// </summary>
        private ColorPalette palette;

        /// <summary>
        /// Event that tells whether the value of the control has changed.
        /// </summary>
        private EventHandler seriesListChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSeriesListView"/> class.
        /// </summary>
        public ChartSeriesListView()
        {
            grid = new Grid();
            // Column 0 stretches for the series buttons, and column 1 sizes to the remove buttons.
            WpfUtil.AddGridColumns(grid, new GridLength(1d, GridUnitType.Star), GridLength.Auto);
            Content = grid;
        }

        /// <summary>
        /// Gets the current meta-set.
        /// </summary>
        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        /// <summary>
        /// Sets the current meta-set.
        /// </summary>
        public void SetMetaDataset(MetaDataset d)
        {
            metaDataset = d;
        }

        /// <summary>
        /// Gets the context chart.
        /// </summary>
        public ChartCore GetChart()
        {
            return this.chart;
        }

        /// <summary>
        /// Sets the context chart.
        /// </summary>
        public void SetChart(ChartCore d)
        {
            this.chart = d;
        }

        /// <summary>
        /// Gets the current color palette.
        /// </summary>
        public ColorPalette GetPalette()
        {
            return this.palette;
        }

        /// <summary>
        /// Sets the current color palette.
        /// </summary>
        public void SetPalette(ColorPalette d)
        {
            this.palette = d;
        }

        /// <summary>
        /// Refreshes fields to be displayed.
        /// </summary>
        public void Rebuild()
        {
            // Rows are appended on every rebuild, so both children and row definitions must be
            // cleared or the grid would keep growing.
            this.grid.Children.Clear();
            grid.RowDefinitions.Clear();
            if (GetChart().Series.Any())
            {
                foreach (Series series in GetChart().Series)
                {
                    WpfUtil.AddGridRow(grid);

                    var seriesButton = new SeriesItemButton();
                    seriesButton.dwz(series);
                    seriesButton.Click += OnSeriesClick;
                    WpfUtil.AddToGrid(seriesButton, grid, 0, -1, 1, 1);

                    // The remove button carries its series in Tag, and the handler reads the
                    // series back from there instead of capturing the loop variable.
                    WpfUtil.AddToGrid(ControlFactory.lry(ImageResources.hic(LocalizedStrings.mal(977494393)), LocalizedStrings.mal(977468373),
                        null, null, 16d, 16d, null, null, HorizontalAlignment.Center, VerticalAlignment.Center, null, series,
                        delegate (object d, RoutedEventArgs e)
                        {
                            var button = (ImageButton)d;
                            var removeSerie = (Series)button.Tag;
                            // The list is rebuilt after removal because all rows are regenerated
                            // from the chart's series. Listeners are notified only after the
                            // rebuild.
                            GetChart().Series.Remove(removeSerie);
                            Rebuild();
                            OnSeriesListChanged(EventArgs.Empty);
                        }), grid, 1, -1, 1, 1);
                }
            }
            else
            {
                WpfUtil.AddGridRow(grid);
                // The hint spans both columns because there is no remove button in this row.
                WpfUtil.AddToGrid(ControlFactory.lsd("Choose a path to create a chart.", new Thickness(0.0, 10.0, 0.0, 5.0),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null), grid, 0, -1, 2, 1);
            }

            // The add button always gets its own final row, whether or not the chart has any
            // series.
            WpfUtil.AddGridRow(grid);

            addButton = ControlFactory.lrx("Add series", ImageResources.hic("Icons.AddBasic_116x.png"), null, null, 16d, 16d,
                new Thickness(0.0, 5.0, 0.0, 0.0), new Thickness(10.0, 5.0, 10.0, 5.0),
                HorizontalAlignment.Center, VerticalAlignment.Center, "Icons.AddBasic_16x.png",
                Orientation.Horizontal, null, OnAddSeriesClick);
            addButton.LabelOffset = 3;
            WpfUtil.AddToGrid(addButton, grid, 0, -1, 2, 1);
        }

        /// <summary>
        /// Adds a new chart series.
        /// </summary>
        private void OnAddSeriesClick(object d, RoutedEventArgs e)
        {
            // The new series reaches the chart only when the dialog returns true; a cancelled
            // dialog leaves the chart untouched.
            var newSeries = new Series();
            if (ChartSeriesDialog.ShowDialog(newSeries, GetMetaDataset(), GetPalette(), Window.GetWindow(this)))
            {
                GetChart().Series.Add(newSeries);
                Rebuild();
                OnSeriesListChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Edits the series of the clicked series button.
        /// </summary>
        private void OnSeriesClick(object d, RoutedEventArgs e)
        {
            var seriesButton = (SeriesItemButton)d;

            // The series is edited in place. Only the clicked button is refreshed, without a full
            // rebuild, since the rows and order stay the same.
            if (ChartSeriesDialog.ShowDialog(seriesButton.dwy(), GetMetaDataset(), GetPalette(), Window.GetWindow(this)))
            {
                seriesButton.dwx();
                OnSeriesListChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Determines if the series of the given chart differ from the ones in this control.
        /// </summary>
        /// <param name="d">Input chart to compare.</param>
        public bool HasChangedSeries(ChartCore d)
        {
            // SequenceEqual is order-sensitive: the same series in a different order, or a
            // different count, counts as changed. The comparer is constructed with true.
            return !Enumerable.SequenceEqual(d.Series, GetChart().Series, new SeriesComparer(true));
        }

        /// <summary>
        /// Event that tells whether the value of the control has changed.
        /// </summary>
        public event EventHandler SeriesListChanged
        {
            add { seriesListChanged = (EventHandler)Delegate.Combine(seriesListChanged, value); }
            remove { seriesListChanged = (EventHandler)Delegate.Remove(seriesListChanged, value); }
        }

        /// <summary>
        /// Raises the <see cref="SeriesListChanged"/> event.
        /// </summary>
        public void OnSeriesListChanged(EventArgs d)
        {
            var eventHandler = seriesListChanged;
            eventHandler?.Invoke(this, d);
        }
    }
}
