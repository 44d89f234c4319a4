using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The space's data catalog as the desktop's catalog browser reads it through the extended server SDK client
// (api/v1/space/{space}/catalog/...). The catalog is a licensed feature: a server with no licence answers with the
// licence's refusal (a route with no action answered 404). (The SDK names its session header by a hidden-string
// marker: the signed-in user's token goes in the HTTP client's own headers.)
[Collection("Licensing service")]
public class WebConsoleCatalogBrowsingTests
{
    private static readonly ProtectionOtpToken NoOtp = new("none", "");

    private static async Task<(WebApplicationFactory<Morph.Server.WebConsole.Program>, ExtendedApiEndpoints)> Server(params SpaceRolePermission[] permissions)
    {
        var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, permissions));
        return (factory, new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default)));
    }

    private static void RefusedByTheLicence<T>(ApiResult<T> result)
    {
        Assert.False(result.IsSucceed);
        Assert.IsType<MorphClientGeneralException>(result.Error);
        Assert.EndsWith("Your license doesn't allow Catalog.", result.Error.Message); // after the action's error preamble
    }

    // The catalog's read routes the desktop calls (browser list, entry by path and by id, search, item parameters of the
    // computation and catalog item dialogs, static file download of 005 CatalogDriver) are served, and on a server
    // without a catalog licence the licence refuses them.
    [Fact]
    public async Task The_catalog_read_routes_are_served_and_refused_by_the_licence()
    {
        var (factory, endpoints) = await Server(SpaceRolePermission.CatalogReadAssets);
        using var _ = factory;
        var session = ApiSession.Anonymous("Default");

        RefusedByTheLicence(await endpoints.ListCatalogEntities(session, "Default", NoOtp, null, false, 0, 10, CancellationToken.None));
        RefusedByTheLicence(await endpoints.GetCatalogEntityByPath(session, "Default", NoOtp, "/Sales", false, true, CancellationToken.None));
        RefusedByTheLicence(await endpoints.GetCatalogEntity(session, "Default", NoOtp, Guid.NewGuid(), false, false, true, false, CancellationToken.None));
        RefusedByTheLicence(await endpoints.SearchCatalog(session, "Default", NoOtp, "sales", "Owner=alice", null, false, null, true, 0, 10, CancellationToken.None));
        RefusedByTheLicence(await endpoints.GetCatalogItemParametersInfo(session, "Default", NoOtp, Guid.NewGuid(), CancellationToken.None, false));
        RefusedByTheLicence(await endpoints.DownloadFileByGuidWithHeaders(session, "Default", NoOtp, Guid.NewGuid(), "sales.xlsx", null, CancellationToken.None));
    }

    // The catalog's write routes the desktop calls (a new directory, and an item renamed with the collision case its catalog
    // browser asks for: 005 ExtendedMorphServerApiClient.CatalogCreateDirectory and CatalogRenameItem) are served, and on a
    // server without a catalog licence the licence refuses them.
    [Fact]
    public async Task The_catalog_write_routes_are_served_and_refused_by_the_licence()
    {
        var (factory, endpoints) = await Server(SpaceRolePermission.CatalogReadAssets, SpaceRolePermission.CatalogCreateStaticAssets);
        using var _ = factory;
        var session = ApiSession.Anonymous("Default");

        RefusedByTheLicence(await endpoints.CreateCatalogDirectory(session, "Default", NoOtp, "Sales", null, CancellationToken.None));
        RefusedByTheLicence(await endpoints.ReplaceCatalogEntity(session, "Default", NoOtp, Guid.NewGuid(), "Sales", Morph.DataDrivers.ExtendedMorphSdk.ExtendedMorphServerApiClient.OnConflict.Skip, CancellationToken.None));
    }

    // The parameters of a project of the space that a catalog item would run (the desktop's catalog item parameter
    // editor, 010 ParameterNamesDialog): the project's own parameters, read by the space's computing agent.
    [Fact]
    public async Task The_parameters_of_a_space_project_are_read_for_a_catalog_item()
    {
        var (factory, endpoints) = await Server(SpaceRolePermission.CatalogReadAssets, SpaceRolePermission.CatalogCreateComputedAssets);
        using var _ = factory;
        await WebConsoleSpaceFilesTests.AgentRunning(factory.Services);
        var project = new Project();
        project.StartModule.Parameters.Add(new TextParameter("Region", "North"));
        using (var file = File.Create(Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "sales.morph")))
            project.SaveStream(file, false);

        var result = await endpoints.GetCatalogProjectInfo(ApiSession.Anonymous("Default"), "Default", NoOtp, "sales.morph", CancellationToken.None);

        Assert.True(result.IsSucceed, result.Error?.Message);
        Assert.Equal("Region", Assert.Single(result.Data.Parameters).Name);
    }
}
