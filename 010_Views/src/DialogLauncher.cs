using System;
using System.Threading;
using System.Windows;
using Views;

/// <summary>
/// Helper class used when displaying a message about a lengthy process.
/// </summary>
internal static class DialogLauncher
{
    private static Window mainWindow;

    /// <summary>
    /// The window owning the wait dialog while it is shown.
    /// </summary>
    public static Window ActiveOwner;

    private static Action showingCallback;
    private static Action hiddenCallback;
    private static WaitDialog waitDialog;

    public static Window GetMainWindow()
    {
        return mainWindow;
    }

    public static void SetMainWindow(Window window)
    {
        mainWindow = window;
    }

    /// <summary>
    /// The action performed just before the wait dialog is shown.
    /// </summary>
    public static Action GetShowingCallback()
    {
        return showingCallback;
    }

    public static void SetShowingCallback(Action value)
    {
        showingCallback = value;
    }

    /// <summary>
    /// The action performed after the wait dialog has been closed.
    /// </summary>
    public static Action GetHiddenCallback()
    {
        return hiddenCallback;
    }

    public static void SetHiddenCallback(Action value)
    {
        hiddenCallback = value;
    }

    /// <summary>
    /// Shows the wait dialog. Input to the main window is blocked until the dialog is closed.
    /// </summary>
    /// <param name="message">The text to show in the dialog.</param>
    /// <param name="cancellationSource">An optional source used to tell the background task to stop.</param>
    /// <param name="owner">An optional owner window; when null, the main window is used.</param>
    /// <param name="autoCloseMilliSeconds">When greater than zero, the dialog closes itself after this many milliseconds.</param>
    public static void ShowBlockingDialog(string message, CancellationTokenSource cancellationSource, Window owner, int autoCloseMilliSeconds)
    {
        // A dialog already showing is asked to close before the new one replaces it, so only one
        // is ever tracked.
        waitDialog?.RequestClose();
        // Notify the executing program that input from the user should not be accepted.
        if (GetMainWindow() is BlockableWindow blockable)
        {
            blockable.BlockInput();
        }
        // Invoke any specific action requested by the client prior to showing the dialog.
        GetShowingCallback()?.Invoke();
        // Recorded so that closing the dialog can reactivate this same window.
        ActiveOwner = owner ?? GetMainWindow();
        var dialog = new WaitDialog(message, ActiveOwner, cancellationSource);
        // Closing the dialog unblocks the main window through OnDialogClosed.
        dialog.SetCompletionCallback(OnDialogClosed);
        waitDialog = dialog;
        // With a positive timeout the dialog is not shown modally and the method returns at once,
        // leaving the timer to close it; zero or a negative value shows it modally and blocks here
        // until it closes.
        if (autoCloseMilliSeconds > 0)
        {
            waitDialog.StartAutoCloseTimer(autoCloseMilliSeconds);
            return;
        }
        waitDialog.ShowDialog();
    }

    /// <summary>
    /// Closes any wait dialog and resumes application control.
    /// </summary>
    public static void OnDialogClosed()
    {
        // Input is unblocked before the hidden callback runs, so the callback sees a usable main
        // window.
        if (GetMainWindow() is BlockableWindow blockable)
        {
            blockable.UnblockInput();
        }
        GetHiddenCallback()?.Invoke();
        waitDialog?.RequestClose();
        // Cleared so IsDialogOpen reports false and a later ShowBlockingDialog finds nothing to
        // close.
        waitDialog = null;
        ActiveOwner?.Activate();
    }

    /// <summary>
    /// Determine if a wait dialog currently is active.
    /// </summary>
    public static bool IsDialogOpen()
    {
        // True from the moment a dialog is created, including while one waits on its auto-close
        // timer, until OnDialogClosed runs.
        return waitDialog != null;
    }
}
