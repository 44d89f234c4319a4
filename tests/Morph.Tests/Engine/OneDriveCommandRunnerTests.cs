using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.Engine;

// The OneDrive command runner as the dispatch calls it. Graph's address is fixed in the driver, so the run
// stops where the network would begin: a connector never signed in has no token to send.
public class OneDriveCommandRunnerTests
{
    [Fact]
    public void List_files_through_a_connector_never_signed_in_is_refused_before_any_request()
    {
        var action = new OneDriveCommandAction { CommandType = OneDriveCommandType.ListFiles };
        action.CommandListFiles.RemoteFolderPath = new TypifiedText(TypifiedTextType.Text) { Value = "/" };
        var context = ConnectorRunnerTests.Place(action, action, new OneDriveDataConnector());

        var error = Assert.Throws<Exception>(() => Morph.Engine.OneDrive.dvh(context, action).GetAwaiter().GetResult());

        // The listing reached the driver's authenticator, which finds no saved sign-in to take a token from.
        Assert.StartsWith("No device code flow configured", error.Message);
    }
}
