using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// The cloud storage and spreadsheet steps of the dispatch, each against its service's API on 127.0.0.1.
public class CloudStorageRunnerTests
{
    // Azure Blob Storage command: the dispatch runs the selected command with the driver, whose transfer client keys
    // its pooled session by the connector id formatted with a hidden-string marker, so the command ends there.
    [Fact]
    public void Azure_blob_command_runs_its_command_up_to_the_transfer_session()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        var azure = new AzureBlobStorageCommandAction { CommandType = AzureBlobStorageCommandType.ListFiles };
        azure.CommandListFiles.RemoteFolderPath.Value = "reports";
        var connector = new AzureBlobStorageDataConnector
        {
            AuthenticationType = AzureBlobStorageAuthenticationType.ContainerSas,
            SasUrl = $"{baseUrl}/box?sv=2020-08-04&sr=c&sp=rl&sig=abc",
        };
        var context = Place(azure, azure, connector);

        var error = Assert.Throws<FormatException>(() => DispatchedRunnerTests.Dispatch(azure, context));

        Assert.Contains(error.StackTrace!.Split('\n'), l => l.Contains("AzureBlobStorageFileTransferHandler.GetOrOpenSession"));
    }
}
