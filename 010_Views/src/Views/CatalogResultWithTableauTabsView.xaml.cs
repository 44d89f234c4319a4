/*
 * A WPF panel that shows the Tableau project, workbook and view chosen for a catalog asset, and
 * lets the user browse for another. Setting a data connector builds a TableauItemSelectorDriver in
 * the background. RefreshAsync then copies the asset's names and ids into the panel and, when a
 * view id exists, asks the driver for that view's current state to refresh names and flag missing
 * items. The browse button opens a view browser seeded with that state, stores the picked ids and
 * raises AssetChanged. Load failures go to an error banner and to the ErrorOccurred and
 * ErrorCleared events.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Tableau.ItemSelector;
using Morph.Wpf.Common.Utils;

namespace Views;


internal sealed partial class TableauAssetPanel : UserControl
{
    /// <summary>
    /// Source of the displayed values. While it is null, the fields are hidden and browsing is
    /// disabled.
    /// </summary>
    private TableauAssetResult? asset;
    private bool isBusy;
    private TableauItemSelectorDriver? itemSelectorDriver;
    /// <summary>
    /// Replaced by every driver creation, state load and browse fetch, so CancelPending reaches
    /// only the most recent one.
    /// </summary>
    private CancellationTokenSource? cancellationTokenSource;
    /// <summary>
    /// The last state the driver returned, handed to the browser dialog. If no view is selected,
    /// BrowseViews does not refetch it, so it may still hold an earlier load's state or be null.
    /// </summary>
    private TableauViewSelectorCurrentState? currentState;
    /// <summary>
    /// The ids are kept apart from the displayed names. An empty viewId means no view is selected,
    /// which both RequireViewSelected and EnableWidgets test.
    /// </summary>
    private string projectId = string.Empty;
    private string workbookId = string.Empty;
    private string viewId = string.Empty;

    public TableauAssetPanel()
    {
        InitializeComponent();
        projectField.RefreshTemplate();
        workbookField.RefreshTemplate();
        viewField.RefreshTemplate();
    }

    public string GetProjectId() => projectId;

    void SetProjectId(string value) => projectId = value;

    public string GetWorkbookId() => workbookId;

    void SetWorkbookId(string value) => workbookId = value;

    public string GetViewId() => viewId;

    void SetViewId(string value) => viewId = value;

    public TableauAssetResult? GetAsset() => asset;

    public void SetAsset(TableauAssetResult? value) => asset = value;

    public TableauDataConnectorBase? DataConnector { get; private set; }

    public bool IsBusy() => isBusy;

    /// <summary>
    /// Does not update the widgets itself. The new value takes effect at the next EnableWidgets
    /// call.
    /// </summary>
    public void SetBusy(bool value) => isBusy = value;

    public async Task RefreshAsync()
    {
        if (GetAsset() is not null)
        {
            projectField.Text = GetAsset().ProjectName;
            workbookField.Text = GetAsset().WorkbookName;
            viewField.Text = GetAsset().ViewName;
            SetProjectId(GetAsset().ProjectId);
            SetWorkbookId(GetAsset().WorkbookId);
            SetViewId(GetAsset().ViewId);
            // The state lookup may overwrite the names and ids just copied with the driver's
            // current values. It does nothing while the driver has not been created yet.
            if (!string.IsNullOrEmpty(GetAsset().ViewId)) await LoadCurrentStateAsync();
        }
        EnableWidgets();
    }

    /// <summary>
    /// Being async void, callers cannot await driver creation. With forceReset true, only the
    /// connector is stored and any earlier driver is kept.
    /// </summary>
    public async void SetDataConnectorAsync(TableauDataConnectorBase? dataConnector, bool forceReset)
    {
        DataConnector = dataConnector;
        if (DataConnector is not null && !forceReset) await CreateDriverAsync();
    }

    public void CopyCurrentAssetToFields() => CopyAssetToFields(GetAsset());

    /// <summary>
    /// Copies in the direction from the panel to the result: the displayed names and stored ids
    /// overwrite all six properties of the argument.
    /// </summary>
    public void CopyAssetToFields(TableauAssetResult tableauAssetResult)
    {
        tableauAssetResult.ProjectName = GetProjectName();
        tableauAssetResult.WorkbookName = GetWorkbookName();
        tableauAssetResult.ViewName = GetViewName();
        tableauAssetResult.ProjectId = GetProjectId();
        tableauAssetResult.WorkbookId = GetWorkbookId();
        tableauAssetResult.ViewId = GetViewId();
    }

    /// <summary>
    /// The optional action runs before the focus call, so a caller can first bring a hidden tab
    /// into view. Returns false after showing the error when no view id is stored.
    /// </summary>
    public bool RequireViewSelected(Action? hiddenTabAction)
    {
        if (string.IsNullOrEmpty(GetViewId()))
        {
            hiddenTabAction?.Invoke();
            browseButton.Focus();
            MessageDialogs.ShowError("errNoTableauViewHasBeenSelected", this);
            return false;
        }
        return true;
    }

    public void CancelPending() => cancellationTokenSource?.Cancel();

    private async void BrowseViews()
    {
        if (itemSelectorDriver is null) return;
        // With a view already selected, fresh state is fetched so the dialog opens at that view.
        // Cancellation or failure returns without opening the dialog.
        if (!string.IsNullOrEmpty(GetViewId()))
        {
            TableauAssetResult selectedTableauAssetResult = new TableauAssetResult();
            CopyAssetToFields(selectedTableauAssetResult);
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                currentState = await itemSelectorDriver.GetCurrentAssetState(selectedTableauAssetResult, cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                ShowTableauItemSelectorDriverLoadingException(ex);
                return;
            }
        }
        TableauItemSelectorDriver.ViewItem? selectedView = TableauViewBrowserDialog.ShowDialog(currentState, itemSelectorDriver, Window.GetWindow(this));
        // A null result means the dialog was dismissed, so the fields stay unchanged and no event
        // is raised.
        if (selectedView is not null)
        {
            projectField.Text = selectedView.ProjectDisplayName;
            workbookField.Text = selectedView.WorkbookDisplayName;
            viewField.Text = selectedView.DisplayName;
            SetProjectId(selectedView.ProjectId);
            SetWorkbookId(selectedView.WorkbookId);
            SetViewId(selectedView.Id);
            OnAssetChanged(EventArgs.Empty);
        }
        EnableWidgets();
    }

    private async Task LoadCurrentStateAsync()
    {
        if (itemSelectorDriver is null) return;
        try
        {
            // Clearing the banner first also raises ErrorCleared, before the new attempt.
            ShowTableauItemSelectorDriverLoadingException(null);
            Mouse.OverrideCursor = Cursors.Wait;
            cancellationTokenSource = new CancellationTokenSource();
            currentState = await itemSelectorDriver.GetCurrentAssetState(GetAsset(), cancellationTokenSource.Token);
            projectField.Text = currentState.Project.Name;
            workbookField.Text = currentState.Workbook.Name;
            viewField.Text = currentState.View.Name;
            SetProjectId(currentState.Project.Id);
            SetWorkbookId(currentState.Workbook.Id);
            SetViewId(currentState.View.Id);
            // Marks each level whose saved item the driver reports as missing.
            projectField.IsMissing = currentState.Project.IsMissing;
            workbookField.IsMissing = currentState.Workbook.IsMissing;
            viewField.IsMissing = currentState.View.IsMissing;
        }
        catch (OperationCanceledException)
        {
            // Do-nothing.
        }
        catch (Exception ex)
        {
            ShowTableauItemSelectorDriverLoadingException(ex);
        }
        finally
        {
            // On every path, success, cancel or error, the wait cursor is removed and the browse
            // button's state is recomputed.
            Mouse.OverrideCursor = null;
            EnableWidgets();
        }
    }

    private async Task CreateDriverAsync()
    {
        if (DataConnector is null) return;
        try
        {
            // Cleared first, so browsing stays disabled while creation runs and no stale driver
            // remains if creation is cancelled.
            itemSelectorDriver = null;
            ShowTableauItemSelectorDriverLoadingException(null);
            Mouse.OverrideCursor = Cursors.Wait;
            cancellationTokenSource = new CancellationTokenSource();
            itemSelectorDriver = await TableauItemSelectorDriver.CreateAsync(DataConnector, cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            // Do-nothing.
        }
        catch (Exception ex)
        {
            itemSelectorDriver = null;
            ShowTableauItemSelectorDriverLoadingException(ex);
        }
        finally
        {
            Mouse.OverrideCursor = null;
            EnableWidgets();
        }
    }

    public string GetProjectName() => projectField.Text;

    public void SetProjectName(string value) => projectField.Text = value;

    public string GetWorkbookName() => workbookField.Text;

    public void SetWorkbookName(string value) => workbookField.Text = value;

    public string GetViewName() => viewField.Text;

    public void SetViewName(string value) => viewField.Text = value;

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        BrowseViews();
    }

    private void EnableWidgets()
    {
        // Browsing needs an asset, a connector and a created driver, and the panel must not be
        // busy.
        WpfUtil.EnableControls(
            GetAsset() is not null && DataConnector is not null && !IsBusy() && itemSelectorDriver is not null,
            browseButton);
        // The six labels and fields appear only once an asset has a selected view id.
        WpfUtil.SetVisibility(
            GetAsset() is not null && !string.IsNullOrEmpty(GetViewId()),
            projectLabel, projectField,
            workbookLabel, workbookField,
            viewLabel, viewField);
    }

    private void ShowTableauItemSelectorDriverLoadingException(Exception? exception)
    {
        errorBanner.ShowException(exception, null, string.Empty);
        // Passing null leaves the banner text empty, which hides the banner.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(errorBanner.Text), errorBanner);
        EnableWidgets();
        // The page holding the panel hears of a failed connect or load, and of a new attempt clearing it.
        if (exception is not null) ErrorOccurred?.Invoke(this, new global::ErrorEventArgs(exception));
        else ErrorCleared?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised when the connector's driver or the saved view's state fails to load.
    /// </summary>
    public event EventHandler<global::ErrorEventArgs>? ErrorOccurred;

    /// <summary>
    /// Raised when a new load starts and the earlier error is cleared.
    /// </summary>
    public event EventHandler? ErrorCleared;

    /// <summary>
    /// The event handler that is called when the user makes a selection.
    /// </summary>
    public event EventHandler? AssetChanged;

    /// <summary>
    /// Called only after a selection in the browser dialog, not when RefreshAsync or a state load
    /// changes the fields.
    /// </summary>
    protected void OnAssetChanged(EventArgs e)
    {
        AssetChanged?.Invoke(this, e);
    }
}
