using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.MorphServer;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class FileManagerLocalTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-fm-" + Guid.NewGuid().ToString("N"));

    public FileManagerLocalTests()
    {
        Directory.CreateDirectory(Path.Combine(folder, "in"));
        Directory.CreateDirectory(Path.Combine(folder, "out"));
    }

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>No server in these tests: every call on the connection provider fails.</summary>
    public class NoServer : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            throw new InvalidOperationException("no server in this test");
    }

    private async Task<ILocation> OpenLocal(FileManagerEngine engine, string subFolder)
    {
        var location = await engine.OpenLocation(LocationType.Local, CancellationToken.None);
        var root = Path.GetPathRoot(folder);
        await location.ChangePartitionAndPath(LocalFileSystemLocation.PartitionForDrive(root),
            Path.Combine(folder, subFolder), CancellationToken.None);
        return location;
    }

    [Fact]
    public async Task Local_location_lists_a_folder_and_copies_files_into_another()
    {
        File.WriteAllText(Path.Combine(folder, "in", "a.csv"), "x\n1\n");
        File.WriteAllText(Path.Combine(folder, "in", "b.txt"), "hello");
        File.WriteAllText(Path.Combine(folder, "out", "a.csv"), "old");
        var engine = new FileManagerEngine(() => new DataConnectorCollection(), NoLocationRepository.Instance, () => null,
            DispatchProxy.Create<IServerConnectionProvider, NoServer>(), null, null, new NoOpLicenseFilter());

        var source = await OpenLocal(engine, "in");
        var target = await OpenLocal(engine, "out");
        var listed = await source.List(CancellationToken.None);

        Assert.Equal(new[] { "a.csv", "b.txt" }, listed.Files.Select(f => f.Name).OrderBy(n => n).ToArray());
        var result = await engine.CopyListOfFiles(source, target,
            listed.Files.Select(f => Path.Combine(folder, "in", f.Name)).ToArray(), OnCopiedFileExists.Overwrite);
        Assert.Equal(FileTaskState.Completed, result.State);
        Assert.Equal("x\n1\n", File.ReadAllText(Path.Combine(folder, "out", "a.csv")));
        Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "out", "b.txt")));
    }
    [Fact]
    public async Task Copy_with_skip_keeps_an_existing_target_file_and_copies_the_rest()
    {
        File.WriteAllText(Path.Combine(folder, "in", "a.csv"), "new");
        File.WriteAllText(Path.Combine(folder, "in", "b.txt"), "hello");
        File.WriteAllText(Path.Combine(folder, "out", "a.csv"), "old");
        var engine = new FileManagerEngine(() => new DataConnectorCollection(), NoLocationRepository.Instance, () => null,
            DispatchProxy.Create<IServerConnectionProvider, NoServer>(), null, null, new NoOpLicenseFilter());

        var source = await OpenLocal(engine, "in");
        var target = await OpenLocal(engine, "out");
        var result = await engine.CopyListOfFiles(source, target,
            new[] { Path.Combine(folder, "in", "a.csv"), Path.Combine(folder, "in", "b.txt") }, OnCopiedFileExists.Skip);

        Assert.Equal(FileTaskState.Completed, result.State);
        Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "out", "a.csv")));
        Assert.Equal("hello", File.ReadAllText(Path.Combine(folder, "out", "b.txt")));
    }
    [Fact]
    public async Task Abort_on_a_copied_file_conflict_in_a_subfolder_stops_the_whole_folder_copy()
    {
        foreach (var sub in new[] { "d1", "d2" })
        {
            Directory.CreateDirectory(Path.Combine(folder, "in", "data", sub));
            Directory.CreateDirectory(Path.Combine(folder, "out", "data", sub));
            File.WriteAllText(Path.Combine(folder, "in", "data", sub, "a.txt"), "new");
            File.WriteAllText(Path.Combine(folder, "out", "data", sub, "a.txt"), "old");
        }
        var engine = new FileManagerEngine(() => new DataConnectorCollection(), NoLocationRepository.Instance, () => null,
            DispatchProxy.Create<IServerConnectionProvider, NoServer>(), null, null, new NoOpLicenseFilter());
        var prompts = 0;
        // Each conflict asks the user; the answer is Abort every time.
        engine.TaskUpdated += (task, property) =>
        {
            if (property == nameof(FileTask.State) && task.State == FileTaskState.UserActionRequired)
            {
                prompts++;
                task.Choose(FileTaskChoice.Abort, false, CancellationToken.None);
            }
        };

        var source = await OpenLocal(engine, "in");
        var target = await OpenLocal(engine, "out");
        var result = await engine.CopyFolder(source, target, "data", OnCopiedFileExists.Ask);

        Assert.Equal(FileTaskState.Completed, result.State);
        Assert.Equal(1, prompts);
        Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "out", "data", "d1", "a.txt")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "out", "data", "d2", "a.txt")));
    }
    [Fact]
    public async Task Factory_built_engine_restores_a_saved_local_location_and_lists_it()
    {
        File.WriteAllText(Path.Combine(folder, "in", "a.csv"), "x");
        var repository = new XmlBasedLocationRepository(Path.Combine(folder, "locations.xml"));
        var first = await new FileManagerEngineFactory().BuildEngineAsync(() => new DataConnectorCollection(), () => null, null, repository);
        await OpenLocal(first, "in");
        await first.SaveLocationsAsync(CancellationToken.None);

        var second = await new FileManagerEngineFactory().BuildEngineAsync(() => new DataConnectorCollection(), () => null, null, repository);
        var listed = await Assert.Single(second.GetLocations()).List(CancellationToken.None);

        Assert.Equal("a.csv", Assert.Single(listed.Files).Name);
    }
}
