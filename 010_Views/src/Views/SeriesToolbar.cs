/*
 * Builds a two-column grid that lists a chart's series. Each series gets one row, with an edit
 * button and a remove button, and an Add Series link sits at the bottom. SetSource stores the
 * chart window and rebuilds at once. Every click handler reaches the work area through
 * GetController().GetEditorHost(), so SetController must run before any button is clicked. Remove
 * and Add change the work area and raise Changed, but they do not rebuild this grid, so the list
 * stays as it was until RebuildSeries or SetSource runs again.
 */
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Controls;

namespace Views
{
    internal sealed class SeriesToolbar : System.Windows.Controls.UserControl
    {
        public SeriesToolbar() : base()
        {
            this.grid = new System.Windows.Controls.Grid();
            // The first column is star-sized and holds the series buttons. The second is Auto and
            // holds the remove buttons.
            Morph.CSContracts.Util.WpfUtil.AddGridColumns(this.grid, new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star), System.Windows.GridLength.Auto);
            this.Content = this.grid;
        }

        private System.Windows.Controls.Grid grid;
        private IconTextItem addSeriesButton;
        private ChartWindow source;
        private ChartEditorPage controller;
        public ChartEditorPage GetController()
        {
            return this.controller;
        }
        public void SetController(ChartEditorPage controller)
        {
            this.controller = controller;
        }
        /// <summary>
        /// Clears both the children and the row definitions first, so repeated calls replace the
        /// content instead of appending to it. The chart is read through source, which must already
        /// be set.
        /// </summary>
        public void RebuildSeries()
        {
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            if (System.Linq.Enumerable.Any(this.GetChart().Series))
            {
                foreach (Morph.CSContracts.Charting.Series series in this.GetChart().Series)
                {
                    // An Auto row is added before each series' buttons, so RowDefinitions.Count -
                    // 1 is that series' row index. For example, the third series goes to row 2.
                    this.grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                    {
                        Height = System.Windows.GridLength.Auto
                    });
                    ImageLabelButton newButton = new ImageLabelButton();
                    newButton.SetLabel(series.DisplayName);
                    newButton.ToolTip = series.DisplayName;
                    newButton.Image = ChartMath.GetStyleImage(series.Style);
                    newButton.SetSpacing(24.0);
                    newButton.SetPadding(24.0);
                    newButton.Margin = new System.Windows.Thickness(5.0, 3.0, 5.0, 3.0);
                    newButton.Padding = new System.Windows.Thickness(3.0);
                    // The click handlers below read the series back from the sender's Tag.
                    newButton.Tag = series;
                    newButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    newButton.Index = 2;
                    ImageLabelButton seriesButton = newButton;
                    // A series flagged IsMissing gets a warning icon but can still be edited and
                    // removed.
                    if (series.IsMissing)
                    {
                        seriesButton.SetIcon(AppServices.GetWarningIcon());
                    }
                    seriesButton.Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                    {
                        Morph.CSContracts.Charting.Series clicked = (Morph.CSContracts.Charting.Series)((ImageLabelButton)sender).Tag;
                        // Opens a SeriesEditor on the clicked series in the controller's editor
                        // host.
                        this.GetController().GetEditorHost().OpenEditor(new SeriesEditor(clicked));
                        return;
                    });
                    Morph.CSContracts.Util.WpfUtil.AddToGrid(seriesButton, this.grid, 0, this.grid.RowDefinitions.Count - 1, 1, 1);
                    Morph.Controls.ImageButton removeButton = new Morph.Controls.ImageButton
                    {
                        ToolTip = "Remove",
                        Image = AppServices.LoadImage("RemoveFlying48.png"),
                        ImageWidth = 16.0,
                        ImageHeight = 16.0,
                        Tag = series,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    removeButton.Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                    {
                        Morph.CSContracts.Charting.Series removed = (Morph.CSContracts.Charting.Series)((Morph.Controls.ImageButton)sender).Tag;
                        // Removes the series from the work area and notifies listeners. The row
                        // stays on screen until the next rebuild.
                        this.GetController().GetEditorHost().GetWorkArea().RemoveSeries(removed);
                        this.OnChanged(System.EventArgs.Empty);
                        return;
                    });
                    Morph.CSContracts.Util.WpfUtil.AddToGrid(removeButton, this.grid, 1, this.grid.RowDefinitions.Count - 1, 1, 1);
                }
            }
            else
            {
                this.grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                {
                    Height = System.Windows.GridLength.Auto
                });
                // With no series, the only row holds a wrapping hint that spans both columns.
                Morph.CSContracts.Util.WpfUtil.AddToGrid(new System.Windows.Controls.TextBlock
                {
                    Margin = new System.Windows.Thickness(10.0, 10.0, 10.0, 5.0),
                    Text = "Drag columns from the Data Section, to create new series.",
                    TextWrapping = System.Windows.TextWrapping.Wrap
                }, this.grid, 0, -1, 2, 1);
            }
            // The Add Series row is added last in both branches, so it always sits below the
            // series rows or the hint. With three series, it lands in row 3.
            this.grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
            {
                Height = System.Windows.GridLength.Auto
            });
            this.addSeriesButton = new IconTextItem
            {
                LabelText = "Add Series",
                Image = AppServices.LoadImage("Plus48.png"),
                IconWidth = 16.0,
                IconHeight = 16.0,
                Margin = new System.Windows.Thickness(0.0, 10.0, 5.0, 0.0),
                LabelSpacing = 3,
                Padding = new System.Windows.Thickness(10.0, 5.0, 10.0, 5.0),
                Template = (System.Windows.Controls.ControlTemplate)this.FindResource("LinkButton"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            this.addSeriesButton.Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
            {
                // Adds an empty series to the work area and raises Changed. No row appears here
                // until the grid is rebuilt.
                this.GetController().GetEditorHost().GetWorkArea().AddEmptySeries();
                this.OnChanged(System.EventArgs.Empty);
                return;
            });
            // Spans both columns and is centred under the list.
            Morph.CSContracts.Util.WpfUtil.AddToGrid(this.addSeriesButton, this.grid, 0, this.grid.RowDefinitions.Count - 1, 2, 1);
        }
        private Morph.CSContracts.Chart GetChart()
        {
            return this.source.GetChart();
        }
        public ChartWindow GetSource()
        {
            return this.source;
        }
        public void SetSource(ChartWindow source)
        {
            this.source = source;
            // Assigning a source rebuilds immediately, so the grid always reflects the newly set
            // chart.
            this.RebuildSeries();
        }
        /// <summary>
        /// Within this class, Changed is raised only by the remove and Add Series clicks.
        /// </summary>
        public event System.EventHandler Changed
        {
            add => this.changed += value;
            remove => this.changed -= value;
        }

        private System.EventHandler changed;

        protected void OnChanged(System.EventArgs e)
        {
            // Reads the field once, so the null check and the call use the same delegate.
            System.EventHandler handler = this.changed;
            handler?.Invoke(this, e);
        }
    }
}
