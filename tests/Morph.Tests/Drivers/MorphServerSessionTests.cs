using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Drivers;

public class MorphServerSessionTests
{
    /// <summary>
    /// A space session opened through the authentication broker against a server on 127.0.0.1: the broker asks
    /// for a nonce, signs in at the account login (the server's space sign-in) with a hash of the space password
    /// (never the password itself) and returns a connection holding the legacy session and its token.
    /// </summary>
    [Fact]
    public async Task Space_password_session_is_opened_through_the_nonce_challenge()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var seen = new ConcurrentQueue<(string Path, JObject Body)>();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var path = context.Request.Url!.AbsolutePath;
                seen.Enqueue((path, string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text)));
                var reply = path.EndsWith("auth/nonce") ? "{\"Nonce\":\"n-1\"}" : path.EndsWith("Account/Login") ? "{\"Token\":\"t-1\"}" : "{}";
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        });
        var connector = new MorphServerDataConnector { ServerUrl = baseUrl + "/", Space = "sales", Password = "secret" };

        var connection = await MorphServerAuthenticationBroker.OpenSessionAsync(connector, CancellationToken.None);

        var session = Assert.IsType<LegacyApiSession>(connection.ApiSession);
        Assert.Equal("t-1", session.AuthToken);
        var requests = seen.ToArray();
        Assert.EndsWith("auth/nonce", requests[0].Path);
        Assert.Equal("sales", (string)requests[0].Body["UserName"]);
        var login = requests[1].Body;
        Assert.Equal(("n-1", "sales", "Unknown"), ((string)login["RequestToken"], (string)login["UserName"], (string)login["Provider"]));
        Assert.False(string.IsNullOrEmpty((string)login["Password"]));
        Assert.NotEqual("secret", (string)login["Password"]);
    }
}
