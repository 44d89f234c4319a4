/*
 * Runs the start screen. It wires the New, Open and server-open buttons, the subscribe and
 * LinkedIn links, two key-only commands and two tab switchers into one CommandBindingManager, and
 * routes each executed command to the workflow application or a dialog. The switchers tsView and
 * tsStart decide which panels are visible, and the recent, favorite, example and external-action
 * panels are filled when first shown. Server-link and connector-repository events re-evaluate the
 * commands and the add-data panel, and favorite changes reload both project lists. Dropped files
 * are previewed with an adorner during the drag and then handed to the workflow application, while
 * ReadSettings and SaveSettings copy the tab choices and discover panel state to and from the
 * configuration.
 */
using Morph.CSContracts;
using Morph.DataConnectors;
using Morph.Licensing;
using Morph.NewsFeed;
using Morph.ServerLink;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.StartScreen
{
    /// <summary>
    /// The start screen main control.
    /// </summary>
    internal partial class StartScreenControl : UserControl
    {
        #region Fields

        /// <summary>
        /// These names key the registered commands and the switch cases in the three command
        /// handlers.
        /// </summary>
        public const string NewCommandName = "New";
        public const string OpenCommandName = "Open";
        public const string OpenFromServerCommandName = "OpenFromServer";
        public const string OpenFromCatalogCommandName = "OpenFromCatalog";
        public const string SubscribeCommandName = "Subscribe";
        public const string LinkedInCommandName = "LinkedIn";
        public const string ManageConnectorsCommandName = "ManageConnectors";
        public const string QueryCommandName = "Query";
        public const string ViewModeCommandName = "ViewMode";
        public const string StartWorkflowModeCommandName = "StartWorkflowMode";

        /// <summary>
        /// Contains all current commands as <see cref="Command"/> objects.
        /// </summary>
        public CommandBindingManager CommandManager = new CommandBindingManager();

        /// <summary>
        /// Holds the single adorner shown during a file drag. It is null when none is shown, which
        /// AddDragDropAdorner checks so that it never adds a second one.
        /// </summary>
        private DragDropAdorner _dragDropAdorner;

        #endregion Fields

        #region Constructors

        public StartScreenControl()
        {
            InitializeComponent();

            // Sets the news icon from the configuration before any hover occurs.
            SetNewsImage(false);

            // Subscribe to the following events:
            ServerLinkManager.StatusChanged += new EventHandler(serverLinkManager_StatusChanged);
            // Loading, Loaded and Error of the connector repository all go to one handler, which
            // re-evaluates the commands and the add-data panel.
            DataConnectorRepositoryManager.Loading += new EventHandler(dataConnectorRepositoryManager_StatusChanged);
            DataConnectorRepositoryManager.Loaded += new EventHandler(dataConnectorRepositoryManager_StatusChanged);
            DataConnectorRepositoryManager.Error += new EventHandler(dataConnectorRepositoryManager_StatusChanged);
            Global.FavoriteProjectsManager.ItemsChanged += new EventHandler(favoritesManager_ItemsChanged);
        }

        #endregion Constructors

        #region Event Handling

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            // Commands are created on each load and removed by Finish on unload.
            // InitializeCommands binds them on the window that contains this control, which
            // Window.GetWindow can only find once the control sits in a window.
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.Finish();
        }

        #endregion Event Handling

        #region Commands

        /// <summary>
        /// Initializes commands and binds events <para />
        /// See also <seealso cref="http://wpftutorial.net/Commands.html"/>
        /// </summary>
        private void InitializeCommands()
        {
            // Add execution routed events
            CommandManager.Initialize();

            // *** ADD COMMANDS
            // Add physical commands
            CommandManager.AddCommand(NewCommandName, btnNew, new KeyGesture(Key.N, ModifierKeys.Control));
            CommandManager.AddCommand(OpenCommandName, btnOpen, new KeyGesture(Key.O, ModifierKeys.Control));
            // Ctrl+N and Ctrl+O are the only gestures on the physical commands; the server,
            // catalog and link commands have none.
            CommandManager.AddCommand(OpenFromServerCommandName, btnOpenFromServer, null);
            CommandManager.AddCommand(OpenFromCatalogCommandName, btnOpenFromCatalog, null);
            CommandManager.AddCommand(SubscribeCommandName, lnkSubscribe, null);
            CommandManager.AddCommand(LinkedInCommandName, lnkLinkedIn, null);
            // Add virtual commands
            CommandManager.AddCommand(ManageConnectorsCommandName, new KeyGesture(Key.F7));
            // The F7 and F8 commands have no control of their own and are reached only through
            // their key gestures.
            CommandManager.AddCommand(QueryCommandName, new KeyGesture(Key.F8));
            // Add toggle commands
            CommandManager.AddCommand(new NamedCommandItem(ViewModeCommandName, tsView));
            // The toggle commands wrap the two tab switchers. Executing them calls SetViewMode or
            // SetStartWorkflowMode, which read the switcher's current tab index.
            CommandManager.AddCommand(new NamedCommandItem(StartWorkflowModeCommandName, tsStart));

            // Bind execution routed events to this element
            CommandManager.BindEvents(System.Windows.Window.GetWindow(this));

            // Bind events
            CommandManager.CommandCanExecute += new CanExecuteHandler(commandManager_CommandCanExecute);
            CommandManager.CommandIsVisible += new CommandIsVisibleHandler(commandManager_CommandIsVisible);
            CommandManager.CommandExecuted += new CommandExecutedHandler(commandManager_CommandExecuted);

            // Initialize the commands
            UpdateCommands();
        }

        /// <summary>
        /// Updates commands.
        /// </summary>
        public void UpdateCommands()
        {
            CommandManager.UpdateCommands();
        }

        private void commandManager_CommandCanExecute(object sender, CanExecuteArgs e)
        {
            switch (e.CommandName)
            {
                case OpenFromServerCommandName:
                case OpenFromCatalogCommandName:
                    // For example, while Status is anything other than Connected, both server
                    // commands are disabled here and hidden in commandManager_CommandIsVisible.
                    // serverLinkManager_StatusChanged re-runs both checks.
                    e.CanExecute = ServerLinkManager.Status == ConnectionState.Connected;
                    break;
                default:
                    e.CanExecute = true;
                    break;
            }
        }

        private void commandManager_CommandIsVisible(object sender, CommandIsVisibleEventArgs e)
        {
            switch (e.CommandName)
            {
                case OpenFromServerCommandName:
                case OpenFromCatalogCommandName:
                    e.IsVisible = ServerLinkManager.Status == ConnectionState.Connected;
                    break;
                default:
                    e.IsVisible = true;
                    break;
            }
        }

        private void commandManager_CommandExecuted(object sender, CommandExecutedArgs e)
        {
            switch (e.CommandName)
            {
                case NewCommandName:
                    Global.WorkflowAppControl.NewProject(true, true);
                    break;
                case OpenCommandName:
                    Global.WorkflowAppControl.OpenProject();
                    break;
                case OpenFromServerCommandName:
                    Global.WorkflowAppControl.OpenProjectFromServer();
                    break;
                case OpenFromCatalogCommandName:
                    Global.WorkflowAppControl.OpenProjectFromCatalog();
                    break;
                case SubscribeCommandName:
                    SubscribeDialog.ShowSubscribeDialog();
                    break;
                case LinkedInCommandName:
                    Global.OpenLinkedInPage();
                    break;
                case ManageConnectorsCommandName:
                    DataConnectorsDialog.ShowDataConnectorsDialog(null);
                    break;
                case QueryCommandName:
                    AddDataControl.QueryOtherDataConnector();
                    break;
                case ViewModeCommandName:
                    // SetViewMode reads the switcher's current tab index, so it shows whichever
                    // panel that index selects.
                    SetViewMode();
                    break;
                case StartWorkflowModeCommandName:
                    SetStartWorkflowMode();
                    break;
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Brings the commands, the add-data panel and the license display up to date in one call.
        /// </summary>
        public void Refresh()
        {
            UpdateCommands();

            SetAvailabilityOfControls();

            RefreshLicenseInfo();
        }

        public void RefreshLicenseInfo()
        {
            ctlLicense.Refresh();

            // The referral control is shown only when the license is neither free nor demo.
            WpfUtil.SetVisibility(!LicenseManager.IsFreeOrDemoLicense(), ctlReferral);
        }

        private void favoritesManager_ItemsChanged(object sender, System.EventArgs e)
        {
            // A favorite change refreshes both lists, whether or not they are currently visible.
            ctlRecentProjects.Refresh();
            ctlFavorites.Refresh();
        }

        /// <summary>
        /// Connection changes enable and show, or disable and hide, the two server commands, and
        /// refresh the add-data panel.
        /// </summary>
        private void serverLinkManager_StatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        private void dataConnectorRepositoryManager_StatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            ctlAddData.SetAvailabilityOfControls();
        }

        public void UpdateNews(global::NewsFeed newsFeed)
        {
            // The page size comes from the news configuration.
            ctlNews.Update(newsFeed, Global.Configuration.News.NumberOfItemsPerPage);
        }

        #endregion Methods

        #region Properties

        private StartViewMode ViewMode
        {
            get
            {
                // The enum value is the switcher's tab index cast directly, so StartViewMode
                // members must be declared in the same order as the tabs.
                return (StartViewMode)tsView.TabProviderIndex;
            }
            set
            {
                // Setting the mode also applies it, so ReadSettings shows the right panels without
                // a separate call.
                tsView.TabProviderIndex = (int)value;
                SetViewMode();
            }
        }

        private WorkflowStartMode StartWorkflowMode
        {
            get
            {
                return (WorkflowStartMode)tsStart.TabProviderIndex;
            }
            set
            {
                // As with ViewMode, the enum value equals the tab index, and setting it applies
                // the panel layout at once.
                tsStart.TabProviderIndex = (int)value;
                SetStartWorkflowMode();
            }
        }

        private bool IsDiscoverPanelExpanded
        {
            get
            {
                return pnlDiscover.IsExpanded;
            }
            set
            {
                pnlDiscover.IsExpanded = value;
            }
        }

        private DiscoverPanelMode DiscoverMode
        {
            get
            {
                return pnlDiscover.Mode;
            }
            set
            {
                pnlDiscover.Mode = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// At most one of the four panels is visible, the one matching ViewMode. The Recent,
        /// Favorites and Examples panels load their content only while IsContentLoaded is false.
        /// For example, the first switch to Favorites calls ctlFavorites.Refresh, and later
        /// switches only toggle visibility.
        /// </summary>
        private void SetViewMode()
        {
            // Set visibility of panels
            WpfUtil.SetVisibility(ViewMode == StartViewMode.Start, gridStart);
            WpfUtil.SetVisibility(ViewMode == StartViewMode.Recent, ctlRecentProjects);
            WpfUtil.SetVisibility(ViewMode == StartViewMode.Favorites, ctlFavorites);
            WpfUtil.SetVisibility(ViewMode == StartViewMode.Examples, ctlExamples);

            // Refresh controls if necessary
            if (ViewMode == StartViewMode.Recent)
            {
                if (!ctlRecentProjects.IsContentLoaded)
                {
                    ctlRecentProjects.Refresh();
                }
            }
            else if (ViewMode == StartViewMode.Favorites)
            {
                if (!ctlFavorites.IsContentLoaded)
                {
                    ctlFavorites.Refresh();
                }
            }
            else if (ViewMode == StartViewMode.Examples)
            {
                if (!ctlExamples.IsContentLoaded)
                {
                    ctlExamples.Refresh();
                }
            }
        }

        /// <summary>
        /// Shows the add-data or automate panel for the selected start tab. External actions are
        /// fetched from ActionCatalog2 only when the automate panel is shown and ctlExternalActions
        /// is not yet populated.
        /// </summary>
        private void SetStartWorkflowMode()
        {
            // Set visibility of panels
            WpfUtil.SetVisibility(StartWorkflowMode == WorkflowStartMode.AddData, ctlAddData);
            WpfUtil.SetVisibility(StartWorkflowMode == WorkflowStartMode.Automate, ctlExternalActions);

            // Refresh controls if necessary            
            if (StartWorkflowMode == WorkflowStartMode.Automate && !ctlExternalActions.IsPopulated())
            {
                ctlExternalActions.PopulateActions(ActionCatalog2.GetExternalActions());
            }
        }

        /// <summary>
        /// Hovering always shows the info icon. Otherwise the alert icon appears while
        /// News.IsChecked is true in the configuration.
        /// </summary>
        private void SetNewsImage(bool isHovered)
        {
            if (isHovered)
            {
                imgNews.Source = ImageLoader.GetImageSource("Info16.png");
            }
            else
            {
                imgNews.Source = Global.Configuration.News.IsChecked ? ImageLoader.GetImageSource("Red_Alert16.png") : ImageLoader.GetImageSource("Info16.png");
            }
        }

        private void ShowNewsSettingsDialog()
        {
            // Show "News Settings" dialog
            if (NewsSettingsDialog.ShowNewsSettingsDialog(Global.NewsFeed, Global.Configuration.News, System.Windows.Window.GetWindow(this)))
            {
                // The icon is recomputed only when the dialog returns true, from the news
                // configuration the dialog was given.
                SetNewsImage(false);
            }
        }

        #region Event Handling

        private void imgNews_MouseEnter(object sender, MouseEventArgs e)
        {
            SetNewsImage(true);
        }

        private void imgNews_MouseLeave(object sender, MouseEventArgs e)
        {
            SetNewsImage(false);
        }

        private void imgNews_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowNewsSettingsDialog();
        }

        private void imgNews_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens the same dialog as a mouse click on the icon.
            if (e.Key == Key.Enter)
            {
                ShowNewsSettingsDialog();
            }
        }

        #endregion Event Handling

        public void AddDragDropAdorner(ImageSource img, string text)
        {
            if (_dragDropAdorner == null)
            {
                // Nothing is added while a previous adorner is still shown, or when there is
                // neither an image nor any text to display.
                if (img != null || !string.IsNullOrEmpty(text))
                {
                    _dragDropAdorner = new DragDropAdorner(this, img, text, true);
                    _dragDropAdorner.Opacity = 0.9;

                    // The adorner, at 0.9 opacity, goes onto the adorner layer found above this
                    // control.
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    adornerLayer.Add(_dragDropAdorner);
                }
            }
        }

        public void RemoveDragDropAdorner()
        {
            if (_dragDropAdorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Remove(_dragDropAdorner);
                // Clearing the field lets the next drag entry create a new adorner.
                _dragDropAdorner = null;
            }
        }

        protected override void OnDragEnter(System.Windows.DragEventArgs e)
        {
            // Only file drops get an adorner and are marked handled. GetDragDropInfo derives the
            // adorner's text and image from the dragged paths.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                string text;
                ImageSource img;

                FileSystemActionHelper.GetDragDropInfo(fileNames, out text, out img);

                AddDragDropAdorner(img, text);

                e.Handled = true;
            }
        }

        protected override void OnDragLeave(System.Windows.DragEventArgs e)
        {
            RemoveDragDropAdorner();

            e.Handled = true;
        }

        protected override void OnDragOver(System.Windows.DragEventArgs e)
        {
            // The effect starts as None and becomes Copy only for file drops that
            // FileSystemActionHelper reports as openable. The event is marked handled in every
            // case.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (FileSystemActionHelper.CanFolderOrFilesBeOpened(fileNames))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }

            e.Handled = true;
        }

        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            // The adorner is removed before the drop is processed, whatever data was dropped.
            RemoveDragDropAdorner();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                // The start screen is hidden first, and then all dropped paths are passed on
                // together, since one drop can carry several files.
                Global.WorkflowAppControl.HideStartScreen(true);
                Global.WorkflowAppControl.HandleFilesDrop(fileNames, null);
            }

            e.Handled = true;
        }

        #region Settings

        public void ReadSettings()
        {
            // Each setter applies its value at once. The two mode setters update panel visibility,
            // and the other two set the discover panel directly.
            ViewMode = Global.Configuration.StartScreenConfiguration.ViewMode;
            StartWorkflowMode = Global.Configuration.StartScreenConfiguration.StartWorkflowMode;
            IsDiscoverPanelExpanded = Global.Configuration.StartScreenConfiguration.IsDiscoverPanelExpanded;
            DiscoverMode = Global.Configuration.StartScreenConfiguration.DiscoverMode;
        }

        /// <summary>
        /// Saves settings.
        /// </summary>
        public void SaveSettings()
        {
            // Reads the current UI state back through the same properties, so the saved values
            // match the tabs and the discover panel as they are now.
            Global.Configuration.StartScreenConfiguration.ViewMode = ViewMode;
            Global.Configuration.StartScreenConfiguration.StartWorkflowMode = StartWorkflowMode;
            Global.Configuration.StartScreenConfiguration.IsDiscoverPanelExpanded = IsDiscoverPanelExpanded;
            Global.Configuration.StartScreenConfiguration.DiscoverMode = DiscoverMode;
        }

        #endregion Settings
    }
}
