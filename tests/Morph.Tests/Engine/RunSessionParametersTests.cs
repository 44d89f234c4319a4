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
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// A run session evaluates the module's parameters before it runs (RunSessionFactory's pre-evaluation), a value the run
// assigned (morph-cmd's --param name=value) taking the place of the saved one, so an action that names a parameter reads
// the run's value. Run under the desktop's free licence, as DesktopHeadlessRunTests does.
[Collection("Licensing service")]
public class RunSessionParametersTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-run-parameters").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task An_export_named_by_a_parameter_writes_to_the_value_the_run_assigned()
    {
        string input = Path.Combine(_folder, "sales.csv");
        string saved = Path.Combine(_folder, "saved.csv");
        string assigned = Path.Combine(_folder, "assigned.csv");
        File.WriteAllText(input, "Region\nNorth\n");
        var project = new Project();
        project.StartModule.Parameters.Add(new TextParameter("Out", saved));
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        table.Actions.Add(import);
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath("Out", TypifiedPathType.Parameter) });
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        var command = CreateRunSessionCommandModule.createDefault(new Model(project.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        command.AssignedParameters = new[] { new AssignedParameter("Out", assigned) };
        var (result, _) = await RunSessionFactory.create(command);

        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        Assert.IsType<RunSessionState.Success>(state);
        Assert.Equal(new[] { "Region", "North" }, File.ReadAllLines(assigned));
        Assert.False(File.Exists(saved));
    }
}
