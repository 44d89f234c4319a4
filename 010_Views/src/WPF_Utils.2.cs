using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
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

internal struct FieldDefinition
{
    private string key;
    private bool isRequired;
    private string description;
    private string format;

    public FieldDefinition(string key, bool isRequired, string description, string format)
    {
        // Zeroes every field first, as a struct constructor must assign all fields before calling
        // instance methods.
        this = default(FieldDefinition);
        SetKey(key);
        SetIsRequired(isRequired);
        SetDescription(description);
        SetFormat(format);
    }

    public readonly string GetKey() => key;
    public void SetKey(string value) => key = value;

    public readonly bool GetIsRequired() => isRequired;
    public void SetIsRequired(bool value) => isRequired = value;

    public readonly string GetDescription() => description;
    public void SetDescription(string value) => description = value;

    public readonly string GetFormat() => format;
    public void SetFormat(string value) => format = value;
}

internal abstract class ReportPanelBase : UserControl
{
    private ReportTableEditor pageContext;
    private Table table;
    private ReportViewBase view;

    public abstract string Title { get; }

    public abstract string MiniHelp { get; }

    protected ReportPanelBase()
    {
    }

    public ReportTableEditor GetPageContext()
    {
        return pageContext;
    }

    public void SetPageContext(ReportTableEditor value)
    {
        pageContext = value;
    }

    /// <summary>
    /// Provide a hook for inheriting classes to respond to a change in the view.
    /// </summary>
    public virtual void OnViewChanged()
    {
    }

    public Table Table
    {
        get => table;
        private set => table = value;
    }

    /// <summary>
    /// A hook for inheriting classes to respond to a change in the underlying table object.
    /// </summary>
    /// <param name="table">The new value of the table property.</param>
    public virtual void TableChanged(Table table)
    {
        // Overrides should call this base method, or the Table property keeps its old value.
        Table = table;
    }

    /// <summary>
    /// The view backing a report's output.
    /// </summary>
    public ReportViewBase View
    {
        get => view;
        // Assigning a view also replaces Table with the view's table before OnViewChanged runs; a
        // null view throws here.
        set
        {
            view = value;
            Table = view.Table;
            OnViewChanged();
        }
    }
}
