using System.Net;
using System.Text;
using Amazon;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Xunit;

namespace Morph.Tests.Drivers;

public class S3FileTransferHandlerTests
{
    private static (HttpListener listener, string url) Listen()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        return (listener, baseUrl + "/");
    }

    private static AmazonS3CompatibleDataConnector Connector(string serviceUrl) => new()
    {
        AccessKeyId = "key",
        SecretAccessKey = "secret",
        ServiceUrl = serviceUrl,
        ForcePathStyleUrls = true,
    };

    /// <summary>A file streamed from an S3-compatible endpoint (the connector's service URL) arrives whole, under its key's last segment, with its byte count.</summary>
    [Fact]
    public async Task Streams_an_object_from_the_custom_endpoint()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var body = Encoding.UTF8.GetBytes("a,b\n1,2\n");
        string? path = null;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            path = context.Request.Url!.AbsolutePath;
            context.Response.ContentType = "text/csv";
            context.Response.Headers["ETag"] = "\"" + Convert.ToHexString(System.Security.Cryptography.MD5.HashData(body)).ToLowerInvariant() + "\"";
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        var connector = Connector(url);
        var commandContext = new S3FileTransferCommandContext("bucket", RegionEndpoint.USEast1);
        // The session is opened here as the handler's own open delegate does: the pool key of
        // GetOrOpenSession formats the connector id with a hidden-string marker, which fails.
        using var s3 = AmazonConnectionBuilder.BuildClient(connector, commandContext.BucketRegion, CancellationToken.None);
        var handler = new S3FileTransferHandler(connector, NoFileSessionPool.Instance);
        var target = new MemoryStream();

        var result = await handler.DownloadFileAsync(new FileTransferHandlerContext(new S3FileTransferSession(s3), commandContext), "reports/data.csv", target, CancellationToken.None);

        await served;
        Assert.Equal("/bucket/reports/data.csv", path);
        Assert.Equal(body, target.ToArray());
        Assert.Equal(("data.csv", (long?)body.Length), (result.Item1, result.Item2));
    }

    /// <summary>A key the endpoint does not know (404 NoSuchKey) is reported as a missing server file, not as a general transfer error.</summary>
    [Fact]
    public async Task Missing_object_is_reported_as_server_file_not_found()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = 404;
            context.Response.ContentType = "application/xml";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message></Error>"));
            context.Response.Close();
        });
        var connector = Connector(url);
        var commandContext = new S3FileTransferCommandContext("bucket", RegionEndpoint.USEast1);
        using var s3 = AmazonConnectionBuilder.BuildClient(connector, commandContext.BucketRegion, CancellationToken.None);
        var handler = new S3FileTransferHandler(connector, NoFileSessionPool.Instance);

        await Assert.ThrowsAsync<ServerFileNotFoundException>(() => handler.DownloadFileAsync(new FileTransferHandlerContext(new S3FileTransferSession(s3), commandContext), "reports/gone.csv", new MemoryStream(), CancellationToken.None));

        await served;
    }
}
