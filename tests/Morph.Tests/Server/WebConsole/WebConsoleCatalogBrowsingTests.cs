using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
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
public class WebConsoleCatalogBrowsingTests
{
    private static readonly ProtectionOtpToken NoOtp = new("none", "");

    private static async Task RefusedByTheLicence<T>(Func<ExtendedApiEndpoints, ApiSession, Task<ApiResult<T>>> call)
    {
        using var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, SpaceRolePermission.CatalogReadAssets));

        var result = await call(new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default)), ApiSession.Anonymous("Default"));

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

    [Fact]
    public Task A_catalog_entry_by_id_is_refused_by_the_licence() =>
        RefusedByTheLicence((endpoints, session) => endpoints.GetCatalogEntity(session, "Default", NoOtp, Guid.NewGuid(), false, false, true, false, CancellationToken.None));
}
