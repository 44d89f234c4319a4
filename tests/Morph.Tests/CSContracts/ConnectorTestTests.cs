using System;
using System.IO;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.CSContracts;

// The connector editors' Test button (010 ConnectionTester) opens and closes a connection through the connector
// (DbDataConnectorBase.TestUnsafe) and shows the error it throws: a reachable database passes, one that cannot be
// opened throws to the editor.
public class ConnectorTestTests
{
    [Fact]
    public void The_connection_test_passes_on_a_database_and_throws_where_none_can_be_opened()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var reachable = new SQLiteDataConnector { FileName = Path.Combine(folder, "sales.db"), Name = "sales" };
        SQLiteDataConnector.CreateDatabaseFile(reachable.FileName);
        reachable.TestUnsafe();

        var unreachable = new SQLiteDataConnector { FileName = Path.Combine(folder, "missing", "sales.db"), Name = "lost" };
        Assert.ThrowsAny<Exception>(unreachable.TestUnsafe);
    }
}
