using System.Net;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Drivers;

public class MorphServerHelperTests
{
    private sealed class Resolver : IServerSpaceFileResolver
    {
        public List<string> Asked { get; } = new();

        public Task<string> ResolveServerFileAsLocalFile(InitiatorContextDescriptor initiatorContextDescriptor, string spaceName, string relativeFilePath, ServerSpaceFileAccessMode accessMode)
        {
            Asked.Add(spaceName + ":" + relativeFilePath);
            return Task.FromResult("/srv/spaces/" + spaceName + "/" + relativeFilePath);
        }
    }

    private static MorphServerHelper HelperFor(string spaceName, Resolver resolver, Guid runId) =>
        new(FSharpOption<ServerExecutionContext>.Some(new ServerExecutionContext(InitiatorContextDescriptor.FromComputationId("c-1"), spaceName, resolver, runId)));

    /// <summary>
    /// A file of the space the run executes in is resolved to a local path by the server's resolver (names
    /// compared without case and surrounding blanks); a file of another space falls back to HTTP, unresolved.
    /// </summary>
    [Fact]
    public async Task Files_of_the_running_space_resolve_locally_and_other_spaces_fall_back_to_http()
    {
        var resolver = new Resolver();
        var helper = HelperFor("Sales", resolver, Guid.NewGuid());

        var same = await helper.ResolveServerFileAsLocalFile(" sales ", "in/a.csv", ServerSpaceFileAccessMode.Read);
        var other = await helper.ResolveServerFileAsLocalFile("hr", "in/a.csv", ServerSpaceFileAccessMode.Read);

        var ok = Assert.IsType<ServerFileResolveResult.Ok>(same);
        Assert.EndsWith("/in/a.csv", ok.fullFilePath);
        Assert.True(other.IsHttpFallback);
        Assert.Single(resolver.Asked);
    }

    /// <summary>
    /// Local file access is allowed only when the connected server (on 127.0.0.1) reports the run id of the
    /// instance executing the workflow; another run id means another server process.
    /// </summary>
    [Fact]
    public async Task Local_access_needs_the_connected_server_to_report_the_same_run_id()
    {
        var runId = Guid.NewGuid();
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch { return; }
                var reply = context.Request.Url!.AbsolutePath.EndsWith("server/status") ? $"{{\"StatusCode\":\"Started\",\"InstanceRunId\":\"{runId}\"}}" : "{}";
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        });
        using var client = MorphServerAuthenticationBroker.CreateExtendedClient(baseUrl + "/");
        var connection = new ServerConnection(client, ApiSession.Anonymous("sales"), new List<string> { "sales" }, new List<UserSpacePermission>(), "sales", false);

        Assert.True(await HelperFor("sales", new Resolver(), runId).CanOptimizeAndUseLocalFileAccessInsteadOfHttp("sales", connection, CancellationToken.None));
        Assert.False(await HelperFor("sales", new Resolver(), Guid.NewGuid()).CanOptimizeAndUseLocalFileAccessInsteadOfHttp("sales", connection, CancellationToken.None));
    }
}
