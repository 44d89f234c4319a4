using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Xunit;

namespace Morph.Tests.Drivers;

public class ServerSessionPoolTests
{
    private static (HttpListener Listener, string Url, ConcurrentQueue<string> Paths) StartServer()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        var paths = new ConcurrentQueue<string>();
        var logins = 0;
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var path = context.Request.Url!.AbsolutePath;
                paths.Enqueue(path);
                var reply = path.EndsWith("server/status") ? "{\"StatusCode\":\"Started\"}"
                    : path.EndsWith("auth/nonce") ? "{\"Nonce\":\"n\"}"
                    : path.EndsWith("Account/Login") ? $"{{\"Token\":\"t-{Interlocked.Increment(ref logins)}\"}}"
                    : path.EndsWith("sales/status") ? "{\"SpaceName\":\"sales\",\"UserPermissions\":[]}" : "{}";
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        });
        return (listener, baseUrl + "/", paths);
    }

    /// <summary>
    /// Two requests for the same server, space and password get the one pooled session: the space is signed in
    /// to once, and the second request reaches the server no more.
    /// </summary>
    [Fact]
    public async Task A_second_request_for_the_same_space_reuses_the_pooled_session()
    {
        var (listener, url, paths) = StartServer();
        using var _ = listener;
        var pool = new ServerSessionPool();

        var first = await pool.GetOrOpenSessionAsync(new MorphServerDataConnector { ServerUrl = url, Space = "sales", Password = "secret" }, CancellationToken.None);
        var requests = paths.Count;
        var second = await pool.GetOrOpenSessionAsync(new MorphServerDataConnector { ServerUrl = url, Space = "sales", Password = "secret" }, CancellationToken.None);

        Assert.Same(first, second);
        Assert.Equal("t-1", second.Session.AuthToken);
        Assert.Equal(requests, paths.Count);
        Assert.Single(paths, p => p.EndsWith("Account/Login"));
    }

    /// <summary>A session that was closed is not handed out again: the pool signs in anew.</summary>
    [Fact]
    public async Task A_closed_session_is_replaced_by_a_new_sign_in()
    {
        var (listener, url, _) = StartServer();
        using var __ = listener;
        var pool = new ServerSessionPool();
        var connector = new MorphServerDataConnector { ServerUrl = url, Space = "sales", Password = "secret" };

        var first = await pool.GetOrOpenSessionAsync(connector, CancellationToken.None);
        first.Session.Dispose();
        var second = await pool.GetOrOpenSessionAsync(connector, CancellationToken.None);

        Assert.NotSame(first, second);
        Assert.True(second.IsConnected);
        Assert.Equal("t-2", second.Session.AuthToken);
    }
}
