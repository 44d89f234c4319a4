using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Locations;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// A run whose action fails ends in Failure with that action's error (RunSessionSteps collects the errors the actions
// keep); the chain that failed drops its outputs but not its errors. Run under the desktop's free licence, as
// DesktopHeadlessRunTests does.
[Collection("Licensing service")]
public class RunSessionFailureTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-run-failure").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task A_run_whose_import_fails_ends_in_failure_with_the_import_error()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "missing.csv"));
        table.Actions.Add(import);
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(project.StartModule);
        var (result, _) = await RunSessionFactory.create(command);

        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        var failure = Assert.IsType<RunSessionState.Failure>(state);
        Assert.Equal(Location.Of(import).ToString(), Assert.Single(failure.Item).Location.ToString());
        Assert.Equal(ActionState.CalculatedFailure, import.State);
    }

    // A session that could not be created records its errors on the module (RunInfo); the next session clears them
    // before it starts, so a later run of the module does not fail with them.
    [Fact]
    public async Task A_run_after_a_refused_parameter_value_no_longer_carries_its_error()
    {
        var project = new Project();
        var choice = new FixedListParameter("Choice", "a");
        choice.Values.Add(new ParameterValueListItem("a", "A"));
        project.StartModule.Parameters.Add(choice);
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region\nNorth\n");
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "sales.csv"));
        table.Actions.Add(import);
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        CreateRunSessionCommand Command() => CreateRunSessionCommandModule.createDefault(new Model(project.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var refused = Command();
        refused.AssignedParameters = new[] { new AssignedParameter("Choice", "zzz") };
        Assert.True((await RunSessionFactory.create(refused)).Item1.IsError);

        var (result, _) = await RunSessionFactory.create(Command());
        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        Assert.IsType<RunSessionState.Success>(state);
    }
    // Two tables that each take their input from the other: the session is not created (ModelServices.VerifyModel
    // before the run), and the cycle's action carries the cyclical-dependency error.
    [Fact]
    public async Task A_run_of_tables_that_take_their_input_from_each_other_is_refused_before_it_starts()
    {
        var project = new Project();
        var (first, second) = (new Table("A"), new Table("B"));
        project.StartModule.Groups[0].Tables.Add(first);
        project.StartModule.Groups[0].Tables.Add(second);
        var merges = new[] { new CrossMergeAction(), new CrossMergeAction() };
        first.Actions.Add(merges[0]);
        second.Actions.Add(merges[1]);
        (merges[0].SecondTable, merges[1].SecondTable) = (second, first);
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(project.StartModule);

        var (result, _) = await RunSessionFactory.create(command);

        Assert.IsType<Morph.CSContracts.Errors.ModelVerificationError>(Assert.Single(result.ErrorValue));
        Assert.Contains(merges, merge => merge.GetErrors().SingleOrDefault() is Morph.CSContracts.Errors.CyclicalDependencyError);
    }
    // A run stopped (RunSession.Cancel) as its export starts ends Canceled, not Failure or Success, and the export
    // writes no file. The stop comes from the action-started progress, reported in line (Progress<T> would post it).
    [Fact]
    public async Task A_run_cancelled_as_its_export_starts_ends_cancelled_without_the_file()
    {
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region\nNorth\n");
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "sales.csv"));
        table.Actions.Add(import);
        string output = Path.Combine(_folder, "copy.csv");
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        table.Actions.Add(export);
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(project.StartModule);
        RunSession session = null;
        command.ProgressProviders.OnActionStarted = FSharpOption<IProgress<RunSessionProgress<RunActionEventArgs>>>.Some(
            new InLine<RunSessionProgress<RunActionEventArgs>>(started => { if (started.ProgressValue.Action == export) session.Cancel(); }));
        session = (await RunSessionFactory.create(command)).Item1.ResultValue;

        var state = await new RunSessionManager().RunAsync(session);

        Assert.True(state.IsCanceled);
        Assert.False(File.Exists(output));
    }

    // The server's manager fails every running session (RunSessionManager.FailAll): a session waiting in a Wait action
    // ends Aborted at once, and the manager reports its session count back to none.
    [Fact]
    public async Task Failing_all_sessions_of_the_manager_aborts_a_waiting_run()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(new SequenceAction { Count = new TypifiedNumber(1) });
        table.Actions.Add(new WaitAction { Delay = new TypifiedNumber(60) });
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(project.StartModule);
        var counts = new System.Collections.Concurrent.ConcurrentQueue<int>();
        var manager = new RunSessionManager(null, new InLine<SessionCountChangedEventArgs>(changed => counts.Enqueue(changed.RunSessionCount)));

        RunSession session = (await RunSessionFactory.create(command)).Item1.ResultValue;
        var run = manager.RunAsync(session);
        // A session not yet running ignores Fail, so the test waits until it runs.
        while (!session.State.IsRunning && !run.IsCompleted) await Task.Delay(10);
        manager.FailAll();
        var state = await run.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.True(state.IsAborted);
        Assert.Equal(new[] { 1, 0 }, counts);
    }

    private sealed class InLine<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}
