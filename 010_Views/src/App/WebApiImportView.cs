/*
 * Shows the request text of a web API import and lets the user test-run it into a dataset grid.
 * StartImport validates the action, creates the previewer and fills the message box with either
 * the request text or the validation errors. LoadPreview, started by a button, sends the request
 * through that previewer and shows the result. Two cancellation sources keep request-text building
 * and test runs separately cancellable, and Reset or CancelPending stops both.
 */
namespace App { using System;
using System.Windows.Controls;
using System.Threading.Tasks;
using Morph.DataDrivers.WebRequests;
using Morph.CSContracts.Actions;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
internal sealed class WebApiImportView : UserControl, System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// Null until StartImport passes validation. LoadPreview uses null to mean there is nothing to
    /// run.
    /// </summary>
    private WebRequestPreviewer previewer;
    private ImportWebApiAction action;
    /// <summary>
    /// Source for the latest StartImport. A run that is replaced compares against it to decide
    /// whether it may clear the message box.
    /// </summary>
    private CancellationTokenSource requestCancellation;
    private CancellationTokenSource previewCancellation;
    internal ActionButton EditorPane;
    internal ActionButton LoadingPane;
    internal TextBox MessageBox;
    internal GridSplitter Splitter;
    internal DatasetPreviewGrid DatasetGrid;
    internal LoadingIndicator ResultPanel;
    private bool contentLoaded;
    public WebApiImportView()
    {
        InitializeComponent();
    }
    private void dje_zK243ZLRQXNR6YQZ_ejd (object e, System.Windows.RoutedEventArgs s)
    {
        LoadPreview();
    }
    private void dje_z92B5WRSP8SBZNJZ_ejd (object e, System.Windows.RoutedEventArgs s)
    {
        CancelPreview();
    }
    /// <summary>
    /// Errors are caught inside because an async void method cannot pass them to a caller. The
    /// previewer is cleared before validation, so a test run started meanwhile only clears the
    /// grid. A missing connector counts as an error only when the action's connector definition is
    /// not empty. The editor pane is enabled only on success.
    /// </summary>
    public async void StartImport (WebLocationDataConnector e, Morph.CSContracts.Project s, ImportWebApiAction v)
    {
        CancellationTokenSource request = new CancellationTokenSource();
        try
        {
            CancelPending();
            previewer = null;
            action = v;
            ErrorCollection w = new ErrorCollection();
            requestCancellation = request;
            action.ValidateProperties(w);
            if (e == null && !action.DataConnectorDefinition.IsEmpty)
                {
                w.Add(new Error(ComponentUris.Get(-495929759)));
                }
            if (w.IsSuccess)
            {
                previewer = new WebRequestPreviewer(e, s);
                // The target box is captured before the await, and the text is set after the
                // request text arrives.
                TextBox target = MessageBox;
                string requestText = await previewer.PreviewRequestAsync(action, requestCancellation.Token);
                target.Text = requestText;
            }
            else
            {
                MessageBox.Text = w.ConcatMessages(ComponentUris.Get(-495926265));
            }
            WpfUtil.EnableControls(w.IsSuccess, EditorPane);
        }
        catch (OperationCanceledException)
        {
            // The message box is cleared only if no newer StartImport has replaced this source.
            // Otherwise a cancelled older run would erase the newer run's text.
            if (requestCancellation == request)
                MessageBox.Text = String.Empty;
        }
        catch (Exception ex)
        {
            MessageBox.Text = ex.Message;
        }
    }
    /// <summary>
    /// Cancels pending work before dropping the previewer and action, then clears both the message
    /// box and the dataset grid.
    /// </summary>
    public void Reset ()
    {
        CancelPending();
        previewer = null;
        action = null;
        MessageBox.Clear();
        DatasetGrid.ClearDataset();
    }
    public void CancelPending ()
    {
        requestCancellation?.Cancel();
        previewCancellation?.Cancel();
    }
    private void CancelPreview ()
    {
        previewCancellation?.Cancel();
    }
    /// <summary>
    /// Cancels only an earlier test run; request text still being built keeps running. While the
    /// run is in progress, the editor pane is swapped for the loading pane.
    /// </summary>
    private async void LoadPreview ()
    {
        try
        {
            CancelPreview();
            if (previewer == null)
            {
                DatasetGrid.ClearDataset();
                return;
            }
            previewCancellation = new CancellationTokenSource();
            WpfUtil.SetVisibility(false, EditorPane);
            WpfUtil.SetVisibility(true, LoadingPane);
            // The loading indicator appears only after a 50 ms wait and only if the run has not
            // been cancelled by then. Cancelling during the wait jumps to the handler that clears
            // the grid.
            await System.Threading.Tasks.Task.Delay(50, previewCancellation.Token);
            if (!previewCancellation.Token.IsCancellationRequested) 
            {
            WpfUtil.SetVisibility(true, ResultPanel);
            WpfUtil.SetVisibility(false, DatasetGrid);
            }
            Morph.FSContracts.Dataset s = await previewer.SendRequestForPreviewAsync(action, previewCancellation.Token);
            DatasetGrid.ShowDataset(s);
        }
        catch (OperationCanceledException)
        {
            DatasetGrid.ClearDataset();
        }
        catch (Exception et)
        {
            DatasetGrid.ShowError(et.Message);
        }
        // Restores the normal panes after success, cancellation or failure. The early return above
        // skips this, but it leaves before any pane is swapped.
        WpfUtil.SetVisibility(false, ResultPanel, LoadingPane);
        WpfUtil.SetVisibility(true, DatasetGrid, EditorPane);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
        {
        return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(ComponentUris.Get(-495929673), System.UriKind.Relative);

        global::System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler)
    {
        return global::System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Ids 1 to 6 map to the named elements in declaration order, and any other id only sets
    /// contentLoaded.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
        case 1:
        this.EditorPane = ((ActionButton)(target));
        return;
        case 2:
        this.LoadingPane = ((ActionButton)(target));
        return;
        case 3:
        this.MessageBox = ((System.Windows.Controls.TextBox)(target));
        return;
        case 4:
        this.Splitter = ((System.Windows.Controls.GridSplitter)(target));
        return;
        case 5:
        this.DatasetGrid = ((DatasetPreviewGrid)(target));
        return;
        case 6:
        this.ResultPanel = ((LoadingIndicator)(target));
        return;
        }
        this.contentLoaded = true;
    }
}
}
