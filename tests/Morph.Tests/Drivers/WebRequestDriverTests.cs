using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.WebRequests;
using Xunit;
using DriverWebRequest = Morph.DataDrivers.WebRequests.WebRequest;

namespace Morph.Tests.Drivers;

public class WebRequestDriverTests
{
    private static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    /// <summary>
    /// A GET to a web location on 127.0.0.1: the driver's message builder joins the base URL, the API key, the
    /// connector's and the request's URL parameters and headers; the server's reply comes back.
    /// </summary>
    [Fact]
    public async Task Get_to_a_web_location_reaches_a_local_server_with_joined_url_and_headers()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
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
            BaseUrl = $"127.0.0.1:{port}/api",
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
}
