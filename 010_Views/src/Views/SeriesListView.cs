/*
 * Shows a chart's series as a two-column grid: each series gets a row with a wide button showing
 * its name and image, plus a trash button to its right. A last row always holds a centred add
 * button. If there are no series, a wrapped message spanning both columns replaces the series
 * rows. SetChartSource supplies the chart and rebuilds the rows. A presenter must be set with
 * SetPresenter before any button is clicked, because every click handler calls through it. Add and
 * remove clicks then raise ChangeRequested but do not rebuild the rows themselves.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Control used to display the series of a chart.
    /// </summary>
    internal sealed class SeriesListView : System.Windows.Controls.UserControl
    {
        
        private Grid grid;
        private ActionButton addButton;
        /// <summary>
        /// Null until SetChartSource is called; GetChart dereferences it, so RebuildSeriesRows must
        /// not run before a source is set.
        /// </summary>
        private ChartView chartSource;
        private dje_qNX7DF738H7KYXJ5MDDNAKTBYHNMXG8QFRTGDV3MDY27BRM4NNRY4JM4S35USBN3U3A252XF8YRA9X_ejd presenter;

        /// <summary>
        /// Constructor for the SeriesListView
        /// </summary>
        public SeriesListView()
        {
            this.grid = new Grid();

            // Column 0 is star-sized so series buttons take the remaining width, and column 1 is
            // auto-sized to fit the remove buttons.
            WpfUtil.AddGridColumns(
                this.grid,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto);

            this.Content = grid;
        }

        /// <summary>
        /// Accesses the presenter associated with this control.
        /// </summary>
        public dje_qNX7DF738H7KYXJ5MDDNAKTBYHNMXG8QFRTGDV3MDY27BRM4NNRY4JM4S35USBN3U3A252XF8YRA9X_ejd GetPresenter() { return this.presenter; }

        /// <summary>
        /// Updates the presenter associated with this control.
        /// </summary>
        public void SetPresenter(dje_qNX7DF738H7KYXJ5MDDNAKTBYHNMXG8QFRTGDV3MDY27BRM4NNRY4JM4S35USBN3U3A252XF8YRA9X_ejd newPresenter) { this.presenter = newPresenter; }

        /// <summary>
        /// Loads the content of the control using the
        /// underlying chart data.
        /// </summary>
        public void RebuildSeriesRows()
        {
            // clear all
            this.grid.Children.Clear();
            // Rows are cleared along with the children so repeated rebuilds do not pile up empty
            // row definitions.
            this.grid.RowDefinitions.Clear();
            if (this.GetChart().Series.Any())
            {
                foreach (Morph.CSContracts.Charting.Series series in this.GetChart().Series)
                {
                    // The row is added before its buttons, so RowDefinitions.Count - 1 is this
                    // series' row index; for example, the third series makes the count 3 and lands
                    // in row 2.
                    this.grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    
                    TransformationButton seriesButton = new TransformationButton();
                    seriesButton.pii(series.DisplayName);
                    seriesButton.ToolTip = series.DisplayName;
                    seriesButton.Image = jn.esl(series.Style);
                    seriesButton.pic(24);
                    seriesButton.pie(24);
                    seriesButton.Margin = new Thickness(5, 3, 5, 3);
                    seriesButton.Padding = new Thickness(3);
                    // The series rides in Tag so the shared click logic can recover it from the
                    // sender instead of capturing loop state.
                    seriesButton.Tag = series;
                    seriesButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    seriesButton.dje_qH27VBKF5MNLE3F4GZXPXCZPEPS_ejd = 2;

                    // Missing series get an extra visual marker; other series keep the default
                    // look.
                    if (series.IsMissing)
                    {
                        seriesButton.pig(AppContext.amx());
                    }

                    seriesButton.Click += delegate (object sender, RoutedEventArgs args)
                    {
                        // Reads the series back from the clicked button's Tag, matching what was
                        // stored for that row.
                        Morph.CSContracts.Charting.Series clickedSeries = (Morph.CSContracts.Charting.Series)((TransformationButton)sender).Tag;
                        this.GetPresenter().btj().kct(new dje_qJCEACZRHNL8DU776946QPSB72ZJA379ATKJZJJAHC4V5TQWMEVYSVDH84MBT3TBLR8K4SNZEDNKGS_ejd(clickedSeries));
                    };
                    // Column 0, spanning one column and one row, on the row just added.
                    WpfUtil.AddToGrid(seriesButton, this.grid, 0, this.grid.RowDefinitions.Count - 1, 1, 1);

                    // Add remove button to grid
                    ImageButton removeButton = new ImageButton()
                    {
                        ToolTip = MorphResources.RemoveSeriesTT,
                        Image = AppContext.amq(ImageConstants.Trash_16x),
                        ImageWidth = 16,
                        ImageHeight = 16,
                        Tag = series,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    // All remove buttons share one handler, which tells them apart by their Tag.
                    removeButton.Click += this.OnRemoveSeriesClick;

                    // Column 1 of the same row, beside the series button.
                    WpfUtil.AddToGrid(removeButton, this.grid, 1, this.grid.RowDefinitions.Count - 1, 1, 1);
                }
            }
            else
            {
                this.grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                // Spans both columns so the message can use the full width when there are no
                // series.
                WpfUtil.AddToGrid(
                    new TextBlock()
                    {
                        Margin = new Thickness(10, 10, 10, 5),
                        Text = MorphResources.ChartOptionsNoSeries,
                        TextWrapping = TextWrapping.Wrap
                    },
                    this.grid,
                    0,
                    -1,
                    2,
                    1);
            }

            // The add row always comes after the series rows or the message; with two series,
            // those use rows 0 and 1 and the add button sits in row 2.
            this.grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // A new add button is made on each rebuild; the previous one was dropped by
            // Children.Clear, so the field always refers to the one currently shown.
            this.addButton = new ActionButton()
            {
                dje_q7D2FVV9WGU2UZF9UN9NBGE4XE2_ejd = "3",
                Image = AppContext.amq(ImageConstants.Add_16x),
                dje_qLRSDXXV43U55XWJAYUCCSW4LXW_ejd = 16,
                dje_qHPYEZBLJZGSVAE4KQJPAUNJ27X_ejd = 16,
                Margin = new Thickness(0, 10, 5, 0),
                dje_q2BASK8N93KC845WNZ4L2J3Z723_ejd = 3,
                Padding = new Thickness(10, 5, 10, 5),
                Template = (ControlTemplate)FindResource("border10RadiusHover"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            this.addButton.Click += this.OnAddSeriesClick;
            // Spans both columns so the centred button sits under the whole list.
            WpfUtil.AddToGrid(this.addButton, this.grid, 0, this.grid.RowDefinitions.Count - 1, 2, 1);
        }

        private void OnAddSeriesClick(object sender, RoutedEventArgs e)
        {
            // The presenter call comes first, so ChangeRequested is raised only after it returns.
            this.GetPresenter().btj().gdj().oqh();
            this.OnChangeRequested(EventArgs.Empty);
        }

        private void OnRemoveSeriesClick(object sender, RoutedEventArgs e)
        {
            // The sender is always one of the remove buttons built above, so the cast and Tag
            // lookup give that row's series.
            Morph.CSContracts.Charting.Series series = (Morph.CSContracts.Charting.Series)((ImageButton)sender).Tag;
            this.GetPresenter().btj().gdj().oqk(series);
            this.OnChangeRequested(EventArgs.Empty);
        }

        /// <summary>
        /// Accesses the underlying chart object
        /// </summary>
        private Morph.CSContracts.Chart GetChart() { return this.chartSource.GetChart(); }

        /// <summary>
        /// Accesses the underyling chart data display element.
        /// </summary>
        public ChartView GetChartSource() { return this.chartSource; }

        /// <summary>
        /// Updates the underlying chart data display and updates
        /// the view with the provided value.
        /// </summary>
        public void SetChartSource(ChartView newChartSource)
        {
            this.chartSource = newChartSource;
            // Rebuilds at once from the new source, so the value passed must be non-null and able
            // to return a chart.
            this.RebuildSeriesRows();
        }

        /// <summary>
        /// Raised after a series has been added or removed.
        /// </summary>
        public event EventHandler ChangeRequested;

        /// <summary>
        /// Raises the ChangeRequested event.
        /// </summary>
        protected void OnChangeRequested(EventArgs e) { ChangeRequested?.Invoke(this, e); }
    }
}
