using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Xunit;

namespace Morph.Tests.CSContracts;

// A connector definition resolves its connector for a kind named either by the connector's class or by its type name
// (the desktop's command hosts pass nameof(XDataConnector)), and refuses a connector of another kind.
public sealed class DataConnectorDefinitionTests
{
    [Fact]
    public void Connector_is_resolved_for_its_class_or_type_name_and_refused_for_another_kind()
    {
        var ssh = new SshDataConnector { Name = "build server" };
        var shared = new DataConnectorCollection(new DataConnectorBase[] { ssh });
        var definition = new DataConnectorDefinition("build server", true);

        Assert.Same(ssh, definition.GetDataConnector(ssh.Class, shared, new DataConnectorCollection(), null));
        Assert.Same(ssh, definition.GetDataConnector(nameof(SshDataConnector), shared, new DataConnectorCollection(), null));
        Assert.Throws<Exception>(() => definition.GetDataConnector(nameof(DropboxDataConnector), shared, new DataConnectorCollection(), null));
    }

    [Fact]
    public void A_shared_connector_missing_from_the_project_is_named_apart_in_the_message()
    {
        var definition = new DataConnectorDefinition("build server", true);

        var error = Assert.Throws<Exception>(() => definition.GetDataConnector(new DataConnectorCollection(), new DataConnectorCollection(), null));

        Assert.StartsWith("data connector build server is not defined", error.Message);
    }

    // A definition by parameter whose parameter is not yet named is documented by the parameter it waits on.
    [Fact]
    public void A_parameter_definition_not_yet_named_is_documented()
    {
        var definition = new DataConnectorDefinition(string.Empty, true, DataConnectorDefinitionType.Parameter);
        var paragraph = new Morph.CSContracts.Documentation.Paragraph();

        definition.GenerateDocumentation<SshDataConnector>(paragraph, new Project(), new DataConnectorCollection(), new ParameterCollection());

        Assert.Contains(" defined by ", string.Concat(paragraph.Items.Select(i => i.Text)));
    }
}
