using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class DatabaseExportDriverTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-dbx-" + Guid.NewGuid().ToString("N"));

    public DatabaseExportDriverTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private SQLiteDataConnector Connector()
    {
        var connector = new SQLiteDataConnector { FileName = Path.Combine(folder, "sample.db") };
        SQLiteDataConnector.CreateDatabaseFile(connector.FileName);
        connector.ExecuteNonQuery("create table people (id integer, name text not null)");
        return connector;
    }

    private static Dataset People(Cell secondName) => new Dataset(new[]
    {
        new Field("id", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) })),
        new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Ann"), secondName })),
    });

    private static Task<Field[]> Export(SQLiteDataConnector connector, Dataset dataset, ExportDbBatchFailureOption failureOption)
    {
        var reader = new SQLiteDataReader(connector, new SQLiteDialect());
        var options = new DatabaseExportDriverOptions(reader, "people", 1, false, failureOption);
        return new DatabaseExportDriver(dataset, options).RunExportAsync(CancellationToken.None);
    }

    [Fact]
    public async Task A_dataset_exported_through_the_driver_lands_in_the_table()
    {
        var connector = Connector();

        await Export(connector, People(Cell.NewText("Bob")), ExportDbBatchFailureOption.Halt);

        Assert.Equal(2L, Convert.ToInt64(connector.ExecuteScalar("select count(*) from people")));
        Assert.Equal("Bob", connector.ExecuteScalar("select name from people where id = 2"));
    }

    [Fact]
    public async Task Flagging_batches_keeps_the_good_rows_and_marks_the_failed_one()
    {
        var connector = Connector();

        Field[] result = await Export(connector, People(Cell.Nothing), ExportDbBatchFailureOption.FlagBatches);

        Field errors = result[^1];
        Assert.Equal(DatasetModule.SysColErrors, errors.Name);
        Assert.Equal(Cell.NewText(""), errors[0]);
        Assert.True(errors[1].IsError);
        Assert.Equal(1L, Convert.ToInt64(connector.ExecuteScalar("select count(*) from people")));
    }

    [Fact]
    public async Task A_failed_row_in_halt_mode_rolls_back_the_export()
    {
        var connector = Connector();

        await Assert.ThrowsAnyAsync<Exception>(() => Export(connector, People(Cell.Nothing), ExportDbBatchFailureOption.Halt));

        Assert.Equal(0L, Convert.ToInt64(connector.ExecuteScalar("select count(*) from people")));
    }
}
