using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The generate-documentation runner reads another project file, evaluates its parameters, runs its module
// sequence and writes the HTML document, passing its own input through.
public class DocumentationRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-docrun").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void Writes_the_document_of_the_named_project_to_the_output_file()
    {
        var documented = new Project();
        documented.StartModule.Parameters.Add(new CalculatedParameter("Total", "{Base} & \"0\""));
        documented.StartModule.Parameters.Add(new TextParameter("Base", "10"));
        documented.StartModule.Groups[0].Tables.Add(new Table("Orders"));
        string projectPath = Path.Combine(_folder, "Sales" + Project.STR_FileExtension);
        documented.SaveFile(projectPath);

        var project = new Project();
        var table = new Table("Docs");
        project.StartModule.Groups[0].Tables.Add(table);
        string outputPath = Path.Combine(_folder, "out.html");
        var action = new GenerateDocumentationAction
        {
            ProjectFileName = new TypifiedPath(projectPath, TypifiedPathType.Path),
            UseDefaultOutputFileName = false,
            OutputFileName = new TypifiedPath(outputPath, TypifiedPathType.Path),
        };
        table.Actions.Add(action);
        var input = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) });
        action.FirstInput = new ActionMetaDataset(null) { Dataset = input };
        var config = new RunSessionConfig(new DataConnectorCollection(), null, null, null, null, null);
        var context = new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");

        Field[] fields = DocumentationActions.GenerateDocumentation(context, action);

        Assert.Same(input.Fields, fields);
        Assert.Contains("Orders", File.ReadAllText(outputPath));
    }

    // A step described over two lines keeps them as two lines in the HTML document, on any platform.
    [Fact]
    public void A_step_described_over_two_lines_is_written_with_a_line_break()
    {
        var documented = new Project();
        var orders = new Table("Orders");
        orders.Actions.Add(new HierarchyPathAction { PrimaryKeyColumnName = "Id", ParentKeyColumnName = "Parent", LabelsColumnName = "Label" });
        documented.StartModule.Groups[0].Tables.Add(orders);
        string projectPath = Path.Combine(_folder, "Tree" + Project.STR_FileExtension);
        documented.SaveFile(projectPath);
        var project = new Project();
        var table = new Table("Docs");
        project.StartModule.Groups[0].Tables.Add(table);
        string outputPath = Path.Combine(_folder, "tree.html");
        var action = new GenerateDocumentationAction
        {
            ProjectFileName = new TypifiedPath(projectPath, TypifiedPathType.Path),
            UseDefaultOutputFileName = false,
            OutputFileName = new TypifiedPath(outputPath, TypifiedPathType.Path),
        };
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new Field[0]) };
        var config = new RunSessionConfig(new DataConnectorCollection(), null, null, null, null, null);

        DocumentationActions.GenerateDocumentation(new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test"), action);

        Assert.Contains("[Parent].<br>", File.ReadAllText(outputPath));
    }
    // A step whose settings do not validate is documented as an error with the validation message in place of its
    // description (Table.GenerateDocumentation validates each action).
    [Fact]
    public void A_step_whose_settings_do_not_validate_is_written_with_its_validation_message()
    {
        var documented = new Project();
        var orders = new Table("Orders");
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, Path.Combine(_folder, "orders.csv"));
        orders.Actions.Add(import);
        import.LoadAllColumns = false;
        documented.StartModule.Groups[0].Tables.Add(orders);
        string projectPath = Path.Combine(_folder, "Orders" + Project.STR_FileExtension);
        documented.SaveFile(projectPath);
        var project = new Project();
        project.StartModule.Groups[0].Tables.Add(new Table("Docs"));
        string outputPath = Path.Combine(_folder, "orders.html");
        var action = new GenerateDocumentationAction
        {
            ProjectFileName = new TypifiedPath(projectPath, TypifiedPathType.Path),
            UseDefaultOutputFileName = false,
            OutputFileName = new TypifiedPath(outputPath, TypifiedPathType.Path),
        };
        project.StartModule.Groups[0].Tables[0].Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new Field[0]) };
        var config = new RunSessionConfig(new DataConnectorCollection(), null, null, null, null, null);

        DocumentationActions.GenerateDocumentation(new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test"), action);

        Assert.Contains("<div>No column names are specified.</div>", File.ReadAllText(outputPath));
    }
}
