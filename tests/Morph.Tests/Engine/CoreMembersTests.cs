using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The external-program runner as the dispatch calls it, the bit-array builder the column runners start
// with a capacity and a largest value, the metadata runner's number format column, and a parameter's
// validation rules in the project file.
public class CoreMembersTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-program").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private (RunProgramAction, EvaluationContext, Dataset) ProgramAction(string arguments)
    {
        var project = new Project();
        var table = new Table("Jobs");
        project.StartModule.Groups[0].Tables.Add(table);
        var action = new RunProgramAction
        {
            ProgramPath = new TypifiedPath("/bin/sh", TypifiedPathType.Path),
            WorkingDirectory = new Morph.CSContracts.TypifiedExpression(_folder, TypifiedExpressionType.Constant),
            Arguments = arguments,
        };
        table.Actions.Add(action);
        var input = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) });
        action.FirstInput = new ActionMetaDataset(null) { Dataset = input };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
        return (action, context, input);
    }

    [Fact]
    public void RunProgram_runs_the_program_once_per_argument_line_in_the_working_folder()
    {
        // Argument lines as the desktop saves them, "\r\n" between lines.
        var (action, context, input) = ProgramAction("-c \"echo one > a.txt\"\r\n-c \"echo two > b.txt\"");

        Field[] fields = ExternalProgram.execute(context, action);

        Assert.Same(input.Fields, fields);
        Assert.Equal("one", File.ReadAllText(Path.Combine(_folder, "a.txt")).Trim());
        Assert.Equal("two", File.ReadAllText(Path.Combine(_folder, "b.txt")).Trim());
    }

    [Fact]
    public void RunProgram_stops_on_a_non_zero_exit_code_when_told_to()
    {
        var (action, context, _) = ProgramAction("-c \"exit 3\"");

        var error = Assert.Throws<Exception>(() => ExternalProgram.execute(context, action));
        Assert.Contains("exit code 3", error.Message);
    }

    [Fact]
    public void CompressedBitProtoArray_keeps_values_beyond_its_capacity_and_its_first_width()
    {
        var builder = new CompressedBitProtoArray(3, 5);
        int[] values = { 5, 0, 3, 1, 4, 2, 5, 5, 0, 3, 1, 4, 2, 5, 5, 0, 3, 1, 4, 2, 5, 9, 1000, 7 };
        foreach (int value in values)
        {
            builder.Add(value);
        }

        CompressedBitArray vector = builder.ToColumnVector();

        Assert.Equal(values.Length, vector.Length);
        for (int i = 0; i < values.Length; i++)
        {
            Assert.Equal(values[i], vector.GetValueFromRow(i));
        }
    }

    [Fact]
    public void Metadata_lists_each_column_with_the_format_string_of_its_number_format()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var action = new MetadataAction { ColumnNames = true, NumberFormat = true };
        table.Actions.Add(action);
        var amount = new Field("Amount", new UncompressedColumn(new[] { Cell.NewNumber(1234.5m) }),
            new MetaColumn("Amount", ColumnFormat.NumberWithThousandSeparatorAndDecimalPoint));
        var region = new Field("Region", new UncompressedColumn(new[] { Cell.NewText("North") }));
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { amount, region }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        Field[] fields = MetadataFieldBuilder.BuildMetadataFields(context, action);

        Assert.Equal(new[] { "ColumnName", "Format" }, Array.ConvertAll(fields, f => f.Name));
        Assert.Equal(2, fields[1].Length);
        Assert.Equal(Cell.NewText("Amount"), fields[0][0]);
        Assert.Equal(Cell.NewText("#,##0.00"), fields[1][0]);
        Assert.Equal(Cell.NewText(""), fields[1][1]);
    }

    [Fact]
    public void Metadata_annotation_of_a_column_of_a_copied_action_is_an_empty_text()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var column = new UncompressedColumn(new[] { Cell.NewText("North") });
        var source = new MetadataAction();
        source.NewField("Region", column, null, 120);
        var region = source.Copy().NewField("Region", column);
        var action = new MetadataAction { Annotation = true };
        table.Actions.Add(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { region }) };
        var context = new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");

        Field[] fields = MetadataFieldBuilder.BuildMetadataFields(context, action);

        Assert.Equal(Cell.NewText(""), fields[0][0]);
    }

    [Fact]
    public void Parameter_validation_rules_are_saved_read_back_and_copied_apart()
    {
        var parameter = new TextParameter("Region", "North");
        parameter.ValidationRules.Add(new Rule
        {
            If = "[Region] = \"\"",
            Then = new Morph.CSContracts.TypifiedExpression("A region is required", TypifiedExpressionType.Constant),
        });

        var read = ParameterBase.Create("TextParameter");
        read.Read(parameter.Save("TextParameter"));
        ParameterBase copy = read.Clone();
        copy.ValidationRules[0].Then.Value = "changed";

        Rule rule = Assert.Single(read.ValidationRules);
        Assert.Equal(("[Region] = \"\"", "A region is required", TypifiedExpressionType.Constant), (rule.If, rule.Then.Value, rule.Then.Type));
        Assert.True(parameter.Equals(read, false));
        Assert.False(read.Equals(copy, false));
    }
}
