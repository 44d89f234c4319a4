using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.DataDrivers.RepositoryProviders;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Desktop;

// The run of the desktop's project window (010 RunController.RunModuleAsync with CreateRunSessionCommand): the run
// session gets progress providers for started, completed and failed actions, the manager a session count. Its progress
// window and errors dialog are fed from them: each action is reported started, a good one completed, and one that
// fails (its input file is missing) failed; the session count rises to one and falls back to none.
[Collection("Licensing service")]
public class DesktopRunProgressTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-desktop-progress").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private sealed class Sink<T> : IProgress<T>
    {
        public readonly ConcurrentQueue<T> Items = new();
        public void Report(T value) => Items.Enqueue(value);
    }

    private static FSharpOption<IProgress<T>> Some<T>(IProgress<T> progress) => FSharpOption<IProgress<T>>.Some(progress);

    [Fact]
    public async Task A_run_reports_its_actions_started_completed_and_failed()
    {
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region,Amount\nNorth,10\n");
        var project = new Project();
        var good = new ImportDelimitedTextAction();
        good.InputFileDefinition = new InputFileDefinition(good, Path.Combine(_folder, "sales.csv"));
        var bad = new ImportDelimitedTextAction();
        bad.InputFileDefinition = new InputFileDefinition(bad, Path.Combine(_folder, "missing.csv"));
        var sales = new Table("Sales");
        sales.Actions.Add(good);
        var missing = new Table("Missing");
        missing.Actions.Add(bad);
        project.StartModule.Groups[0].Tables.Add(sales);
        project.StartModule.Groups[0].Tables.Add(missing);
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(project.StartModule);
        var started = new Sink<RunSessionProgress<RunActionEventArgs>>();
        var failed = new Sink<RunSessionProgress<RunActionEventArgs>>();
        var completed = new Sink<RunSessionProgress<RunActionCompletedEventArgs>>();
        var counts = new Sink<SessionCountChangedEventArgs>();
        ProgressProviders providers = ProgressProviders.CreateDefault();
        providers.OnActionStarted = Some<RunSessionProgress<RunActionEventArgs>>(started);
        providers.OnActionFailed = Some<RunSessionProgress<RunActionEventArgs>>(failed);
        providers.OnActionCompleted = Some<RunSessionProgress<RunActionCompletedEventArgs>>(completed);
        command.ProgressProviders = providers;
        var manager = new RunSessionManager(RunSessionManagerMode.StandardThreadPool, null, Some<SessionCountChangedEventArgs>(counts));

        var (result, _) = await RunSessionFactory.create(command);
        await manager.RunAsync(result.ResultValue);

        Assert.Equal(2, started.Items.Count);
        Assert.Contains(started.Items, p => p.ProgressValue.Action == good);
        Assert.Contains(started.Items, p => p.ProgressValue.Action == bad);
        Assert.Same(good, Assert.Single(completed.Items).ProgressValue.Action);
        Assert.Same(bad, Assert.Single(failed.Items).ProgressValue.Action);
        Assert.Equal(new[] { 1, 0 }, counts.Items.Select(c => c.RunSessionCount));
    }

    // A desktop with no connector repository file (the configuration's default, an empty path) runs its projects: the
    // repository of that path loads with no connectors (the run, the publish and the headless run read it first and stop
    // on a repository that cannot be read), and the run takes its mutable state provider.
    [Fact]
    public async Task A_run_without_a_repository_file_takes_its_state_provider_and_runs()
    {
        var project = new Project();
        var table = new Table("Sales");
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region\nNorth\n");
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "sales.csv"));
        table.Actions.Add(import);
        project.StartModule.Groups[0].Tables.Add(table);
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);

        var repository = RepositoryProviderFactory.Create(string.Empty);
        Assert.Empty(repository.GetDataConnectorCollectionDirect(null, CancellationToken.None));
        var stateProvider = repository.GetMutableStateProvider();
        var command = CreateRunSessionCommandModule.createDefault(new Model(project.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, stateProvider, SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var (result, _) = await RunSessionFactory.create(command);
        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        Assert.IsType<RunSessionState.Success>(state);
    }
}
