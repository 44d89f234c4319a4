using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// A board of a space created over HTTP (api/v1/space/{space}/boards) by a user whose role in the space sees and
// edits its boards: the boards service keeps its boards in the space's catalog, which a server without a licence key
// refuses (the licence's refusal is the answer).
public class WebConsoleSpaceBoardsTests
{
    [Fact]
    public async Task A_board_is_created_in_the_catalog_of_the_space_which_the_licence_refuses_without_a_key()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-boards-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.BoardsSee, SpaceRolePermission.BoardsCreateEditDelete);

        var created = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/space/Default/boards/item")
        {
            Headers = { { "X-TordaNix-Auth", token } },
            Content = JsonContent.Create(new { DisplayName = "Sales", BoardCode = "sales" }),
        });
        var body = await created.Content.ReadAsStringAsync();

        Assert.False(created.IsSuccessStatusCode);
        Assert.Contains("license doesn't allow Catalog", body);
    }
}
