using System.Threading;
using System.Windows;
using App.Controls;

/// <summary>
/// The main window the launcher start hands in (AppState.OnMainLauncherAppAsync), and the delayed progress dialog
/// shown over it while a long step runs (StringListEditor): it counts as a shown dialog, during which the tray
/// does not offer to exit (App.Controls.MainWindow.UpdateTrayMenu).
/// </summary>
internal static partial class MainWindowState
{
    public static void Initialize(Window window)
    {
        MainWindow = window;
        ownerWindow = window;
    }

    public static bool IsDialogShown()
    {
        return progressDialog != null;
    }

    /// <summary>
    /// The dialog appears only after the delay (milliseconds), so a quick step shows none.
    /// </summary>
    public static void ShowProgress(string message, CancellationTokenSource? cancellation, Window? owner, int delay)
    {
        HideProgress();
        progressDialog = new ProgressDialog(message, owner ?? ownerWindow, cancellation);
        progressDialog.StartTimer(delay);
    }

    public static void HideProgress()
    {
        progressDialog?.CloseDialog();
        progressDialog = null;
    }
}
