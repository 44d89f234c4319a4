using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json.Linq;
using Xunit;
using File = System.IO.File;

namespace Morph.Tests.Server.WebConsole;

// A run's result as the server publishes it (the agents' upload: IRunSessionResultPublishingService, with the preview as
// its child) read over api/v1/space/{space}/result/{id} (024 ResultManagerApiController) by a user who may list the
// space's catalog, and saved into the space's files in another format (021 ComputationResultConverter).
[Collection("Licensing service")]
public class WebConsoleResultsTests
{
    private static async Task<(WebApplicationFactory<Morph.Server.WebConsole.Program> Factory, HttpClient Http)> Server(params SpaceRolePermission[] permissions)
    {
        var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-results-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, permissions));
        return (factory, http);
    }

    private static async Task<byte[]> Read(ExtendedApiEndpoints sdk, string id)
    {
        using var data = await sdk.CatalogOpenResultStreamingAsync(ApiSession.Anonymous("Default"), "Default", new ProtectionOtpToken("none", ""), id, CancellationToken.None);
        var read = new MemoryStream();
        await data.Stream.CopyToAsync(read);
        return read.ToArray();
    }

    // The result and its preview come back through the SDK (CatalogOpenResultStreamingAsync), the preview by the child id
    // the result's metadata names.
    [Fact]
    public async Task A_run_result_and_its_preview_are_read_back()
    {
        var (factory, http) = await Server(SpaceRolePermission.CatalogReadAssets);
        using var _ = factory;
        using var __ = http;
        byte[] data = { 1, 2, 3, 4 }, preview = { 9, 8 };
        var ticket = await factory.Services.GetRequiredService<IRunSessionResultPublishingService>()
            .PublishWithPreviewAsync(new MemoryStream(data), new MemoryStream(preview), "Default", "sales", CancellationToken.None);
        var sdk = new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default));

        var read = await Read(sdk, ticket.TicketContent);
        var metadata = JObject.Parse(await http.GetStringAsync($"/api/v1/space/Default/result/{ticket.TicketContent}/metadata"));

        Assert.Equal(data, read);
        Assert.Equal(preview, await Read(sdk, (string)metadata["childResultId"]!));
    }

    // Saved as CSV into a folder of the space's files: the dataset is converted (the HIBC result read, the delimited text
    // export written) and the file's path in the space is answered.
    [Fact]
    public async Task A_run_result_is_saved_into_the_spaces_files_as_csv()
    {
        var (factory, http) = await Server(SpaceRolePermission.CatalogReadAssets, SpaceRolePermission.QuerybooksOpenAndRunQueries);
        using var _ = factory;
        using var __ = http;
        var dataset = new MemoryStream();
        new DatasetExportDriver(new Dataset(new[] { new Field("Region", new UncompressedColumn(new[] { Cell.NewText("north"), Cell.NewText("south") })) }))
            .ExportToStream(dataset, CancellationToken.None);
        dataset.Position = 0;
        var ticket = await factory.Services.GetRequiredService<IRunSessionResultPublishingService>().PublishAsync(dataset, "Default", "sales", CancellationToken.None);
        var publicFolder = factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder;
        Directory.CreateDirectory(Path.Combine(publicFolder, "reports"));

        var saved = await http.PostAsJsonAsync($"/api/v1/space/Default/result/{ticket.TicketContent}/save-to-public-folder", new { folder = "reports", fileName = "sales", format = "CSV" });

        Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
        Assert.Equal("reports/sales.csv", (string)JObject.Parse(await saved.Content.ReadAsStringAsync())["path"]!);
        Assert.Equal(new[] { "Region", "north", "south" }, File.ReadAllLines(Path.Combine(publicFolder, "reports", "sales.csv")).Select(l => l.Trim('"')));
    }

    // The web console's result downloads (024 ResultsController: a result in another format, and a result or dataset
    // file converted) need a valid server licence (ForbidNoLicense): without one they answer so.
    [Fact]
    public async Task The_web_consoles_result_downloads_answer_the_licence_refusal()
    {
        var (factory, http) = await Server(SpaceRolePermission.CatalogReadAssets);
        using var _ = factory;
        using var __ = http;

        var download = await http.GetAsync("/Results/GetResult?id=r1&format=CSV");
        var converted = await http.PostAsJsonAsync("/space/Default/results/converted", new { computationResultId = "r1" });

        Assert.Equal(403, (int)download.StatusCode);
        Assert.Contains("requires a valid server license", await converted.Content.ReadAsStringAsync());
    }
}
