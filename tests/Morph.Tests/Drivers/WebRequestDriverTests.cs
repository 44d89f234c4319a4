using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.WebRequests;
using Xunit;
using DriverWebRequest = Morph.DataDrivers.WebRequests.WebRequest;

namespace Morph.Tests.Drivers;

public class WebRequestDriverTests
{
    // A web location on a listener of ConnectorRunnerTests.Listen, named without a scheme (the driver adds it).
    private static (HttpListener listener, string baseUrl) Listen()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        return (listener, baseUrl.Replace("http://", "") + "/api");
    }

    /// <summary>
    /// A GET to a web location on 127.0.0.1: the driver's message builder joins the base URL, the API key, the
    /// connector's and the request's URL parameters and headers; the server's reply comes back.
    /// </summary>
    [Fact]
    public async Task Get_to_a_web_location_reaches_a_local_server_with_joined_url_and_headers()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.HttpMethod, context.Request.RawUrl, context.Request.Headers["X-Location"], context.Request.UserAgent);
            var body = Encoding.UTF8.GetBytes("{\"ok\":1}");
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
            return seen;
        });

        var connector = new WebLocationDataConnector
        {
            BaseUrl = baseUrl,
            AuthenticationType = WebLocationAuthenticationType.ApiKey,
            ApiKeyPlacement = WebLocationApiKeyPlacement.Parameter,
            ApiKeyParameterName = "apikey",
            ApiKey = "s3",
        };
        connector.Headers.Add("X-Location", "one");
        connector.UrlParameters.Add("key", "k 1");
        var webRequest = new DriverWebRequest { HttpMethod = WebRequestMethod.Get, Path = "items" };
        webRequest.UrlParameters.Add("page", "2");

        var builder = new WebRequestHttpMessageBuilder();
        using var message = await builder.BuildWebRequest(connector, webRequest, new WebRequestValidationContext());
        using var request = builder.BuildHttpRequestMessage(connector, message);
        using var client = new HttpClient();
        using var response = await client.SendAsync(request);

        var (method, rawUrl, locationHeader, userAgent) = await served;
        Assert.Equal("GET", method);
        Assert.Equal("/api/items?apikey=s3&key=k%201&page=2", rawUrl);
        Assert.Equal("one", locationHeader);
        Assert.Equal("Morph/4.0", userAgent);
        Assert.Equal("{\"ok\":1}", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The driver, built as the engine builds it, saves a reply to a file: with no name in the step and none in the reply, the name is the
    /// URL's last segment, unescaped, after a random prefix; the folder holds only that file afterwards.
    /// </summary>
    [Fact]
    public async Task Driver_saves_the_reply_under_the_url_file_name()
    {
        var folder = Path.Combine(Path.GetTempPath(), "morph-web-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            var (listener, baseUrl) = Listen();
            using var _ = listener;
            var served = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("a,b\n1,2\n"));
                context.Response.Close();
                return context.Request.RawUrl;
            });
            var webRequest = new DriverWebRequest
            {
                HttpMethod = WebRequestMethod.Get,
                Path = "files/hello%20world.csv",
                ResponseMode = new WebResponseModeSet.SaveToFile(folder, FSharpOption<string>.None),
            };
            using var driver = WebRequestDriverBuilder.Build(new WebLocationDataConnector { BaseUrl = baseUrl }, new WebRequestValidationContext());

            var fields = await driver.Execute(webRequest, new WebRequestValidationContext(), CancellationToken.None);

            Assert.Equal("/api/files/hello%20world.csv", await served);
            Assert.Empty(fields);
            var saved = Assert.Single(Directory.GetFiles(folder));
            Assert.Matches("^[0-9a-f]{32}_hello world\\.csv$", Path.GetFileName(saved));
            Assert.Equal("a,b\n1,2\n", File.ReadAllText(saved));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>A failing status ends a step whose reply is ignored.</summary>
    [Fact]
    public async Task Driver_fails_on_an_error_status_when_the_reply_is_ignored()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = 404;
            context.Response.Close();
        });
        using var driver = WebRequestDriverBuilder.Build(new WebLocationDataConnector { BaseUrl = baseUrl }, new WebRequestValidationContext());

        var error = await Assert.ThrowsAsync<Exception>(() => driver.Execute(
            new DriverWebRequest { HttpMethod = WebRequestMethod.Get, Path = "missing" },
            new WebRequestValidationContext(), CancellationToken.None));

        await served;
        Assert.StartsWith("Web request failed with Error 404", error.Message);
    }
    /// <summary>A step whose method is MERGE (one of the methods a web request offers) is sent with that method.</summary>
    [Fact]
    public async Task Driver_sends_a_merge_request_with_its_method()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.Close();
            return context.Request.HttpMethod;
        });
        using var driver = WebRequestDriverBuilder.Build(new WebLocationDataConnector { BaseUrl = baseUrl }, new WebRequestValidationContext());

        await driver.Execute(new DriverWebRequest { HttpMethod = WebRequestMethod.Merge, Path = "items" },
            new WebRequestValidationContext(), CancellationToken.None);

        Assert.Equal("MERGE", await served);
    }
    /// <summary>
    /// An OAuth2 web location with the client-credentials flow and no token yet: the driver first gets a token
    /// from the token URL (client id and secret as Basic credentials, the grant in the form body), keeps it in
    /// the connector, and sends the request with it as a Bearer token.
    /// </summary>
    [Fact]
    public async Task Driver_gets_a_client_credentials_token_before_an_oauth2_request()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var token = await listener.GetContextAsync();
            var tokenSeen = (token.Request.RawUrl, token.Request.Headers["Authorization"],
                new StreamReader(token.Request.InputStream).ReadToEnd());
            token.Response.ContentType = "application/json";
            token.Response.OutputStream.Write(Encoding.UTF8.GetBytes(
                "{\"access_token\":\"t-1\",\"token_type\":\"Bearer\",\"expires_in\":3600}"));
            token.Response.Close();
            var call = await listener.GetContextAsync();
            var callSeen = (call.Request.RawUrl, call.Request.Headers["Authorization"]);
            call.Response.Close();
            return (tokenSeen, callSeen);
        });
        var connector = new WebLocationDataConnector
        {
            BaseUrl = baseUrl,
            AuthenticationType = WebLocationAuthenticationType.OAuth2,
            OAuth2Configuration = new OAuth2Configuration
            {
                OAuth2FlowType = OAuth2FlowType.ClientCredentials,
                TokenUrl = "http://" + baseUrl.Replace("/api", "/token"),
                ClientId = "id",
                ClientSecret = "secret",
            },
        };
        using var driver = WebRequestDriverBuilder.Build(connector, new WebRequestValidationContext());

        await driver.Execute(new DriverWebRequest { HttpMethod = WebRequestMethod.Get, Path = "items" },
            new WebRequestValidationContext(), CancellationToken.None);

        var ((tokenUrl, basic, form), (callUrl, bearer)) = await served;
        Assert.Equal("/token", tokenUrl);
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("id:secret")), basic);
        Assert.Contains("grant_type=client_credentials", form);
        Assert.Equal("/api/items", callUrl);
        Assert.Equal("Bearer t-1", bearer);
        Assert.Equal("t-1", connector.OAuth2Session.AccessToken);
    }
    /// <summary>
    /// The client-credentials flow with a client secret the token URL does not take: the token URL answers 401 with
    /// a Basic challenge and the OAuth error; the driver gets no token and the request fails as unauthorized, without
    /// being sent to the API.
    /// </summary>
    [Fact]
    public async Task Refused_client_credentials_fail_the_request_as_unauthorized()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var token = await listener.GetContextAsync();
            token.Response.StatusCode = 401;
            token.Response.Headers.Add("WWW-Authenticate", "Basic realm=\"token\"");
            token.Response.ContentType = "application/json";
            token.Response.OutputStream.Write(Encoding.UTF8.GetBytes(
                "{\"error\":\"invalid_client\",\"error_description\":\"Client authentication failed\"}"));
            token.Response.Close();
        });
        var connector = new WebLocationDataConnector
        {
            BaseUrl = baseUrl,
            AuthenticationType = WebLocationAuthenticationType.OAuth2,
            OAuth2Configuration = new OAuth2Configuration
            {
                OAuth2FlowType = OAuth2FlowType.ClientCredentials,
                TokenUrl = "http://" + baseUrl.Replace("/api", "/token"),
                ClientId = "id",
                ClientSecret = "wrong",
            },
        };
        using var driver = WebRequestDriverBuilder.Build(connector, new WebRequestValidationContext());

        var error = await Assert.ThrowsAsync<Exception>(() => driver.Execute(
            new DriverWebRequest { HttpMethod = WebRequestMethod.Get, Path = "items" }, new WebRequestValidationContext(), CancellationToken.None));

        await served;
        Assert.Equal("Web request failed with Error 401: Unauthorized", error.Message);
    }
    /// <summary>
    /// A web location that handles HTTP 429: a reply of 429 with Retry-After is waited out and the request sent again,
    /// and the step gets the second reply.
    /// </summary>
    [Fact]
    public async Task Driver_retries_a_request_answered_429_after_the_retry_after_delay()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var first = await listener.GetContextAsync();
            first.Response.StatusCode = 429;
            first.Response.Headers.Add("Retry-After", "1");
            first.Response.Close();
            var second = await listener.GetContextAsync();
            second.Response.Close();
            return second.Request.RawUrl;
        });
        using var driver = WebRequestDriverBuilder.Build(new WebLocationDataConnector { BaseUrl = baseUrl, HandleHttp429 = true },
            new WebRequestValidationContext());

        await driver.Execute(new DriverWebRequest { HttpMethod = WebRequestMethod.Get, Path = "items" },
            new WebRequestValidationContext(), CancellationToken.None);

        Assert.Equal("/api/items", await served);
    }
}
