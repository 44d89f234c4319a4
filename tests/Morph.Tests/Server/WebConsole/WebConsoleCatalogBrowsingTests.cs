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
        var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, permissions));
        return (factory, new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default)));
    }

    private static async Task RefusedByTheLicence<T>(Func<ExtendedApiEndpoints, ApiSession, Task<ApiResult<T>>> call)
    {
        var (factory, endpoints) = await Server(SpaceRolePermission.CatalogReadAssets);
        using var _ = factory;

        var result = await call(endpoints, ApiSession.Anonymous("Default"));

        Assert.False(result.IsSucceed);
        Assert.IsType<MorphClientGeneralException>(result.Error);
        Assert.Equal("Your license doesn't allow Catalog.", result.Error.Message);
    }

    [Fact]
    public Task The_catalog_list_of_a_server_without_a_catalog_licence_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.ListCatalogEntities(session, "Default", NoOtp, null, false, 0, 10, CancellationToken.None));

    [Fact]
    public Task A_catalog_entry_by_path_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.GetCatalogEntityByPath(session, "Default", NoOtp, "/Sales", false, true, CancellationToken.None));

    // The parameters of a catalog item (the desktop's computation and catalog item dialogs).
    [Fact]
    public Task The_parameters_of_a_catalog_item_are_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.GetCatalogItemParametersInfo(session, "Default", NoOtp, Guid.NewGuid(), CancellationToken.None, false));

    // The static file of a catalog item (005 CatalogDriver's download).
    [Fact]
    public Task The_static_file_of_a_catalog_item_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.DownloadFileByGuidWithHeaders(session, "Default", NoOtp, Guid.NewGuid(), "sales.xlsx", null, CancellationToken.None));

    // A catalog search (the desktop's catalog search: free text and property pairs).
    [Fact]
    public Task A_catalog_search_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.SearchCatalog(session, "Default", NoOtp, "sales", "Owner=alice", null, false, null, true, 0, 10, CancellationToken.None));

    [Fact]
    public Task A_catalog_entry_by_id_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.GetCatalogEntity(session, "Default", NoOtp, Guid.NewGuid(), false, false, true, false, CancellationToken.None));

    // The parameters of a project of the space that a catalog item would run (the desktop's catalog item parameter
    // editor, 010 CatalogItemParameterProperties): the project's own parameters, read by the space's computing agent.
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
