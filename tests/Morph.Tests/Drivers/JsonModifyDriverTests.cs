using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.DataDrivers.Json;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public class JsonModifyDriverTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    [Fact]
    public void Format_json_leaves_an_empty_cell_unchanged_and_formats_the_others()
    {
        var dataset = new Dataset(new[]
        {
            new Field("Json", Compressed(new[] { Cell.NewText("""{ "a" : 1 }"""), Cell.Nothing, Cell.NewText("""[ 2 ]""") })),
        });

        var fields = new JsonModifyDriver(dataset, "Json", f => f).FormatJson(ModifyJsonFormatMode.Minify, CancellationToken.None);

        var column = fields.Single(f => f.Name == "Json");
        Assert.Equal(new[] { Cell.NewText("""{"a":1}"""), Cell.Nothing, Cell.NewText("[2]") }, Enumerable.Range(0, column.Length).Select(r => column[r]).ToArray());
    }
}
