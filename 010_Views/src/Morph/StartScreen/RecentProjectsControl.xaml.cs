/*
 * Shows the recent-project list in ctlItems and gives each entry a context menu with open, open in
 * a new window, open location, favorite and remove actions. The constructor looks up the menu
 * items from the cmnuItem resource. Each time the control loads, those items are registered as
 * named commands with CommandManager. Opening the menu stores its entry in _item and re-evaluates
 * the commands, so the CanExecute, IsVisible and Executed handlers all act on that entry. While
 * the control is loaded, changes reported by the recent and favorite managers reload the list
 * through Refresh.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Morph.StartScreen
{
    /// <summary>
    /// A control that displays the most recently opened projects.
    /// </summary>
    internal partial class RecentProjectsControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Each name is the key passed to CommandManager.AddCommand and matched in the switch
        /// statements of the three command handlers, so the names must stay distinct within this
        /// control.
        /// </summary>
        public const string OpenCommandName = "Open";
        public const string OpenNewWindowCommandName = "OpenNewWindow";
        public const string OpenLocationCommandName = "OpenLocation";
        public const string AddToFavoritesCommandName = "AddToFavorites";
        public const string RemoveFromFavoritesCommandName = "RemoveFromFavorites";
        public const string RemoveCommandName = "Remove";

        /// <summary>
        /// This is the entry the context menu was last opened on, taken from the menu's
        /// DataContext. It is null until a menu has opened, which keeps the Open, OpenNewWindow,
        /// OpenLocation and Remove commands disabled.
        /// </summary>
        private RecentProjectItem _item;

        /// <summary>
        /// Contains all current commands as <see cref="Command"/> objects.
        /// </summary>
        public CommandBindingManager CommandManager = new CommandBindingManager();

        /// <summary>
        /// InitializeContextMenu fills the menu and its items in the constructor, before
        /// InitializeCommands registers them on load.
        /// </summary>
        private ContextMenu _cmnuItem;
        private MenuItem _mnuOpen;
        private MenuItem _mnuOpenNewWindow;
        private MenuItem _mnuOpenLocation;
        private MenuItem _mnuAddToFavorites;
        private MenuItem _mnuRemoveFromFavorites;
        private MenuItem _mnuRemove;

        #endregion Fields

        #region Constructors

        public RecentProjectsControl()
        {
            InitializeComponent();
            InitializeContextMenu();
            // This is the text the item list shows when it has no entries, passed through the
            // localizer.
            ctlItems.NoItemsText = Localizer.Localize("There are no recently opened projects.");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Replaces the list contents with the manager's current recent items. It runs on every
        /// change of either manager, and the start screen calls it on first display when
        /// IsContentLoaded is false.
        /// </summary>
        public void Refresh()
        {
            ctlItems.SetItems(Global.RecentProjectsManager.RecentItems);
        }

        #endregion Methods

        #region Properties

        public bool IsContentLoaded => ctlItems.IsContentLoaded;

        /// <summary>
        /// The value is false when no entry is selected, so before any menu opens the add-favorite
        /// command is shown and the remove-favorite command is hidden.
        /// </summary>
        private bool IsProjectInFavorites => _item != null && Global.FavoriteProjectsManager.IsFavorite(_item.FullPath);

        #endregion Properties

        #region Event Handling

        /// <summary>
        /// Handles the Loaded event of this UserControl control.
        /// The event handler attaches itself to various events here.
        /// </summary>
        private void control_Loaded(object sender, EventArgs e)
        {
            // In the designer no manager events are hooked and no commands are created.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // Subscribe to the following events:
            Global.RecentProjectsManager.ItemsChanged += new EventHandler(recentProjectsManager_ItemsChanged);
            // Both events lead to Refresh, so the list is reloaded whether the recent list or the
            // favorite list changed.
            Global.FavoriteProjectsManager.ItemsChanged += new EventHandler(favoritesManager_ItemsChanged);

            // Commands are built on each load, after the menu items exist, and torn down by Finish
            // in control_Unloaded.
            InitializeCommands();
        }

        /// <summary>
        /// Handles the Unloaded event of this UserControl control.
        /// The event handler detaches itself to various events here.
        /// </summary>
        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // Unsubscribe to the following events:
            Global.RecentProjectsManager.ItemsChanged -= new EventHandler(recentProjectsManager_ItemsChanged);
            // A new delegate for the same handler method and instance compares equal, so these
            // lines remove the handlers added in control_Loaded.
            Global.FavoriteProjectsManager.ItemsChanged -= new EventHandler(favoritesManager_ItemsChanged);

            CommandManager.Finish();
        }

        private void recentProjectsManager_ItemsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void favoritesManager_ItemsChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Opens the location of the project. Explores it in the Explorer.
        /// </summary>
        private void OpenLocation()
        {
            try
            {
                // With no selected entry this does nothing. Any exception from showing the file
                // location goes to the global handler instead of escaping the menu command.
                if (_item != null)
                {
                    FileSystemUtil.ExploreFile(_item.FullPath);
                }
            }
            catch (Exception ex)
            {
                Global.HandleException(ex);
            }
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

            // Add commands
            CommandManager.AddCommand(OpenCommandName, _mnuOpen, null);
            // None of these menu commands gets a key gesture; each is tied only to its menu item.
            CommandManager.AddCommand(OpenNewWindowCommandName, _mnuOpenNewWindow, null);
            CommandManager.AddCommand(OpenLocationCommandName, _mnuOpenLocation, null);
            CommandManager.AddCommand(AddToFavoritesCommandName, _mnuAddToFavorites, null);
            CommandManager.AddCommand(RemoveFromFavoritesCommandName, _mnuRemoveFromFavorites, null);
            CommandManager.AddCommand(RemoveCommandName, _mnuRemove, null);

            // Bind execution routed events to this element
            CommandManager.BindEvents(this);

            // Bind events
            CommandManager.CommandCanExecute += new CanExecuteHandler(commandManager_CommandCanExecute);
            // Once all three handlers are attached, the UpdateCommands call below computes the
            // first enabled and visible states.
            CommandManager.CommandIsVisible += new CommandIsVisibleHandler(commandManager_CommandIsVisible);
            CommandManager.CommandExecuted += new CommandExecutedHandler(commandManager_CommandExecuted);

            // Initialize the commands
            UpdateCommands();
        }

        private void commandManager_CommandIsVisible(object sender, CommandIsVisibleEventArgs e)
        {
            switch (e.CommandName)
            {
                // For example, for an entry already in favorites IsProjectInFavorites is true, so
                // Add is hidden and Remove is shown.
                case AddToFavoritesCommandName:
                    // Visibility of this command depends on whether the selected project is in favorites
                    e.IsVisible = !IsProjectInFavorites;
                    break;
                case RemoveFromFavoritesCommandName:
                    // Visibility of this command depends on whether the selected project is in favorites
                    e.IsVisible = IsProjectInFavorites;
                    break;
                default:
                    e.IsVisible = true;
                    break;
            }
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
                case AddToFavoritesCommandName:
                    e.CanExecute = !IsProjectInFavorites;
                    break;
                case RemoveFromFavoritesCommandName:
                    e.CanExecute = IsProjectInFavorites;
                    break;
                default:
                    // Every other command needs a selected entry, so the _item.FullPath reads in
                    // commandManager_CommandExecuted for Open, OpenNewWindow, OpenLocation and
                    // Remove only run with a non-null item.
                    e.CanExecute = _item != null;
                    break;
            }
        }

        private void commandManager_CommandExecuted(object sender, CommandExecutedArgs e)
        {
            switch (e.CommandName)
            {
                case OpenCommandName:
                    // Open is carried out by selecting the entry with this path in the item list,
                    // not by a call made here.
                    ctlItems.SelectItem(_item.FullPath);
                    break;
                case OpenNewWindowCommandName:
                    Global.OpenProjectInNewInstance(_item.FullPath);
                    break;
                case OpenLocationCommandName:
                    OpenLocation();
                    break;
                case AddToFavoritesCommandName:
                    // Favorite and recent changes go through the managers, whose ItemsChanged
                    // events then trigger Refresh.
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

        #endregion Commands

        #region Context Menu Handling

        private void InitializeContextMenu()
        {
            // FindResource throws when the key is missing. FindLogicalNode returns null for an
            // unknown name, which leaves that field null.
            _cmnuItem = (ContextMenu)FindResource("cmnuItem");

            _mnuOpen = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpen");
            _mnuOpenNewWindow = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpenNewWindow");
            _mnuOpenLocation = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuOpenLocation");
            _mnuAddToFavorites = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuAddToFavorite");
            _mnuRemoveFromFavorites = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuRemoveFromFavorite");
            _mnuRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuItem, "mnuRemove");
        }

        private void cmnuItem_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cmnu = (ContextMenu)sender;
            // The menu's DataContext is the entry it was opened on. UpdateCommands then re-runs
            // the handlers, so the favorite items and enabled states match that entry.
            _item = (RecentProjectItem)cmnu.DataContext;
            UpdateCommands();
        }

        #endregion Context Menu Handling
    }
}
