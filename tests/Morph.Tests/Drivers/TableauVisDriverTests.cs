using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Tableau;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using Xunit;

namespace Morph.Tests.Drivers;

public class TableauVisDriverTests
{
    private const string Ns = "http://tableau.com/api";

    private static async Task Reply(HttpListenerContext context, int status, string body)
    {
        context.Response.StatusCode = status;
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
        context.Response.Close();
    }

    /// <summary>
    /// Serves serverinfo, sign-in and the view; the requests seen are logged as "METHOD path [token]".
    /// A view request made with the stale token "t0" is rejected as unauthorized when rejectStaleToken.
    /// </summary>
    private static Task Serve(HttpListener listener, List<string> log, bool rejectStaleToken, int requests)
        => Task.Run(async () =>
        {
            var signIns = 0;
            for (var i = 0; i < requests; i++)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var token = request.Headers["X-Tableau-Auth"];
                log.Add($"{request.HttpMethod} {request.Url!.AbsolutePath} {token}".TrimEnd());
                if (request.Url.AbsolutePath == "/api/2.4/serverinfo")
                    await Reply(context, 200, $"<tsResponse xmlns=\"{Ns}\"><serverInfo><productVersion build=\"20231.0\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo></tsResponse>");
                else if (request.Url.AbsolutePath.EndsWith("/auth/signin"))
                {
                    var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                    log.Add(body);
                    signIns++;
                    await Reply(context, 200, $"<tsResponse xmlns=\"{Ns}\"><credentials token=\"t{signIns}\"><site id=\"site-9\" contentUrl=\"sales\"/><user id=\"u-1\"/></credentials></tsResponse>");
                }
                else if (rejectStaleToken && token == "t0")
                    await Reply(context, 401, $"<tsResponse xmlns=\"{Ns}\"><error code=\"401002\"><summary>Unauthorized Access</summary><detail>Invalid authentication credentials were provided.</detail></error></tsResponse>");
                else
                    await Reply(context, 200, $"<tsResponse xmlns=\"{Ns}\"><view id=\"v-7\" name=\"Overview\" contentUrl=\"Sales/sheets/Overview\"/></tsResponse>");
            }
        });

    /// <summary>The view link is built from the view the server returns, after a sign-in on the server's API version.</summary>
    [Fact]
    public async Task View_web_url_comes_from_the_signed_in_view_request()
    {
        var (listener, host) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var _ = listener;
        var log = new List<string>();
        var served = Serve(listener, log, false, 3);
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "pw", SiteID = "sales" };

        var url = await new TableauVisDriver().GetViewWebUrlAsync(connector, "v-7", CancellationToken.None);

        await served;
        Assert.Equal($"{host}/#/site/sales/views/Sales/Overview", url.OriginalString);
        Assert.Equal("GET /api/2.4/serverinfo", log[0]);
        Assert.Equal("POST /api/3.19/auth/signin", log[1]);
        Assert.Equal("<tsRequest><credentials name=\"ann\" password=\"pw\"><site contentUrl=\"sales\" /></credentials></tsRequest>", log[2]);
        Assert.Equal("GET /api/3.19/sites/site-9/views/v-7 t1", log[3]);
        Assert.Equal("t1", connector.AuthData!.AuthToken);
    }

    /// <summary>
    /// A stored sign-in is reused; when the server rejects it, one new sign-in replaces it and the
    /// request is sent again.
    /// </summary>
    [Fact]
    public async Task Rejected_stored_token_is_replaced_by_one_new_sign_in()
    {
        var (listener, host) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var _ = listener;
        var log = new List<string>();
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "pw", SiteID = "sales" };
        await connector.UpdateState(new TableauAuthData("t0", "site-9", "sales", "u-1"), CancellationToken.None);
        var served = Serve(listener, log, true, 4);

        await new TableauVisDriver().GetViewWebUrlAsync(connector, "v-7", CancellationToken.None);

        await served;
        Assert.Equal(new[] { "GET /api/2.4/serverinfo", "GET /api/3.19/sites/site-9/views/v-7 t0", "POST /api/3.19/auth/signin" }, log.Take(3));
        Assert.Equal("GET /api/3.19/sites/site-9/views/v-7 t1", log[4]);
        Assert.Equal("t1", connector.AuthData!.AuthToken);
    }

    /// <summary>A view the server reports as not found is no view, not a failure.</summary>
    [Fact]
    public async Task View_the_server_does_not_find_is_returned_as_none()
    {
        var (listener, host) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), 200, $"<tsResponse xmlns=\"{Ns}\"><serverInfo><productVersion build=\"1\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo></tsResponse>");
            await Reply(await listener.GetContextAsync(), 200, $"<tsResponse xmlns=\"{Ns}\"><credentials token=\"t1\"><site id=\"site-9\" contentUrl=\"sales\"/><user id=\"u-1\"/></credentials></tsResponse>");
            await Reply(await listener.GetContextAsync(), 404, $"<tsResponse xmlns=\"{Ns}\"><error code=\"404011\"><summary>Resource Not Found</summary><detail>View 'v-8' could not be found.</detail></error></tsResponse>");
        });
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "pw", SiteID = "sales" };

        var client = await RestApiClient.CreateAuthorizedAsync(connector, CancellationToken.None);
        var view = await client.GetViewIfExistsAsync("v-8", CancellationToken.None);

        await served;
        Assert.Null(view);
    }

    /// <summary>Refused credentials surface as the server's error, with its code.</summary>
    [Fact]
    public async Task Refused_sign_in_throws_the_server_error()
    {
        var (listener, host) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            await Reply(await listener.GetContextAsync(), 200, $"<tsResponse xmlns=\"{Ns}\"><serverInfo><productVersion build=\"1\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo></tsResponse>");
            await Reply(await listener.GetContextAsync(), 401, $"<tsResponse xmlns=\"{Ns}\"><error code=\"401001\"><summary>Signin Error</summary><detail>Error signing in to Tableau Server</detail></error></tsResponse>");
        });
        var connector = new TableauDataConnector { Host = host, Account = "ann", Password = "bad", SiteID = "" };

        var error = await Assert.ThrowsAsync<TableauServerRestApiException>(() => new TableauVisDriver().GetViewWebUrlAsync(connector, "v-7", CancellationToken.None));

        await served;
        Assert.Equal("401001", error.Code);
        Assert.Null(connector.AuthData);
    }
}
