using System.IO;
using System.Net.Http.Json;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The server's usage page: an administrator reads the physical memory of the computer the agents run on.
public class WebConsoleServerUsageTests
{
    [Fact]
    public async Task An_administrator_reads_the_memory_of_the_computer()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var token = Field(await Json(await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");

        var ram = await Json(await client.SendAsync(Get("/api/v1/server/computer-ram", token)));

        var memTotal = File.ReadLines("/proc/meminfo").First(x => x.StartsWith("MemTotal:")).Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1];
        Assert.Equal(ulong.Parse(memTotal) * 1024, (ulong)ram.GetValue("TotalPhysBytes", System.StringComparison.OrdinalIgnoreCase)!);
    }
}
