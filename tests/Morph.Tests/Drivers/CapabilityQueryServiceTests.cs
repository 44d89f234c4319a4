using System;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Capabilities.Discovery;
using Xunit;

namespace Morph.Tests.Drivers;

// The capability discovery (005 CapabilityQueryService) as the "Help me choose" dialog (010 Views.CapabilitiesDialog)
// asks it: the systems list of its capability browser (GetSystemsByCapability), the capabilities list of its system
// browser (GetCapabilitiesBySystem) and the connector types the cloud import page offers for an action
// (GetConnectorsByAction); then the rule table (CapabilityRules) that narrows the connectors of a capability.
public class CapabilityQueryServiceTests
{
    private static readonly CapabilityQueryService Service = new();

    [Fact]
    public void The_dialogs_lists_come_from_the_actions_systems_capabilities_and_connectors()
    {
        // Fetch email reads mail from Gmail, IMAP and Exchange; its connectors also declare SMTP and Outlook.com,
        // which the action excludes (SystemAttributeMode.Exclude, read as NotIn).
        Assert.Equal(
            new[] { KnownSystem.Exchange, KnownSystem.Gmail, KnownSystem.IMAP },
            Service.GetSystemsByCapability(ActionCapability.ReceiveEmail).OrderBy(s => s.ToString()));

        // An Azure Blob Storage system: the capabilities of the commands of its one action.
        Assert.Equal(
            new[]
            {
                ActionCapability.CopyFolder, ActionCapability.CreateFolder, ActionCapability.DeleteFile,
                ActionCapability.DeleteFiles, ActionCapability.DeleteFolder, ActionCapability.DownloadFile,
                ActionCapability.DownloadFiles, ActionCapability.DownloadFolder, ActionCapability.ListFiles,
                ActionCapability.ListFolders, ActionCapability.UploadFile, ActionCapability.UploadFiles,
                ActionCapability.UploadFolder,
            },
            Service.GetCapabilitiesBySystem(KnownSystem.AzureBlobStorage).OrderBy(c => c.ToString()));
        Assert.Equal(new[] { typeof(AzureBlobStorageCommandAction) }, Service.GetActionsBySystem(KnownSystem.AzureBlobStorage));

        // The connector types an action takes (its IActionWithDataConnector<...> arguments and their subclasses).
        Assert.Equal(
            new[] { "EmailDataConnector", "ExchangeDataConnector", "GmailDataConnector", "OutlookDataConnector" },
            Service.GetConnectorsByAction(typeof(FetchEmailAction)).Select(t => t.Name).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void The_bulk_export_rules_narrow_the_connectors_to_the_bulk_loaders()
    {
        var reachable = Service.GetConnectorsByAction(typeof(BulkExportDbAction)).ToArray();

        // PostgreSQL: the action reaches it through the PostgreSQL and the ODBC connector; the rule keeps its
        // bulk loader only.
        Assert.Contains(typeof(OdbcDataConnector), reachable.Intersect(Service.GetConnectorsBySystem(KnownSystem.PostgreSQL)));
        Assert.Equal(new[] { typeof(PostgreSqlDataConnector) }, Service.GetCompatibleConnectors(ActionCapability.BulkExport, KnownSystem.PostgreSQL));

        // Snowflake: its own connector and ODBC (SFLoad + ODBCLoad).
        Assert.Equal(
            new[] { typeof(OdbcDataConnector), typeof(SnowflakeDataConnector) },
            Service.GetCompatibleConnectors(ActionCapability.BulkExport, KnownSystem.Snowflake).OrderBy(t => t.Name, StringComparer.Ordinal));

        // Teradata has no bulk export: the rule blocks every loader.
        Assert.Empty(Service.GetCompatibleConnectors(ActionCapability.BulkExport, KnownSystem.Teradata));
    }
}
