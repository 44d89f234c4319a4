using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.OneDrive;
using Morph.Wpf.Common;
using Views;

namespace Morph.DataConnectors;

/// <summary>
/// The connection test of the OneDrive editors, which the capsule editor (Capsules.OneDriveCapsuleControl) runs as
/// "the same test logic as OneDriveDataConnectorControl". The OneDrive connector's own editor stands nowhere, so
/// only this shared test is here; it runs as the built editors test: a wait dialog on the caller's token source,
/// the driver's test (005 OneDriveAuthenticator.TestConnectionAsync), then the success message or the error.
/// </summary>
internal static class OneDriveDataConnectorControl
{
    public static async Task RunTestAsync(OneDriveDataConnector dataConnector, DataConnectorEditor editor, CancellationTokenSource cts)
    {
        DialogLauncher.ShowBlockingDialog(Strings.Testing, cts, editor.GetOwnerWindow(), 200);
        try
        {
            await OneDriveAuthenticator.TestConnectionAsync(dataConnector, Global.FileSessionPool, cts.Token);
            DialogLauncher.OnDialogClosed();
            MessageDialogs.ShowInformation(Strings.ConnectionSuccessfullyTested, editor);
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            Loggers.Connectors.Error(ex, Strings.ErrorTestingConnectionState);
            DialogLauncher.OnDialogClosed();
            ExceptionDialog.ShowException(ex, Strings.TestConnectionErrorMessage, editor.GetOwnerWindow());
        }
    }
}
