using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The server's usage pages: an administrator reads the physical memory of the computer the agents run on, and the admin
// dashboard (how many spaces and users the server has, its memory).
public class WebConsoleServerUsageTests
{
    private static async Task<(HttpClient Client, string Token)> Administrator(Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Morph.Server.WebConsole.Program> factory)
    {
        var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        return (client, Field(await Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token"));
    }

    [Fact]
    public async Task An_administrator_reads_the_memory_of_the_computer()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await Administrator(factory);

        var ram = await Json(await client.SendAsync(Get("/api/v1/server/computer-ram", token)));

        var memTotal = File.ReadLines("/proc/meminfo").First(x => x.StartsWith("MemTotal:")).Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1];
        Assert.Equal(ulong.Parse(memTotal) * 1024, (ulong)ram.GetValue("TotalPhysBytes", System.StringComparison.OrdinalIgnoreCase)!);
    }

    private static HttpRequestMessage Post(string token, string path, object body) =>
        new(HttpMethod.Post, path) { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(body) };

    [Fact]
    public async Task An_administrator_reads_the_admin_dashboard()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await Administrator(factory);
        await client.SendAsync(Post(token, "/api/v1/identity-management/user-accounts", new { UserName = "bob", UserAccountState = "Active" }));

        var dashboard = await Json(await client.SendAsync(Get("/api/v1/admin/dashboard", token)));

        Assert.Equal(1, (int)dashboard.SelectToken("spaces.totalCount")!);
        Assert.Equal(2, (int)dashboard.SelectToken("users.totalCount")!);
        Assert.True((ulong)dashboard.SelectToken("ram.totalPhysBytes")! > 0);
    }
}
