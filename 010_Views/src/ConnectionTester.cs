/*
 * Tests a database connector on a background task while a blocking "testing" dialog covers the
 * element's window. The dialog is then closed and either a success message or the exception is
 * shown.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using System.Windows;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Views;

internal static class ConnectionTester
{
    public static async System.Threading.Tasks.Task TestConnectionAsync(DbDataConnectorBase conn, FrameworkElement fe)
    {

        var window = Window.GetWindow(fe);
        DialogLauncher.ShowBlockingDialog(Localizer.Localize(fe, Loc._Testing), null, window, 200);
        try
        {
            // An exception thrown by TestUnsafe on the pool thread is rethrown at this await and
            // reaches the catch below.
            await System.Threading.Tasks.Task.Run(conn.TestUnsafe);
            DialogLauncher.OnDialogClosed();
            MessageDialogs.ShowInformation(Localizer.Localize(fe, Loc._ConnectionSucceded), window);
        }
        catch (Exception ex)
        {
            Loggers.Connectors.Error(ex, "TControlConnectionTest.Test");
            // The blocking dialog is closed on both paths before the next dialog opens.
            DialogLauncher.OnDialogClosed();
            ExceptionDialog.ShowException(ex, Loc._VerifyTelvoTrabase, window);
        }

    }
}
