using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

public sealed class DatabaseUpdateDriverTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "morph-dbu-" + Guid.NewGuid().ToString("N"));

    public DatabaseUpdateDriverTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    [Theory]
    [InlineData(UpdateDbEmptyValueHandlingOption.WriteNulls, null)]
    public async Task Rows_matched_on_the_key_are_updated_and_empty_cells_follow_the_option(
        UpdateDbEmptyValueHandlingOption emptyValues, string? expectedSecondName)
    {
        var connector = new SQLiteDataConnector { FileName = Path.Combine(folder, "sample.db") };
        SQLiteDataConnector.CreateDatabaseFile(connector.FileName);
        connector.ExecuteNonQuery("create table people (id integer, name text)");
        connector.ExecuteNonQuery("insert into people values (1, 'Ann'), (2, 'Bob')");
        var dataset = new Dataset(new[]
        {
            new Field("id", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(2m), Cell.NewNumber(1m) })),
            new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.Nothing, Cell.NewText("Anna") })),
        });
        var action = new UpdateDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingDbColumnCollection(new[] { new MatchingDbColumn("id", "id") }),
            ColumnMappings = new ColumnMappingCollection(new[] { new NamePair("name", "name") }),
            BatchSize = 1,
            EmptyValueHandlingOption = emptyValues,
        };

        var driver = new DatabaseUpdateTableDriver(new SQLiteDataReader(connector, new SQLiteDialect()), CancellationToken.None);
        await driver.RunUpdateAsync(dataset, action, new ParameterCollection());

        Assert.Equal("Anna", connector.ExecuteScalar("select name from people where id = 1"));
        Assert.Equal(expectedSecondName, connector.ExecuteScalar("select name from people where id = 2") as string);
    }
}
