/*
 * Drives the preview pane of a web API import. StartPreview validates an ImportWebApiAction,
 * builds an ImportWebApiPreviewer and shows its request text in StatusTextBox. LoadDataset then
 * asks that same previewer for a table and hands it to DatasetGrid. Preview and dataset requests
 * each own a CancellationTokenSource field that is replaced on every start, and StartPreview,
 * CancelRequests and Reset cancel both. Until a StartPreview call has passed validation,
 * LoadDataset only calls DatasetGrid.qke().
 */
namespace Editors;

internal sealed class ImportWebApiView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// Set to null at the start of each StartPreview and assigned only once validation passes;
    /// LoadDataset reads it as the source of its table.
    /// </summary>
    private global::Morph.DataDrivers.WebRequests.ImportWebApiPreviewer previewer;

    private global::Morph.CSContracts.Actions.ImportWebApiAction action;

    /// <summary>
    /// Token source of the newest preview; StartPreview compares the source it captured with this
    /// field to tell whether a later call superseded it.
    /// </summary>
    private global::System.Threading.CancellationTokenSource previewCancellation;

    /// <summary>
    /// Token source of the newest dataset load, replaced by each LoadDataset call.
    /// </summary>
    private global::System.Threading.CancellationTokenSource datasetCancellation;

    internal global::ButtonControl ConfigPanel;

    internal global::ButtonControl LoadingPanel;

    internal global::System.Windows.Controls.TextBox StatusTextBox;

    internal global::System.Windows.Controls.GridSplitter Splitter;

    internal global::DatasetPreviewGrid DatasetGrid;

    internal global::BusyIndicator BusyIndicator;

    /// <summary>
    /// Guards InitializeComponent so the XAML is loaded at most once; Connect also sets it for an
    /// unknown connection id.
    /// </summary>
    private bool contentLoaded;

    public ImportWebApiView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Routed-event handler that only forwards to LoadDataset, which does its own error handling.
    /// </summary>
    private void dje_zXENMSWD384G7WTA_ejd(object e, global::System.Windows.RoutedEventArgs s)
    {
        LoadDataset();
    }

    /// <summary>
    /// Routed-event handler that cancels the running dataset load and leaves a running preview
    /// alone.
    /// </summary>
    private void dje_z6APGXXH5RRQKM42_ejd(object e, global::System.Windows.RoutedEventArgs s)
    {
        CancelDatasetLoad();
    }

    public async void StartPreview(global::Morph.CSContracts.DataConnectors.WebLocationDataConnector connector, global::Morph.CSContracts.Project project, global::Morph.CSContracts.Actions.ImportWebApiAction importAction)
    {
        // Stops any running preview and dataset load and drops the old previewer, so LoadDataset
        // cannot reach it if this validation fails.
        CancelRequests();
        previewer = null;
        action = importAction;
        var errors = new global::Morph.CSContracts.Errors.ErrorCollection();
        // The local copy outlives a later call replacing the field; the catch below compares the
        // two to tell a superseded call from one cancelled by CancelRequests or Reset.
        var cancellation = previewCancellation = new global::System.Threading.CancellationTokenSource();
        try
        {
            action.ValidateProperties(errors);
            // Rule beyond ValidateProperties: a Connector-type location whose connector definition
            // is not empty still needs a connector instance passed in.
            if (action.WebLocationDefinition.Type == global::Morph.CSContracts.WebLocationType.Connector && connector == null && !action.DataConnectorDefinition.IsEmpty)
            {
                errors.Add(new global::Morph.CSContracts.Errors.Error(LocalizeText(global::StringTable.bgw(1647288127))));
            }

            if (errors.IsSuccess)
            {
                previewer = new global::Morph.DataDrivers.WebRequests.ImportWebApiPreviewer(action, connector, project);
                var textBox = StatusTextBox;
                textBox.Text = await previewer.PreviewRequestAsync(previewCancellation.Token);
            }
            else
            {
                // On failure, all collected messages are joined with a separator from the string
                // table and no previewer is created.
                StatusTextBox.Text = errors.ConcatMessages(global::StringTable.bgw(1647310036));
            }

            // ConfigPanel is enabled only when validation passed; this line is skipped when the
            // preview request throws, so the panel keeps its previous state then.
            global::Morph.CSContracts.Util.WpfUtil.EnableControls(errors.IsSuccess, ConfigPanel);
        }
        catch (global::System.OperationCanceledException)
        {
            // Example: preview A is running when preview B starts; A's captured source no longer
            // equals the field, so A leaves the status text to B. After Reset or CancelRequests
            // the field is unchanged, so the text is cleared.
            if (cancellation == previewCancellation)
            {
                StatusTextBox.Text = string.Empty;
            }
        }
        catch (global::System.Exception ex)
        {
            // Any other failure, including one from the previewer, shows only the exception
            // message.
            StatusTextBox.Text = ex.Message;
        }
    }

    public void Reset()
    {
        // Cancels both requests and drops the action; the previewer field is left as it is.
        CancelRequests();
        action = null;
        StatusTextBox.Clear();
        DatasetGrid.qke();
    }

    public void CancelRequests()
    {
        previewCancellation?.Cancel();
        datasetCancellation?.Cancel();
    }

    private void CancelDatasetLoad()
    {
        datasetCancellation?.Cancel();
    }

    private async void LoadDataset()
    {
        // Cancels only an earlier dataset load; a preview still running keeps going.
        CancelDatasetLoad();
        // No preview has passed validation yet, so there is nothing to request.
        if (previewer == null)
        {
            DatasetGrid.qke();
            return;
        }

        datasetCancellation = new global::System.Threading.CancellationTokenSource();
        try
        {
            // ConfigPanel stays hidden for the whole load and is shown again at the end together
            // with the grid.
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: false, ConfigPanel);
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: true, LoadingPanel);
            // The busy indicator and grid swap wait 50 ms; a load cancelled within that time
            // throws from Task.Delay and never shows the indicator.
            await global::System.Threading.Tasks.Task.Delay(50, datasetCancellation.Token);
            if (!datasetCancellation.Token.IsCancellationRequested)
            {
                global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: true, BusyIndicator);
                global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: false, DatasetGrid);
            }

            // Uses the previewer built by the last StartPreview whose validation passed.
            var table = await previewer.SendRequestForPreviewAsync(datasetCancellation.Token);
            DatasetGrid.qmu(table);
        }
        catch (global::System.OperationCanceledException)
        {
            // Cancellation calls qke without a message; other failures also pass the exception
            // message to qkl.
            DatasetGrid.qke();
        }
        catch (global::System.Exception ex)
        {
            DatasetGrid.qke();
            DatasetGrid.qkl(ex.Message);
        }

        // Reached after success, cancellation or error alike, since both catches fall through, so
        // the panels end in the same visibility state on every path.
        global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: false, BusyIndicator, LoadingPanel);
        global::Morph.CSContracts.Util.WpfUtil.SetVisibility(isVisible: true, DatasetGrid, ConfigPanel);
    }

    protected string LocalizeText(string text)
    {
        return global::Morph.CSContracts.Localization.Localizer.Localize(this, text);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (!contentLoaded)
        {
            contentLoaded = true;
            var resourceLocator = new global::System.Uri(global::StringTable.bgw(1647288169), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocator);
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal global::System.Delegate CreateHandler(global::System.Type delegateType, string handler)
    {
        return global::System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        // Each of ids 1 to 6 assigns one named element field; any other id marks the content as
        // loaded.
        switch (connectionId)
        {
            case 1:
                ConfigPanel = (global::ButtonControl)target;
                break;
            case 2:
                LoadingPanel = (global::ButtonControl)target;
                break;
            case 3:
                StatusTextBox = (global::System.Windows.Controls.TextBox)target;
                break;
            case 4:
                Splitter = (global::System.Windows.Controls.GridSplitter)target;
                break;
            case 5:
                DatasetGrid = (global::DatasetPreviewGrid)target;
                break;
            case 6:
                BusyIndicator = (global::BusyIndicator)target;
                break;
            default:
                contentLoaded = true;
                break;
        }
    }
}
