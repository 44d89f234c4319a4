using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The "Subfield" runner, called as the dispatch calls it: each part of the split column becomes a
/// row, and the other columns repeat the values of their source row.
/// </summary>
public class SubfieldTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static SubfieldAction NewAction(Cell[] tags, bool ignoreQuoting)
    {
        var action = new SubfieldAction
        {
            ColumnName = "Tags",
            Separator = new TextSeparator(TextSeparatorType.Comma),
            IgnoreQuoting = ignoreQuoting,
        };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Id", Compressed(Enumerable.Range(1, tags.Length).Select(i => Cell.NewNumber(i)).ToArray())),
                new Field("Tags", Compressed(tags)),
            })
        };
        return action;
    }

    private static Cell[] Column(Field[] fields, string name)
    {
        var dataset = new Dataset(fields);
        var field = dataset.GetField(name);
        return Enumerable.Range(0, dataset.Length).Select(i => field[i]).ToArray();
    }

    [Fact]
    public void Each_part_becomes_a_row_and_the_other_columns_repeat()
    {
        var action = NewAction(new[] { Cell.NewText("a,b"), Cell.Nothing, Cell.NewText("c") }, false);

        var fields = Subfield.subfield(NewContext(), action);

        Assert.Equal(new[] { "Id", "Tags" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) }, Column(fields, "Id"));
        // A row with nothing to split keeps one row.
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.Nothing, Cell.NewText("c") }, Column(fields, "Tags"));
    }

    [Fact]
    public void A_quoted_separator_splits_only_when_quoting_is_ignored()
    {
        var quoted = new[] { Cell.NewText("\"x,y\",z") };

        var kept = Subfield.subfield(NewContext(), NewAction(quoted, false));
        var split = Subfield.subfield(NewContext(), NewAction(quoted, true));

        Assert.Equal(new[] { Cell.NewText("x,y"), Cell.NewText("z") }, Column(kept, "Tags"));
        Assert.Equal(3, Column(split, "Tags").Length);
    }
}
