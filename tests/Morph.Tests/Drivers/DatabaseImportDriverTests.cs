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

    [Fact]
    public async Task A_query_on_a_missing_table_fails()
    {
        var reader = Reader();

        var error = await Assert.ThrowsAnyAsync<Exception>(() => Import(reader, "select * from missing_table"));
        Assert.Contains("missing_table", error.Message);
    }
}
