using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The result manager keeps a computed dataset encrypted under the catalog results folder: read back by its id and
// space it decrypts to the saved bytes, its HMAC checks, and once dismissed it is gone.
public class ResultManagerTests
{
    public class LogLines : DispatchProxy
    {
        public readonly System.Collections.Generic.List<string> Lines = new();
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) { Lines.Add(string.Join(" ", args ?? [])); return null; }
    }

    [Fact]
    public async Task A_saved_result_reads_back_checked_and_is_gone_once_dismissed()
    {
        var root = Directory.CreateTempSubdirectory("morph-results").FullName;
        var file = Path.Combine(root, "settings.xml");
        new ServerSettings(root).ToXml().Save(file);
        var fileSystem = new FileSystem();
        var logger = DispatchProxy.Create<IServerLogger, Nothing>();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), logger, new EventIdSequenceGenerator());
        var settings = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, root));
        using var results = new ResultManagerService(settings, fileSystem, logger, new EventBusPipe<ResultManagerService>(bus));
        results.Initialize();
        var initiator = new InitiatorContext(null, null, null, null, null, null, null);
        var content = Encoding.UTF8.GetBytes(string.Join("\n", new[] { "region;sales", "north;12", "south;7" }));

        var id = await results.SaveResult(new MemoryStream(content), "sales.csv", "Default", CancellationToken.None);

        using (var container = await results.GetResult(initiator, id, "DEFAULT", CancellationToken.None))
        {
            Assert.False(container.IsNotFound);
            Assert.Equal("sales.csv", container.DefaultFileName);
            var read = new MemoryStream();
            await container.ResultStream.CopyToAsync(read);
            Assert.Equal(content, read.ToArray());
            Assert.Equal(container.ExpectedHmac, container.CalculateHmac());
            Assert.False(string.IsNullOrEmpty(container.Etag));
        }

        Assert.True((await results.GetResult(initiator, id, "other", CancellationToken.None)).IsNotFound);
        Assert.True(await results.DismissResult(id, "default"));
        Assert.True((await results.GetResult(initiator, id, "default", CancellationToken.None)).IsNotFound);
    }

    [Fact]
    public async Task A_result_whose_file_cannot_be_deleted_is_named_by_its_id_in_the_warning()
    {
        var root = Directory.CreateTempSubdirectory("morph-results").FullName;
        var file = Path.Combine(root, "settings.xml");
        new ServerSettings(root).ToXml().Save(file);
        var fileSystem = new FileSystem();
        var logger = DispatchProxy.Create<IServerLogger, LogLines>();
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), logger, new EventIdSequenceGenerator());
        var settings = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, root));
        using var results = new ResultManagerService(settings, fileSystem, logger, new EventBusPipe<ResultManagerService>(bus));
        results.Initialize();
        var id = await results.SaveResult(new MemoryStream(new byte[] { 1, 2, 3 }), "a.csv", "Default", CancellationToken.None);
        // A folder where the container file was makes its delete fail, as a file held open does.
        var container = Directory.GetFiles(settings.CurrentSettings.CatalogResultsFolder).Single();
        File.Delete(container);
        Directory.CreateDirectory(container);

        Assert.False(await results.DismissResult(id, "default"));
        Assert.Contains(((LogLines)(object)logger).Lines, l => l.StartsWith("Could not delete result " + id));
    }
}
