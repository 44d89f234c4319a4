/*
 * Hosts the main tabbed area: a home tab with the home screen, a catalog tab with the analysis
 * window and catalog browser, and a file manager tab. The constructor loads the markup first, then
 * wires the children to each other and subscribes to monitor, connection, space and recent-item
 * events that refresh the home screen. Changing the selected tab swaps the grid row heights and
 * the home screen and browser visibility. The open methods all select the catalog tab and pass the
 * request to the catalog browser. The static helpers fetch a catalog item by id and pick a dialog
 * or window from its result type.
 */
using Morph;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;

namespace Views;

/// <summary>
/// Implementing HelpHost lets OpenHelp be reached through the host interface, and
/// IComponentConnector is how LoadComponent hands each named markup element back through Connect.
/// </summary>
internal sealed class MainTabsControl : global::System.Windows.Controls.UserControl, HelpHost, global::System.Windows.Markup.IComponentConnector {
    /// <summary>
    /// Assigned from outside through MainWindow; the tab-change handler, OnComputationsReloaded,
    /// OpenProjectFile and HandleFileDrop read it without a null check, so it must be set before
    /// they run.
    /// </summary>
    private global::Morph.MainWindow mainWindow;

    /// <summary>
    /// Set once in the constructor; the tab-change handler and Hide call ShowWindows and
    /// HideWindows on it.
    /// </summary>
    private ApplicationWindowHost windowHost;

    /// <summary>
    /// LoadWorkflowAsync sets this to true once a workflow file has opened, and ShowWorkflowMainTab
    /// clears it; the item-closed handler reads it to choose which tab to return to.
    /// </summary>
    private bool isWorkflowLoaded;

    /// <summary>
    /// The tab-change handler gives this row all remaining height on the home tab and a fixed 100
    /// units on any other tab.
    /// </summary>
    internal global::System.Windows.Controls.RowDefinition tabsRow;

    /// <summary>
    /// The content row gets zero height on the home tab and all remaining height on any other tab.
    /// </summary>
    internal global::System.Windows.Controls.RowDefinition contentRow;

    internal CollapsibleTabControl tabControl;

    /// <summary>
    /// The tab-change handler compares the selected item against this tab to choose between the two
    /// layouts.
    /// </summary>
    internal global::System.Windows.Controls.TabItem homeTab;

    internal global::Morph.Explorer.HomeScreenControl homeScreen;

    internal global::System.Windows.Controls.TabItem CatalogTab;

    internal AnalysisWindow analysisWindow;

    internal global::System.Windows.Controls.TabItem fileManagerTab;

    /// <summary>
    /// Show enables this element's context menu and Hide disables it.
    /// </summary>
    internal AboutDialog FileManager;

    internal CatalogBrowserPanel catalogBrowser;

    /// <summary>The catalog browser panel under the name the window host reads.</summary>
    public CatalogBrowserPanel CatalogBrowser => this.catalogBrowser;

    /// <summary>
    /// Stops InitializeComponent from loading the markup a second time; Connect also sets it when
    /// it gets an id it does not know.
    /// </summary>
    private bool contentLoaded;

    public MainTabsControl()
    {
        // Must come first, because LoadComponent fills homeScreen, catalogBrowser and
        // analysisWindow through Connect, and the lines below dereference them.
        this.InitializeComponent();
        this.SetViewModel(new ApplicationWindowHost(this));
        this.homeScreen.AppControl = this;
        this.catalogBrowser.SetHost(this);
        // The analysis window uses the catalog browser as its view model, so both show the same
        // open items.
        this.analysisWindow.SetViewModel(this.catalogBrowser);
        // Computation items are filtered by whether the catalog browser holds an item with that
        // id.
        ComputationItemControl.SetFilterPredicate(
            this.catalogBrowser.ContainsItemById);
        // The weak-event manager holds the handler weakly, so the shared monitor does not keep
        // this control alive through it; only the named property's changes are delivered.
        global::System.ComponentModel.PropertyChangedEventManager.AddHandler(
            ServerLinkHub.GetComputationMonitor(),
            this.OnComputationMonitorPropertyChanged,
            "gjh(548583994)");
        // A normal strong subscription; OnUnloaded removes it again.
        ServerLinkHub.GetComputationMonitor().ComputationsReloaded += this.OnComputationsReloaded;
        ServerLinkManager.AddConnectionStateChanged(this.OnConnectionStateChanged);
        ServerLinkManager.AddSelectedSpaceChanged(this.OnSelectedSpaceChanged);
        GlobalAccessor.GetRecentItems().AddChangedHandler(this.OnRecentItemsChanged);
    }

