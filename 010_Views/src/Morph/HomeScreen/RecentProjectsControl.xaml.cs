/*
 * Lists recently opened projects and gives each entry a context menu. The menu can open the
 * project, open it in a new instance, show its folder, add it to or remove it from favorites, or
 * drop it from the recent list. When a menu opens, its entry becomes _item, and every command
 * handler reads that one field, so availability, visibility and execution all refer to the entry
 * whose menu was opened. The list reloads from the recent projects manager whenever the recent or
 * favorite collections change. Those subscriptions and the command table exist only between
 * control_Loaded and control_Unloaded.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

#endregion

namespace Morph.HomeScreen
{
    internal partial class RecentProjectsControl : UserControl
    {
        /// <summary>
        /// Holds only the six context menu commands; control_Loaded fills it and control_Unloaded
        /// clears it.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        public RecentProjectsControl()
        {
            InitializeComponent();
            InitializeContextMenu();
            // Sets once the text ctlItems shows when it holds no projects.
            ctlItems.SetEmptyMessage(Localizer.Localize("NoRecentProjects"));
        }

        #region Methods

        public void Refresh()
        {
            // Rebuilds the list from the manager's current RecentItems on every call.
            ctlItems.LoadProjects(Global.RecentProjectsManager.RecentItems);
        }

        /// <summary>
        /// The home screen checks this to skip reloading a list that is already populated.
        /// </summary>
        public bool IsContentLoaded
        {
            get { return ctlItems.IsPopulated(); }
        }

        #endregion

        #region Event Handlers

        private void control_Loaded(object sender, EventArgs e)
        {
            // In design mode no global manager is touched, so the designer can render the control
            // without them.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // control_Unloaded undoes these subscriptions, so each Loaded and Unloaded pair adds
            // and removes one handler per manager.
            Global.RecentProjectsManager.ItemsChanged += recentProjectsManager_ItemsChanged;
            Global.FavoriteProjectsManager.AddItemsChanged(favoritesManager_ItemsChanged);

            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            Global.RecentProjectsManager.ItemsChanged -= recentProjectsManager_ItemsChanged;
            Global.FavoriteProjectsManager.RemoveItemsChanged(favoritesManager_ItemsChanged);

            CommandManager.Clear3();
        }

        private void recentProjectsManager_ItemsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void favoritesManager_ItemsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        #endregion

        #region Commands

        private bool IsProjectInFavorites
        {
            // False when no entry is selected; otherwise true when the entry's full path is among
            // the favorites.
            get { return (_item != null &&  Global.FavoriteProjectsManager.Contains(_item.FullPath)); }
        }

        public const string OpenCommandName = "Open";
        public const string OpenNewWindowCommandName = "OpenNewWindow";
        public const string OpenLocationCommandName = "OpenLocation";
        public const string AddToFavoritesCommandName = "AddToFavorites";
        public const string RemoveFromFavoritesCommandName = "RemoveFromFavorites";
        public const string RemoveCommandName = "Remove";


        /// <summary>
        /// Opens the containing folder
        /// </summary>
        private void OpenLocation()
        {
            // Any exception from opening the folder goes to the global handler instead of leaving
            // the menu click.
            try
            {
                if (_item != null)
                {
                    FileSystemUtil.ExploreFile(_item.FullPath);
                }
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        /// <summary>
        /// Inits commands
        /// </summary>
        private void InitializeCommands()
        {
            CommandManager.Reset();

            CommandManager.Register(OpenCommandName, _mnuOpen, null);
            CommandManager.Register(OpenNewWindowCommandName, _mnuOpenNewWindow, null);
            CommandManager.Register(OpenLocationCommandName, _mnuOpenLocation, null);
            CommandManager.Register(AddToFavoritesCommandName, _mnuAddToFavorites, null);
            CommandManager.Register(RemoveFromFavoritesCommandName, _mnuRemoveFromFavorites, null);
            CommandManager.Register(RemoveCommandName, _mnuRemove, null);

            // The host here is this control, not the window, so the menu commands belong to this
            // list.
            CommandManager.SetHostElement(this);

            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

            UpdateCommands();
        }

        /// <summary>
        /// Checks command visibility
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            // Add and Remove favorites are never both visible. For a favorite entry only Remove
            // shows; with no entry, IsProjectInFavorites is false, so Add shows and Remove hides.
            switch (e.GetMessage())
            {
                case AddToFavoritesCommandName:
                    e.SetProceed(!IsProjectInFavorites);
                    break;

                case RemoveFromFavoritesCommandName:
                    e.SetProceed(IsProjectInFavorites);
                    break;

                default:
                    e.SetProceed(true);
                    break;
            }
        }

        /// <summary>
        /// Updates commands
        /// </summary>
        public void UpdateCommands()
        {
            CommandManager.RequestAll();
        }

        /// <summary>
        /// Checks command availability
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Uses the same favorites rule as visibility. Every other command is enabled only when
            // an entry is set, so with no entry Open, Open Location and Remove are all disabled.
            switch (e.GetMessage())
            {
                case AddToFavoritesCommandName:
                    e.SetIsHandled(!IsProjectInFavorites);
                    break;

                case RemoveFromFavoritesCommandName:
                    e.SetIsHandled(IsProjectInFavorites);
                    break;

                default:
                    e.SetIsHandled(_item != null);
                    break;
            }
        }

        /// <summary>
        /// Executes command
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            // Every case uses _item, which cmnuItem_Opened sets; the availability handler disables
            // these commands while it is null.
            switch (e.GetName())
            {
                case OpenCommandName:
                    ctlItems.OpenProject(_item.FullPath);
                    break;

                case OpenNewWindowCommandName:
                    Global.OpenProjectInNewInstance(_item.FullPath, null);
                    break;
                
                case OpenLocationCommandName:
                    OpenLocation();
                    break;
                
                case AddToFavoritesCommandName:
                    Global.FavoriteProjectsManager.Add(_item.FullPath);
                    break;
                
                case RemoveFromFavoritesCommandName:
                    Global.FavoriteProjectsManager.Remove(_item.FullPath);
                    break;

                case RemoveCommandName:
                    Global.RecentProjectsManager.Remove(_item.FullPath);
                    break;
            }
        }

        #endregion

        #region ContextMenu

        private ContextMenu _cmnuItem;
        private MenuItem _mnuOpen;
        private MenuItem _mnuOpenNewWindow;
        private MenuItem _mnuOpenLocation;
        private MenuItem _mnuAddToFavorites;
        private MenuItem _mnuRemoveFromFavorites;
        private MenuItem _mnuRemove;

        private SearchResultItem _item;

        private void InitializeContextMenu()
        {
            // The menu lives in a resource, not in the visual tree, so its items are found by name
            // in its logical tree; a name that is not found leaves the field null.
            _cmnuItem = (ContextMenu)this.FindResource("cmnuItem");
            _mnuOpen = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpen");
            _mnuOpenNewWindow = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpenNewWindow");
            _mnuOpenLocation = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpenLocation");
            _mnuAddToFavorites = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuAddToFavorites");
            _mnuRemoveFromFavorites = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuRemoveFromFavorites");
            _mnuRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuRemove");
        }

        private void cmnuItem_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (ContextMenu)sender;
            // The menu's DataContext is the entry it was opened on. It is stored before
            // UpdateCommands so the favorites checks look at that project.
            _item = (SearchResultItem)menu.DataContext;

            UpdateCommands();
        }

        #endregion
    }
}
