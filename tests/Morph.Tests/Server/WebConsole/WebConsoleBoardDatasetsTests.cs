using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.AnalysisViews;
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

    // The analysis view of a catalog asset (api/v1/space/{space}/analysis-view, 024 SpaceAnalysisViewApiController over
    // 021 AnalysisViewService) is read from the space's catalog, which the engine's licence refuses without a key.
    [Fact]
    public async Task An_assets_analysis_view_is_read_from_the_catalog()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-boards-").FullName);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.CatalogReadAssets);

        var view = await client.GetAsync($"/api/v1/space/default/analysis-view?catalogItemId={Guid.NewGuid()}");

        Assert.Contains("license doesn't allow Catalog", await view.Content.ReadAsStringAsync());
    }

    public class SpaceCatalog : DispatchProxy
    {
        public CatalogRepository Catalog = null!;
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name == "GetRepository" ? Catalog : Catalog.GetQuerybookRepository();
    }

    public class Allowed : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == "EnsurePermissionAsync" ? Task.CompletedTask : Task.FromResult(Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationResult.Success);
    }

    public class DefaultSpace : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name == "get_NameNormalized" ? "DEFAULT" : null;
    }

    // A view saved on the data of a querybook query (the columns the client laid out, merged over the view in the header
    // of the result the query's run gave) is kept with the query and read back from it, without the result. (The
    // service behind the licence: the space's catalog is a catalog file, the space lets the user in.)
    [Fact]
    public async Task A_view_saved_on_a_querys_result_is_read_back_from_the_query()
    {
        var folder = Directory.CreateTempSubdirectory("morph-views-").FullName;
        var settingsFile = Path.Combine(folder, "settings.xml");
        new Morph.Server.BusinessLogic.Model.ServerSettings(folder).ToXml().Save(settingsFile);
        var fileSystem = new System.IO.Abstractions.FileSystem();
        var logger = DispatchProxy.Create<Morph.Server.FSLogic.Interfaces.IServerLogger, Nothing>();
        var bus = new Morph.Server.FSLogic.Services.EventBusService(Array.Empty<Morph.Server.FSLogic.Interfaces.IEventBusHandler>(), logger, new Morph.Server.FSLogic.Helpers.EventIdSequenceGenerator());
        using var results = new ResultManagerService(new Morph.Server.BusinessLogic.Services.SettingsManager(fileSystem, settingsFile, bus,
            new Morph.Server.BusinessLogic.Services.SystemFolderProvider(fileSystem, folder)), fileSystem, logger, new Morph.Server.FSLogic.Services.EventBusPipe<ResultManagerService>(bus));
        results.Initialize();
        var dataset = new MemoryStream();
        var sourceView = new AnalysisView();
        sourceView.Columns.Add(new AnalysisColumn("Amount"));
        new DatasetExportDriver(new Dataset(new[] { new Field("Region", new UncompressedColumn(new[] { Cell.NewText("north") })) }), sourceView, DatasetEncryptionSetting.Disabled, null)
            .ExportToStream(dataset, CancellationToken.None);
        dataset.Position = 0;
        var resultId = await results.SaveResult(dataset, "sales.dset", "DEFAULT", CancellationToken.None);
        var catalog = new CatalogRepository(Path.Combine(folder, "catalog"), new Morph.Server.FSLogic.Models.Spaces.ServerSpaceSetting(Path.Combine(folder, "repository.xml"), folder, folder));
        var query = catalog.GetQuerybookRepository().Create("Sales", "warehouse", "ann", new() { new() { Name = "Totals", SqlText = "select 1" } }).Queries[0].QueryId;
        var spaceCatalog = DispatchProxy.Create<ISpaceCatalogServicesOrchestrator, SpaceCatalog>();
        ((SpaceCatalog)(object)spaceCatalog).Catalog = catalog;
        var views = new AnalysisViewService(spaceCatalog, null!, results, DispatchProxy.Create<Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces.IAuthorizationService, Allowed>());
        var space = DispatchProxy.Create<Morph.Server.FSLogic.Models.IServerSpace, DefaultSpace>();
        var initiator = new Morph.Server.FSLogic.Models.InitiatorContext(null, null, null, null, null, null, null);

        var saved = await views.Save(space, new AnalysisViewProvenance { QueryId = query, SourceResultId = resultId },
            new AnalysisViewLayout { Columns = { new AnalysisViewColumnLayout { ColumnName = "Region", Width = 120 } } }, initiator, CancellationToken.None);
        var read = await views.Get(space, new AnalysisViewProvenance { QueryId = query }, initiator, CancellationToken.None);

        Assert.Contains("Region", saved.AnalysisViewXml);
        Assert.Equal(saved.AnalysisViewXml, read.AnalysisViewXml);
        Assert.True(read.CanSave);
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