    public global::Morph.MainWindow MainWindow
    {
        get { return this.mainWindow; }
        set { this.mainWindow = value; }
    }

    public ApplicationWindowHost GetViewModel()
    {
        return this.windowHost;
    }

    private void SetViewModel(ApplicationWindowHost host)
    {
        this.windowHost = host;
    }

    /// <summary>
    /// Reads the current folder id from the home screen's catalog client, so the result follows
    /// whatever folder that browser is showing.
    /// </summary>
    public System.Nullable<System.Guid> GetSelectedCatalogId()
    {
        return
            this.homeScreen.CatalogControl.client.CurrentFolderId();
    }

    /// <summary>
    /// Wired to Loaded by Connect; the home screen is initialized before its recent list is
    /// refreshed.
    /// </summary>
    private void OnLoaded(object sender, global::System.Windows.RoutedEventArgs e)
    {
        this.homeScreen.Initialize();
        this.homeScreen.RefreshRecent();
    }

    private void OnUnloaded(
        object sender,
        global::System.Windows.RoutedEventArgs e)
    {
        ServerLinkHub.GetComputationMonitor().ComputationsReloaded -= this.OnComputationsReloaded;
    }

    private void OnRecentItemsChanged(object sender, global::System.EventArgs e)
    {
        this.homeScreen.RefreshRecent();
    }

    /// <summary>
    /// Control availability is updated before the refresh, so the refresh runs against the new
    /// connection state; a selected-space change instead calls Refresh with true.
    /// </summary>
    private void OnConnectionStateChanged(object sender, global::System.EventArgs e)
    {
        this.homeScreen.SetAvailabilityOfControls();
        this.homeScreen.Refresh(false);
    }

    private void OnSelectedSpaceChanged(object sender, global::System.EventArgs e)
    {
        this.homeScreen.Refresh(true);
    }

