/*
 * A WPF tab hosts a catalog item view and reports the state of a dataset it loads from a catalog
 * item, a server computation, a local file or a server file. Computation updates enter through
 * HandleComputationAsync and OnComputationReplaced, and only updates whose replaced id matches the
 * tab's current computation are used. Every load path ends by handing a dataset to the view and
 * then applying an analysis view. A status panel drawn over the view shows running, waiting,
 * progress and error counts. The view's events are raised again under this tab's own events, and
 * most state changes end with a StatusChanged notification.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Controls.TabControlEx;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Queries;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

internal sealed class AnalysisTab : TabItemEx
{
    /// <summary>
    /// Query passed to StartComputation as the custom query when a computed catalog item is re-run.
    /// </summary>
    private Query customQuery;
    private ComputationItem computation;
    private Project project;
    /// <summary>
    /// Timestamp taken from the third item of a full catalog import; left unchanged by the other
    /// load paths.
    /// </summary>
    private DateTime? lastRefreshed;
    private bool isReloading;
    /// <summary>
    /// Set by OnCatalogCommand and cleared by ClearComputation, separate from isRunning, which
    /// follows the states reported to HandleComputationAsync.
    /// </summary>
    private bool isComputing;
    private bool reloadPending;
    /// <summary>
    /// True while a replacing computation is starting or running; ApplyChangesAsync does nothing
    /// unless it is set.
    /// </summary>
    private bool isRunning;
    private bool isLoading;
    /// <summary>
    /// Replaced with a new source at the start of each catalog or computation import, so CancelLoad
    /// and ApplyChangesAsync cancel only the most recent one.
    /// </summary>
    private CancellationTokenSource loadCancellation;
    /// <summary>
    /// Separate sources for local and server file imports, so cancelling one kind leaves the other
    /// alone.
    /// </summary>
    private CancellationTokenSource importCancellation;
    private CancellationTokenSource openCancellation;
    private CatalogItem catalogItem;
    private KeyValuePair<string, string>[] parameters;
    private ServerLink serverLink;
    private TransferProgressPanel statusPanel;
    /// <summary>
    /// Id of the dataset to import in LoadDatasetAndViewAsync; HandleComputationAsync switches it
    /// to a result id and switches it back if that import returns nothing.
    /// </summary>
    private string sourceId = string.Empty;
    private CatalogItemContextMenu view = new CatalogItemContextMenu();
    private string computationId = string.Empty;
    /// <summary>
    /// Id of the computation that replaces the current one, recorded when its first update arrives;
    /// cleared whenever the tab stops tracking a run.
    /// </summary>
    private string runningComputationId = string.Empty;
    private string statusText = string.Empty;
    /// <summary>
    /// When set, NeedsReload is true and ReloadAsync reopens this path ahead of any other source.
    /// </summary>
    private string importPath = string.Empty;
    private string fileSource = string.Empty;

    /// <summary>
    /// These events are private and are reached only through the Add and Remove methods and the
    /// protected raise methods below.
    /// </summary>
    private event ObjectEventHandler<IDataset> DatasetChanged;
    private event EventHandler SelectionChanged;
    private event EventHandler ExportRequested;
    private event EventHandler StatusChanged;
    private event EventHandler ComputationRequested;
    private event EventHandler ResultChanged;
    private event EventHandler FilterChanged;
    private event EventHandler ColumnsChanged;
    private event EventHandler ParametersChanged;

    /// <summary>
    /// Builds the tab's visuals, connects every view callback to this tab, and takes a snapshot of
    /// the selected server link for HasServerChanged.
    /// </summary>
    public AnalysisTab()
    {
        this.Template = (ControlTemplate)this.FindResource("CatalogTabItemTemplate");
        this.FocusVisualStyle = (Style)this.FindResource("CatalogOutputTabItemFocusVisual");

        // Must run before the grid is built, because the panel is added to it below and would
        // otherwise be null.
        this.InitializeStatusPanel();
        this.GetView().SetSavedLocation(Global.Configuration.TableMetadataDialogLocationAndSize);

        this.GetView().AddDataChangedHandler((sender, args) => this.OnDatasetChanged(args));
        this.GetView().AddSelectionChangedHandler(this.OnViewSelectionChanged);
        this.GetView().AddContentRefreshedHandler(this.OnViewContentRefreshed);
        this.GetView().AddLayoutModeChangedHandler(this.OnViewLayoutModeChanged);
        this.GetView().SetCommandHandler(this.OnCatalogCommand);
        this.GetView().SetTitleProvider(this.ProvideTitle);
        this.GetView().AddFiltersChangedHandler(this.OnViewFiltersChanged);
        this.GetView().AddFilterPropertiesChangedHandler(this.OnViewFilterPropertiesChanged);
        this.GetView().AddFilterMetadataChangedHandler(this.OnViewFilterMetadataChanged);

        var grid = new Grid();
        // The panel and the view share cell 0,0; the z-index of 100 draws the panel over the view,
        // and the panel is shown or hidden by visibility.
        WpfUtil.AddToGrid(this.statusPanel, grid, 0, 0, 1, 1);
        WpfUtil.AddToGrid(this.GetView(), grid, 0, 0, 1, 1);
        Panel.SetZIndex(this.statusPanel, 100);
        this.Content = grid;
        this.InitializeServerSettings();
    }

    /// <summary>
    /// Runs the parameterless constructor first, so the view and the panel exist before the source
    /// id is stored.
    /// </summary>
    public AnalysisTab(string sourceId, ContextMenu headerContextMenu) : this()
    {
        this.SetSourceId(sourceId);
        this.HeaderContextMenu = headerContextMenu;
    }

    public string GetSourceId() => this.sourceId;

    public void SetSourceId(string id) => this.sourceId = id;

    public Query GetCustomQuery() => this.customQuery;

    public void SetCustomQuery(Query value) => this.customQuery = value;

    public CatalogItemContextMenu GetView() => this.view;

    private void SetView(CatalogItemContextMenu value) => this.view = value;

    public ComputationItem GetComputation() => this.computation;

    public void SetComputation(ComputationItem value) => this.computation = value;

    /// <summary>
    /// Returns the result id only when the current computation ended with a dataset; a missing
    /// computation or any other state gives null.
    /// </summary>
    public string GetResultId()
    {
        if (this.GetComputation()?.State is not DatasetSuccessComputationState state)
            return null;

        return state.ResultId;
    }

    public Project GetProject() => this.project;

    public void SetProject(Project value) => this.project = value;

    public void ResetView()
    {
        this.GetView().DelayGridUpdate();
    }

    /// <summary>
    /// The answer comes from the view's CanShowTableMetadata check.
    /// </summary>
    public bool IsViewDirty()
    {
        return this.GetView().CanShowTableMetadata();
    }

    public void CommitView()
    {
        // Starts the view's metadata display without awaiting it.
        this.GetView().ShowTableMetadataAsync();
    }

    public bool IsViewReady()
    {
        return this.GetView().CanAddFilters();
    }

    /// <summary>
    /// Because this is async void, callers cannot await the filter update or catch its exceptions.
    /// </summary>
    public async void UpdateViewAsync()
    {
        await this.GetView().AddFiltersAsync();
    }

    /// <summary>
    /// Passes the changed columns to the filters editor first, then to its typed panel.
    /// </summary>
    public void NotifyColumnFormatChanged(IEnumerable<MetaColumn> columns)
    {
        this.GetViewAdapter().GetFilters().HandleColumnFormatChanged(columns);
        this.GetViewAdapter().GetTypedPanel().UpdateControlsUsingColumns(columns);
    }

    public Dataset GetDataset() => this.GetView().GetLoadedDataset();

    public async Task LoadDatasetAsync(Dataset dataset)
    {
        await this.GetView().ShowDatasetAsync(dataset);
    }

    public AnalysisView GetAnalysisView() => this.GetView().GetAnalysisView();

    public void SetAnalysisView(AnalysisView item)
    {
        this.GetView().SetAnalysisViewAsync(item);
    }

    public AnalysisViewLayoutMode GetLayoutMode() => this.GetView().GetLayoutMode();

    public void SetLayoutMode(AnalysisViewLayoutMode mode)
    {
        this.GetView().ApplyLayoutMode(mode);
    }

    /// <summary>
    /// Reads and writes the view's field directly, so a replacement editor takes effect inside the
    /// view as well.
    /// </summary>
    public FiltersEditor GetViewAdapter() => this.GetView()._filtersEditor;

    public void SetViewAdapter(FiltersEditor value) => this.GetView()._filtersEditor = value;

    public IDataset GetDatasetInterface() => this.GetView().GetCurrentDataset();

    public DatasetGridControl GetSecondaryAdapter() => this.GetView().AnalysisGrid;

    public DateTime? GetLastRefreshed() => this.lastRefreshed;

    public void SetLastRefreshed(DateTime? value) => this.lastRefreshed = value;

    public FontSizeSetting GetViewSettings() => this.GetView().GetGridSettings();

    public void SetViewSettings(FontSizeSetting value) => this.GetView().SetGridSettings(value);

    public bool GetIsReloading() => this.isReloading;

    public void SetIsReloading(bool value) => this.isReloading = value;

    public bool GetIsComputing() => this.isComputing;

    private void SetIsComputing(bool value) => this.isComputing = value;

    public string GetComputationId() => this.computationId;

    public void SetComputationId(string value) => this.computationId = value;

    public bool GetReloadPending() => this.reloadPending;

    public void SetReloadPending(bool value) => this.reloadPending = value;

    /// <summary>
    /// Called by the view when it issues a command for an item: it records the computation id and,
    /// when the command asks to reload on completion, marks a reload as pending and shows status
    /// text; otherwise the panel is shown with empty text.
    /// </summary>
    public void OnCatalogCommand(CatalogItemCommandBase command, ComputationItem item)
    {
        this.SetIsComputing(true);
        this.SetComputationId(item.ComputationId);
        if (command.ReloadOnCompletion)
        {
            this.SetReloadPending(true);
        }

        this.PostStatus(item, command.ReloadOnCompletion ? ResourceStrings.ResolveString(548496159) : string.Empty);
        this.RaiseStatusChanged();
    }

    /// <summary>
    /// Undoes everything OnCatalogCommand set, hides the panel, and notifies listeners.
    /// </summary>
    public void ClearComputation()
    {
        this.SetIsComputing(false);
        this.SetComputationId(string.Empty);
        this.SetReloadPending(false);
        this.ClearStatus();
        this.RaiseStatusChanged();
    }

    public bool GetIsRunning() => this.isRunning;

    private void SetIsRunning(bool value) => this.isRunning = value;

    public string GetStatusText() => this.statusText;

    public void SetStatusText(string value) => this.statusText = value;

    public void ReportStatus(string value)
    {
        this.SetStatusText(value);
    }

    /// <summary>
    /// With a catalog item present, reload decides between re-running and opening a dialog (see
    /// ReloadCatalogItemAsync); without one, the parameter editor opens instead.
    /// </summary>
    public void ReloadIfNeeded(bool reload)
    {
        if (this.GetCatalogItem() != null)
        {
            this.ReloadCatalogItemAsync(reload);
            return;
        }

        this.OpenComputationEditor();
    }

    /// <summary>
    /// Clears the pending and running state before the dialog opens, so an earlier run is no longer
    /// tracked; ReportStatus is passed as the callback for status text.
    /// </summary>
    public void OpenComputationEditor()
    {
        if (this.GetProject() == null)
            return;

        this.SetReloadPending(false);
        this.SetIsRunning(false);
        this.runningComputationId = string.Empty;
        ComputationParametersWindow.ShowEditDialog(
            this.GetProject().FilePath,
            null,
            false,
            this.GetComputation().ComputationId,
            this.GetParameters(),
            this.ReportStatus,
            Window.GetWindow(this));
    }

    /// <summary>
    /// For a computed item, reload=false opens the computation dialog and reload=true starts a new
    /// run that replaces the current computation. A non-computed item is fetched again and its data
    /// reloaded.
    /// </summary>
    public async void ReloadCatalogItemAsync(bool reload)
    {
        if (this.GetCatalogItem() == null)
            return;

        if (this.GetCatalogItem().IsComputed)
        {
            this.SetReloadPending(false);
            this.SetIsRunning(false);
            this.runningComputationId = string.Empty;
            if (!reload)
            {
                ComputationDialog.OpenComputationDialog(
                    this.GetCatalogItem(),
                    null,
                    true,
                    this.GetComputation().ComputationId,
                    this.GetParameters(),
                    this.ReportStatus,
                    Window.GetWindow(this));
                return;
            }

            this.StartComputation();
            return;
        }

        await this.LoadCatalogItemAsync();
    }

    /// <summary>
    /// Leaves early unless the item exists, is not computed, and has a dataset result. The item is
    /// fetched again by id before loading, so the title and view pick up the newest metadata
    /// through SetCatalogItem.
    /// </summary>
    private async Task LoadCatalogItemAsync()
    {
        if (this.GetCatalogItem() == null || this.GetCatalogItem().IsComputed || !this.GetCatalogItem().IsDatasetResult)
            return;

        try
        {
            var item = await CatalogOperations.GetItemWithCallbacksAsync(this.GetCatalogItem().Id, null, null, null, null);
            this.SetCatalogItem(item);
            await this.LoadFullResultAsync();
        }
        catch (Exception exn)
        {
            // Any failure while fetching or importing is reported as a dialog rather than thrown,
            // because the caller is async void.
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548498449) + exn.Message, this);
        }
    }

    /// <summary>
    /// Asks the computation monitor to run the item with the tab's parameters and custom query,
    /// marked as replacing the current computation. That mark is what lets HandleComputationAsync
    /// accept the run's later updates. CancellationToken.None is passed, so only ApplyChangesAsync
    /// can stop the run, through its computation id.
    /// </summary>
    private async void StartComputation()
    {
        try
        {
            await ServerLinkHub.GetComputationMonitor().StartItem(
                this.GetCatalogItem().Id,
                ComputationStartOptions
                    .FromParameters(this.GetParameters())
                    .WithCustomQuery(this.GetCustomQuery())
                    .ReplaceComputation(this.GetComputation().ComputationId)
                    .WithAssetResultType(this.GetCatalogItem().ResultType),
                CancellationToken.None);
        }
        catch (Exception exn)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548498467) + exn.Message, this);
        }
    }

    /// <summary>
    /// Stops a running replacement: the server computation is cancelled only when its id is already
    /// known, then any import in progress is cancelled and the tab's running state is cleared.
    /// </summary>
    public async void ApplyChangesAsync()
    {
        if (!this.GetIsRunning()) return;

        if (!string.IsNullOrEmpty(this.runningComputationId))
        {
            await ComputationFormatter.CancelComputationAsync(this.runningComputationId, Window.GetWindow(this));
        }

        this.loadCancellation?.Cancel();
        this.SetIsRunning(false);
        this.runningComputationId = string.Empty;
        this.ClearMessages();
        this.RaiseStatusChanged();
    }

    /// <summary>
    /// Receives computation updates and ignores any that do not replace the current computation. On
    /// a dataset or local success the item becomes the current computation, so later updates must
    /// name the new id as the one they replace.
    /// </summary>
    public async Task HandleComputationAsync(ComputationItem item)
    {
        if (this.GetComputation() == null || item.ReplacedComputationId != this.GetComputation().ComputationId)
            return;

        // Recorded before the state is checked, so ApplyChangesAsync can cancel the run while it
        // is starting or running.
        this.runningComputationId = item.ComputationId;

        if (item.State is DatasetSuccessComputationState datasetState)
        {
            // A new source is created for each import; CancelLoad and ApplyChangesAsync cancel
            // whichever import started most recently.
            this.loadCancellation = new CancellationTokenSource();
            var previousSourceId = this.GetSourceId();
            // The source id is switched before the import starts and restored if the import
            // returns null. For example, with source "A" and result "B", a null import sets the
            // source back to "A".
            this.SetSourceId(datasetState.ResultId);

            var output = await CatalogOperations.ImportDatasetAsync(
                datasetState.ResultId,
                Window.GetWindow(this),
                this.PostWaiting,
                this.ClearWaiting,
                this.ClearWaiting,
                this.PostProgress,
                this.loadCancellation);

            if (output != null)
            {
                this.SetComputation(item);
                await this.LoadDatasetAsync(output.Item1);
                // The catalog item's saved analysis view wins over the one that came with the
                // import; the imported one is used only when the saved one is null.
                this.SetAnalysisView(this.GetCatalogItem().AnalysisView ?? output.Item2);
                this.SetParameters(item.Parameters);
                this.RaiseComputationRequested();
            }
            else
            {
                this.SetSourceId(previousSourceId);
            }

            this.SetIsRunning(false);
        }
        else if (item.State is LocalSuccessComputationState localState)
        {
            // A local result already holds its dataset and view, so nothing is imported.
            this.SetSourceId(localState.Id);
            this.SetComputation(item);
            await this.LoadDatasetAsync(localState.Dataset);
            this.SetAnalysisView(localState.AnalysisView);
            this.SetParameters(item.Parameters);
            this.RaiseComputationRequested();
            this.SetIsRunning(false);
        }
        else if (item.State is StartingComputationState)
        {
            this.SetIsRunning(true);
            // The panel shows the item with the current computation's timestamps, because the new
            // item has not yet become current.
            this.PostBusy(item);
        }
        else if (item.State is RunningComputationState)
        {
            this.SetIsRunning(true);
        }
        else if (item.State is FailedComputationState failed)
        {
            this.SetIsRunning(false);
            // The error count is the length of the failure's error array; warnings come from the
            // item's total.
            this.PostCounts(failed.Errors.Length, item.TotalWarnings);
        }
        else if (item.State is ScalarSuccessComputationState || item.State is EmptySuccessComputationState)
        {
            // These states give no dataset to put in the view, so the status panel is hidden and
            // an error dialog is shown.
            this.ClearMessages();
            this.SetIsRunning(false);
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548496374), Window.GetWindow(this));
        }

        // Runs after every branch, including updates whose state matches no branch.
        this.RaiseStatusChanged();
    }

    /// <summary>
    /// Uses the same replaced-id filter as HandleComputationAsync, then stops tracking the run and
    /// hides the panel.
    /// </summary>
    public void OnComputationReplaced(ComputationItem item)
    {
        if (this.GetComputation() == null || item.ReplacedComputationId != this.GetComputation().ComputationId)
            return;

        this.ClearMessages();
        this.SetIsRunning(false);
        this.runningComputationId = string.Empty;
        this.RaiseStatusChanged();
    }

    public bool GetIsLoading() => this.isLoading;

    private void SetIsLoading(bool value) => this.isLoading = value;

    /// <summary>
    /// Imports the dataset named by the source id and shows it. A null result leaves the view as it
    /// was. The loading flag is set before the import and cleared after it returns.
    /// </summary>
    public async Task<Tuple<Dataset, AnalysisView>> LoadDatasetAndViewAsync()
    {
        this.loadCancellation = new CancellationTokenSource();
        this.SetIsLoading(true);
        this.RaiseStatusChanged();

        // PostWaiting is passed once and ClearWaiting twice, filling three separate callback slots
        // of the import. PostProgress receives line counts.
        var output = await CatalogOperations.ImportDatasetAsync(
            this.GetSourceId(),
            Window.GetWindow(this),
            this.PostWaiting,
            this.ClearWaiting,
            this.ClearWaiting,
            this.PostProgress,
            this.loadCancellation);

        if (output != null)
        {
            await this.LoadDatasetAsync(output.Item1);
            this.SetAnalysisView(this.GetCatalogItem().AnalysisView ?? output.Item2);
        }

        this.SetIsLoading(false);
        this.RaiseStatusChanged();
        return output;
    }

    /// <summary>
    /// Imports the catalog item's own dataset together with its refresh time. The try/finally
    /// clears the loading flag and notifies listeners even when the import throws, and the
    /// exception still reaches the caller.
    /// </summary>
    public async Task<Tuple<Dataset, AnalysisView, DateTime?>> LoadFullResultAsync()
    {
        this.loadCancellation = new CancellationTokenSource();
        this.SetIsLoading(true);
        this.RaiseStatusChanged();

        try
        {
            // This import takes no cancellation source, so the new source created above is not
            // passed to it.
            var output = await CatalogOperations.ImportItemDatasetAsync(
                this.GetCatalogItem(),
                Window.GetWindow(this),
                this.PostWaiting,
                this.ClearWaiting,
                this.ClearWaiting,
                this.PostProgress);

            if (output != null)
            {
                await this.LoadDatasetAsync(output.Item1);
                this.SetAnalysisView(this.GetCatalogItem().AnalysisView ?? output.Item2);
                this.SetLastRefreshed(output.Item3);
            }

            return output;
        }
        finally
        {
            this.SetIsLoading(false);
            this.RaiseStatusChanged();
        }
    }

    /// <summary>
    /// Follows the same steps as LoadFullResultAsync: it imports the catalog item, shows the data,
    /// prefers the item's saved view, and stores the refresh time.
    /// </summary>
    public async Task<Tuple<Dataset, AnalysisView, DateTime?>> LoadResultWithDateAsync()
    {
        this.loadCancellation = new CancellationTokenSource();
        this.SetIsLoading(true);
        this.RaiseStatusChanged();

        try
        {
            var result = await CatalogOperations.ImportItemDatasetAsync(
                this.GetCatalogItem(),
                Window.GetWindow(this),
                this.PostWaiting,
                this.ClearWaiting,
                this.ClearWaiting,
                this.PostProgress);

            if (result != null)
            {
                await this.LoadDatasetAsync(result.Item1);
                this.SetAnalysisView(this.GetCatalogItem().AnalysisView ?? result.Item2);
                this.SetLastRefreshed(result.Item3);
            }

            return result;
        }
        finally
        {
            this.SetIsLoading(false);
            this.RaiseStatusChanged();
        }
    }

    /// <summary>
    /// Does nothing unless a load is marked in progress; it then cancels the latest load source and
    /// hides the panel.
    /// </summary>
    public void CancelLoad()
    {
        if (!this.GetIsLoading())
            return;

        this.loadCancellation?.Cancel();
        this.SetIsLoading(false);
        this.ClearMessages();
        this.RaiseStatusChanged();
    }

    public string GetImportPath() => this.importPath;

    public void SetImportPath(string value) => this.importPath = value;

    /// <summary>
    /// Imports a local file. The title is set from the path before the import, so it stays even
    /// when the import fails. Returns null on cancellation or error, and every path resets the wait
    /// cursor and notifies listeners.
    /// </summary>
    public async Task<Tuple<Dataset, AnalysisView>> ImportFileAsync(string path)
    {
        this.SetImportPath(path);
        this.Title = FileSystemUtil.SafeGetFileName(this.GetImportPath());

        try
        {
            // The previous import is cancelled before its source is replaced, so two imports never
            // run against the same source.
            this.importCancellation?.Cancel();
            Mouse.OverrideCursor = Cursors.Wait;
            this.importCancellation = new CancellationTokenSource();

            // The quick import is called without await, so the UI thread blocks until it finishes.
            var importResult = DatasetImportDriver.RunQuickImport(this.GetImportPath(), true, this.importCancellation.Token);
            await this.LoadDatasetAsync(importResult.GetDataset());
            this.SetAnalysisView(importResult.AnalysisView);

            Mouse.OverrideCursor = null;
            return new Tuple<Dataset, AnalysisView>(this.GetDataset(), this.GetAnalysisView());
        }
        catch (OperationCanceledException)
        {
            Mouse.OverrideCursor = null;
            return null;
        }
        catch (Exception exn)
        {
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548498500) + exn.Message, this);
            return null;
        }
        finally
        {
            this.RaiseStatusChanged();
        }
    }

    public string GetFileSource() => this.fileSource;

    public void SetFileSource(string value) => this.fileSource = value;

    /// <summary>
    /// Imports a file through a connection to the selected server space. Unlike ImportFileAsync,
    /// cancellation and errors return a tuple holding two nulls instead of null, so callers must
    /// check the items.
    /// </summary>
    public async Task<Tuple<Dataset, AnalysisView>> OpenFileAsync(string path)
    {
        this.SetFileSource(path);
        this.Title = FileSystemUtil.SafeGetFileName(this.GetFileSource());

        try
        {
            this.openCancellation?.Cancel();
            Mouse.OverrideCursor = Cursors.Wait;
            this.openCancellation = new CancellationTokenSource();

            // CancellationToken.None is passed, so opening the connection cannot be cancelled;
            // only the import that follows uses the tab's source.
            var connection = await ServerConnections.GetConnectionProvider()
                .GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
            var importResult = await DatasetImportDriver.RunQuickImportFromServerAsync(
                connection, path, true, this.openCancellation.Token);
            await this.LoadDatasetAsync(importResult.GetDataset());
            this.SetAnalysisView(importResult.AnalysisView);

            Mouse.OverrideCursor = null;
            return new Tuple<Dataset, AnalysisView>(this.GetDataset(), this.GetAnalysisView());
        }
        catch (OperationCanceledException)
        {
            Mouse.OverrideCursor = null;
            return new Tuple<Dataset, AnalysisView>(null, null);
        }
        catch (Exception exn)
        {
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548498500) + exn.Message, this);
            return new Tuple<Dataset, AnalysisView>(null, null);
        }
        finally
        {
            this.RaiseStatusChanged();
        }
    }

    /// <summary>
    /// Applies a dataset that has already been opened, without importing anything, and records its
    /// path so NeedsReload and ReloadAsync treat it as a file source.
    /// </summary>
    public async Task ApplyOpenedFileAsync(string path, Dataset dataset, AnalysisView analysisView)
    {
        this.SetFileSource(path);
        this.Title = FileSystemUtil.SafeGetFileName(this.GetFileSource());
        await this.LoadDatasetAsync(dataset);
        this.SetAnalysisView(analysisView);
        this.RaiseStatusChanged();
    }

    /// <summary>
    /// True when an import path or a file source is set, or when a catalog item exists and is not
    /// computed. A null catalog item makes the last test null == false, which is false.
    /// </summary>
    public bool NeedsReload()
    {
        return !string.IsNullOrEmpty(this.GetImportPath())
               || !string.IsNullOrEmpty(this.GetFileSource())
               || this.GetCatalogItem()?.IsComputed == false;
    }

    /// <summary>
    /// Reopens the data in an editor window and shows what it returns. The import path is tried
    /// first, then the file source, then the file of the catalog item's dataset result. A null
    /// dataset leaves the view unchanged.
    /// </summary>
    public async void ReloadAsync()
    {
        if (!this.NeedsReload())
            return;

        try
        {
            Dataset dataset = null;
            if (!string.IsNullOrEmpty(this.GetImportPath()))
            {
                dataset = DatasetEditorWindow.OpenFileEditor(this.GetImportPath(), Window.GetWindow(this));
            }
            else if (!string.IsNullOrEmpty(this.GetFileSource()))
            {
                dataset = DatasetEditorWindow.ViewFileReadOnly(this.GetFileSource(), Window.GetWindow(this));
            }
            else if (this.GetCatalogItem()?.Result is DatasetResult datasetResult)
            {
                dataset = DatasetEditorWindow.ViewFileReadOnly(datasetResult.FilePath, Window.GetWindow(this));
            }

            if (dataset != null)
            {
                await this.LoadDatasetAsync(dataset);
            }
        }
        catch (Exception exn)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548633366) + exn.Message, this);
        }
    }

    public CatalogItem GetCatalogItem() => this.catalogItem;

    /// <summary>
    /// Also sets the tab title to the item's name, or to null when the item is null, and passes the
    /// item on to the view.
    /// </summary>
    public void SetCatalogItem(CatalogItem item)
    {
        this.catalogItem = item;
        this.Title = this.catalogItem?.Name;
        this.GetView().SetCatalogItem(this.catalogItem);
    }

    public KeyValuePair<string, string>[] GetParameters() => this.parameters;

    /// <summary>
    /// Stores the parameters and passes them to the view as key values. They are later used to
    /// start a computation and to open its dialogs.
    /// </summary>
    public void SetParameters(KeyValuePair<string, string>[] value)
    {
        this.parameters = value;
        this.GetView().SetKeyValues(value);
    }

    public ServerLink GetServerLink() => this.serverLink;

    public void SetServerLink(ServerLink value) => this.serverLink = value;

    /// <summary>
    /// Stores a clone rather than a reference, so later changes to the selected link show up as
    /// differences in HasServerChanged.
    /// </summary>
    private void InitializeServerSettings()
    {
        this.SetServerLink(ServerLinkManager.GetSelectedServerLink()?.Clone());
    }

    /// <summary>
    /// True when either the server settings or the selected space name differ between the current
    /// selection and the snapshot taken when the tab was built.
    /// </summary>
    public bool HasServerChanged()
    {
        return !ServerLink.AreServerSettingsEqual(ServerLinkManager.GetSelectedServerLink(), this.GetServerLink()) ||
               !ServerLink.AreSelectedSpaceNamesEqual(ServerLinkManager.GetSelectedServerLink(), this.GetServerLink());
    }

    private void InitializeStatusPanel()
    {
        this.statusPanel = new TransferProgressPanel()
        {
            Visibility = Visibility.Collapsed
        };

        this.statusPanel.AddCancelled(this.OnStatusPanelCancelled);
        this.statusPanel.AddRetried(this.OnStatusPanelRetried);
    }

    /// <summary>
    /// Each Post method updates the panel's content and then makes it visible.
    /// </summary>
    private void PostStatus(ComputationItem item, string text)
    {
        this.statusPanel.ShowStatus(item, text);
        WpfUtil.SetVisibility(true, this.statusPanel);
    }

    private void ClearStatus()
    {
        this.statusPanel.HideStatus();
        WpfUtil.SetVisibility(false, this.statusPanel);
    }

    private void PostBusy(ComputationItem item)
    {
        this.statusPanel.ShowRunning(item, this.GetComputation().StartTimestamp, this.GetComputation().FinishTimestamp);
        WpfUtil.SetVisibility(true, this.statusPanel);
    }

    /// <summary>
    /// The running display is hidden first, so only the waiting display shows while an import
    /// waits.
    /// </summary>
    private void PostWaiting()
    {
        this.statusPanel.HideRunning();
        this.statusPanel.ShowWaiting();
        WpfUtil.SetVisibility(true, this.statusPanel);
    }

    private void ClearWaiting()
    {
        this.statusPanel.HideWaiting();
        WpfUtil.SetVisibility(false, this.statusPanel);
    }

    /// <summary>
    /// totalLinesToRead may be null when the total is not known; the value is passed to the panel
    /// as it is.
    /// </summary>
    private void PostProgress(long linesRead, long? totalLinesToRead)
    {
        this.statusPanel.UpdateProgress(linesRead, totalLinesToRead);
    }

    private void PostCounts(int errorCount, int warningCount)
    {
        this.statusPanel.ShowCounts(errorCount, warningCount);
    }

    /// <summary>
    /// Only hides the panel; its content stays until the next Post call replaces it.
    /// </summary>
    private void ClearMessages()
    {
        WpfUtil.SetVisibility(false, this.statusPanel);
    }

    private void OnStatusPanelRetried(object sender, EventArgs e) => this.ClearMessages();

    /// <summary>
    /// If the panel is showing an item, the computation dialog opens for it; with no item, the
    /// cancel request does nothing.
    /// </summary>
    private void OnStatusPanelCancelled(object sender, EventArgs e)
    {
        if (this.statusPanel.GetCurrentItem() != null)
        {
            ComputationDialog.OpenComputationDialog(
                this.GetCatalogItem(),
                this.statusPanel.GetCurrentItem(),
                false,
                string.Empty,
                null,
                null,
                Window.GetWindow(this));
        }
    }

    public void AddDatasetChangedHandler(ObjectEventHandler<IDataset> handler) => this.DatasetChanged += handler;

    public void RemoveDatasetChangedHandler(ObjectEventHandler<IDataset> handler) => this.DatasetChanged -= handler;

    public void AddSelectionChangedHandler(EventHandler handler) => this.SelectionChanged += handler;

    public void RemoveSelectionChangedHandler(EventHandler handler) => this.SelectionChanged -= handler;

    public void AddExportRequestedHandler(EventHandler handler) => this.ExportRequested += handler;

    public void RemoveExportRequestedHandler(EventHandler handler) => this.ExportRequested -= handler;

    public void AddStatusChangedHandler(EventHandler handler) => this.StatusChanged += handler;

    public void RemoveStatusChangedHandler(EventHandler handler) => this.StatusChanged -= handler;

    public void AddComputationRequestedHandler(EventHandler handler) => this.ComputationRequested += handler;

    public void RemoveComputationRequestedHandler(EventHandler handler) => this.ComputationRequested -= handler;

    public void AddResultChangedHandler(EventHandler handler) => this.ResultChanged += handler;

    public void RemoveResultChangedHandler(EventHandler handler) => this.ResultChanged -= handler;

    public void AddFilterChangedHandler(EventHandler handler) => this.FilterChanged += handler;

    public void RemoveFilterChangedHandler(EventHandler handler) => this.FilterChanged -= handler;

    public void AddColumnsChangedHandler(EventHandler handler) => this.ColumnsChanged += handler;

    public void RemoveColumnsChangedHandler(EventHandler handler) => this.ColumnsChanged -= handler;

    public void AddParametersChangedHandler(EventHandler handler) => this.ParametersChanged += handler;

    public void RemoveParametersChangedHandler(EventHandler handler) => this.ParametersChanged -= handler;

    /// <summary>
    /// The raise methods below pass this tab as the sender instead of the view, and do nothing when
    /// no handler is attached.
    /// </summary>
    protected void OnDatasetChanged(ObjectEventArgs<IDataset> args)
    {
        this.DatasetChanged?.Invoke(this, args);
    }

    protected void OnSelectionChanged(EventArgs value)
    {
        this.SelectionChanged?.Invoke(this, value);
    }

    protected void OnExportRequested(EventArgs value)
    {
        this.ExportRequested?.Invoke(this, value);
    }

    protected void RaiseStatusChanged(EventArgs value)
    {
        this.StatusChanged?.Invoke(this, value);
    }

    /// <summary>
    /// Most state changes in this tab end with this call, so a listener can read the flags and
    /// status text again in one place.
    /// </summary>
    protected void RaiseStatusChanged()
    {
        this.RaiseStatusChanged(EventArgs.Empty);
    }

    protected void RaiseComputationRequested(EventArgs value)
    {
        this.ComputationRequested?.Invoke(this, value);
    }

    protected void RaiseComputationRequested()
    {
        this.RaiseComputationRequested(EventArgs.Empty);
    }

    protected void OnResultChanged(EventArgs value)
    {
        this.ResultChanged?.Invoke(this, value);
    }

    protected void OnFilterChanged(EventArgs value)
    {
        this.FilterChanged?.Invoke(this, value);
    }

    protected void OnColumnsChanged(EventArgs value)
    {
        this.ColumnsChanged?.Invoke(this, value);
    }

    protected void OnParametersChanged(EventArgs value)
    {
        this.ParametersChanged?.Invoke(this, value);
    }

    private void OnViewSelectionChanged(object sender, EventArgs e)
    {
        this.OnSelectionChanged(e);
    }

    /// <summary>
    /// A content refresh in the view is raised here as ExportRequested.
    /// </summary>
    private void OnViewContentRefreshed(object sender, EventArgs e)
    {
        this.OnExportRequested(e);
    }

    /// <summary>
    /// A layout mode change in the view is raised here as ResultChanged.
    /// </summary>
    private void OnViewLayoutModeChanged(object sender, EventArgs e)
    {
        this.OnResultChanged(e);
    }

    /// <summary>
    /// The view asks this method for a title and gets the current result id, which is null unless
    /// the computation ended with a dataset.
    /// </summary>
    private string ProvideTitle() => this.GetResultId();

    private void OnViewFiltersChanged(object sender, EventArgs e)
    {
        this.OnFilterChanged(e);
    }

    /// <summary>
    /// A change to filter properties is raised here as ColumnsChanged.
    /// </summary>
    private void OnViewFilterPropertiesChanged(object sender, EventArgs e)
    {
        this.OnColumnsChanged(e);
    }

    /// <summary>
    /// A change to filter metadata is raised here as ParametersChanged.
    /// </summary>
    private void OnViewFilterMetadataChanged(object sender, EventArgs e)
    {
        this.OnParametersChanged(e);
    }
}
