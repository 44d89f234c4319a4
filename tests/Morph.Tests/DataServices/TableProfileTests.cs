using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.DataServices;

// The table profile of the desktop's table metadata dialog (010 TableMetadataDialog.CalculateProfile): the calculator
// profiles every field of the table's dataset and reports the fields done in batches; the dialog fills its rows from
// each reported field's column profile and stops its progress once the count reaches the number of fields.
public class TableProfileTests
{
    private static Field Column(string name, params Cell[] cells) => new Field(name, Compression.compressCells(CancellationToken.None, cells));

    [Fact]
    public async Task Every_field_of_the_dataset_is_reported_with_its_profile()
    {
        var dataset = new Dataset(new[]
        {
            Column("Region", Cell.NewText("North"), Cell.NewText("South"), Cell.NewText("North")),
            Column("Amount", Cell.NewNumber(10m), Cell.NewNumber(5m), Cell.Nothing),
        });
        var reported = new ConcurrentQueue<Field>();
        var done = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var calculator = new FullTableProfileCalculator(dataset, TimeSpan.FromMilliseconds(10));
        calculator.ProfileCalculated += (_, e) =>
        {
            foreach (Field f in e.CalculatedFields)
                reported.Enqueue(f);
            if (e.CalculatedCount == dataset.Fields.Length)
                done.TrySetResult(e.CalculatedCount);
        };

        calculator.Start(CancellationToken.None);
        await done.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(new[] { "Amount", "Region" }, reported.Select(f => f.Name).OrderBy(n => n));
        ColumnProfile region = reported.Single(f => f.Name == "Region").Column.Profile.Value;
        ColumnProfile amount = reported.Single(f => f.Name == "Amount").Column.Profile.Value;
        Assert.Equal(3, region.TextCount);
        Assert.Equal(2, region.UniqueCount);
        Assert.Equal(2, amount.NumCount);
        Assert.Equal(1, amount.NullCount);
        Assert.Equal(10m, amount.MaxNumber);
    }

    // The table metadata action (015) gives one row per column of its input with the column's profile.
    [Fact]
    public void The_table_metadata_action_lists_each_column_with_its_profile()
    {
        var action = new Morph.CSContracts.Actions.MetadataAction { ColumnNames = true, DistinctCount = true, EmptyCount = true, TextCount = true, MinNumber = true, MaxNumber = true };
        var context = Morph.Tests.Engine.ConnectorRunnerTests.Place(action, null, null);
        action.FirstInput = new Morph.CSContracts.Actions.ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                Column("Region", Cell.NewText("North"), Cell.NewText("South"), Cell.NewText("North")),
                Column("Amount", Cell.NewNumber(10m), Cell.NewNumber(-5m), Cell.Nothing),
            }),
        };

        var metadata = new Dataset(Morph.Tests.Engine.DispatchedRunnerTests.Dispatch(action, context).Fields);

        // No table item is chosen, so there is only a row per column.
        Assert.Equal(2, metadata.Length);
        Assert.Equal(new[] { "Region", "2", "0", "3", "", "" }, metadata.Fields.Select(f => f[0].Content));
        Assert.Equal(new[] { "Amount", "2", "1", "0", "-5", "10" }, metadata.Fields.Select(f => f[1].Content));
    }
}