    private void OnComputationMonitorPropertyChanged(
        object sender,
        global::System.ComponentModel.PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Does nothing unless the main window is in Explorer mode; otherwise it queues
    /// RefreshComputations on this control's dispatcher at Background priority, so the refresh runs
    /// on the UI thread after pending input and rendering work.
    /// </summary>
    private void OnComputationsReloaded()
    {
        if (this.MainWindow.AppMode != AppMode.Explorer)
        {
            return;
        }
        base.Dispatcher.BeginInvoke(
            new global::System.Action(this.homeScreen.RefreshComputations),
            global::System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Enables the context menu and commands that Hide disables, then selects the home tab so the
    /// home layout is applied.
    /// </summary>
    public void Show()
    {
        this.FileManager.ContextMenu.SetEnabled(true);
        this.analysisWindow.Commands.SetEnabled(true);
        this.ShowHomeTab();
    }

    /// <summary>
    /// Leaves the selected tab as it is and only disables commands and hides the view model's
    /// windows.
    /// </summary>
    public void Hide()
    {
        this.FileManager.ContextMenu.SetEnabled(false);
        this.analysisWindow.Commands.SetEnabled(false);
        this.GetViewModel().HideWindows();
    }

    public void OpenHelp()
    {
        Global.OpenHelp();
    }

    private void ShowHomeTab()
    {
        this.tabControl.SelectedItem = this.homeTab;
    }

    /// <summary>
    /// Selects the catalog tab and focuses the analysis window before the browser starts loading;
    /// the load is not awaited, so this returns before the item is shown.
    /// </summary>
    public void OpenCatalogItem(
        global::Morph.CSContracts.Catalog.CatalogItem item,
        global::Morph.FSContracts.Dataset dataset,
        AnalysisView view)
    {
        this.tabControl.SelectedItem = this.CatalogTab;
        this.analysisWindow.Focus();
        this.catalogBrowser.ShowCatalogItemAsync(item, dataset, view);
    }

    public void OpenComputation(
        global::Morph.CSContracts.Computations.ComputationItem computation,
        string name)
    {
        this.tabControl.SelectedItem = this.CatalogTab;
        this.analysisWindow.Focus();
        this.catalogBrowser.ShowComputationAsync(computation, name);
    }

    /// <summary>
    /// Unlike the synchronous open methods, this one awaits the browser, so callers such as
    /// LoadWorkflowAsync can continue only after the dataset has opened.
    /// </summary>
    public async global::System.Threading.Tasks.Task OpenWorkflowAsync(string path)
    {
        this.tabControl.SelectedItem = this.CatalogTab;
        this.analysisWindow.Focus();
        await this.catalogBrowser.OpenDatasetAsync(path);
    }

    /// <summary>
    /// BrowseAndOpenAsync calls this with null for both dataset and view.
    /// </summary>
    public async global::System.Threading.Tasks.Task OpenWorkflowWithDatasetAsync(
        string path,
        global::Morph.FSContracts.Dataset dataset,
        AnalysisView view)
    {
        this.tabControl.SelectedItem = this.CatalogTab;
        this.analysisWindow.Focus();
        await this.catalogBrowser.ShowDatasetAsync(path, dataset, view);
    }

    /// <summary>
    /// The dialog is owned by the window that contains this control, found through
    /// Window.GetWindow.
    /// </summary>
    public void OpenLocalProject(string path)
    {
        ComputationParametersWindow.ShowEditDialog(
            path,
            null,
            false,
            string.Empty,
            null,
            null,
            global::System.Windows.Window.GetWindow(this));
    }

    /// <summary>
    /// An empty path opens a file dialog; the second dialog argument is the same string later
    /// compared with the extension.
    /// </summary>
    public async global::System.Threading.Tasks.Task OpenFileAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            path
                = FileDialogService.ShowOpenFile(
                    "gjh(548667144)",
                    "gjh(548609004)",
                    "gjh(548495449)",
                    null,
                    true,
                    global::System.Windows.Window.GetWindow(this));
        }
        // Reached when the dialog was cancelled or returned nothing.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        // Shortcuts are resolved first, so the extension test and the recent list see the target
        // path and not the link.
        path = ShortcutHelper.ResolveShortcut(path);
        string extension = FileSystemUtil.SafeGetExtension(path);
        // Only the two matching extensions do anything; a file with any other extension is ignored
        // without a message.
        if (StringUtil.AreStringsEqualCaseInsensitive(
            extension,
            "gjh(548609004)"))
        {
            // The file is moved to the front of the recent list before it is opened, so it is
            // recorded even if opening later fails.
            GlobalAccessor.GetRecentItems().MoveToFront(
                new ExternalFileReference(
                    OpenSource.LocalFile,
                    path));
            await this.OpenWorkflowAsync(path);
        }
        else if (StringUtil.AreStringsEqualCaseInsensitive(
            extension,
            "gjh(548664351)"))
        {
            GlobalAccessor.GetRecentItems().MoveToFront(
                new ExternalFileReference(
                    OpenSource.LocalProject,
                    path));
            this.OpenLocalProject(path);
        }
    }

    /// <summary>
    /// Switches the main window to the workflow editor, hides its home screen and loads the
    /// project; empty paths and other extensions are ignored, and any exception goes to
    /// Global.HandleException.
    /// </summary>
    public void OpenProjectFile(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            try
            {
                path = ShortcutHelper.ResolveShortcut(path);
                // Checked again after resolving, because the resolved shortcut target may be
                // empty.
                if (!string.IsNullOrEmpty(path)
                    && StringUtil.AreStringsEqualCaseInsensitive(
                    FileSystemUtil.SafeGetExtension(path),
                    "gjh(548664351)"))
                {
                    this.MainWindow.AppMode = AppMode.WorkflowEditor;
                    this.MainWindow.WorkflowAppControl.HideHomeScreen(true);
                    this.MainWindow.WorkflowAppControl.LoadProject(path, true);
                }
            }
            catch (global::System.Exception ex)
            {
                Global.HandleException(
                    ex,
                    null,
                    null);
            }
        }
    }

