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
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The space's data catalog as the desktop's catalog browser reads it through the extended server SDK client
// (api/v1/space/{space}/catalog/...). (The SDK names its session header by a hidden-string marker: the signed-in
// user's token goes in the HTTP client's own headers.)
public class WebConsoleCatalogBrowsingTests
{
    // The catalog is a licensed feature: a server with no licence answers the list with the licence's refusal (a
    // route with no action answered 404).
    [Fact]
    public async Task The_catalog_list_of_a_server_without_a_catalog_licence_is_refused_by_the_licence()
    {
        using var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        var http = factory.CreateClient();
        http.DefaultRequestHeaders.Add("X-TordaNix-Auth", await WebConsoleSharedConnectorsTests.SignIn(factory.Services, http, SpaceRolePermission.CatalogReadAssets));
        var endpoints = new ExtendedApiEndpoints(new MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default));

        var result = await endpoints.ListCatalogEntities(ApiSession.Anonymous("Default"), "Default", new ProtectionOtpToken("none", ""), null, false, 0, 10, CancellationToken.None);

        Assert.False(result.IsSucceed);
        Assert.IsType<Morph.Server.Sdk.Exceptions.MorphClientGeneralException>(result.Error);
        Assert.Equal("Your license doesn't allow Catalog.", result.Error.Message);
    }
}
