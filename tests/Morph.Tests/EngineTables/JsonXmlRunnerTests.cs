using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The JSON and XML runners of the engine, called as the dispatch calls them, on a small table.
/// </summary>
public class JsonXmlRunnerTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext()
    {
        var project = new Project();
        return new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
    }

    /// <summary>
    /// Each object of the JSON column becomes a row; its properties become columns after the kept columns,
    /// and the other columns repeat beside the rows of their cell.
    /// </summary>
    [Fact]
    public void Parse_json_puts_the_properties_in_place_of_the_column()
    {
        var action = new ParseJsonAction
        {
            ColumnName = "Json",
            JsonPath = new TypifiedText("$", TypifiedTextType.Text),
            ColumnNamesMode = ParseJsonColumnNamesMode.PropertyName,
            ParseAllProperties = true,
        };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Key", Compressed(new[] { Cell.NewText("k1"), Cell.NewText("k2") })),
                new Field("Json", Compressed(new[] { Cell.NewText("""[{"id":1,"name":"a"}]"""), Cell.NewText("""[{"id":2,"name":"b"},{"id":3,"name":"c"}]""") })),
            }),
        };

        var result = new Dataset(TextParser.ParseJson(NewContext(), action));

        // Property columns are matched by their ends only: the path separator in their names is a hidden string.
        Cell[] Column(string name) => Enumerable.Range(0, result.Length).Select(r => result.Fields.Single(f => f.Name.EndsWith(name))[r]).ToArray();
        Assert.Equal("Key", result.Fields[0].Name);
        Assert.Equal(new[] { Cell.NewText("k1"), Cell.NewText("k2"), Cell.NewText("k2") }, Column("Key"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) }, Column("id"));
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("c") }, Column("name"));
    }
}
