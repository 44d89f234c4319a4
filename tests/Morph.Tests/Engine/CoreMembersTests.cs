using System;
using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The external-program runner as the dispatch calls it, and the bit-array builder the column runners start
// with a capacity and a largest value.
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
        var (action, context, input) = ProgramAction("-c \"echo one > a.txt\"" + Environment.NewLine + "-c \"echo two > b.txt\"");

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
}
