using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Xunit;

namespace Morph.Tests.Server;

// The input dataset a catalog item is started with: the web console's store takes it under a ticket of its space
// (encrypted on disk), and the run session opens the ticket through the ticket resolver and reads the dataset back;
// another space does not find the ticket, and a dismissed ticket is gone.
// Every web console store keeps its files in one folder of the temp folder and empties it as it starts (a started web
// console's catalog input dataset starts one): this test runs alone, so that none empties it between its put and read.
[CollectionDefinition(nameof(DatasetExchangeTests), DisableParallelization = true)]
public sealed class DatasetExchangeCollection;

[Collection(nameof(DatasetExchangeTests))]
public class DatasetExchangeTests
{
    [Fact]
    public async Task A_dataset_put_under_a_ticket_reads_back_in_its_space_only()
    {
        var token = CancellationToken.None;
        var cells = new[] { Cell.NewNumber(1.5m), Cell.NewText("x"), Cell.Nothing };
        var dataset = new Dataset(new[] { FieldModule.Compress(true, token, new Field("Amount", new UncompressedColumn(cells))) });
        var store = new WebConsoleDatasetExchangeStore();
        var resolver = new LocalDatasetExchangeTicketResolver(store, new AgentLocalDatasetExchangeStore());

        var ticket = await store.PutDatasetAsync(dataset, "sales", DatasetExchangeDefaults.TicketTtl, token);

        await using (var container = await resolver.OpenReadAsync(ticket, "Sales", token))
        await using (var seekable = await SeekableStreamStorage.MakeSeekableAsync(container.Stream, container.EstimatedSize, token))
        {
            var field = Assert.Single(HIBCDeserializer.CreateForNotEncodedDataset().ReadFromStream(seekable.Stream, token).ToDataFields());
            Assert.Equal("Amount", field.Name);
            Assert.Equal(cells, field.Column.toSeq().ToArray());
        }
        await using (var other = await resolver.OpenReadAsync(ticket, "hr", token))
        {
            Assert.True(other.IsNotFound);
        }
        await resolver.DismissAsync(ticket, "sales", token);
        await using (var dismissed = await resolver.OpenReadAsync(ticket, "sales", token))
        {
            Assert.True(dismissed.IsNotFound);
        }
    }

    // A put whose writer fails partway (the client's connection drops) throws and leaves no container in the
    // store's folder.
    [Fact]
    public async Task A_put_whose_writer_fails_leaves_no_container_behind()
    {
        var store = new WebConsoleDatasetExchangeStore();
        store.EnsureInitialized();
        var folder = Path.Combine(Path.GetTempPath(), "DatasetExchange", "wcx");
        var before = Directory.GetFiles(folder, "*.xdset");

        await Assert.ThrowsAsync<IOException>(() => store.PutStreamAsync(async stream =>
        {
            await stream.WriteAsync(new byte[1000]);
            throw new IOException("The connection was closed.");
        }, "sales", DatasetExchangeDefaults.TicketTtl, CancellationToken.None));

        Assert.Equal(before, Directory.GetFiles(folder, "*.xdset"));
    }
}
