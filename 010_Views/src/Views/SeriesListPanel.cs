/*
 * Lists a chart's series as rows of edit buttons and remove buttons, with an Add Series button
 * below them, and edits each series through ChartSeriesDialog. SetChart and SetDataset must be
 * called before Rebuild or any click, because GetChart and GetDataset only return the stored
 * fields. Adding or removing a series changes chart.Series, rebuilds the whole grid and raises
 * Changed. Editing a series refreshes only its button. IsDifferentFrom compares another chart's
 * series with this one's using a SeriesComparer.
 */
using Morph.Charting;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Views;

internal sealed class SeriesListPanel : UserControl
{
    private readonly Grid grid;
    private DataConnectorButton addButton;
    private MetaDataset dataset;
    private ChartCore chart;

    public SeriesListPanel()
    {
        grid = new Grid();
        // Column 0 stretches to hold the series buttons, and column 1 sizes to the remove buttons.
        WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
        base.Content = grid;
    }

    public MetaDataset GetDataset()
    {
        return dataset;
    }

    public void SetDataset(MetaDataset metaDataset)
    {
        dataset = metaDataset;
    }

    public ChartCore GetChart()
    {
        return chart;
    }
    public void SetChart(ChartCore chartCore)
    {
        chart = chartCore;
    }

    public void Rebuild()
    {
        ((Panel)grid).Children.Clear();
        // Rows are cleared along with the children so that repeated rebuilds do not pile up empty
        // rows.
        grid.RowDefinitions.Clear();
        if (GetChart().Series.Any())
        {
            // Each series gets its own row.
            foreach (Series itemSeries in GetChart().Series)
            {
                WpfUtil.AddGridRow(grid);
                SeriesButton obj = new SeriesButton();
                obj.mrw(itemSeries);
                ((ButtonBase)obj).Click += delegate (object sender, RoutedEventArgs args)
                {
                    SeriesButton button = (SeriesButton)sender;
                    // The index is looked up when the button is clicked; if the series is no
                    // longer in the list, IndexOf gives -1 and EditSeries ignores it.
                    int id = GetChart().Series.IndexOf(button.mrv());
                    EditSeries(id);
                };
                WpfUtil.AddToGrid(obj, grid, 0, -1, 1, 1);
                // itemSeries is passed to pqz along with OnRemoveSeriesClick, which expects the
                // sender's Tag to hold the Series.
                WpfUtil.AddToGrid(ControlFactory.pqz(ResourceImages.iss("Images/delete.png"), "Remove series to chart", null, null, 16d, 16d, null, null, null, enabled: true, HorizontalAlignment.Center, VerticalAlignment.Center, null, itemSeries, OnRemoveSeriesClick), grid, 1, -1, 1, 1);
            }
        }
        else
        {
            WpfUtil.AddGridRow(grid);
            // This placeholder text takes the place of the series rows when the chart has none.
            WpfUtil.AddToGrid(ControlFactory.pre("(No series have been defined)", new Thickness(0d, 10d, 0d, 5d), HorizontalAlignment.Stretch, VerticalAlignment.Center, enabled: true), grid, 0, -1, 2, 1);
        }
        // The add button always gets its own final row, after either the series rows or the
        // placeholder.
        WpfUtil.AddGridRow(grid);
        addButton = ControlFactory.pqy("Add Series", ResourceImages.iss("Images/add.png"), null, null, 16d, 16d, new Thickness(0d, 5d, 0d, 0d), new Thickness(10d, 5d, 10d, 5d), HorizontalAlignment.Center, VerticalAlignment.Center, "Add new series", Orientation.Horizontal, null, OnAddSeriesClick);
        addButton.dje_zX3MTZ8RA_ejd = 3;
        WpfUtil.AddToGrid(addButton, grid, 0, -1, 2, 1);
    }

    private void OnAddSeriesClick(object sender, RoutedEventArgs e)
    {
        Series series = new Series();
        SeriesEditor editor = new SeriesEditor(GetChart().Series);
        // The new series is set up through the editor before the dialog opens. It joins
        // chart.Series only if the dialog returns true, so cancelling leaves the chart unchanged.
        editor.qma(series);
        if (ChartSeriesDialog.ShowDialog(series, GetDataset(), Window.GetWindow(this)))
        {
            GetChart().Series.Add(series);
            Rebuild();
            OnChanged(EventArgs.Empty);
        }
    }

    private void OnRemoveSeriesClick(object? sender, RoutedEventArgs e)
    {
        // Tag holds the Series given to this button in Rebuild.
        Series series = (Series)((Morph.Controls.ImageButton?)sender).Tag;
        GetChart().Series.Remove(series);
        Rebuild();
        OnChanged(EventArgs.Empty);
    }

    public void EditSeries(int id)
    {
        // With three series, the range checked is 0 to 2; any id outside it does nothing.
        if (!NumberUtil.IsBetween(id, 0, GetChart().Series.Count - 1))
        {
            return;
        }


        Series itemSeries = GetChart().Series[id];

        if (ChartSeriesDialog.ShowDialog(itemSeries, GetDataset(), Window.GetWindow(this)))
        {
            // The match is by reference, so only the button for this exact Series instance is
            // found; if there is none, the refresh is skipped.
            SeriesButton obj = ((Panel)grid).Children.OfType<SeriesButton>().SingleOrDefault(b => (object)b.mrv() == itemSeries);
            obj?.mru();

            // No rebuild is needed here because only the edited series' button changed.
            OnChanged(EventArgs.Empty);
        }
    }

    public bool IsDifferentFrom(ChartCore chart)
    {
        // The parameter shadows the chart field. The method returns true when the counts differ or
        // any pair in order differs by SeriesComparer(true).
        return !chart.Series.SequenceEqual(GetChart().Series, new SeriesComparer(true));
    }


    public event EventHandler? Changed;

    public void OnChanged(EventArgs e)
    {
        Changed?.Invoke(this, e);
    }
}
