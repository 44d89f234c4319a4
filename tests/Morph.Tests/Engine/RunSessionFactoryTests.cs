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
using Morph.Engine.Licensing.Types;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// A project of five actions (import delimited text, a calculated column, a filter, an aggregate, an export) is
// written to a file, read back and handed to RunSessionFactory as the desktop's headless runner does. The licensing
// service is started as the command line starts it and no key is made, so the session creation ends at the licence
// refusal: nothing runs and nothing is exported.
[Collection("Licensing service")]
public class RunSessionFactoryTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-run-session").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task A_project_run_without_a_licence_ends_at_the_licence_refusal()
    {
        string input = Path.Combine(_folder, "sales.csv");
        string output = Path.Combine(_folder, "totals.csv");
        File.WriteAllText(input, "Region,Amount\nNorth,10\nSouth,5\nNorth,7\n");

        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        var calculate = new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Doubled", "[Amount] * 2") }) };
        var filter = new ExpressionFilterAction("[Amount] > 5");
        var aggregate = new AggregateAction(new AggregateColumnCollection(new[] { new AggregateColumn("Doubled", Aggregation.Sum) }),
            new StringCollection { "Region" });
        var export = new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) };
        foreach (ActionBase action in new ActionBase[] { import, calculate, filter, aggregate, export })
        {
            table.Actions.Add(action);
        }
        string projectFile = Path.Combine(_folder, "sales" + Project.STR_FileExtension);
        project.SaveFile(projectFile);
        var read = new Project();
        read.ReadFile(projectFile);

        Table readTable = read.StartModule.Groups[0].Tables[0];
        Assert.Equal(5, readTable.Actions.Count);

        // The licensing service as morph-cmd starts it, with no key given.
        var environment = EnvironmentInfo.NewCommandLine(new CommandLineEnvironmentInfo("machine", "worker", new Version(1, 0)));
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);

        var model = new Model(read.StartModule);
        CreateRunSessionCommand command = CreateRunSessionCommandModule.createDefault(model, new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewCLW(new RunEnv(null)), ServerLinkType.None, new LocalMutableStateProvider(),
            SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        var (result, warnings) = await RunSessionFactory.create(command);

        Assert.True(result.IsError);
        var refusal = Assert.Single(result.ErrorValue);
        // The engine asks the licensing service for its features before anything is built; with no key that
        // request is refused: the application is not activated.
        Assert.IsType<Morph.CSContracts.Errors.LicenseRestrictionError>(refusal);
        Assert.StartsWith("The application is not activated by a license key.", refusal.Message);
        Assert.Empty(warnings);
        Assert.Same(result.ErrorValue, model.RunInfo.RunErrors);
        Assert.False(File.Exists(output));
    }
}
