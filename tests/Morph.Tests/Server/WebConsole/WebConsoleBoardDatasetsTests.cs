using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The dataset of a board section (api/v1/space/{space}/boards/item/{board}/section/{section}/dataset): a user who sees
// the boards of the space is let through to the boards (where the engine's licence refuses the catalog, a valid end
// without a key); a user whose role only reads the catalog assets is refused first.
public class WebConsoleBoardDatasetsTests
{
    [Theory]
    [InlineData(SpaceRolePermission.BoardsSee, "license doesn't allow Catalog")]
    [InlineData(SpaceRolePermission.CatalogReadAssets, "Downloading from this space is forbidden")]
    public async Task A_board_section_dataset_is_for_those_who_see_the_boards(SpaceRolePermission permission, string answer)
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-boards-").FullName);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, permission);

        var dataset = await client.GetAsync($"/api/v1/space/default/boards/item/{Guid.NewGuid()}/section/{Guid.NewGuid()}/dataset");

        Assert.Contains(answer, await dataset.Content.ReadAsStringAsync());
    }

    // The data of a board chart (SpaceBoardsChartsService, as the in-process agent serves it): the chart named in a
    // dataset file is computed over the file's rows (011 Charting: one row per category value, each series
    // aggregated, in the category's sort order) into a dataset file of its own.
    [Fact]
    public void A_board_chart_dataset_holds_each_category_with_its_series_aggregated_in_the_chart_order()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("morph-boards-").FullName, "sales.dset");
        var view = new AnalysisView();
        var chart = new AnalysisChart { Name = "C1" };
        chart.Core.Series.Add(new Series("Amount") { Aggregation = SeriesAggregation.Sum });
        chart.Core.Categories[0].ColumnNames = new StringCollection("Region");
        chart.Core.Categories[0].SortOrder = SortOrder.Descending;
        view.AnalysisObjects.Add(chart);
        DatasetExportDriver.RunQuickExport(path, new[]
        {
            new Field("Region", Compression.compressCells(CancellationToken.None, new[] { "b", "a", "b", "c" }.Select(Cell.NewText).ToArray())),
            new Field("Amount", new UncompressedColumn(new[] { 1m, 10m, 2m, 5m }.Select(Cell.NewNumber).ToArray())),
        }, view, CancellationToken.None);

        var result = new SpaceBoardsChartsService().GetChartDataset(new BoardChartDatasetRequest(path, false, null, "C1"), CancellationToken.None);
        var aggregated = Path.Combine(Path.GetDirectoryName(path)!, result.FileName);
        using (var file = System.IO.File.Create(aggregated)) result.DatasetStream.CopyTo(file);
        var fields = new DatasetImportDriver(CancellationToken.None).LoadDatasetFromFile(aggregated, true).Fields;
        Directory.Delete(Path.GetDirectoryName(path)!, true);

        Assert.Equal("sales (aggregated).dset", result.FileName);
        Assert.Equal(new[] { "c", "b", "a" }, Enumerable.Range(0, 3).Select(i => fields[0][i].Content));
        Assert.Equal(new[] { Cell.NewNumber(5m), Cell.NewNumber(3m), Cell.NewNumber(10m) }, Enumerable.Range(0, 3).Select(i => fields[1][i]));
    }
}
