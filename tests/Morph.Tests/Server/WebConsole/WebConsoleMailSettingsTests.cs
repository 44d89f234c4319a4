using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// An administrator sets the server's mail server over the mail settings API: the SMTP settings are kept, the password
// is never sent back (only that one is stored), and saving the form again without a password keeps the stored one.
public class WebConsoleMailSettingsTests
{
    [Fact]
    public async Task An_administrator_saves_the_smtp_settings_and_reads_them_back_without_the_password()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        HttpRequestMessage Put(string password) => new(HttpMethod.Put, "/api/v1/admin/mail/settings")
        {
            Headers = { { "X-TordaNix-Auth", token } },
            Content = JsonContent.Create(new
            {
                MailServerType = "Smtp",
                Common = new { DefaultRecipients = new[] { " ops@example.org", "ops@example.org" }, SubjectPrefix = "[Morph]" },
                Smtp = new { Host = "smtp.example.org", Port = 587, Encryption = "Secure", Account = "robot", Password = password, SendersEmailType = "SameAsAccount" }
            })
        };

        var saved = await client.SendAsync(Put("mail-pw"));
        var again = await client.SendAsync(Put(""));
        var read = await Json(await client.SendAsync(Get("/api/v1/admin/mail/settings", token)));

        Assert.Equal(200, (int)saved.StatusCode);
        Assert.Equal(200, (int)again.StatusCode);
        Assert.Equal("smtp.example.org", (string)read["smtp"]!["host"]);
        Assert.True((bool)read["smtp"]!["hasPassword"]);
        Assert.DoesNotContain("mail-pw", read.ToString());
        Assert.Equal(new[] { "ops@example.org" }, read["common"]!["defaultRecipients"]!.ToObject<string[]>());
    }
}
