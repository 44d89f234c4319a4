/*
 * Runs the home screen: named commands bound to buttons, links and shortcut keys, a switch between
 * recent, favorite and example project lists, a news settings icon, and file drag-and-drop that
 * opens projects. The constructor fills the view switch and subscribes to server link, connector
 * repository and favorites changes. control_Loaded builds the command table and control_Unloaded
 * clears it. All command requests go through one ShortcutManager: its availability and visibility
 * handlers make the two server-based open commands depend on the connection state, and its
 * executed handler maps each name to an application action. ReadSettings and SaveSettings move the
 * view mode and discover panel state to and from the home screen configuration.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.DataConnectors;
using Morph.Licensing;
using Morph.Workflow;
using Morph.Wpf.Common.Utils;
using Views;

#endregion

namespace Morph.HomeScreen
{
    internal partial class HomeScreenControl : UserControl
    {
        /// <summary>
        /// These names are the keys the ShortcutManager passes back when it asks for availability,
        /// visibility and execution, so registration and every handler below must use the same
        /// constants.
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

        public HomeScreenControl()
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            tsView.AddItems(System.Enum.GetNames(typeof(HomeViewMode)));

            // Sets the icon to its non-hover image right away, so it matches the news setting
            // before any mouse event occurs.
            SetNewsImage(false);
            // Server connection changes, and the connector repository's loading, loaded and error
            // events, all end in UpdateCommands, which re-evaluates the server-only open commands
            // whenever that state moves.
            ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);

            Morph.DataConnectors.DataConnectorRepositoryManager.Loading += dataConnectorRepositoryManager_StatusChanged;
            Morph.DataConnectors.DataConnectorRepositoryManager.Loaded += dataConnectorRepositoryManager_StatusChanged;
            Morph.DataConnectors.DataConnectorRepositoryManager.Error += dataConnectorRepositoryManager_StatusChanged;

            // A favorites change reloads both the recent list and the favorites list.
            Global.FavoriteProjectsManager.AddItemsChanged(favoritesManager_ItemsChanged);
        }

        /// <summary>
        /// Holds this page's command registrations; control_Loaded fills it and control_Unloaded
        /// empties it, so commands exist only while the control is loaded.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        #region Command Handlers

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.Clear3();
        }

        /// <summary>
        /// Inits commands
        /// </summary>
        private void InitializeCommands()
        {
            // Clears earlier registrations first, since Loaded can fire again after the control is
            // unloaded and shown once more.
            CommandManager.Reset();

            CommandManager.Register(NewCommandName, btnNew, new KeyGesture(Key.N, ModifierKeys.Control));
            CommandManager.Register(OpenCommandName, btnOpen, new KeyGesture(Key.O, ModifierKeys.Control));
            CommandManager.Register(OpenFromServerCommandName, btnOpenFromServer, null);
            CommandManager.Register(OpenFromCatalogCommandName, btnOpenFromCatalog, null);
            CommandManager.Register(SubscribeCommandName, lnkSubscribe, null);
            CommandManager.Register(LinkedInCommandName, lnkLinkedIn, null);
            // Manage connectors and Query have only function keys, F7 and F6, and no control of
            // their own here.
            CommandManager.Register(ManageConnectorsCommandName, new KeyGesture(Key.F7));
            CommandManager.Register(QueryCommandName, new KeyGesture(Key.F6));
            // Ties the view mode command to the tsView selector; a selection change arrives in the
            // executed handler under ViewModeCommandName.
            CommandManager.Register(new ItemValueRelay(ViewModeCommandName, tsView));
            // The host is the containing window; Window.GetWindow needs the control to sit in a
            // window, which holds by the time Loaded fires.
            CommandManager.SetHostElement(Window.GetWindow(this));

            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

            // Queries every command once, so buttons start enabled or hidden to match the current
            // connection state.
            UpdateCommands();
        }

        /// <summary>
        /// Updates commands
        /// </summary>
        public void UpdateCommands()
        {
            // Re-queries every registered command; each event that can change availability ends
            // here.
            CommandManager.RequestAll();
        }

        /// <summary>
        /// Checks command availability
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            var commandName = e.GetMessage();

            // Only the server and catalog open commands depend on state. They are available only
            // while the link reports Connected, so any other state disables both while every other
            // command stays enabled.
            if (commandName == OpenFromServerCommandName || commandName == OpenFromCatalogCommandName) //requires connection with server
            {
                e.SetIsHandled(ServerLinkManager.GetConnectionState() == ConnectionState.Connected);
            }
            else
            {
                e.SetIsHandled(true);
            }
        }

        /// <summary>
        /// Checks command visibility
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            var commandName = e.GetMessage();

            // Visibility follows the same rule as availability, so without a connection the two
            // server-based commands are hidden, not just disabled.
            if (commandName == OpenFromServerCommandName || commandName == OpenFromCatalogCommandName) //requires connection with server
            {
                e.SetProceed(ServerLinkManager.GetConnectionState() == ConnectionState.Connected);
            }
            else
            {
                e.SetProceed(true);
            }
        }

        /// <summary>
        /// Executes command
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            // A name that matches no case does nothing.
            switch (e.GetName())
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
                    ConnectorSourcePage.OpenQuery(string.Empty);
                    break;

                case ViewModeCommandName:
                    // SetViewMode reads the mode from tsView's selected index and shows the
                    // matching list.
                    SetViewMode();
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Re-evaluates commands, then the license display; the project lists are not reloaded
        /// here.
        /// </summary>
        public void Refresh()
        {
            UpdateCommands();
            RefreshLicenseInfo();
        }

        /// <summary>
        /// Reloads license info
        /// </summary>
        public void RefreshLicenseInfo()
        {
            ctlLicense.Refresh();
            // The referral control is visible only when the license is neither free nor demo.
            WpfUtil.SetVisibility(!LicenseManager.IsFreeOrDemoLicense(), ctlReferral);
        }

        /// <summary>
        /// Updates the news feed control
        /// </summary>
        public void UpdateNews(NewsFeedLoader newsFeed)
        {
            // Passes the feed to the news control together with the news options from
            // configuration.
            ctlNews.Populate(newsFeed, Global.Configuration.News.GetChildOptions());
        }

        /// <summary>
        /// Shows the current view mode
        /// </summary>
        private HomeViewMode ViewMode
        {
            // There is no backing field: the selector's index is the only store. Setting ViewMode
            // therefore both moves the selector and updates the visible list.
            get { return (HomeViewMode) tsView.SelectedIndex; }
            set
            {
                tsView.SelectedIndex = (int) value;
                SetViewMode();
            }
        }

        /// <summary>
        /// Indicates whether the discover panel is expanded
        /// </summary>
        private bool IsDiscoverPanelExpanded
        {
            // Reads and writes go straight to pnlDiscover, so SaveSettings stores whatever the
            // panel shows at that moment.
            get { return pnlDiscover.IsExpanded(); }
            set { pnlDiscover.SetExpanded(value); }
        }

        /// <summary>
        /// Current mode of the discover panel
        /// </summary>
        private DiscoverPanelMode DiscoverMode
        {
            get { return pnlDiscover.GetMode(); }
            set { pnlDiscover.SetMode(value); }
        }

        /// <summary>
        /// Shows the list that matches the current view mode
        /// </summary>
        private void SetViewMode()
        {
            // Each of the three modes shows exactly one list; for example, Favorites shows
            // ctlFavorites and hides the other two. An index outside the enum shows none.
            WpfUtil.SetVisibility(ViewMode == HomeViewMode.Recent, ctlRecentProjects);
            WpfUtil.SetVisibility(ViewMode == HomeViewMode.Favorites, ctlFavorites);
            WpfUtil.SetVisibility(ViewMode == HomeViewMode.Examples, ctlExamples);

            // Lists load on first need: Recent and Examples refresh only while not yet populated,
            // and Favorites refreshes only when ctlFavorites.IsProjectFavorite() returns false, so
            // switching back to a list does not reload it.
            if (ViewMode == HomeViewMode.Recent)
            {
                if (!ctlRecentProjects.IsContentLoaded)
                {
                    ctlRecentProjects.Refresh();
                }
            }
            else if (ViewMode == HomeViewMode.Favorites)
            {
                if (!ctlFavorites.IsProjectFavorite())
                {
                    ctlFavorites.RefreshFavorites();
                }
            }
            else if (ViewMode == HomeViewMode.Examples)
            {
                if (!ctlExamples.IsContentLoaded)
                {
                    ctlExamples.Refresh();
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Favorites have changed
        /// </summary>
        private void favoritesManager_ItemsChanged(object sender, EventArgs e)
        {
            // Both lists reload whichever one is visible.
            ctlRecentProjects.Refresh();
            ctlFavorites.RefreshFavorites();
        }

        /// <summary>
        /// StatusChanged event handler
        /// </summary>
        private void serverLinkManager_StatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
        }

        private void dataConnectorRepositoryManager_StatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
        }

        #endregion

        #region News Feed

        /// <summary>
        /// Updates the news settings icon
        /// </summary>
        private void SetNewsImage(bool isHovered)
        {
            if (isHovered)
            {
                imgNews.Source = ResourceLoader.GetImage("cogIcHover.png");
            }
            else
            {
                // The non-hover icon depends on the news setting (on or off). That is why the settings
                // dialog resets it after a confirmed change.
                imgNews.Source = Global.Configuration.News.GetEnabled()
                    ? ResourceLoader.GetImage("setIc.png")
                    : ResourceLoader.GetImage("setIcNormal.png");
            }
        }

        /// <summary>
        /// Shows the news feed settings dialog
        /// </summary>
        private void ShowNewsSettingsDialog()
        {
            if (Morph.NewsFeed.NewsSettingsDialog.ShowNewsSettingsDialog(Global.NewsFeed,
                Global.Configuration.News, Window.GetWindow(this)))
            {
                SetNewsImage(false);
            }
        }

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

        /// <summary>
        /// Space opens the settings dialog from the keyboard, like a left click; other keys are
        /// ignored.
        /// </summary>
        private void imgNews_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ShowNewsSettingsDialog();
            }
        }

        #endregion

        #region Drag&Drop

        /// <summary>
        /// Non-null only while a drag over the control is showing its message; the add and remove
        /// methods keep at most one adorner in the layer.
        /// </summary>
        private MessageAdorner _dragDropAdorner;

        public void AddDragDropAdorner(ImageSource img, string text)
        {
            // A second call while an adorner exists does nothing, and a call with neither an image
            // nor text creates none.
            if (_dragDropAdorner == null)
            {
                if (img != null || !string.IsNullOrEmpty(text))
                {
                    _dragDropAdorner = new MessageAdorner(this, img, text, true);
                    _dragDropAdorner.SetActiveOpacity(0.9);
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    layer.Add(_dragDropAdorner);
                }
            }
        }

        public void RemoveDragDropAdorner()
        {
            if (_dragDropAdorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                layer.Remove(_dragDropAdorner);
                // Clearing the field lets the next drag create a new adorner.
                _dragDropAdorner = null;
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Only file drops get an adorner and are marked handled; other data leaves the event
            // unhandled.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string description;
                ImageSource img;
                FileSystemActionHelper.GetDragDropInfo((string[]) e.Data.GetData(DataFormats.FileDrop), out description,
                    out img);
                AddDragDropAdorner(img, description);
                e.Handled = true;
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            RemoveDragDropAdorner();
            e.Handled = true;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // The default is no drop. Copy is offered only when the helper confirms that the
            // dropped paths can be opened.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
                FileSystemActionHelper.CanFolderOrFilesBeOpened((string[]) e.Data.GetData(DataFormats.FileDrop)))
            {
                e.Effects = DragDropEffects.Copy;
            }

            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // The adorner is removed first, whether or not the dropped data holds files.
            RemoveDragDropAdorner();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                // The home screen is hidden before the dropped paths are handed on for opening,
                // with null as the second argument.
                Global.WorkflowAppControl.HideHomeScreen(true);
                Global.WorkflowAppControl.HandleFilesDrop(files, null);
            }

            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Reads settings
        /// </summary>
        public void ReadSettings()
        {
            // Setting ViewMode also runs SetViewMode, so restoring settings loads the chosen list
            // right away.
            ViewMode = Global.Configuration.HomeScreenConfiguration.GetLastViewMode();
            IsDiscoverPanelExpanded = Global.Configuration.HomeScreenConfiguration.GetIsDiscoverPanelExpanded();
            DiscoverMode = Global.Configuration.HomeScreenConfiguration.GetLastDiscoverMode();
        }

        /// <summary>
        /// Saves settings
        /// </summary>
        public void SaveSettings()
        {
            // Writes the same three values that ReadSettings restores.
            Global.Configuration.HomeScreenConfiguration.SetLastViewMode(ViewMode);
            Global.Configuration.HomeScreenConfiguration.SetIsDiscoverPanelExpanded(IsDiscoverPanelExpanded);
            Global.Configuration.HomeScreenConfiguration.SetLastDiscoverMode(DiscoverMode);
        }
    }
}
