using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The label-columns runner as the dispatch calls it (ColumnLabeler.LabelColumns).
public class LabelColumnsRunnerTests
{
    [Fact]
    public void Two_header_rows_name_the_columns_and_are_dropped()
    {
        var action = new LabelColumnsAction { RowCount = 2, Separator = new TextSeparator(TextSeparatorType.Pipe) };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("A", new UncompressedColumn(new[] { Cell.NewText(" Q1 "), Cell.NewText("Sales"), Cell.NewNumber(5m) })),
                new Field("B", new UncompressedColumn(new[] { Cell.NewText("Q2"), Cell.NewText("Cost"), Cell.NewNumber(3m) })),
            }),
        };

        var fields = ColumnLabeler.LabelColumns(new EvaluationContext(null, null, CancellationToken.None, null, "test"), action);

        Assert.Equal(new[] { "Q1|Sales", "Q2|Cost" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(5m), Cell.NewNumber(3m) }, fields.Select(f => f[0]));
        Assert.All(fields, f => Assert.Equal(1, f.Column.Length));
    }
}
