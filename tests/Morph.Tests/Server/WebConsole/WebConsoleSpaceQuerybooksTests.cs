using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// A space's querybooks over HTTP (api/v1/space/{space}/querybooks) by a user whose role opens them: they are kept in the
// space's catalog, which a server without a licence key refuses (the licence's refusal is the answer), also when the list
// is ordered by a field of the querybooks (its query count).
public class WebConsoleSpaceQuerybooksTests
{
    [Fact]
    public async Task The_querybooks_list_reaches_the_catalog_which_the_licence_refuses_without_a_key()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-qb-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.QuerybooksOpenAndRunQueries);

        var list = await client.SendAsync(Get("/api/v1/space/Default/querybooks/list?orderBy=QueryCount", token));
        Assert.Contains("license doesn't allow Catalog", await list.Content.ReadAsStringAsync());
    }
}
