using System;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileSplitter;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class FileSplitterDriverTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-split-" + Guid.NewGuid().ToString("N"));

    public FileSplitterDriverTests() => Directory.CreateDirectory(Path.Combine(folder, "out"));

    public void Dispose() => Directory.Delete(folder, true);

    private FileSplitterAction Action(string content, FileSplitterMode mode, int chunkSize = 10000, string column = "")
    {
        var source = Path.Combine(folder, "sales.csv");
        File.WriteAllText(source, content);
        return new FileSplitterAction
        {
            FileName = new TypifiedPath(source, TypifiedPathType.Path),
            OutputFolderPath = new TypifiedPath(Path.Combine(folder, "out"), TypifiedPathType.Path, true),
            Mode = mode,
            ChunkSize = new TypifiedNumber(chunkSize),
            ColumnName = column,
        };
    }

    private static string[] Paths(Dataset result)
    {
        var field = result.Fields.Single();
        return Enumerable.Range(0, field.Length).Select(i => ((Cell.Text)field[i]).Item).ToArray();
    }

    [Fact]
    public void Split_by_row_count_writes_chunks_that_each_start_with_the_header()
    {
        var action = Action("city,amount\nRome,1\nOslo,2\nRome,3\n", FileSplitterMode.SplitByRowCount, chunkSize: 2);

        var result = new FileSplitterDriver(action, new Project(), new ParameterCollection(), CancellationToken.None).Split();

        var files = Paths(result);
        Assert.Equal(2, files.Length);
        Assert.Equal(new[] { "city,amount", "Rome,1", "Oslo,2" }, File.ReadAllLines(files[0]));
        Assert.Equal(new[] { "city,amount", "Rome,3" }, File.ReadAllLines(files[1]));
    }

    [Fact]
    public void Split_by_column_value_puts_the_rows_of_each_value_into_one_file()
    {
        var action = Action("city,amount\nRome,1\nOslo,2\nRome,3\n", FileSplitterMode.SplitByColumnValue, column: "city");

        var result = new FileSplitterDriver(action, new Project(), new ParameterCollection(), CancellationToken.None).Split();

        var contents = Paths(result).Select(File.ReadAllLines).OrderBy(l => l[1]).ToArray();
        Assert.Equal(2, contents.Length);
        Assert.Equal(new[] { "city,amount", "Oslo,2" }, contents[0]);
        Assert.Equal(new[] { "city,amount", "Rome,1", "Rome,3" }, contents[1]);
    }

    [Fact]
    public void Split_by_a_column_the_header_lacks_fails_and_names_the_column()
    {
        var action = Action("city,amount\nRome,1\n", FileSplitterMode.SplitByColumnValue, column: "region");

        var driver = new FileSplitterDriver(action, new Project(), new ParameterCollection(), CancellationToken.None);

        var error = Assert.Throws<Exception>(() => driver.Split());
        Assert.Contains("region", error.Message);
    }

    [Fact]
    public void Default_splitter_rejects_an_output_folder_longer_than_200_characters()
    {
        var action = Action("city,amount\nRome,1\n", FileSplitterMode.SplitByRowCount);
        action.OutputFolderPath = new TypifiedPath(Path.Combine(folder, new string('d', 210)), TypifiedPathType.Path, true);

        var error = Assert.Throws<Exception>(() => new NewFileSplitterDriver(action, new Project(), new ParameterCollection(), CancellationToken.None));
        Assert.Equal(MorphUtil.PathIsTooLong, error.Message);
    }
}
