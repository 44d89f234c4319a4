using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Xunit;

namespace Morph.Tests.Drivers;

public class AzureBlobStorageDriverTests
{
    /// <summary>The connection test of a container SAS connector goes to the host and port its SAS URL names (a
    /// 404 on the probe blob counts as reached).</summary>
    [Fact]
    public async Task A_container_sas_test_reaches_the_port_of_its_url()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var _ = listener;
        var seen = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            context.Response.StatusCode = 404;
            context.Response.Close();
            return path;
        });
        var connector = new AzureBlobStorageDataConnector
        {
            AuthenticationType = AzureBlobStorageAuthenticationType.ContainerSas,
            SasUrl = $"{baseUrl}/box?sv=2020-08-04&sr=c&sp=r&sig=abc",
        };
        using var driver = new AzureBlobStorageDriver(connector, new InMemorySessionPool(), null);
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        await driver.Test(cts.Token);

        Assert.StartsWith("/box", await seen);
    }
}
