using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The admin dashboard an administrator reads over HTTP (api/v1/admin/dashboard): the counts of the spaces, users,
// groups and workers of the started program (the users with the server's service users), the computer's memory and the disk of its system folder; the memory
// the server API gives alone (api/v1/server/computer-ram) is the same computer's.
public class WebConsoleAdminDashboardTests
{
    [Fact]
    public async Task An_administrator_reads_the_dashboard_of_the_deployment()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");

        var response = await client.SendAsync(Get("/api/v1/admin/dashboard", token));
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        var dashboard = await Json(response);
        var ram = await Json(await client.SendAsync(Get("/api/v1/server/computer-ram", token)));

        Assert.Equal(1, (int)dashboard["spaces"]!["totalCount"]!);
        Assert.Equal((await factory.Services.GetRequiredService<IUsersQueryService>().GetAllUsers()).Count, (int)dashboard["users"]!["totalCount"]!);
        Assert.Equal(0, (int)dashboard["groups"]!["totalCount"]!);
        Assert.Equal(1, (int)dashboard["workers"]!["totalCount"]!);
        Assert.True((long)dashboard["ram"]!["totalPhysBytes"]! > 0);
        Assert.Equal((long)ram["totalPhysBytes"]!, (long)dashboard["ram"]!["totalPhysBytes"]!);
        Assert.Equal(factory.Services.GetRequiredService<ISystemFolderProvider>().Root, (string)dashboard["systemFolderDisk"]!["path"]!);
        Assert.Equal("None", (string)dashboard["license"]!["licenseType"]!);
    }

    // The memory of a space (what the space's usage metrics API gives): its worker's, once the agents' metrics
    // (collected every few seconds once the server has started) have reached the memory usage hub with the run-as
    // accounts and the spaces.
    [Fact]
    public async Task The_memory_of_a_space_is_known_once_the_agents_report_their_metrics()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var memory = factory.Services.GetRequiredService<IAgentsMemoryUsageService>();
        await client.GetAsync("/api/v1/server/status");

        for (var i = 0; i < 600 && memory.GetSpaceMemoryUsageInfo("Default") == null; i++)
        {
            await Task.Delay(200);
        }

        Assert.NotNull(memory.GetSpaceMemoryUsageInfo("Default"));
        Assert.True(memory.GetSpaceMemoryUsageInfo("Default").Value.ram.TotalPhys > 0);
    }
}
