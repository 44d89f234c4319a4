extern alias launcher;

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
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;
using ScheduledJob = launcher::ScheduledJob;
using ScriptKind = launcher::ScriptKind;

namespace Morph.Tests.Desktop;

// The engine half of a launcher run tab (013 ProjectRunTask and RunSessionTabItem.StartRun / CreateRunCommand /
// CompleteRun): the job's project read by its task definition, a session for the launcher engine client without a
// dataset cache, the job's result table as the expected result, and the result dataset taken from the table output.
[Collection("Licensing service")]
public class LauncherProjectRunTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-launcher-run").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task A_project_job_runs_its_project_through_the_launcher_client_to_its_result_table()
    {
        string input = Path.Combine(_folder, "sales.csv");
        File.WriteAllText(input, "Region,Amount\nNorth,10\nSouth,5\n");
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, input);
        table.Actions.Add(import);
        string projectFile = Path.Combine(_folder, "sales" + Project.STR_FileExtension);
        project.SaveFile(projectFile);

        var job = new ScheduledJob { TaskType = ScriptKind.Project, ShowResultTable = true };
        job.ProjectTaskDefinition.ProjectPath = projectFile;
        job.ProjectTaskDefinition.ResultTableName = "Sales";
        var dataset = await RunAsync(job.ProjectTaskDefinition.GetProject(), job.ProjectTaskDefinition.ResultTableName);

        Assert.Equal(new[] { "Region", "Amount" }, dataset.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(2, dataset.Length);
    }

    // A Python job (013 PythonScriptStep) runs its script through the project it gives (a Call Python action in a
    // table named after the script), with its arguments, and the run tab's result table is the script's output.
    [Fact]
    public async Task A_python_job_runs_its_script_to_the_result_table_named_after_it()
    {
        string script = Path.Combine(_folder, "totals.py");
        File.WriteAllText(script, "import sys\nprint('Region,Amount')\nprint(sys.argv[1] + ',' + str(2 * int(sys.argv[2])))\n");
        var job = new ScheduledJob { TaskType = ScriptKind.PythonScript, ShowResultTable = true };
        job.PythonTaskDefinition.ScriptPath = script;
        job.PythonTaskDefinition.Arguments = "North 21";

        var dataset = await RunAsync(job.PythonTaskDefinition.GetProject(), job.PythonTaskDefinition.ScriptName);

        Assert.Equal(new[] { "Region", "Amount" }, dataset.Fields.Select(f => f.Name).ToArray());
        Assert.Equal(Morph.FSContracts.Cell.NewText("North"), dataset.Fields[0][0]);
        Assert.Equal(Morph.FSContracts.Cell.NewNumber(42m), dataset.Fields[1][0]);
    }

    // The job's project run as the launcher runs it, to the output of the job's result table.
    private static async Task<Morph.FSContracts.Dataset> RunAsync(Project read, string resultTableName)
    {
        var environment = Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo("1.0.0.0", string.Empty);
        await Morph.Engine.Licensing.LicensingService.ReInitialize(TimeSpan.Zero, environment)
            .ChangeConfigurationAsync(LicenseConfiguration.NoLicense, CancellationToken.None);
        var command = CreateRunSessionCommandModule.createDefault(new Model(read.StartModule), new DataConnectorCollection(),
            new DataTypesMap(), EngineClient.NewLauncher(new RunEnv(Morph.CSContracts.MutableStates.NoSharedMemory.Instance)),
            ServerLinkType.None, new LocalMutableStateProvider(), SslManager.Instance, FSharpOption<IRunSessionInputContainerBuilder>.None);
        command.DatasetCacheMode = DatasetCacheMode.NoCache;
        command.AssignedParameters = Array.Empty<AssignedParameter>();
        command.ExpectedResult = RunSessionExpectedResult.NewTableName(FSharpOption<string>.Some(resultTableName));
        var (result, _) = await RunSessionFactory.create(command);

        Assert.True(result.IsOk);
        var state = await new RunSessionManager().RunAsync(result.ResultValue);
        var success = Assert.IsType<RunSessionState.Success>(state);
        var tableResult = Assert.IsType<RunSessionSuccessResult.TableResult>(success.Item);
        Assert.Equal(resultTableName, tableResult.Item.Table.Name);
        return ((MetaDataset)tableResult.Item.Table.Output).Dataset;
    }
}
