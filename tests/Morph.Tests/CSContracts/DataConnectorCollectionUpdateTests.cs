using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.CSContracts;

// The connector dialog renames a connector in place and then calls Update with its old name (ProjectDataConnectorEditDialog):
// the collection drops the old key and holds the connector under its new name only.
public sealed class DataConnectorCollectionUpdateTests
{
    [Fact]
    public void Update_after_a_rename_keeps_the_connector_under_its_new_name_only()
    {
        var ssh = new SshDataConnector { Name = "old" };
        var connectors = new DataConnectorCollection(new DataConnectorBase[] { ssh });

        ssh.Name = "new";
        connectors.Update("old", ssh);

        Assert.Same(ssh, connectors.FindByKey("new"));
        Assert.False(connectors.KeyExists("old"));
        Assert.Single(connectors);
    }
}
