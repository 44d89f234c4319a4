using System.Net;
using System.Text;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Drivers;

public class MorphServerErrorMappingTests
{
    // A client of a server on 127.0.0.1 that answers every request with the status and JSON body given.
    internal static (HttpListener listener, MorphServerApiClient client) Answering(int status, string json)
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
                context.Response.Close();
            }
        });
        return (listener, new MorphServerApiClient(new Uri(baseUrl + "/")));
    }

    /// <summary>
    /// The server answers a missing file with 404 and its error body (code "NotFound"); the command driver's
    /// rename (FileNotFoundOption.Skip) and the task editors catch MorphApiNotFoundException for it.
    /// </summary>
    [Fact]
    public async Task Server_not_found_error_body_is_a_not_found_exception()
    {
        var (listener, client) = Answering(404, "{\"error\":{\"code\":\"NotFound\",\"message\":\"File not found\"}}");
        using var server = listener;
        using var _ = client;

        await Assert.ThrowsAsync<MorphApiNotFoundException>(() =>
            client.SpaceRenameFileAsync(ApiSession.Anonymous("sales"), "sales", "in", "a.csv", "b.csv", CancellationToken.None));
    }
}

public class MorphServerSpacePermissionTests
{
    /// <summary>
    /// The server lists a space's permissions by its own names (FileUpload, CatalogAccess); the dataset export
    /// and the computation monitor ask the space status for WriteFiles and ReadCatalogItems.
    /// </summary>
    [Fact]
    public async Task Server_permission_names_are_read_as_the_callers_ask_for_them()
    {
        var (listener, client) = MorphServerErrorMappingTests.Answering(200, "{\"SpaceName\":\"sales\",\"UserPermissions\":[\"FilesList\",\"FileUpload\",\"CatalogAccess\"]}");
        using var server = listener;
        using var _ = client;

        var status = await client.GetSpaceStatusAsync(ApiSession.Anonymous("sales"), "sales", CancellationToken.None);

        Assert.Contains(UserSpacePermission.WriteFiles, status.UserPermissions);
        Assert.Contains(UserSpacePermission.ReadCatalogItems, status.UserPermissions);
    }
}

public class MorphServerStatusTests
{
    /// <summary>
    /// The server sends its status code as the number of its ServerStatusCode (Started 0, Stopping 1, Error 2); the
    /// desktop's server link waits while the server starts and gives up at once when it is going down.
    /// </summary>
    [Fact]
    public async Task A_stopping_server_is_read_as_stopping()
    {
        var (listener, client) = MorphServerErrorMappingTests.Answering(200, "{\"statusCode\":1,\"statusMessage\":\"Hub is stopping.\",\"version\":\"6.1.0.3\"}");
        using var server = listener;
        using var _ = client;

        var status = await client.GetServerStatusAsync(CancellationToken.None);

        Assert.Equal(ServerStatusCode.ServerIsStopping, status.StatusCode);
    }
}
