using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.EditableDataset;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

/// <summary>
/// The editable dataset behind the desktop's dataset editor: columns pasted in with their cells.
/// </summary>
public class EditableDatasetTests
{
    [Fact]
    public async Task Columns_pasted_into_a_dataset_without_columns_keep_their_cells()
    {
        var dataset = new EditableDataset(System.Array.Empty<Field>());

        await dataset.InsertColumnsWithCells(new InsertColumnsWithCellsArgs
        {
            Position = 0,
            Columns = new[]
            {
                ("City", new[] { Cell.NewText("Oslo"), Cell.NewText("Rome"), Cell.NewText("Lima") }),
                ("Sales", new[] { Cell.NewNumber(1) }),
            },
        }, CancellationToken.None);

        Assert.Equal((2, 3), (dataset.Width, dataset.Length));
        Assert.Equal(new[] { "City", "Sales" }, dataset.GetColumnNames());
        Assert.Equal(Cell.NewText("Lima"), dataset.GetCell(0, 2));
        Assert.Equal(new[] { Cell.NewNumber(1), Cell.Nothing, Cell.Nothing }, new[] { dataset.GetCell(1, 0), dataset.GetCell(1, 1), dataset.GetCell(1, 2) });
    }

    [Fact]
    public async Task Undoing_columns_pasted_into_a_dataset_without_columns_leaves_it_empty()
    {
        var dataset = new EditableDataset(System.Array.Empty<Field>());
        await dataset.InsertColumnsWithCells(new InsertColumnsWithCellsArgs
        {
            Position = 0,
            Columns = new[] { ("City", new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }) },
        }, CancellationToken.None);

        Assert.True(await dataset.Undo(CancellationToken.None));

        Assert.Equal((0, 0, 0, 1), (dataset.Width, dataset.Length, dataset.UndoCount, dataset.RedoCount));
    }
}
