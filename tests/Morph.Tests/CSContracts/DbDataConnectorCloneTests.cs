using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.CSContracts;

// A database connector's copy keeps what the connector's own settings and its base's settings say: the custom
// properties that go into the connection string and the timeouts the drivers read.
public sealed class DbDataConnectorCloneTests
{
    [Fact]
    public void Clone_keeps_custom_properties_and_timeouts()
    {
        var connector = new PostgreSqlDataConnector { Name = "Sales db", ServerName = "db1", DatabaseName = "sales", UserName = "u", Password = "p", SelectTimeout = 120 };
        connector.CustomProperties.Add(new Morph.CSContracts.KeyValuePair("Application Name", "morph"));

        var copy = (PostgreSqlDataConnector)connector.Clone();

        Assert.Equal(connector.GetConnectionString(), copy.GetConnectionString());
        Assert.Equal(120, copy.SelectTimeout);
    }
}
