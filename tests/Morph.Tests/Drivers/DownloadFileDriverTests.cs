using System.Net;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataDrivers.Network;
using Xunit;

namespace Morph.Tests.Drivers;

public class DownloadFileDriverTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("morph-download-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private static (HttpListener listener, string url) Listen()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        return (listener, baseUrl + "/files/report.csv");
    }

    /// <summary>A file downloaded from a server on 127.0.0.1 replaces the target file when overwriting.</summary>
    [Fact]
    public async Task Download_overwrites_the_target_with_the_served_file()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("a,b\n1,2\n"));
            context.Response.Close();
        });
        var target = Path.Combine(folder, "report.csv");
        File.WriteAllText(target, "old");

        await new DownloadFileDriver(new CookieContainer(), FSharpOption<Tuple<string, string>>.None)
            .HttpDownload(url, target, FileExistsOptionWithRename.Overwrite, CancellationToken.None);

        await served;
        Assert.Equal("a,b\n1,2\n", File.ReadAllText(target));
        Assert.Single(Directory.GetFiles(folder));
    }

    /// <summary>A failing status ends the download and leaves the target as it was, with no temporary file behind.</summary>
    [Fact]
    public async Task Failed_download_leaves_the_target_untouched()
    {
        var (listener, url) = Listen();
        using var _ = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = 404;
            context.Response.Close();
        });
        var target = Path.Combine(folder, "report.csv");
        File.WriteAllText(target, "old");

        var error = await Assert.ThrowsAsync<Exception>(() => new DownloadFileDriver(new CookieContainer(), FSharpOption<Tuple<string, string>>.None)
            .HttpDownload(url, target, FileExistsOptionWithRename.Overwrite, CancellationToken.None));

        await served;
        Assert.StartsWith("Http request failed with code 404", error.Message);
        Assert.Equal("old", File.ReadAllText(target));
        Assert.Single(Directory.GetFiles(folder));
    }
}
