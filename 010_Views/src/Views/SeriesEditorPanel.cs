/*
 * Lists the series of a ChartCore as rows that the user can edit or remove, with a button to add
 * more, and passes a dataset to the series dialog. SetChart must be called before
 * RebuildSeriesRows, and SetDataset before any dialog opens, because both are read through the
 * getters. Each add or remove changes the chart's Series list directly, rebuilds every row and
 * raises Changed. An edit changes the series in place and refreshes only its legend item.
 * DiffersFrom compares the current series list with another chart's.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Charting;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class SeriesEditorPanel : UserControl
    {
        #region Members

        private readonly Grid m_contentGrid;
        private IconLabel m_add;
        private MetaDataset m_dataset;
        private ChartCore m_chart;

        #endregion

        #region Constructor

        public SeriesEditorPanel()
        {
            m_contentGrid = new Grid();
            // Column 0 stretches to hold the legend items, and column 1 sizes to fit the remove
            // buttons.
            m_contentGrid.AddGridColumns([new GridLength(1, GridUnitType.Star), GridLength.Auto]);

            Content = m_contentGrid;
        } 

        #endregion

        #region Public Methods

        public MetaDataset GetDataset()
        {
            return m_dataset;
        }

        public void SetDataset(MetaDataset dataSet)
        {
            m_dataset = dataSet;
        }

        public ChartCore GetChart()
        {
            return m_chart;
        }

        public void SetChart(ChartCore chart)
        {
            m_chart = chart;
        }

        public void RebuildSeriesRows()
        {
            // Clearing both children and row definitions stops repeated rebuilds from piling up
            // rows or keeping controls of removed series.
            m_contentGrid.Children.Clear();
            m_contentGrid.RowDefinitions.Clear();

            if (GetChart().Series.Any())
            {
                foreach (var series in GetChart().Series)
                {
                    m_contentGrid.AddGridRow();
                    SeriesLegendItem seriesLegendItem = new();
                    seriesLegendItem.SetSeries(series);
                    // Every rebuild attaches the handler to a freshly created item, so handlers
                    // are not doubled on one control.
                    seriesLegendItem.Click += series_Handler;
                    seriesLegendItem.AddToGrid(m_contentGrid, 0, -1);

                    // The series is stored in the button's Tag, and removeButton_Handler reads it
                    // back to know which series to drop.
                    ControlFactory.CreateImageButton(
                                ResourceLoader.GetImage(IconResources.ITEM_REMOVE),
                                                                    LanguageResources.ChartSeriesListUserControl_Remove,
                                null, null, 16, 16, null, null, null, true,
                                HorizontalAlignment.Left, VerticalAlignment.Center, null,
                                tag: series,
                                clickHandler: removeButton_Handler
                        )
                    .AddToGrid(m_contentGrid
                    , 1
                    , -1
                    );
                }
            }
            else
            {
                // With no series, a single prompt text fills the row in place of legend items.
                m_contentGrid.AddGridRow();
                ControlFactory.CreateTextBlock(
                            LanguageResources.ChartSeriesListUserControl_ClickToAdd,
                            new Thickness(0, 10, 0, 5),
                            HorizontalAlignment.Stretch,
                            VerticalAlignment.Center, false, false
                        )
                        .AddToGrid(m_contentGrid
                        , 0
                        , -1
                        , 2
                        );
            }

            // The Add button row is appended whether or not any series exist, so it always sits
            // below the list.
            m_contentGrid.AddGridRow();
            m_add = ControlFactory.CreateImageTextButton(
                                LanguageResources.Add,
                                ResourceLoader.GetImage(IconResources.ITEM_ADD),
                                null,
                                null,
                                16,
                                16,
                                new Thickness(0, 5, 0, 0),
                                new Thickness(10, 5, 10, 5),
                                HorizontalAlignment.Center,
                                VerticalAlignment.Center,
                                ResourceStrings.ResolveString(548643164),
                                Orientation.Horizontal,
                                null,
                                add_Handler
                            );
            m_add.TextMargin = 3;
            m_add.AddToGrid(m_contentGrid
                                    , 0
                                    , -1
                                    , 2
                                    );
        }

        #endregion

        #region Event Handelers

        private void add_Handler(object sender, RoutedEventArgs e)
        {
            Series newSeries = new();
            // The colour is chosen against the existing series before the dialog opens, so the
            // dialog shows the new series already coloured.
            SeriesColorAssigner colorAssigner = new(GetChart().Series);
            colorAssigner.AssignSeriesColor(newSeries);

            // On cancel the new series is dropped, and the chart, the rows and the Changed event
            // are left untouched.
            if (ChartSeriesDialog.ShowDialog(newSeries, GetDataset(), Window.GetWindow(this)))
            {
                GetChart().Series.Add(newSeries);
                RebuildSeriesRows();
                OnChanged(EventArgs.Empty);
            }
        }

        private void removeButton_Handler(object sender, RoutedEventArgs e)
        {
            var series = (Series)((ImageButton)sender).Tag;
            GetChart().Series.Remove(series);
            RebuildSeriesRows();
            OnChanged(EventArgs.Empty);
        }

        private void series_Handler(object sender, RoutedEventArgs e)
        {
            var seriesLegendItem = (SeriesLegendItem)sender;
            // IndexOf returns -1 when the item's series is no longer in the chart, and the range
            // check in EditSeries then rejects it.
            int index = GetChart().Series.IndexOf(seriesLegendItem.GetSeries());
            EditSeries(index);
        }
        
        #endregion

        #region Public Methods

        public void EditSeries(int index)
        {
            // Example: with 3 series the bounds are 0 and 2; with no series the upper bound is -1.
            if (NumberUtil.IsBetween(index, 0, GetChart().Series.Count - 1))
            {
                Series series = GetChart().Series[index];
                if (ChartSeriesDialog.ShowDialog(series, GetDataset(), Window.GetWindow(this)))
                {
                    // The Series object is edited in place and stays in the list, so refreshing
                    // its one legend item is enough and no rebuild is needed.
                    var itemToEdit = m_contentGrid.Children.OfType<SeriesLegendItem>().SingleOrDefault(x => x.GetSeries() == series);
                    itemToEdit?.RefreshView();
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        public bool DiffersFrom(ChartCore chart)
        {
            // SequenceEqual compares position by position, so the same series in a different order
            // count as a difference.
            return !chart.Series.SequenceEqual(GetChart().Series, new SeriesComparer(true));   
        }

        #endregion

        #region Events

        public event EventHandler? Changed;

        public void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        #endregion

    }
}
