namespace Editors
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph;
    using Morph.CSContracts;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Catalog.Results;
    using Morph.CSContracts.Computations;
    using Morph.CSContracts.Util;
    using Morph.DataConnectors;
    using Morph.DataDrivers.Computations;
    using Morph.FSContracts;

    /// <summary>
    /// Interaction logic for WorkspaceControl2.xaml
    /// </summary>
    internal sealed partial class WorkspaceControl2 : UserControl, ICommandHost
    {
        #region Fields

        /// <summary>
        /// The control host.
        /// </summary>
        private ControlHost _controlHost;

        /// <summary>
        /// The is catalog.
        /// </summary>
        private bool _isCatalog = false;

        /// <summary>
        /// The is initialized.
        /// </summary>
        private bool _isInitialized = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceControl2" /> class.
        /// </summary>
        public WorkspaceControl2()
        {
            this.InitializeComponent();

            // F5 is added to the static RunCommand, which every instance shares, so each
            // construction adds the gesture again.
            this.RegisterInputGestures();

            // Set the control host
            this.SetControlHost(new ControlHost(this));

            // Wire up the start screen
            this.StartScreenControl.AppControl = this;

            // Wire up the workflow editor
            this.WorkflowAppControl.Initialize(this);
            this.TaskPanelControl.Attach(this.WorkflowAppControl);

            // The registry holds a delegate to this instance, so it keeps this control alive for
            // as long as the registry lives.
            FileFilterRegistry.Register(new Func<string, bool>(this.CanOpenFile));

            // Use a weak event manager for property changes from the Monitor
            PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)ComputationMonitorHost.GetMonitor(), (d, e) =>
                {
                    // Monitor state changes are ignored unless the main window is in Explorer
                    // mode, so the start screen is only refreshed while it is in use.
                    if (MainWindow.AppMode != AppMode.Explorer)
                    {
                        return;
                    }

                    // The monitor may raise State changes off the UI thread; the refresh is queued
                    // on the dispatcher at Background priority so it runs after pending input and
                    // layout work.
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                            {
                                // A forced refresh, because the connection state itself has
                                // changed.
                                this.UpdateView(true);
                            }),
                            System.Windows.Threading.DispatcherPriority.Background);
                },
                nameof(ComputationMonitor.State));            

            // These are static sources holding strong references to this control's handlers,
            // unlike the weak handler above, and OnUnloaded never removes them.
            ServerLinkManager.StatusChanged += this.OnMorphAvailabilityChanged;
            ServerLinkManager.AddDisconnectedHandler(new EventHandler(this.Monitor_Disconnected));

            // Changes to the recent items list only reload the recent section, not the catalog.
            AppHost.GetRecentItems().AddChangedHandler(new EventHandler(this.OnMonitorOnRefreshed));
        }

        #endregion

        #region Events

        /// <summary>
        /// The reload command.
        /// </summary>
        public static RoutedCommand ReloadCommand = new RoutedCommand("RemoveItem", typeof(WorkspaceControl2));

        /// <summary>
        /// The clear command.
        /// </summary>
        public static RoutedCommand ClearCommand = new RoutedCommand("ClearAll", typeof(WorkspaceControl2));

        /// <summary>
        /// The refresh command.
        /// </summary>
        public static RoutedCommand RefreshCommand = new RoutedCommand("RefreshCatalog", typeof(WorkspaceControl2));

        /// <summary>
        /// The run command.
        /// </summary>
        public static RoutedCommand RunCommand = new RoutedCommand("NewItem", typeof(WorkspaceControl2));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets MainWindow.
        /// </summary>
        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Gets the command bindings.
        /// </summary>
        CommandBindingCollection ICommandHost.CommandBindings
        {
            get
            {
                return this.CommandBindings;
            }
        }

        /// <summary>
        /// Gets the control host.
        /// </summary>
        /// <returns>The <see cref="ControlHost"/>.</returns>
        public ControlHost GetControlHost()
        {
            return _controlHost;
        }

        /// <summary>
        /// Sets the control host.
        /// </summary>
        /// <param name="controlHost">The controlHost<see cref="ControlHost"/>.</param>
        private void SetControlHost(ControlHost controlHost)
        {
            _controlHost = controlHost;
        }

        /// <summary>
        /// Gets whether the catalog is visible.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsCatalogVisible()
        {
            return _isCatalog;
        }

        /// <summary>
        /// Sets whether the catalog is visible.
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/>.</param>
        public void SetCatalogVisible(bool visible)
        {
            _isCatalog = visible;
        }

        /// <summary>
        /// Gets the id of the current catalog.
        /// </summary>
        /// <returns>The <see cref="Guid?"/>.</returns>
        public Guid? GetCatalogId()
        {
            return this.StartScreenControl.CatalogControl.Navigator.GetCurrentCatalogId();
        }

        #endregion

        #region Methods

        #region Events

        /// <summary>
        /// The on loaded.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Both tabs are refreshed once the visual tree is loaded, since their content may not
            // be measured before then.
            ViewRefresher.Refresh(this.AboutControl);
            ViewRefresher.Refresh(this.TaskPanelControl);
        }

        /// <summary>
        /// The on unloaded.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/>.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Registers the keyboard gestures of the commands.
        /// </summary>
        private void RegisterInputGestures()
        {
            // F5 key for the run command
            WorkspaceControl2.RunCommand.InputGestures.Add(new KeyGesture(Key.F5));
        }

        /// <summary>
        /// The executing handler.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="CanExecuteRoutedEventArgs"/>.</param>
        private void ExecutingHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsInitialized here is the FrameworkElement property, not the _isInitialized field;
            // while it is false CanExecute stays at its default of false, so every bound command
            // is disabled.
            if (!this.IsInitialized)
            {
                return;
            }

            // The switch keys on RoutedCommand.Name, not the field name, so ReloadCommand arrives
            // as "RemoveItem" and RunCommand as "NewItem"; renaming a command string changes which
            // case it hits.
            switch (((RoutedCommand)e.Command).Name)
            {
                case "ClearAll":
                    e.CanExecute = !this.StartScreenControl.CatalogControl.IsRefreshing();
                    break;
                case "NewItem":
                    e.CanExecute = this.WorkflowAppControl.CanCreateNewItem();
                    break;
                // RemoveItem and RefreshCatalog fall here and are always enabled once the control
                // is initialized.
                default:
                    e.CanExecute = true;
                    break;
            }
        }

        /// <summary>
        /// The executed handler.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ExecutedRoutedEventArgs"/>.</param>
        private void ExecutedHandler(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(((RoutedCommand)e.Command).Name);
        }

        /// <summary>
        /// The execute command.
        /// </summary>
        /// <param name="commandName">The commandName<see cref="string"/>.</param>
        public async void ExecuteCommand(string commandName)
        {
            // Command names come from ExecutedHandler or from outside callers; an unknown name
            // does nothing.
            switch (commandName)
            {
                case "RemoveItem":
                    await this.StartScreenControl.CatalogControl.RemoveCatalogItemsAsync();
                    break;
                case "ClearAll":
                    this.StartScreenControl.CatalogControl.ClearAll();
                    break;
                case "RefreshCatalog":
                    this.StartScreenControl.RefreshCatalog(false);
                    break;
                case "NewItem":
                    // The workflow tab is selected before the new item is created, so the editor
                    // is on screen when NewItemHandler runs.
                    this.MainMenuControl.SelectedItem = this.WorkflowControl;
                    this.WorkflowAppControl.NewItemHandler();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The on monitor on refreshed.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void OnMonitorOnRefreshed(object sender, EventArgs e)
        {
            this.StartScreenControl.RefreshRecent();
        }

        /// <summary>
        /// The on morph availability changed.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void OnMorphAvailabilityChanged(object sender, EventArgs e)
        {
            this.StartScreenControl.SetAvailabilityOfControls();
            this.StartScreenControl.RefreshBoards();
        }

        /// <summary>
        /// The monitor disconnected.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void Monitor_Disconnected(object sender, EventArgs e)
        {
            // The catalog flag is cleared first so the next UpdateView shows the status view
            // rather than the start screen.
            this.SetCatalogVisible(false);
            this.StartScreenControl.RefreshBoards();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The update view.
        /// </summary>
        /// <param name="force">The force<see cref="bool"/>.</param>
        public void UpdateView(bool force)
        {
            // With no monitor the view keeps whatever visibility it had before.
            if (ComputationMonitorHost.GetMonitor() == null)
            {
                return;
            }

            var state = ComputationMonitorHost.GetMonitor().State;

            if (state == ComputationMonitor.MonitorState.Connected)
            {                
                // One-time only
                if (!this._isInitialized)
                {
                    this._isInitialized = true;
                    this.StartScreenControl.Initialize();
                }

                // force is passed through, so a state change forces a catalog reload while
                // ShowStartScreen does not.
                this.StartScreenControl.RefreshCatalog(force);
                this.StartScreenControl.RefreshRecent();
                this.UnavailableText.ClearStatus();
                WpfUtil.SetVisibility(false, this.MorphUnavailableText, this.UnavailableText);
                WpfUtil.SetVisibility(true, this.StartScreenControl);
                this.StartScreenControl.EnableCatalog(true);
            }
            else if (
                    (state == ComputationMonitor.MonitorState.Disconnected) ||
                    ((state == ComputationMonitor.MonitorState.Disabled) &&
                     (ServerLinkManager.Status != ConnectionState.Connecting) &&
                     (ServerLinkManager.Status != ConnectionState.Unknown)))
            {
                this.UnavailableText.RefreshStatusText();
                WpfUtil.SetVisibility(false, this.MorphUnavailableText);
                // The start screen and the status view are made exclusive by the catalog flag,
                // which Monitor_Disconnected resets to false.
                WpfUtil.SetVisibility(this.IsCatalogVisible(), this.StartScreenControl);
                WpfUtil.SetVisibility(!this.IsCatalogVisible(), this.UnavailableText);
                // Leaving the catalog page before disabling it keeps the user off a page whose
                // data can no longer load.
                this.StartScreenControl.GoBackFromCatalog();
                this.StartScreenControl.EnableCatalog(false);
            }
            else
            {
                // fall-through
                WpfUtil.SetVisibility(true, this.MorphUnavailableText);
                WpfUtil.SetVisibility(false, this.StartScreenControl, this.UnavailableText);
                this.StartScreenControl.EnableCatalog(false);
            }
        }

        /// <summary>
        /// The show start screen.
        /// </summary>
        public void ShowStartScreen()
        {
            this.MainMenuControl.SelectedItem = this.FileManagerControl;
            this.UpdateView(false);
        }

        /// <summary>
        /// The open help.
        /// </summary>
        public void OpenHelp()
        {
            Global.OpenHelp();
        }

        /// <summary>
        /// The hide.
        /// </summary>
        public void Hide()
        {
            this.GetControlHost().Hide();
        }

        /// <summary>
        /// Shows a catalog item in the workflow editor.
        /// </summary>
        /// <param name="catalogItem">The catalogItem<see cref="CatalogItem"/>.</param>
        /// <param name="dataset">The dataset<see cref="Dataset"/>.</param>
        /// <param name="selectedView">The selectedView<see cref="AnalysisView"/>.</param>
        public void ShowAnalysisItem(CatalogItem catalogItem, Dataset dataset, AnalysisView selectedView)
        {
            // Switch to workflow
            this.MainMenuControl.SelectedItem = this.WorkflowControl;

            // Pass to the app control
            this.WorkflowAppControl.OpenWorkflowFromCatalogItem(catalogItem, dataset, selectedView);
        }

        /// <summary>
        /// Shows a computation in the workflow editor.
        /// </summary>
        /// <param name="computationItem">The computationItem<see cref="ComputationItem"/>.</param>
        /// <param name="name">The name<see cref="string"/>.</param>
        public void ShowComputationItem(ComputationItem computationItem, string name)
        {
            // Switch to workflow
            this.MainMenuControl.SelectedItem = this.WorkflowControl;

            // Pass to the app control
            this.WorkflowAppControl.OpenWorkflowFromComputation(computationItem, name);
        }

        /// <summary>
        /// Shows a local file in the workflow editor.
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/>.</param>
        public void ShowPath(string filePath)
        {
            // Switch to workflow
            this.MainMenuControl.SelectedItem = this.WorkflowControl;

            // Pass to the app control
            this.WorkflowAppControl.OpenWorkflowFromLocal(filePath);
        }

        /// <summary>
        /// Shows a file with an analysis in the workflow editor.
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/>.</param>
        /// <param name="dataset">The dataset<see cref="Dataset"/>.</param>
        /// <param name="selectedView">The selectedView<see cref="AnalysisView"/>.</param>
        public void ShowPathAnalysis(string filePath, Dataset dataset, AnalysisView selectedView)
        {
            // Switch to workflow
            this.MainMenuControl.SelectedItem = this.WorkflowControl;

            // Pass to the app control
            this.WorkflowAppControl.OpenWorkflowFromServer(filePath, dataset, selectedView);
        }

        /// <summary>
        /// Opens a project file.
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/>.</param>
        public void OpenProjectFile(string filePath)
        {
            ProjectDialogs.OpenProject(filePath, null, false, string.Empty, null, null, Window.GetWindow(this));
        }

        /// <summary>
        /// Opens a file, asking for one when none is given.
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/>.</param>
        public void OpenFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = DialogService.ShowOpenFileDialog(
                    LocalizedStrings.Get(977392506),
                    LocalizedStrings.Get(977521670),
                    LocalizedStrings.Get(977389500),
                    null,
                    true,
                    Window.GetWindow(this));
            }

            // An empty or cancelled dialog result ends here with nothing opened.
            if (!string.IsNullOrEmpty(filePath))
            {
                string extension = FileSystemUtil.SafeGetExtension(filePath);

                // The extension is compared without case against localized strings, the same key
                // used as the dialog filter; an extension matching neither key is ignored and not
                // recorded as recent.
                if (StringUtil.AreStringsEqualCaseInsensitive(extension, LocalizedStrings.Get(977521670)))
                {
                    // The file is recorded as recent before it is opened, so it is listed even
                    // when opening fails.
                    AppHost.GetRecentItems().Add(new ItemSourceRef(FileSource.LocalFile, filePath));
                    this.ShowPath(filePath);
                }
                else if (StringUtil.AreStringsEqualCaseInsensitive(extension, LocalizedStrings.Get(977482684)))
                {
                    AppHost.GetRecentItems().Add(new ItemSourceRef(FileSource.LocalProject, filePath));
                    this.OpenProjectFile(filePath);
                }
            }
        }

        /// <summary>
        /// Opens a path, asking for one when none is given.
        /// </summary>
        /// <param name="path">The path<see cref="string"/>.</param>
        public async void OpenPathAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // A cancelled pick yields an empty path, and then nothing is shown.
                path = await PathPicker.PickPathAsync(string.Empty, null);
            }

            if (!string.IsNullOrEmpty(path))
            {
                this.ShowPathAnalysis(path, null, null);
            }
        }

        /// <summary>
        /// The on explorer available on remote server requested.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void OnExplorerAvailableOnRemoteServerRequested(object sender, EventArgs e)
        {
            this.StartScreenControl.RefreshComputations();
        }

        /// <summary>
        /// The on catalog item committed.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ObjectEventArgs{Tuple{CatalogItem, ComputationItem}}"/>.</param>
        private void OnCatalogItemCommitted(object sender, ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
        {
            // Item2 is the computation tied to the committed item; it may be null when none was
            // involved.
            var computationItem = e.Object.Item2;

            if (computationItem != null)
            {
                this.StartScreenControl.DiscardComputation(computationItem.ComputationId);
            }

            // Returns to the start screen once the last open workflow item is gone.
            if (!this.WorkflowAppControl.HasOpenItems())
            {
                this.ShowStartScreen();
            }
        }

        /// <summary>
        /// The on main menu selection changed.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="SelectionChangedEventArgs"/>.</param>
        private void OnMainMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the tab control is being populated or cleared; no layout
            // change is made then.
            if (this.MainMenuControl.SelectedItem == null)
            {
                return;
            }

            if (this.MainMenuControl.SelectedItem == this.FileManagerControl)
            {
                this.MainWindow.ShowAppBar();
                this.MainMenuControl.Expand();
                // The start tab gives the whole height to the top row and hides the editor row.
                this.BottomRow.Height = new GridLength(0d);
                this.TopRow.Height = new GridLength(1d, GridUnitType.Star);
                WpfUtil.SetVisibility(true, this.StartScreenControl);
                WpfUtil.SetVisibility(false, this.WorkflowAppControl);
                this.GetControlHost().Hide();
                return;
            }

            this.TaskPanelControl.Refresh();
            this.MainWindow.HideAppBar();
            this.MainMenuControl.Collapse();
            // Any other tab pins the tab strip to 100 pixels and gives the remaining height to the
            // workflow editor row.
            this.TopRow.Height = new GridLength(100d);
            this.BottomRow.Height = new GridLength(1d, GridUnitType.Star);
            WpfUtil.SetVisibility(false, this.StartScreenControl);
            WpfUtil.SetVisibility(true, this.WorkflowAppControl);
            this.GetControlHost().Show();
        }

        /// <summary>
        /// Checks whether the workflow editor can open a file.
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool CanOpenFile(string filePath)
        {
            return this.WorkflowAppControl.CanOpenFile(filePath);
        }

        #endregion

        #region Command Center

        /// <summary>
        /// Opens a catalog item by its id.
        /// </summary>
        /// <param name="catalogItemId">The catalogItemId as <see cref="Guid"/>.</param>
        public static async void OpenItemByIdAsync(Guid catalogItemId)
        {
            // These static openers resolve the main window through AppHost, so they work without a
            // WorkspaceControl2 instance.
            var catalogItem = await CatalogItemLoader2.GetCatalogItemById(catalogItemId,
                forceRefresh: true,
                useExisting: true,
                updateRecent: true,
                includeContent: false,
                window: AppHost.GetMainWindow());

            // A null item means it could not be loaded; nothing is opened.
            if (catalogItem == null)
            {
                return;
            }
            
            // IsComputed is checked before ResultType, so a computed item always goes to
            // ComputedItemOpener whatever its result type.
            if (catalogItem.IsComputed)
            {
                ComputedItemOpener.Open(catalogItem, null, true, string.Empty, null, null, AppHost.GetMainWindow());
            }
            else if (catalogItem.ResultType == CatalogResultType.Table)
            {
                TableauAssetOpener.Open(catalogItem, true, AppHost.GetMainWindow());
            }
            else if (catalogItem.ResultType == CatalogResultType.FileSystem)
            {
                AppHost.GetMainWindow().ExplorerAppControl.ShowAnalysisItem(catalogItem, null, null);
            }
            else if (catalogItem.ResultType == CatalogResultType.Document)
            {
                CatalogItemEditor.OpenFor(catalogItem, true, AppHost.GetMainWindow());
            }
            else if (catalogItem.ResultType == CatalogResultType.Image)
            {
                await CatalogItemLoader2.PresentImageAsync(catalogItem, AppHost.GetMainWindow());
            }
            else if (catalogItem.ResultType == CatalogResultType.Dashboard)
            {
                // The mode is switched before opening so the dashboard opens in a visible file
                // manager.
                AppHost.GetMainWindow().AppMode = AppMode.FileManager;
                await AppHost.GetMainWindow().FileManagerAppControl.OpenCatalogItemAsync(catalogItem);
            }
        }

        /// <summary>
        /// Opens a catalog item by its id for editing.
        /// </summary>
        /// <param name="catalogItemId">The catalogItemId<see cref="Guid"/>.</param>
        public static async void OpenAssetByIdAsync(Guid catalogItemId)
        {
            // updateRecent is false here, so editing an item does not add it to the recent list,
            // unlike OpenItemByIdAsync.
            var catalogItem = await CatalogItemLoader2.GetCatalogItemById(catalogItemId,
                forceRefresh: true,
                useExisting: true,
                updateRecent: false,
                includeContent: false,
                window: AppHost.GetMainWindow());

            if (catalogItem != null)
            {
                if (catalogItem.IsComputed)
                {
                    ComputedItemOpener.Open(catalogItem, null, false, string.Empty, null, null, AppHost.GetMainWindow());
                }
                else if (catalogItem.IsTableauAsset)
                {
                    TableauAssetOpener.Open(catalogItem, false, AppHost.GetMainWindow());
                }
                else
                {
                    CatalogItemEditor.OpenFor(catalogItem, false, AppHost.GetMainWindow());
                }
            }
        }

        /// <summary>
        /// Creates a new item.
        /// </summary>
        /// <param name="resultType">The resultType<see cref="CatalogResultType"/>.</param>
        /// <param name="parentId">The parentId<see cref="Guid?"/>.</param>
        public static void CreateNewItem(CatalogResultType resultType, Guid? parentId)
        {
            // Tables need the server repository; without it an error is shown and no item is
            // created.
            if ((resultType == CatalogResultType.Table) && !DataConnectorRepositoryManager.UseServerRepository)
            {
                DialogHelper.ShowError(LocalizedStrings.Get(977389361), AppHost.GetMainWindow());
                return;
            }

            // ParentId may be null, which places the new item with no parent.
            var catalogItem = new CatalogItem(resultType) { ParentId = parentId };

            // apply tags
            CatalogItemLoader2.ApplyTags(catalogItem);

            ItemOpener.Open(catalogItem, false, null, null, AppHost.GetMainWindow());
        }

        /// <summary>
        /// Opens an item in its window.
        /// </summary>
        /// <param name="catalogItem">The catalogItem<see cref="CatalogItem"/>.</param>
        public static void OpenItemInWindow(CatalogItem catalogItem)
        {                        
            ItemOpener.Open(catalogItem, false, null, null, AppHost.GetMainWindow());
        }

        /// <summary>
        /// Opens an item by its id in its window.
        /// </summary>
        /// <param name="catalogItemId">The catalogItemId<see cref="Guid"/>.</param>
        public static async void OpenNewItemAsync(Guid catalogItemId)
        {
            var catalogItem = await CatalogItemLoader2.GetCatalogItemById(catalogItemId,
                forceRefresh: true,
                useExisting: true,
                updateRecent: true,
                includeContent: false,
                window: AppHost.GetMainWindow());

            if (catalogItem == null)
            {
                return;
            }

            // The item is loaded and recorded as recent before this check, so a refused table
            // still appears in recent items.
            if ((catalogItem.ResultType == CatalogResultType.Table) && !DataConnectorRepositoryManager.UseServerRepository)
            {
                DialogHelper.ShowError(LocalizedStrings.Get(977389570), AppHost.GetMainWindow());
                return;
            }

            ItemOpener.Open(catalogItem, false, null, null, AppHost.GetMainWindow());
        }

        /// <summary>
        /// Opens an item by its id with a dataset and a view.
        /// </summary>
        /// <param name="catalogItemId">The catalogItemId<see cref="Guid"/>.</param>
        /// <param name="dataset">The dataset<see cref="Dataset"/>.</param>
        /// <param name="view">The view<see cref="AnalysisView"/>.</param>
        public static async void OpenItemWithAnalysisAsync(Guid catalogItemId, Dataset dataset, AnalysisView view)
        {
            var catalogItem = await CatalogItemLoader2.GetCatalogItemById(catalogItemId,
                forceRefresh: true,
                useExisting: true,
                updateRecent: true,
                includeContent: false,
                window: AppHost.GetMainWindow());

            if (catalogItem == null)
            {
                return;
            }

            ItemOpener.Open(catalogItem, true, dataset, view, AppHost.GetMainWindow());
        }

        /// <summary>
        /// Shows the edit dialog of an item.
        /// </summary>
        /// <param name="catalogItemId">The catalogItemId<see cref="Guid"/>.</param>
        public static async void ShowItemAsync(Guid catalogItemId)
        {
            // useExisting is false and includeContent true so the edit dialog gets a fresh copy
            // with content rather than a cached one.
            var catalogItem = await CatalogItemLoader2.GetCatalogItemById(catalogItemId,
                forceRefresh: true,
                useExisting: false,
                updateRecent: true,
                includeContent: true,
                window: AppHost.GetMainWindow());

            if (catalogItem == null)
            {
                return;
            }

            CatalogItemDialog.ShowEditDialog(catalogItem, AppHost.GetMainWindow());
        }

        /// <summary>
        /// Opens the workflow project of a computed item.
        /// </summary>
        /// <param name="catalogItem">The catalogItem<see cref="CatalogItem"/>.</param>
        public static void OpenWorkflowProject(CatalogItem catalogItem)
        {
            // Items whose result is not a ComputedResultBase have no project path and are ignored.
            var result = catalogItem.Result as ComputedResultBase;

            if (result != null)
            {
                AppHost.GetMainWindow().WorkflowAppControl.OpenProjectFromServer(result.ProjectPath);
            }
        }
        #endregion

        #region Navigation

        /// <summary>
        /// Loads the view mode from the user settings.
        /// </summary>
        public void LoadViewMode()
        {
            this.StartScreenControl.ViewMode = AppHost.GetUserSettings().ViewMode;
            this.WorkflowAppControl.LoadUserSettings();
        }

        /// <summary>
        /// Saves the view mode to the user settings.
        /// </summary>
        public void SaveViewMode()
        {
            AppHost.GetUserSettings().ViewMode = this.StartScreenControl.ViewMode;
            this.WorkflowAppControl.SaveUserSettings();
        }
        #endregion
        #endregion
    }
}
