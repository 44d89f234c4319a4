using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class DatabaseImportDriverTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-db-" + Guid.NewGuid().ToString("N"));

    public DatabaseImportDriverTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private SQLiteDataReader Reader()
    {
        var connector = new SQLiteDataConnector { FileName = Path.Combine(folder, "sample.db") };
        SQLiteDataConnector.CreateDatabaseFile(connector.FileName);
        connector.ExecuteNonQuery("create table people (id integer, name text)");
        connector.ExecuteNonQuery("insert into people values (1, 'Ann'), (2, 'Bob')");
        return new SQLiteDataReader(connector, new SQLiteDialect());
    }

    private async Task<Dataset> Import(SQLiteDataReader reader, string sql)
    {
        string queryFile = Path.Combine(folder, "query.sql");
        File.WriteAllText(queryFile, sql);
        var driver = new DatabaseImportDriver(reader, DatabaseImportDriverOptions.Create(queryFile, Encoding.UTF8));
        return (await driver.RunImportAsync(CancellationToken.None)).Dataset;
    }

    [Fact]
    public async Task A_table_imported_through_the_driver_holds_its_rows()
    {
        Dataset dataset = await Import(Reader(), "select id, name from people order by id");

        Assert.Equal(new[] { "id", "name" }, dataset.FieldNames);
        Assert.Equal(2, dataset.Length);
        Assert.Equal(Cell.NewNumber(2m), dataset.RefCell(0, 1));
        Assert.Equal(Cell.NewText("Ann"), dataset.RefCell(1, 0));
    }

    // A reader of a server database (here PostgreSQL) buffers the rows with its own date-time offset mode, as
    // DataReaderBase's query does; a DataTable's reader stands in for the provider's.
    [Fact]
    public void A_date_time_offset_value_imports_as_its_date()
    {
        var table = new System.Data.DataTable();
        table.Columns.Add("at", typeof(DateTimeOffset));
        table.Rows.Add(new DateTimeOffset(2024, 1, 2, 13, 0, 0, TimeSpan.FromHours(2)));
        using var rows = table.CreateDataReader();
        var reader = new PostgreSqlDataReader(new PostgreSqlDataConnector(), new PostgreSqlDialect());

        using var buffer = new BufferedDbReader(rows, reader.DateTimeOffsetMode);
        buffer.AppendRows(reader.SqlDialect, rows, CancellationToken.None);

        Assert.Equal(Cell.NewNumber((decimal)new DateTime(2024, 1, 2, 11, 0, 0).ToOADate()), buffer.BuildDbDataset(CancellationToken.None).Dataset.RefCell(0, 0));
    }

    // The SQL dialect the data accessors factory gives a connector (the one the drivers and editors ask for) is the
    // dialect of its database.
    [Fact]
    public void The_factory_gives_a_SQLite_and_a_PostgreSQL_connector_the_dialect_of_its_database()
    {
        Assert.IsType<SQLiteDialect>(DataAccessorsFactory.CreateSqlDialect(new SQLiteDataConnector()));
        Assert.IsType<PostgreSqlDialect>(DataAccessorsFactory.CreateSqlDialect(new PostgreSqlDataConnector()));
    }

    [Fact]
    public async Task A_query_on_a_missing_table_fails()
    {
        var reader = Reader();

        var error = await Assert.ThrowsAnyAsync<Exception>(() => Import(reader, "select * from missing_table"));
        Assert.Contains("missing_table", error.Message);
    }
}