    /// <summary>
    /// Handles a single dropped path, passing it on only when it has the workflow extension; the
    /// path is wrapped in a one-item array because HandleFilesDrop takes an array, and exceptions
    /// go to Global.HandleException.
    /// </summary>
    public void HandleFileDrop(string path)
    {
        try
        {
            path = ShortcutHelper.ResolveShortcut(path);
            string[] files = new string[] {
                path};
            if (StringUtil.AreStringsEqualCaseInsensitive(
                FileSystemUtil.SafeGetExtension(path),
                "gjh(548609004)"))
            {
                this.MainWindow.AppMode = AppMode.WorkflowEditor;
                this.MainWindow.WorkflowAppControl.HideHomeScreen(true);
                this.MainWindow.WorkflowAppControl.HandleFilesDrop(
                    files,
                    null);
            }
        }
        catch (global::System.Exception ex)
        {
            Global.HandleException(
                ex,
                null,
                null);
        }
    }

    /// <summary>
    /// Declared async void, so callers cannot await it or catch its exceptions; an empty path first
    /// opens the server file browser with no starting folder.
    /// </summary>
    public async void BrowseAndOpenAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            path
                = await
                FileBrowserLauncher.BrowseServerFileAsync(
                    string.Empty,
                    global::System.Windows.Window.GetWindow(this));
        }
        // A cancelled browse leaves the path empty and nothing is opened.
        if (!string.IsNullOrEmpty(path))
        {
            await this.OpenWorkflowWithDatasetAsync(path, null, null);
        }
    }

    private void dje_zJWYD4X45QYVWSM2_ejd(
        object sender,
        global::System.EventArgs e)
    {
        this.homeScreen.RefreshComputations();
    }

    /// <summary>
    /// Runs when a catalog item or computation pair is closed: a computation is discarded from the
    /// home screen by its id, then the view returns to the workflow main tab if a workflow was
    /// loaded, or to the home tab if the browser has no items left.
    /// </summary>
    private void dje_zS934BWSAW3NHPLAMDA5RV_ejd(
        object sender,
        global::Morph.CSContracts.ObjectEventArgs<global::System.Tuple<global::Morph.CSContracts.Catalog.CatalogItem, global::Morph.CSContracts.Computations.ComputationItem>> e)
    {
        if (e.Object.Item2 != null)
        {
            this.homeScreen.DiscardComputation(
                e.Object.Item2.ComputationId);
        }
        if (this.isWorkflowLoaded)
        {
            this.ShowWorkflowMainTab();
        }
        else if (!this.catalogBrowser.HasItems())
        {
            this.ShowHomeTab();
        }
    }

    /// <summary>
    /// The selected tab decides the layout: the home tab shows the app bar, collapses the content
    /// and gives the tabs row all the height, while any other tab does the reverse; a null
    /// selection leaves the layout unchanged.
    /// </summary>
    private void dje_zGZ3MS6D5Q7TDSY2_ejd(
        object sender,
        global::System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (this.tabControl.SelectedItem == this.homeTab)
        {
            this.MainWindow.ShowAppBar();
            this.tabControl.CollapseContent();
            // With the content row at zero height and the tabs row set to one star, the home
            // screen fills the whole control.
            this.contentRow.Height
                = new global::System.Windows.GridLength(0);
            this.tabsRow.Height
                = new global::System.Windows.GridLength(
                    1,
                    global::System.Windows.GridUnitType.Star);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                true,
                this.homeScreen);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                false,
                this.catalogBrowser);
            // The browser's windows are hidden together with the browser so they do not stay over
            // the home screen.
            this.GetViewModel().HideWindows();
        }
        else if (this.tabControl.SelectedItem != null)
        {
            // Bindings are reapplied before the content is expanded and shown.
            this.analysisWindow.ReapplyBindings();
            this.MainWindow.HideAppBar();
            this.tabControl.ExpandContent();
            // For example, in a 900-unit-high control the tabs row keeps 100 units and the content
            // row gets the other 800.
            this.tabsRow.Height =
                new global::System.Windows.GridLength(100);
            this.contentRow.Height =
                new global::System.Windows.GridLength(
                1,
                global::System.Windows.GridUnitType.Star);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                false,
                this.homeScreen);
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(
                true,
                this.catalogBrowser);
            this.GetViewModel().ShowWindows();
        }
    }

    /// <summary>
    /// Only paths with the workflow extension are loaded; items are sorted before opening, and the
    /// home tab is hidden and the flag set only after the awaited open has finished.
    /// </summary>
    public async void LoadWorkflowAsync(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            path = ShortcutHelper.ResolveShortcut(path);
            if (StringUtil.AreStringsEqualCaseInsensitive(
                FileSystemUtil.SafeGetExtension(path),
                "gjh(548609004)"))
            {
                this.catalogBrowser.SortItems();
                await this.OpenWorkflowAsync(path);
                WpfUtil.SetVisibility(
                    false,
                    this.homeTab);
                this.analysisWindow.ShowResults();
                this.isWorkflowLoaded = true;
            }
        }
    }

    /// <summary>
    /// Undoes LoadWorkflowAsync: it reloads and expands the browser items, shows the placeholder,
    /// makes the home tab visible again, switches the main window to the workflow editor on its
    /// main command tab, and clears the flag.
    /// </summary>
    public void ShowWorkflowMainTab()
    {
        this.catalogBrowser.ReloadItems();
        this.analysisWindow.ShowPlaceholder();
        this.catalogBrowser.ExpandItems();
        WpfUtil.SetVisibility(
            true,
            this.homeTab);
        // The main window is reached through the catalog browser's host, which the constructor set
        // to this control with SetHost.
        this.catalogBrowser.GetHost().MainWindow.AppMode = AppMode.WorkflowEditor;
        this.catalogBrowser.GetHost().MainWindow.WorkflowAppControl.tabCommands.SelectedItem
            = this.catalogBrowser.GetHost().MainWindow.WorkflowAppControl.tbiMain;
        this.isWorkflowLoaded = false;
    }

    /// <summary>
    /// Reads the stored view mode into the home screen; SaveViewMode writes it back, and each also
    /// passes the call on to the catalog browser's settings.
    /// </summary>
    public void LoadViewMode()
    {
        this.homeScreen.ViewMode = GlobalAccessor.GetConfiguration().ViewMode;
        this.catalogBrowser.LoadSettings();
    }

    public void SaveViewMode()
    {
        GlobalAccessor.GetConfiguration().ViewMode = this.homeScreen.ViewMode;
        this.catalogBrowser.SaveSettings();
    }

    /// <summary>
    /// Fetches the item and picks a target from it; computed items are checked first, so they
    /// always open in the computation dialog whatever their result type.
    /// </summary>
    public static async void OpenCatalogResultAsync(
        global::System.Guid id,
        global::System.Collections.Generic.KeyValuePair<string, string>[] filters)
    {
        var item
            = await
            CatalogOperations.GetItemAsync(id, true, true, true, true, GlobalAccessor.GetMainWindow());
        // Nothing is shown when the item cannot be fetched.
        if (item == null)
        {
            return;
        }
        // Filters are passed on only in this branch and in the Database and
        // DataConnectorRepository branch; the process branch shows the item with no filters.
        if (item.IsComputed)
        {
            ComputationDialog.OpenComputationDialog(
                item,
                null,
                true,
                string.Empty,
                filters,
                null,
                GlobalAccessor.GetMainWindow());
        }
        else if (HelperUtil.IsOneOf(
            item.ResultType,
            global::Morph.CSContracts.Catalog.CatalogResultType
                .Database,
            global::Morph.CSContracts.Catalog.CatalogResultType
                .DataConnectorRepository))
        {
            CatalogItemDialog.ShowCatalogItem(
                item,
                true,
                filters,
                GlobalAccessor.GetMainWindow());
        }
        else if (item.ResultType == global::Morph.CSContracts.Catalog
            .CatalogResultType.WorkflowProject)
        {
            GlobalAccessor.GetMainWindow().ExplorerAppControl.OpenCatalogItem(
                item,
                null,
                null);
        }
        else if (item.ResultType == global::Morph.CSContracts.Catalog
            .CatalogResultType.WorkflowProcess)
        {
            CatalogItemDialog.ShowCatalogItem(
                item,
                false,
                null,
                GlobalAccessor.GetMainWindow());
        }
        else if (item.ResultType == global::Morph.CSContracts.Catalog
            .CatalogResultType.DashboardItem)
        {
            // Dashboard items are opened through their static URL and get no dialog.
            await
                CatalogOperations.OpenStaticUrlAsync(item, GlobalAccessor.GetMainWindow());
        }
        else if (item.ResultType == global::Morph.CSContracts.Catalog
            .CatalogResultType.Directory)
        {
            // The app mode is switched to the file manager before the item is opened there.
            GlobalAccessor.GetMainWindow().AppMode = AppMode.FileManager;
            await
                GlobalAccessor.GetMainWindow().FileManagerAppControl.OpenCatalogItemAsync(item);
        }
    }

    /// <summary>
    /// Computed items open in the computation dialog without filters; all other items are shown in
    /// the catalog item dialog.
    /// </summary>
    public static async void OpenItemByIdAsync(global::System.Guid id)
    {
        var item
            = await
            CatalogOperations.GetItemWithCallbacksAsync(id, null, null, null, null);
        if (item == null)
        {
            return;
        }
        if (item.IsComputed)
        {
            ComputationDialog.OpenComputationDialog(
                item,
                null,
                false,
                string.Empty,
                null,
                null,
                GlobalAccessor.GetMainWindow());
        }
        else if (item is global::Morph.CSContracts.Catalog.Results.IHasAssetFilters)
        {
            CatalogItemDialog.ShowCatalogItem(
                item,
                false,
                null,
                GlobalAccessor.GetMainWindow());
        }
        else
        {
            CatalogItemDialog.ShowCatalogItem(
                item,
                false,
                null,
                GlobalAccessor.GetMainWindow());
        }
    }

    /// <summary>
    /// Database and DataConnectorRepository items can only be created while the server repository
    /// is in use; otherwise an error is shown and no item is made.
    /// </summary>
    public static void CreateNewCatalogItem(
        global::Morph.CSContracts.Catalog.CatalogResultType resultType,
        System.Nullable<System.Guid> parentId)
    {
        if (HelperUtil.IsOneOf(
            resultType,
            global::Morph.CSContracts.Catalog.CatalogResultType
                .Database,
            global::Morph.CSContracts.Catalog.CatalogResultType
                .DataConnectorRepository) && !global::Morph.DataConnectors.DataConnectorRepositoryManager
            .UseServerRepository)
        {
            MessageDialogs.ShowError(
                "gjh(548495398)",
                GlobalAccessor.GetMainWindow());
        }
        else
        {
            // The new item gets only its type and parent id; the icon is applied before the window
            // is shown so the window shows it.
            var item =
                new global::Morph.CSContracts.Catalog.CatalogItem(resultType)
                    { ParentId = parentId };
            CatalogOperations.ApplyIconName(item);
            CatalogEvents.ShowWindow(
                item,
                false,
                null,
                null,
                GlobalAccessor.GetMainWindow());
        }
    }

    /// <summary>
    /// Opens the catalog window for an item that is already loaded, without fetching it again.
    /// </summary>
    public static void OpenCatalogItemWindow(
     global::Morph.CSContracts.Catalog.CatalogItem item)
    {
        CatalogEvents.ShowWindow(
            item,
            false,
            null,
            null,
            GlobalAccessor.GetMainWindow());
    }

    /// <summary>
    /// Fetches the item and opens its catalog window; a Database item is refused with an error
    /// while the server repository is not in use.
    /// </summary>
    public static async void OpenItemWindowAsync(System.Guid id)
    {
        var item =
            await
            CatalogOperations.GetItemAsync(id, true, true, true, true, GlobalAccessor.GetMainWindow());
        if (item == null)
        {
            return;
        }
        if (item.ResultType == global::Morph.CSContracts.Catalog.CatalogResultType.Database
            && !global::Morph.DataConnectors.DataConnectorRepositoryManager.UseServerRepository)
        {
            MessageDialogs.ShowError(
                "gjh(548495504)",
                GlobalAccessor.GetMainWindow());
            return;
        }
        CatalogEvents.ShowWindow(
            item,
            false,
            null,
            null,
            GlobalAccessor.GetMainWindow());
    }

    /// <summary>
    /// Fetches the item and shows it in the catalog item dialog without filters; nothing happens if
    /// the fetch returns null.
    /// </summary>
    public static async void OpenFileManagerItemAsync(System.Guid id)
    {
        var item =
            await
            CatalogOperations.GetItemAsync(id, true, true, true, true, GlobalAccessor.GetMainWindow());
        if (item == null)
        {
            return;
        }
        CatalogItemDialog.ShowCatalogItem(
            item,
            false,
            null,
            GlobalAccessor.GetMainWindow());
    }

    /// <summary>
    /// Returns without action unless the item's result is a ComputedResultBase; a null result also
    /// fails the type test.
    /// </summary>
    public static void OpenServerProject(
        global::Morph.CSContracts.Catalog.CatalogItem item)
    {
        if (!(item.Result as global::Morph.CSContracts.Catalog.Results
            .ComputedResultBase is global::Morph.CSContracts.Catalog
            .Results
            .ComputedResultBase computedResultBase))
        {
            return;
        }
        // Only the result's project path is passed to the workflow control.
        GlobalAccessor.GetMainWindow().WorkflowAppControl.OpenProjectFromServer(
            computedResultBase.ProjectPath);
    }

    /// <summary>
    /// Both outputs start empty so callers always get defined values; a prompt and image are set
    /// only for a single file with one of the two recognized extensions.
    /// </summary>
    public static void GetDropPrompt(
        string[] files,
        out string prompt,
        out global::System.Windows.Media.ImageSource image)
    {
        prompt = string.Empty;
        image = null;
        if (files == null || files.Length != 1)
        {
            return;
        }
        var path =
            ShortcutHelper.ResolveShortcut(files[0]);
        // The extension is lower-cased so the case labels match in any case; both recognized cases
        // load the same image resource.
        switch (FileSystemUtil.SafeGetExtension(path).ToLower())
        {
            case "gjh(548664351)":
                prompt
                    = global::Morph.CSContracts.Localization.Localizer
                    .Localize(
                    "gjh(548497390)");
                image = ResourceLoader
                    .GetImage(
                    "gjh(548497298)");
                break;
            case "gjh(548609004)":
                prompt = global::Morph.CSContracts.Localization.Localizer
                    .Localize(
                    "gjh(548667144)");
                image = ResourceLoader
                    .GetImage(
                    "gjh(548497298)");
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Sets the guard flag before loading, so calling this again does nothing; LoadComponent builds
    /// the tree from the markup and calls Connect for each named element.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (this.contentLoaded)
        {
            return;
        }
        this.contentLoaded = true;
        global::System.Uri resourceLocater
            = new global::System.Uri("gjh(548497343)", UriKind.Relative);
        global::System.Windows.Application.LoadComponent(
            this,
            resourceLocater);
    }

    /// <summary>
    /// Binds the named instance method of this control to the given delegate type;
    /// Delegate.CreateDelegate throws if no matching method exists.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    internal global::System.Delegate CreateEventHandler(
        global::System.Type delegateType,
        string handler)
    {
        return global::System.Delegate.CreateDelegate(
            delegateType,
            this,
            handler);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    void global::System.Windows.Markup.IComponentConnector.Connect(
        int connectionId,
        object target)
    {
        // Id 1 is this control itself and only attaches OnLoaded to Loaded; ids 2 to 11 store the
        // named elements in their fields.
        switch (connectionId)
        {
            case 1:
                ((MainTabsControl)target).Loaded +=
                    this.OnLoaded;
                break;
            case 2:
                this.tabsRow
                    = ((global::System.Windows.Controls.RowDefinition)target);
                break;
            case 3:
                this.contentRow
                    = ((global::System.Windows.Controls.RowDefinition)target);
                break;
            case 4:
                this.tabControl
                    = ((CollapsibleTabControl)target);
                break;
            case 5:
                this.homeTab
                    = ((global::System.Windows.Controls.TabItem)target);
                break;
            case 6:
                this.homeScreen
                    = ((global::Morph.Explorer.HomeScreenControl)target);
                break;
            case 7:
                this.CatalogTab
                    = ((global::System.Windows.Controls.TabItem)target);
                break;
            case 8:
                this.analysisWindow
                    = ((AnalysisWindow)target);
                break;
            case 9:
                this.fileManagerTab
                    = ((global::System.Windows.Controls.TabItem)target);
                break;
            case 10:
                this.FileManager
                    = ((AboutDialog)target);
                break;
            case 11:
                this.catalogBrowser
                    = ((CatalogBrowserPanel)target);
                break;
            // Any other id marks the content as loaded and stores nothing.
            default:
                this.contentLoaded = true;
                break;
        }
    }
}
