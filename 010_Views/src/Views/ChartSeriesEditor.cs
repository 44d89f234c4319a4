/*
 * Edits the series list held by a chart. Rebuild lays out one row per series in a two-column grid:
 * the left column has a button that opens the series dialog, and the right has a delete image
 * button. A full-width add button always comes last. The chart, dataset and palette must be set
 * through their setters before Rebuild runs, because Rebuild and the click handlers read them back
 * through the getters. Adding, deleting or accepting an edit changes the chart's Series collection
 * directly and then raises SeriesChanged. HasChanges compares that collection, in order, with
 * another chart's series.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Charting;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Configuration;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class ChartSeriesEditor : UserControl
    {

        private readonly Grid layoutGrid;

        /// <summary>
        /// Replaced on every Rebuild, so only the button from the latest layout is kept here.
        /// </summary>
        private ActionButton2 addSeriesButton;

        private MetaDataset metaDataset;

        private ChartCore chart;

        private ColorPalette colorPalette;

        /// <summary>
        /// Raised after a series is added, removed or edited through this control, not when the
        /// chart's collection is changed from elsewhere.
        /// </summary>
        public event EventHandler SeriesChanged;

        public ChartSeriesEditor()
        {
            layoutGrid = new Grid();
            // Column 0 stretches to fill the width for the series buttons, and column 1 sizes to
            // its content, the delete buttons.
            WpfUtil.AddGridColumns(layoutGrid, new GridLength[]
                {
                    new GridLength(1, GridUnitType.Star),
                    GridLength.Auto
                });
            Content = layoutGrid;
        }

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset b)
        {
            metaDataset = b;
        }

        public ChartCore GetChart()
        {
            return chart;
        }

        public void SetChart(ChartCore b)
        {
            chart = b;
        }

        public ColorPalette GetColorPalette()
        {
            return colorPalette;
        }

        public void SetColorPalette(ColorPalette b)
        {
            colorPalette = b;
        }

        public void Rebuild()
        {
            // Clearing both children and row definitions first means repeated calls don't stack
            // duplicate rows; each call rebuilds from the chart's current Series.
            layoutGrid.Children.Clear();
            layoutGrid.RowDefinitions.Clear();
            if (GetChart().Series.Any())
            {
                foreach (Series series in GetChart().Series)
                {
                    WpfUtil.AddGridRow(layoutGrid, null, null);
                    SeriesButton seriesButton = new SeriesButton();
                    seriesButton.SetSeries(series);
                    seriesButton.Click += OnSeriesButtonClick;
                    WpfUtil.AddToGrid(seriesButton, layoutGrid, 0, -1, 1, 1);
                    ImageSource deleteImage = ImageLoader.GetImage(ResourceStrings.Get(-1197648657));
                    string deleteToolTip = ResourceStrings.Get(-1197685991);
                    // The series is handed to the factory together with OnDeleteSeriesClick, which
                    // reads it back from the button's Tag, so no row index has to be tracked.
                    WpfUtil.AddToGrid(ControlFactory.CreateImageButton(deleteImage, deleteToolTip, null, null, 16.0, 16.0, null, null, null, true, HorizontalAlignment.Center, VerticalAlignment.Center, null, series, OnDeleteSeriesClick), layoutGrid, 1, -1, 1, 1);
                }
            }
            else
            {
                // With no series, one info text spanning both columns takes the place of the
                // series rows.
                WpfUtil.AddGridRow(layoutGrid, null, null);
                WpfUtil.AddToGrid(ControlFactory.CreateInfoText(ResourceStrings.Get(-1197686003), new Thickness?(new Thickness(0.0, 10.0, 0.0, 5.0)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null), layoutGrid, 0, -1, 2, 1);
            }
            // The add button always gets its own last row, whether or not any series exist.
            WpfUtil.AddGridRow(layoutGrid, null, null);
            string text = ResourceStrings.Get(-1197685846);
            ImageSource imageSource = ImageLoader.GetImage(ResourceStrings.Get(-1197668519));
            Thickness? margin = new Thickness?(new Thickness(0.0, 5.0, 0.0, 0.0));
            Thickness? padding = new Thickness?(new Thickness(10.0, 5.0, 10.0, 5.0));
            // The new series is added only if the dialog is accepted; cancelling discards it and
            // leaves the chart untouched.
            RoutedEventHandler handler = delegate(object sender, RoutedEventArgs e)
            {
                Series newSeries = new Series();
                if (ChartSeriesDialog.ShowDialog(newSeries, GetMetaDataset(), GetColorPalette(), Window.GetWindow(this)))
                {
                    GetChart().Series.Add(newSeries);
                    // Rebuild runs before the event, so listeners see a grid that already shows
                    // the new series.
                    Rebuild();
                    OnSeriesChanged(EventArgs.Empty);
                }
            };
            addSeriesButton = ControlFactory.CreateImageLabelButton(text, imageSource, null, null, 16.0, 16.0, margin, padding, HorizontalAlignment.Center, VerticalAlignment.Center, ResourceStrings.Get(-1197651245), Orientation.Horizontal, null, handler);
            addSeriesButton.Variant = 3;
            WpfUtil.AddToGrid(addSeriesButton, layoutGrid, 0, -1, 2, 1);
        }

        private void OnDeleteSeriesClick(object b, RoutedEventArgs d)
        {
            Series series = (Series)((ImageButton)b).Tag;
            GetChart().Series.Remove(series);
            Rebuild();
            OnSeriesChanged(EventArgs.Empty);
        }

        private void OnSeriesButtonClick(object b, RoutedEventArgs d)
        {
            Series series = ((SeriesButton)b).GetSeries();
            // Goes through EditSeries, so clicks and external callers share one lookup and
            // notification path.
            EditSeries(series);
        }

        /// <summary>
        /// Finds the row's button by reference first, then by SeriesComparer(false), so an equal
        /// copy from a caller also matches. If no row matches, nothing opens and no event fires.
        /// </summary>
        public void EditSeries(Series b)
        {
            Series series = b;
            SeriesButton seriesButton = layoutGrid.Children.OfType<SeriesButton>()
                .FirstOrDefault(s => ReferenceEquals(s.GetSeries(), series))
                ?? layoutGrid.Children.OfType<SeriesButton>()
                .FirstOrDefault(s => new SeriesComparer(false).Equals(s.GetSeries(), series));
            if (seriesButton == null)
            {
                return;
            }
            // The dialog edits the series object in place, so on acceptance only that row's button
            // is refreshed instead of rebuilding the grid.
            if (ChartSeriesDialog.ShowDialog(seriesButton.GetSeries(), GetMetaDataset(), GetColorPalette(), Window.GetWindow(this)))
            {
                seriesButton.Refresh();
                OnSeriesChanged(EventArgs.Empty);
            }
        }

        public bool HasChanges(ChartCore b)
        {
            // SequenceEqual is order-sensitive and uses a comparer built with true, unlike the
            // false used in EditSeries. For example, the same two series in swapped order count as
            // a change.
            return !b.Series.SequenceEqual(GetChart().Series, new SeriesComparer(true));
        }

        public void OnSeriesChanged(EventArgs b)
        {
            SeriesChanged?.Invoke(this, b);
        }
    }
}
