using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Xunit;

namespace Morph.Tests.CSContracts;

// The desktop's chart and cross table editors keep a clone of the object's core before an edit (the undo record puts it
// back), and a copied table clones its analysis objects: the clone saves as the original does.
public class AnalysisObjectCloneTests
{
    [Fact]
    public void A_chart_with_its_legend_collapsed_keeps_it_collapsed_in_a_clone()
    {
        var chart = new AnalysisChart { Name = "C1" };
        chart.Core.IsLegendExpanded = false;

        Assert.Equal(chart.Save("c").ToString(), chart.Clone().Save("c").ToString());
    }

    [Fact]
    public void A_cross_table_with_its_legend_collapsed_keeps_it_collapsed_in_a_clone()
    {
        var crossTable = new AnalysisCrossTable { Name = "X1" };
        crossTable.Core.IsLegendExpanded = false;

        Assert.Equal(crossTable.Save("x").ToString(), crossTable.Clone().Save("x").ToString());
    }

    // The desktop's category editor sets only SortSeries; the index is brought up to date when the chart is saved.
    [Fact]
    public void A_chart_sorted_by_its_second_series_is_sorted_by_it_in_a_clone()
    {
        var chart = new AnalysisChart { Name = "C1" };
        chart.Core.Series.Add(new Series("a"));
        chart.Core.Series.Add(new Series("b"));
        chart.Core.Category.SortType = CategorySortType.Series;
        chart.Core.Category.SortSeries = chart.Core.Series[1];

        Assert.Equal("b", ((AnalysisChart)chart.Clone()).Core.Category.SortSeriesName);
    }
}
