using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;
using Table = Morph.CSContracts.Table;

namespace Morph.Tests.Engine;

// The totals row of a table on a PDF report page is computed when the table's last action finishes (the run's
// FinishActionRun and the desktop's refresh call Totals.Calculate with the table's last action): each report table
// totals the data of the table it shows.
public class ReportTotalsTests
{
    [Fact]
    public void Each_report_table_totals_the_data_of_its_own_table()
    {
        var module = new Project().StartModule;
        Table orders = new("Orders"), returns = new("Returns");
        module.Groups[0].Tables.Add(orders);
        module.Groups[0].Tables.Add(returns);
        var page = new ReportPage("Page 1");
        module.Report.Pages.Add(page);
        foreach (var table in new[] { orders, returns })
        {
            table.Actions.Add(new SandboxAction());
            var reportTable = new ReportTable(table);
            reportTable.TableView.ColumnTotals.Add(new ColumnTotal("Amount", Aggregation.Sum));
            page.ReportObjects.Add(reportTable);
        }
        orders.LastAction.FirstOutput.Dataset = Amounts(1m, 2m);
        returns.LastAction.FirstOutput.Dataset = Amounts(10m, 20m);

        Totals.Calculate(orders.LastAction);
        Totals.Calculate(returns.LastAction);

        Assert.Equal(Cell.NewNumber(3m), ((ReportTable)page.ReportObjects[0]).TableView.ColumnTotals[0].Result);
        Assert.Equal(Cell.NewNumber(30m), ((ReportTable)page.ReportObjects[1]).TableView.ColumnTotals[0].Result);
    }

    private static Dataset Amounts(params decimal[] values) => new Dataset(new[]
    {
        new Field("Amount", Compression.compressCells(CancellationToken.None, System.Array.ConvertAll(values, Cell.NewNumber))),
    });
}
