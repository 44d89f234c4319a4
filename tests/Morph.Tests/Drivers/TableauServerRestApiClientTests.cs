using System.Net;
using System.Text;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.Tests.Engine;
using Xunit;

namespace Morph.Tests.Drivers;

public class TableauServerRestApiClientTests
{
    private const string Ns = "http://tableau.com/api";

    /// <summary>
    /// A Tableau Server on 127.0.0.1 that answers one request per answer given: a path given with its body,
    /// and every other path with 404; the paths requested are logged.
    /// </summary>
    private static (List<string> log, Task served) Serve(HttpListener listener, params (string Path, string Body)[] answers)
    {
        var log = new List<string>();
        var served = Task.Run(async () =>
        {
            foreach (var _ in answers)
            {
                var context = await listener.GetContextAsync();
                var requested = context.Request.Url!.AbsolutePath;
                log.Add(requested);
                var answer = answers.FirstOrDefault(a => a.Path == requested);
                context.Response.StatusCode = answer.Path != null ? 200 : 404;
                context.Response.ContentType = "application/xml";
                var bytes = Encoding.UTF8.GetBytes(answer.Path != null
                    ? $"<tsResponse xmlns=\"{Ns}\">{answer.Body}</tsResponse>"
                    : $"<tsResponse xmlns=\"{Ns}\"><error code=\"404000\"><summary>Resource Not Found</summary><detail>Not served here.</detail></error></tsResponse>");
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return (log, served);
    }

    [Fact]
    public async Task Server_info_is_asked_under_the_api_version_given()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var (log, served) = Serve(listener, ("/api/3.19/serverinfo",
            "<serverInfo><productVersion build=\"20231.0\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo>"));
        var client = new TableauServerRestApiClient(new Uri(baseUrl), 30);

        var info = await client.ServerInfoAsync(new Version(3, 19), CancellationToken.None);
        await served;

        Assert.Equal(new[] { "/api/3.19/serverinfo" }, log);
        Assert.Equal(new Version(3, 19), info.RestApiVersion);
    }

    [Fact]
    public async Task A_flow_is_asked_under_the_api_version_and_the_site_given()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var (log, served) = Serve(listener, ("/api/3.19/sites/site-9/flows/f-1",
            "<flow id=\"f-1\" name=\"Clean\" description=\"Cleans the orders\" webpageUrl=\"http://tableau/#/flows/1\"/>"));
        var client = new TableauServerRestApiClient(new Uri(baseUrl), 30);

        var flow = await client.QueryFlowAsync(new Version(3, 19), new AuthData("t1", "site-9", "u-1"), "f-1", CancellationToken.None);
        await served;

        Assert.Equal(new[] { "/api/3.19/sites/site-9/flows/f-1" }, log);
        Assert.Equal("Clean", flow!.Value.Name);
    }

    [Fact]
    public async Task A_data_source_is_uploaded_published_and_signed_out_under_the_site()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var (log, served) = Serve(listener,
            ("/api/2.0/sites/site-9/fileUploads", "<fileUpload uploadSessionId=\"up-1\" fileSize=\"0\"/>"),
            ("/api/2.0/sites/site-9/fileUploads/up-1", "<fileUpload uploadSessionId=\"up-1\" fileSize=\"3\"/>"),
            ("/api/2.0/sites/site-9/datasources", "<datasource id=\"ds-1\" name=\"Orders\" type=\"hyper\"><project id=\"p-1\" name=\"Sales\"/></datasource>"),
            ("/api/2.0/auth/signout", ""));
        var client = new TableauServerRestApiClient(new Uri(baseUrl), 30);
        var authData = new AuthData("t1", "site-9", "u-1");

        var upload = await client.InitiateFileUploadAsync(authData, CancellationToken.None);
        upload = await client.AppendToFileUploadAsync(authData, upload, new byte[] { 1, 2, 3 }, 3, CancellationToken.None);
        var datasource = await client.PublishDataSourceAsync(authData, upload, "p-1", "Orders", "hyper", "", true, false, CancellationToken.None);
        await client.SignOutAsync(authData.AuthToken, CancellationToken.None);
        await served;

        Assert.Equal(new[] { "/api/2.0/sites/site-9/fileUploads", "/api/2.0/sites/site-9/fileUploads/up-1", "/api/2.0/sites/site-9/datasources", "/api/2.0/auth/signout" }, log);
        Assert.Equal("ds-1", datasource.Id);
    }

    [Fact]
    public async Task The_api_version_is_read_from_the_server_info_of_api_2_4()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var server = listener;
        var (log, served) = Serve(listener, ("/api/2.4/serverinfo",
            "<serverInfo><productVersion build=\"20231.0\">2023.1.0</productVersion><restApiVersion>3.19</restApiVersion></serverInfo>"));
        var client = new TableauServerRestApiClient(new Uri(baseUrl), 5);

        var version = await client.ResolveApiVersionAsync(CancellationToken.None);
        await served;

        Assert.Equal(new[] { "/api/2.4/serverinfo" }, log);
        Assert.Equal(new Version(3, 19), version);
    }
}
