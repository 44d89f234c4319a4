using Morph.CSContracts.Analysis;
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
}
