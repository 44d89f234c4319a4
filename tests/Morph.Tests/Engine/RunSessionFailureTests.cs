using System;
using System.IO;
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
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// A run whose action fails ends in Failure with that action's error (RunSessionSteps collects the errors the actions
// keep); the chain that failed drops its outputs but not its errors. Run under the desktop's free licence, as
// DesktopHeadlessRunTests does.
[Collection("Licensing service")]
public class RunSessionFailureTests
{
    [Fact]
    public async Task A_run_whose_import_fails_ends_in_failure_with_the_import_error()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"));
        table.Actions.Add(import);
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        var command = CreateRunSessionCommandModule.createDefault(new Model(project.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewDesktop(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var (result, _) = await RunSessionFactory.create(command);

        var state = await new RunSessionManager().RunAsync(result.ResultValue);

        var failure = Assert.IsType<RunSessionState.Failure>(state);
        Assert.Equal(Location.Of(import).ToString(), Assert.Single(failure.Item).Location.ToString());
        Assert.Equal(ActionState.CalculatedFailure, import.State);
    }
}
