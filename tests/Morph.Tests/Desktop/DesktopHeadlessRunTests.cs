using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Desktop;

// The engine half of the desktop's headless run (010 Program.RunProjectAsync and CreateRunCommand): a saved project
// read back, a run session made for the desktop engine client and run by the RunSessionManager. The desktop
// environment without a key holds the free licence, which the engine runs under (the headless run itself stops on it
// before it gets here, see LicenseManager); the command line runner's client is refused (RunSessionFactoryTests).
[Collection("Licensing service")]
public class DesktopHeadlessRunTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-desktop-run").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task A_saved_project_runs_through_the_desktop_engine_client_to_its_export()
    {
        string input = Path.Combine(_folder, "sales.csv");
        string output = Path.Combine(_folder, "copy.csv");
        File.WriteAllText(input, "Region,Amount\nNorth,10\nSouth,5\n");
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        table.Actions.Add(import);
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });
        string projectFile = Path.Combine(_folder, "sales" + Project.STR_FileExtension);
        project.SaveFile(projectFile);
        var read = new Project();
        read.ReadFile(projectFile, true);

        var command = await DesktopCommandAsync(read.StartModule);
        var (result, _) = await RunSessionFactory.create(command);

        Assert.True(result.IsOk);
        var state = await new RunSessionManager().RunAsync(result.ResultValue);
        Assert.IsNotType<RunSessionState.Failure>(state);
        Assert.Equal(new[] { "Region,Amount", "North,10", "South,5" }, File.ReadAllLines(output));
    }

    // The server publishes a table result's dataset under its project's file name (DatasetIntoResultStorePublisher reads
    // RunTableResult.Project), so a run asked for a table gives the table with its project.
    [Fact]
    public async Task A_run_asked_for_a_table_gives_the_table_with_its_project()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        File.WriteAllText(Path.Combine(_folder, "sales.csv"), "Region\nNorth\n");
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "sales.csv"));
        table.Actions.Add(import);
        var command = await DesktopCommandAsync(project.StartModule);
        command.ExpectedOutcome = RunSessionExpectedResult.NewTableName(FSharpOption<string>.Some("Sales"));
        var (result, _) = await RunSessionFactory.create(command);

        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        var success = Assert.IsType<RunSessionState.Success>(state);
        var tableResult = Assert.IsType<RunSessionSuccessResult.TableResult>(success.Item);
        Assert.Same(table, tableResult.Item.Table);
        Assert.Same(project, tableResult.Item.Project);
    }

    // The server asks a catalog URI or file item's run for a scalar (CatalogItemStartProfileBuilderBase) and sends on the
    // text of the run's scalar result (RunSessionAgentMapper.MapState): the first value of the selected table.
    [Fact]
    public async Task A_run_asked_for_a_scalar_gives_the_first_value_of_its_table()
    {
        string input = Path.Combine(_folder, "link.csv");
        File.WriteAllText(input, "Url\nhttps://reports.test/q1\nhttps://reports.test/q2\n");
        var project = new Project();
        var table = new Table("Link");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        table.Actions.Add(import);
        var command = await DesktopCommandAsync(project.StartModule);
        command.ExpectedOutcome = RunSessionExpectedResult.NewScalarResult(FSharpOption<string>.Some("Link"));
        var (result, _) = await RunSessionFactory.create(command);

        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        var model = Assert.IsType<Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.RunSessionStateModel.Success>(
            Morph.Server.BusinessLogic.ComputingAgentsProviders.RunSessionAgentMapper.MapState(state));
        var scalar = Assert.IsType<Morph.Server.FSLogic.Models.ComputationResultSuccessPayload.Scalar>(model.Payload);
        Assert.Equal("https://reports.test/q1", scalar.value);
    }

    // The run command of the desktop's headless run (CreateRunCommand) for the module, under the desktop environment's
    // free licence.
    internal static async Task<CreateRunSessionCommand> DesktopCommandAsync(Module module)
    {
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        return CreateRunSessionCommandModule.createDefault(new Model(module), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
    }
}
