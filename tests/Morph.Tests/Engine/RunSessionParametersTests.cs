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
// the run's value; a called module's parameters are evaluated as well, with the values the call bound. Run under the
// desktop's free licence, as DesktopHeadlessRunTests does.
[Collection("Licensing service")]
public class RunSessionParametersTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-run-parameters").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static ImportDelimitedTextAction Import(string file)
    {
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, file);
        return import;
    }

    private static Task<RunSessionState> RunAsync(Module module, params AssignedParameter[] parameters) => RunAsync(module, UploadRunSessionContext.Empty, parameters);

    private static async Task<RunSessionState> RunAsync(Module module, UploadRunSessionContext uploads, params AssignedParameter[] parameters)
    {
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(module);
        command.AssignedParameters = parameters;
        command.UploadedFiles = uploads;
        var (result, _) = await RunSessionFactory.create(command);
        return await new RunSessionManager().RunAsync(result.ResultValue);
    }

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
        table.Actions.Add(Import(input));
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath("Out", TypifiedPathType.Parameter) });

        var state = await RunAsync(project.StartModule, new AssignedParameter("Out", assigned));

        Assert.IsType<RunSessionState.Success>(state);
        Assert.Equal(new[] { "Region", "North" }, File.ReadAllLines(assigned));
        Assert.False(File.Exists(saved));
    }

    [Fact]
    public async Task A_called_module_exports_to_the_path_the_call_passed_as_its_parameter()
    {
        string input = Path.Combine(_folder, "rows.csv");
        string passed = Path.Combine(_folder, "passed.csv");
        File.WriteAllText(input, "X\n1\n");
        var project = new Project();
        var sub = new Module("Sub");
        sub.Parameters.Add(new TextParameter("Out", Path.Combine(_folder, "saved.csv")));
        sub.Groups.Add(new Group("G"));
        var subTable = new Table("R");
        sub.Groups[0].Tables.Add(subTable);
        subTable.Actions.Add(Import(input));
        subTable.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath("Out", TypifiedPathType.Parameter) });
        project.Modules.Add(sub);
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(Import(input));
        var call = new CallAction
        {
            CallableUnitDefinition = new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) },
            Mode = CallMode.NoResultTable,
        };
        call.CallParameters.Add(new CallParameter("Out", new TypifiedText(passed, TypifiedTextType.Text)));
        table.Actions.Add(call);

        var state = await RunAsync(project.StartModule);

        Assert.IsType<RunSessionState.Success>(state);
        Assert.Equal(new[] { "X", "1" }, File.ReadAllLines(passed));
    }

    // A server task run with uploaded files (the upload slots of the run, one per file-uploads parameter): the parameter
    // of the slot holds the files, so an action that names it reads their paths.
    [Fact]
    public async Task A_file_uploads_parameter_holds_the_files_uploaded_for_the_run()
    {
        string uploaded = Path.Combine(_folder, "uploaded.csv");
        string output = Path.Combine(_folder, "out.csv");
        File.WriteAllText(uploaded, "Region\nNorth\n");
        var project = new Project();
        project.StartModule.Parameters.Add(new FileUploadsParameter("Files"));
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(Import(Path.Combine(_folder, "missing.csv")));
        ((ImportDelimitedTextAction)table.Actions[0]).InputFileDefinition.FileName = new TypifiedPath("Files", TypifiedPathType.Parameter);
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });
        var slots = new UploadRunSessionContext(new[] { new UploadFilesDescriptor("Files", new[] { UploadedFileInfo.FromFileInfo(new FileInfo(uploaded)) }) });

        var state = await RunAsync(project.StartModule, slots);

        Assert.IsType<RunSessionState.Success>(state);
        Assert.Equal(new[] { "Region", "North" }, File.ReadAllLines(output));
    }
}
