/*
 * Hosts the catalog screen's tab area and keeps the start screen, the progress pane and the status
 * text in step with the computation monitor's state. The constructor wires the navigation
 * controller, the child views and a monitor property-change handler that queues UpdateVisibility
 * while the window is in catalog mode. Tab selection decides the row layout and whether the
 * navigator is active. Routed commands go through cbtnCanExecute and cbtnOnExecute into
 * ExecuteCommand, which dispatches on the command's name string. The static helpers fetch catalog
 * items by id through CatalogService and pass them to the matching opener, runner or app control
 * of the global main window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Computations;
using Morph.FSContracts;

namespace App
{
    internal sealed partial class CatalogAppControl : UserControl, IHasCommandBindings
    {
        #region Main window
        /// <summary>
        /// Owning window; the monitor handler and tab selection read AppMode and toggle the app bar
        /// through it, so it must be assigned before either runs.
        /// </summary>
        private Morph.MainWindow _instance;
        public Morph.MainWindow MainWindow
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Set once by the constructor and returned by GetNavigator; Hide and tab changes activate
        /// or deactivate it.
        /// </summary>
        private NavigationController m_WindowsMgr;
        /// <summary>
        /// Makes StartScreen.Initialize run only on the first Loaded state; later Loaded states
        /// only refresh.
        /// </summary>
        private bool _startScreenInitialized;
        #endregion

        #region Constructor
        public CatalogAppControl()
        {
            InitializeComponent();

            RegisterGlobalCommandShortcuts();
            
            // The controller is built before the child views are attached.
            BuildMainWindowManager(new NavigationController(this));
            
            StartScreen.AppControl = this;
            CatalogView.Attach(this);
            DetailsPane.Attach(CatalogView);

            // Filter checks made through the registry are answered by the catalog view via
            // CanApplyFilter.
            FilterRegistry.Register(new Func<string, bool>(CanApplyFilter));

            // PropertyChangedEventManager holds the handler weakly, and the last argument limits
            // it to the one property name looked up from resources.
            PropertyChangedEventManager.AddHandler((INotifyPropertyChanged)MonitorProvider.GetMonitor(), (d, e) =>
            {
                // Monitor changes are ignored while another app mode is shown.
                if (MainWindow.AppMode != Morph.AppMode.Catalog)
                    return;

                // The update is queued at Background priority rather than run inline, so it lands
                // on the UI thread even when the monitor raises the event elsewhere.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateVisibility(true);

                }), DispatcherPriority.Background);
            }, ResourceLookup.GetString(1063864212));
        }
        #endregion

        #region Public
        /// <summary>
        /// Register a global command in this control so it can be shared
        /// </summary>
        public static RoutedCommand NewFolderCommand = new RoutedCommand("Navigate", typeof(CatalogAppControl));
        /// <summary>
        /// Each command is found later by its Name string, not by its field, so ExecuteCommand and
        /// cbtnCanExecute must use these names; F5 is bound to CatalogCommand, whose name is
        /// "ReloadFromServer".
        /// </summary>
        public static RoutedCommand FindCommand = new RoutedCommand("Refresh", typeof(CatalogAppControl));
        public static RoutedCommand RefreshCommand = new RoutedCommand("Create", typeof(CatalogAppControl));
        public static RoutedCommand CatalogCommand = new RoutedCommand("ReloadFromServer", typeof(CatalogAppControl));

        /// <summary>
        /// Navigation controller of this control.
        /// </summary>
        /// <returns></returns>
        public NavigationController GetNavigator()
        {
            return this.m_WindowsMgr;
        }
        #endregion

        private void BuildMainWindowManager(NavigationController d)
        {
            m_WindowsMgr = d;
        }

        /// <summary>
        /// Collapse the about tab and the details pane once loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkArea_Loaded(object sender, RoutedEventArgs e)
        {
            // Both panes start collapsed until a tab selection or a command opens them.
            TabHelper.Collapse(AboutTab);
            TabHelper.Collapse(DetailsPane);
        }

        #region Properties/Methods
        /// <summary>
        /// Hiding only deactivates navigation; the visible layout is left as it is.
        /// </summary>
        public void Hide()
        {
            GetNavigator().Deactivate();
        }
        #endregion

        #region Helpers

        public void ShowStartScreen()
        {
            ScreenTabs.SelectedItem = StartTab;

            // Passes false so the start screen refreshes without reloading catalog results.
            UpdateVisibility(false);
        }

        /// <summary>
        /// Display the start screen, the computation progress or the status text, depending on the monitor state.
        /// </summary>
        public void UpdateVisibility(bool bRefreshCatalogResult)
        {
            // With no monitor yet, visibility is left unchanged.
            var monitor = MonitorProvider.GetMonitor();

            if (monitor == null)
                return;

            bool showProgress;

            // Exactly one of status text, start screen and computation pane ends up visible;
            // Loaded returns early after showing the start screen.
            switch (monitor.State)
            {
                case ComputationMonitor.MonitorState.NotStarted:
                    var status = AppStateService.GetStatus();
                    // Example: NotStarted with status Offline or None shows the status text; any
                    // other status shows the progress pane.
                    showProgress = status != AppStatus.Offline && status != AppStatus.None;
                    break;
                case ComputationMonitor.MonitorState.Loading:
                    showProgress = true;
                    break;
                case ComputationMonitor.MonitorState.Loaded:
                    if (!_startScreenInitialized)
                    {
                        _startScreenInitialized = true;
                        StartScreen.Initialize();
                    }
                    StartScreen.Refresh(bRefreshCatalogResult);

                    // The progress animation is stopped once the data has loaded.
                    ComputationPane.Stop();

                    WpfUtil.SetVisibility(false, StatusText);
                    WpfUtil.SetVisibility(true, StartScreen);
                    WpfUtil.SetVisibility(false, ComputationPane);
                    return;
                default:
                    showProgress = false;
                    break;
            }

            // The Loading state, and NotStarted while online, reach this branch.
            if (showProgress)
            {
                // Cool processing icon:
                ComputationPane.Start();
                WpfUtil.SetVisibility(false, StatusText);
                WpfUtil.SetVisibility(false, StartScreen);
                WpfUtil.SetVisibility(true, ComputationPane);
                return;
            }

            // Any state not handled above falls through to the status text.
            WpfUtil.SetVisibility(true, StatusText);
            WpfUtil.SetVisibility(false, StartScreen);
            WpfUtil.SetVisibility(false, ComputationPane);
        }
        #endregion

        public void ShowCatalogItem(CatalogItem item)
        {
            ScreenTabs.SelectedItem = ResultsTab;
            CatalogView.ShowCatalogItem(item);
        }

        public void ShowComputationItem(ComputationItem item, string path)
        {
            ScreenTabs.SelectedItem = ResultsTab;
            CatalogView.ShowComputationItem(item, path);
        }

        #region Project Events

        private void Project_Create(object sender, EventArgs e)
        {
            // A newly created project only changes the start screen's computation list.
            StartScreen.RefreshComputations();
        }

        /// <summary>
        /// Handle the CloseProject event. If there are no projects left, then display the start tab.
        /// </summary>
        private void Project_Close(object sender, ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
        {
            // The tuple's second item is the closed computation, if any; its id is dropped from
            // the start screen.
            if (e.Object.Item2 != null)
                StartScreen.DiscardComputation(e.Object.Item2.ComputationId);

            // With no project tree left in the catalog view, the start tab is shown again.
            if (!CatalogView.IsProjectTreeVisible())
                ShowStartScreen();
        }
        #endregion

        #region Project tabs

        /// <summary>
        /// Collapse/Expand Tabs depending on the selected tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TabMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection can be briefly null while items change; nothing is laid out then.
            if (ScreenTabs.SelectedItem == null)
                return;

            // The catalog view is visible only while the results tab is selected.
            WpfUtil.SetVisibility(ScreenTabs.SelectedItem == ResultsTab, CatalogView);

            if (ScreenTabs.SelectedItem == StartTab)
            {
                MainWindow.ShowAppBar();
                
                ScreenTabs.Expand();
                
                // The start tab gives all height to the home row and none to the content row.
                ContentRow.Height = new GridLength(0);
                HomeRow.Height = new GridLength(1, GridUnitType.Star);

                WpfUtil.SetVisibility(true, StartTab);
                GetNavigator().Deactivate();
            }
            else
            {
                DetailsPane.Refresh();
                
                MainWindow.HideAppBar();
                
                ScreenTabs.Collapse();
                
                // Other tabs shrink the home row to a fixed 100 units and give the rest to the
                // content row.
                HomeRow.Height = new GridLength(100);
                ContentRow.Height = new GridLength(1, GridUnitType.Star);

                WpfUtil.SetVisibility(true, CatalogView);

                // Navigation is active only while a non-start tab is selected.
                GetNavigator().Activate();
            }
        }
        #endregion

        #region Public

        private void RegisterGlobalCommandShortcuts()
        {
            // Adds the gesture to a static command, so each new instance of this control adds
            // another F5 gesture to the same collection.
            CatalogCommand.InputGestures.Add(new KeyGesture(Key.F5));
        }

        private void cbtnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can be queried before InitializeComponent has finished; CanExecute keeps
            // its default then.
            if (!IsInitialized)
                return;

            switch(((RoutedCommand)e.Command).Name)
            {
                // The command named "Refresh" is disabled while search results are shown on the
                // start screen.
                case "Refresh":
                    e.CanExecute = !StartScreen.AreSearchResultShown;
                    break;
                case "ReloadFromServer":
                    // The command named "ReloadFromServer" needs results in the catalog view.
                    e.CanExecute = CatalogView.HasResults();
                    break;
                default:
                    e.CanExecute = true;
                    break;
            }
        }

        /// <summary>
        /// Executed when a command is executed from a CommandBinding of this control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbtnOnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Execution is routed by the command's Name, so a binding works only if its name is
            // one of the cases in ExecuteCommand.
            ExecuteCommand(((RoutedCommand)e.Command).Name);
        }

        /// <summary>
        /// Invoke catalog commands
        /// </summary>
        /// <param name="cmd"></param>
        public async void ExecuteCommand(string cmd)
        {
            // async void, so callers cannot await it and unknown names do nothing.
            switch (cmd)
            {
                case "Navigate":
                    // Only this case awaits; the other cases are synchronous.
                    await StartScreen.CreateDirectory();
                    break;
                case "Refresh":
                    StartScreen.Find();
                    break;
                case "Create":
                    StartScreen.Refresh(false);
                    break;
                case "ReloadFromServer":
                    // Switches to the results tab first, which triggers the tab layout handler
                    // before the results open.
                    ScreenTabs.SelectedItem = ResultsTab;
                    CatalogView.OpenResults();
                    break;
            }
        }

        public void RunPrimaryAction()
        {
            CatalogView.RunPrimaryAction();
        }

        public void RunSecondaryAction()
        {
            CatalogView.RunSecondaryAction();
        }
        #endregion

        #region File Manager

        /// <summary>
        /// Fire-and-forget lookup that opens computed items with the computed-item opener and any
        /// other item with the result opener.
        /// </summary>
        public static async void OpenItemByIdAsync(Guid id)
        {
            var x = await CatalogService.GetItemByIdAsync(id, true, true, false, false, Morph.Global.MainWindow);

            // A null lookup result ends the call without any message.
            if (x == null)
                return;

            if (x.IsComputed)
                ComputedItemOpener.Open(x, null, false, string.Empty, null, null, Morph.Global.MainWindow);
            else
                ResultOpener.Open(x, false, Morph.Global.MainWindow);
        }

        /// <summary>
        /// Builds an unsaved item under the given parent (null for none), lets the service
        /// initialise it, then opens it in an editor.
        /// </summary>
        public static void CreateCatalogItem(CatalogResultType type, Guid? parentId)
        {
            var item = new CatalogItem(type) { ParentId = parentId };

            CatalogService.InitializeItem(item);

            CatalogItemOpener.Open(item, false, null, null, Morph.Global.MainWindow);
        }

        public static void OpenCatalogItem(CatalogItem item)
        {
            CatalogItemOpener.Open(item, false, null, null, Morph.Global.MainWindow);
        }

        /// <summary>
        /// Uses the same lookup flags as OpenAnalysisItemAsync and ActivateItemAsync, but opens
        /// with false and no dataset or view.
        /// </summary>
        public static async void OpenCatalogItemByIdAsync(Guid id)
        {
            var x = await CatalogService.GetItemByIdAsync(id, true, true, true, false, Morph.Global.MainWindow);

            if (x == null)
                return;

            CatalogItemOpener.Open(x, false, null, null, Morph.Global.MainWindow);
        }

        public static async void OpenAnalysisItemAsync(Guid id, Dataset dataset, AnalysisView view)
        {
            var x = await CatalogService.GetItemByIdAsync(id, true, true, true, false, Morph.Global.MainWindow);

            if (x == null)
                return;

            // Unlike the other openers, passes true along with the caller's dataset and view.
            CatalogItemOpener.Open(x, true, dataset, view, Morph.Global.MainWindow);
        }

        public static async void RunItemAsync(Guid id)
        {
            // This lookup uses a different flag combination from every other lookup here.
            var x = await CatalogService.GetItemByIdAsync(id, true, false, true, true, Morph.Global.MainWindow);

            if (x == null)
                return;

            // Runs the fetched item; a failed lookup returns earlier with nothing run.
            ItemRunner.Run(x, Morph.Global.MainWindow);
        }

        public static void OpenWorkflowProject(CatalogItem item)
        {
            // Only computed results carry a project path; other results are ignored.
            var x = item.Result as ComputedResultBase;

            if (x != null)
                Morph.Global.MainWindow.WorkflowAppControl.OpenProjectFromServer(x.ProjectPath);
        }

        public static void OpenDatasetFile(CatalogItem item)
        {
            var x = item.Result as DatasetResult;

            if (x == null)
                return;

            // Viewer failures are shown to the user as an error message with the exception text
            // instead of propagating.
            try
            {
                DatasetViewerLauncher.Show(AppStateService.GetDataContext(), x.FilePath, Morph.Global.MainWindow);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(Morph.App.Msg.CatalogAppControl_DisplayDataset_CantDispFile_ + ex.Message, Morph.Global.MainWindow);
            }
        }

        public static async void ActivateItemAsync(Guid id)
        {
            var x = await CatalogService.GetItemByIdAsync(id, true, true, true, false, Morph.Global.MainWindow);

            if (x == null)
                return;

            // Computed items are checked first, so they always go to the computed-item opener
            // whatever their result type.
            if (x.IsComputed)
            {
                ComputedItemOpener.Open(x, null, true, string.Empty, null, null, Morph.Global.MainWindow);
            }
            else if (x.ResultType == CatalogResultType.Dataset)
            {
                // Datasets are shown inside this catalog screen rather than in a separate window.
                Morph.Global.CatalogAppControl.ShowCatalogItem(x);
            }
            else if (x.ResultType == CatalogResultType.View)
            {
                ResultOpener.Open(x, true, Morph.Global.MainWindow);
            }
            else if (x.ResultType == CatalogResultType.Link)
            {
                await CatalogService.ImportItemAsync(x, Morph.Global.MainWindow);
            }
            else if (x.ResultType == CatalogResultType.File)
            {
                // The app mode is switched before the file is added, so the file manager is
                // showing when the item arrives.
                Morph.Global.MainWindow.AppMode = Morph.AppMode.FileManager;
                await Morph.Global.FileManagerAppControl.AddCatalogItemAsync(x);
            }
        }
        #endregion

        /// <summary>
        /// Return the ancestor id of the current item
        /// </summary>
        /// <returns></returns>
        public Guid? GetSelectedComputationId()
        {
            // Reads the start screen browser's current parent id, which may be null.
            return StartScreen.ctlBrowser.GetCurrentParentId();
        }

        /// <summary>
        /// Explicit interface member exposing this control's own CommandBindings collection.
        /// </summary>
        CommandBindingCollection IHasCommandBindings.CommandBindings
        {
            get
            {
                return this.CommandBindings;
            }
        }

        private bool CanApplyFilter(string filter)
        {
            // Filter support is decided entirely by the catalog view.
            return CatalogView.CanApplyFilter(filter);
        }
    }
}
