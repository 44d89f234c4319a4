using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Xunit;

namespace Morph.Tests.CSContracts;

// The commands the DB2 dialect writes for a table.
public sealed class Db2DialectTests
{
    [Fact]
    public void Truncating_a_table_writes_the_immediate_keyword_db2_requires()
    {
        string sql = new Db2Dialect().GenerateTruncateTableCommand(new DbTable("s", "t"));

        Assert.Equal("TRUNCATE TABLE \"s\".\"t\" IMMEDIATE", sql);
    }
}
