using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// An administrator sets the server's mail server over the mail settings API: the SMTP settings are kept, the password
// is never sent back (only that one is stored), and saving the form again without a password keeps the stored one.
// The test message of the settings page goes to the default recipients through the SMTP server given (a listener of
// the test that speaks the few SMTP replies a client needs).
public class WebConsoleMailSettingsTests
{
    static async Task<string> ReceiveOneMail(TcpListener listener)
    {
        using var socket = await listener.AcceptTcpClientAsync();
        using var stream = socket.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var received = new StringBuilder();
        await writer.WriteLineAsync("220 test");
        for (string line; (line = await reader.ReadLineAsync()) != null;)
        {
            received.AppendLine(line);
            if (line.StartsWith("DATA")) await writer.WriteLineAsync("354 go on");
            else if (line == ".") await writer.WriteLineAsync("250 queued");
            else if (line.StartsWith("QUIT")) { await writer.WriteLineAsync("221 bye"); break; }
            else if (line.StartsWith("EHLO") || line.StartsWith("MAIL") || line.StartsWith("RCPT")) await writer.WriteLineAsync("250 ok");
        }
        return received.ToString();
    }

    [Fact]
    public async Task The_test_message_goes_to_the_default_recipients_through_the_smtp_server_given()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var mail = ReceiveOneMail(listener);

        var sent = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/mail/sendTestMessage")
        {
            Headers = { { "X-TordaNix-Auth", token } },
            Content = JsonContent.Create(new
            {
                MailServerType = "Smtp",
                Common = new { DefaultRecipients = new[] { "ops@example.org" }, SubjectPrefix = "[Morph]" },
                Smtp = new { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Encryption = "None", Account = "robot@example.org", SendersEmailType = "SameAsAccount" }
            })
        });
        listener.Stop();

        Assert.Equal(204, (int)sent.StatusCode);
        var received = await mail;
        Assert.Contains("MAIL FROM:<robot@example.org>", received);
        Assert.Contains("RCPT TO:<ops@example.org>", received);
        Assert.Contains("Subject: [Morph] Test successful", received);
    }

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
