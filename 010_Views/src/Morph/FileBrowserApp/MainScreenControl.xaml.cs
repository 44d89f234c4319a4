/*
 * Connects a browser engine's open locations to a tab bar, a directory box, a partition picker and
 * a file list, and enables file commands according to the location being shown. InitializeScreen
 * starts the engine, subscribes to its location events and loads the current locations into the
 * bar. Choosing, opening or a newly appearing location all go through SetActiveItem, which swaps
 * the shown list view and moves event handlers onto it. The shared state is _activeItem and
 * _listView: every CanX test reads _activeItem, and command_CanExecute picks the test by the
 * routed command's name. After a state change, SetAvaialabilityOfControls and
 * CommandManager.InvalidateRequerySuggested bring visibility, the checked count and command
 * enablement up to date.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Views;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.DataDrivers.FileBrowser;
using Morph.DataDrivers.FileBrowser.FileBrowserEngine;
using Morph.DataDrivers.FileBrowser.Locations;

namespace Morph.FileBrowserApp
{
    /// <summary>
    /// Interaction logic for MainScreenControl.xaml
    /// </summary>
    internal partial class MainScreenControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MainScreenControl()
        {
            this.InitializeComponent();

            // Adds F2, F3 and F5 to the static commands, so the gestures are shared by every place
            // those commands are bound.
            this.InitializeKeyboardShortcuts();

            // Registers the listed bindings for the ContextMenu class, so commands raised from
            // context menu items, which are outside this control's visual tree, can still find a
            // handler.
            WpfUtil.RegisterClassCommandBindings(typeof(ContextMenu),
                cmdRename,
                cmdMove,
                cmdDelete,
                cmdDownload,
                cmdUpload,
                cmdCopyPath,
                cmdAddToCatalog,
                cmdOpenInExplorer,
                cmdOpenAsLocation,
                cmdList);
        }

        #region Command properties

        /// <summary>
        /// Each command's Name matches a constant below, and both command handlers switch on that
        /// Name, so a renamed command must get a renamed constant or it falls to the default
        /// branch.
        /// </summary>
        public static RoutedCommand RenameCommand = new RoutedCommand("Rename", typeof(MainWindow));
        public static RoutedCommand MoveCommand = new RoutedCommand("Move", typeof(MainWindow));
        public static RoutedCommand DeleteCommand = new RoutedCommand("Delete", typeof(MainWindow));
        public static RoutedCommand UploadCommand = new RoutedCommand("Upload", typeof(MainWindow));
        public static RoutedCommand DownloadCommand = new RoutedCommand("Download", typeof(MainWindow));
        public static RoutedCommand CopyPathCommand = new RoutedCommand("CopyPath", typeof(MainWindow));
        public static RoutedCommand AddToCatalogCommand = new RoutedCommand("AddToCatalog", typeof(MainWindow));
        public static RoutedCommand OpenInExplorerCommand = new RoutedCommand("OpenInExplorer", typeof(MainWindow));
        public static RoutedCommand OpenAsLocationCommand = new RoutedCommand("OpenAsLocation", typeof(MainWindow));
        public static RoutedCommand FindCommand = new RoutedCommand("Find", typeof(MainWindow));
        public static RoutedCommand NewFolderCommand = new RoutedCommand("NewFolder", typeof(MainWindow));
        public static RoutedCommand ListCommand = new RoutedCommand("List", typeof(MainWindow));
        public static RoutedCommand RefreshCommand = new RoutedCommand("Refresh", typeof(MainWindow));

        public MainScreenHost AppControl { get; set; }

        /// <summary>
        /// These strings must stay equal to the names passed to the RoutedCommand constructors
        /// above; they are constants so they can serve as switch case labels.
        /// </summary>
        public const string RenameCommandName = "Rename";
        public const string MoveCommandName = "Move";
        public const string DeleteCommandName = "Delete";
        public const string UploadCommandName = "Upload";
        public const string DownloadCommandName = "Download";
        public const string CopyPathCommandName = "CopyPath";
        public const string AddToCatalogCommandName = "AddToCatalog";
        public const string OpenInExplorerCommandName = "OpenInExplorer";
        public const string OpenAsLocationCommandName = "OpenAsLocation";
        public const string FindCommandName = "Find";
        public const string NewFolderCommandName = "NewFolder";
        public const string ListCommandName = "List";
        public const string RefreshCommandName = "Refresh";

        #endregion

        #region Command event handlers

        private void command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The cast assumes every command routed here is a RoutedCommand; any other ICommand
            // type would throw InvalidCastException.
            var commandName = ((RoutedCommand)e.Command).Name;

            switch (commandName)
            {
                case RenameCommandName:
                    e.CanExecute = this.CanRename;
                    break;
                case MoveCommandName:
                    e.CanExecute = this.CanMove;
                    break;
                case DeleteCommandName:
                    e.CanExecute = this.CanDelete;
                    break;
                case UploadCommandName:
                    e.CanExecute = this.CanUpload;
                    break;
                case DownloadCommandName:
                    e.CanExecute = this.CanDownload;
                    break;
                case CopyPathCommandName:
                    e.CanExecute = this.CanCopyPath;
                    break;
                case AddToCatalogCommandName:
                    e.CanExecute = this.CanAddToCatalog;
                    break;
                case OpenInExplorerCommandName:
                    e.CanExecute = this.CanOpenInExplorer;
                    break;
                case OpenAsLocationCommandName:
                    e.CanExecute = this.CanOpenAsLocation;
                    break;
                case FindCommandName:
                    e.CanExecute = this.CanFind;
                    break;
                case NewFolderCommandName:
                    e.CanExecute = this.CanCreateFolder;
                    break;
                case ListCommandName:
                    e.CanExecute = this.CanList;
                    break;
                case RefreshCommandName:
                    e.CanExecute = this.CanRefresh;
                    break;
                default:
                    // Any command name not listed above is always enabled.
                    e.CanExecute = true;
                    break;
            }
        }

        private void command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only four names lead to an action here; every other name falls to the default
            // branch.
            var commandName = ((RoutedCommand)e.Command).Name;

            switch (commandName)
            {
                case RenameCommandName:
                    this.Rename();
                    break;
                case OpenInExplorerCommandName:
                    this.OpenInExplorer();
                    break;
                case NewFolderCommandName:
                    this.CreateFolder();
                    break;
                case RefreshCommandName:
                    this.Refresh();
                    break;
                default:
                    break;
            }

            // Asks WPF to re-query CanExecute for all commands, since an action can change the
            // selection or the active location that the CanX tests read.
            CommandManager.InvalidateRequerySuggested();
        }

        private void InitializeKeyboardShortcuts()
        {
            RenameCommand.InputGestures.Add(new KeyGesture(Key.F2));
            FindCommand.InputGestures.Add(new KeyGesture(Key.F3));
            RefreshCommand.InputGestures.Add(new KeyGesture(Key.F5));
        }

        /// <summary>
        /// All CanX tests require an active location; most also check a permission flag of that
        /// location.
        /// </summary>
        private bool CanRename
        {
            get => (_activeItem != null && _activeItem.IsRenameAllowed);
        }

        private bool CanMove
        {
            get => (_activeItem != null && _activeItem.IsMoveAllowed);
        }

        private bool CanDelete
        {
            get => (_activeItem != null && _activeItem.IsDeleteAllowed);
        }

        private bool CanUpload
        {
            get => (_activeItem != null && _activeItem.IsUploadAllowed);
        }

        private bool CanDownload
        {
            get => (_activeItem != null && _activeItem.IsDownloadAllowed);
        }

        private bool CanCopyPath
        {
            get => (_activeItem != null);
        }

        private bool CanAddToCatalog
        {
            get => (_activeItem != null);
        }

        private bool CanOpenInExplorer
        {
            get => (_activeItem != null && _activeItem.IsOpenInExplorerAllowed);
        }

        private bool CanOpenAsLocation
        {
            get => (_activeItem != null);
        }

        private bool CanFind
        {
            get => (_activeItem != null);
        }

        private bool CanCreateFolder
        {
            get => (_activeItem != null && _activeItem.IsCreateFolderAllowed);
        }

        private bool CanList
        {
            // Listing is allowed with either the import permission or full access, e.g. import
            // denied but full access granted still gives true.
            get => (_activeItem != null && (_activeItem.IsImportAllowed || _activeItem.HasFullAccess));
        }

        private bool CanRefresh
        {
            get => (_activeItem != null);
        }

        private void Rename()
        {
            // Repeats the CanExecute test so the method does nothing if the state changed after
            // WPF last asked.
            if (!this.CanRename)
            {
                return;
            }

            // The cast with "as" gives null when nothing or a non-FileListItem is selected, and
            // then there is nothing to rename.
            var selectedItem = _activeItem.ListView.SelectedItem as FileListItem;

            if (selectedItem == null)
            {
                return;
            }

            // The dialog is seeded with the current name and, through ref, writes the edited text
            // back into newName.
            var newName = selectedItem.Name;

            if (InputDialog.ShowDialog(ref newName, "Rename", 1000, true, false, null, null, 
                Window.GetWindow(this)))
            {
                // Trimming happens only when the dialog reports confirmation; a cancelled dialog
                // leaves newName as it was.
                newName = newName.Trim();
            }
        }

        private void CreateFolder()
        {
            if (!this.CanCreateFolder)
            {
                return;
            }

            // The default folder name is used both as the starting text and as the dialog title.
            var newName = FileNames.NewFolderName;

            if (InputDialog.ShowDialog(ref newName, FileNames.NewFolderName, 1000, true, false, 
                null, null, Window.GetWindow(this)))
            {
                newName = newName.Trim();
            }
        }

        #endregion

        #region Data members

        /// <summary>
        /// List view of the active location, hosted in bdrList; null before any location is shown
        /// and after the shown one is removed.
        /// </summary>
        private FileListView _listView;

        /// <summary>
        /// Location entry currently shown; null means none, which turns off every command that
        /// checks it.
        /// </summary>
        private LocationEntry _activeItem;

        #endregion

        #region Public methods

        /// <summary>
        /// Exceptions are caught inside because an async void method has no caller to receive them;
        /// the finally block sets control availability whether start-up worked or not.
        /// </summary>
        public async void InitializeScreen()
        {
            try
            {
                await BrowserEngine.Initialize(
                    new ConnectorProvider(DataConnectorRepositoryManager.GetDataConnectorCollection),
                    CancellationToken.None);

                // Subscribing needs BrowserEngine.Instance, which is used only after Initialize
                // has been awaited.
                BrowserEngine.Instance.LocationAppeared += this.Engine_LocationAppeared;
                BrowserEngine.Instance.LocationDisappeared += this.Engine_LocationDisappeared;
                BrowserEngine.Instance.LocationUpdated += this.Engine_LocationUpdated;

                var locations = BrowserEngine.Instance.GetLocations();
                await this.locationBar.AddLocations(locations);
            }
            catch (Exception e)
            {
                MessageDisplay.ShowError(e.Message, Window.GetWindow(this));
            }
            finally
            {
                this.SetAvaialabilityOfControls();
            }
        }

        private void Engine_LocationUpdated(ILocation location, string changedPropertyName)
        {
        }

        private void Engine_LocationDisappeared(ILocation location)
        {
            locationBar.RemoveLocation(location);
        }

        /// <summary>
        /// A location that appears is added to the bar and shown at once.
        /// </summary>
        private async void Engine_LocationAppeared(ILocation location)
        {
            var item = await locationBar.AddLocation(location);
            this.SetActiveItem(item);
        }

        public async void Refresh()
        {
            // With no active list view there is nothing to refresh.
            if (_listView != null)
            {
                await _listView.RefreshItems();
            }
        }

        #endregion

        #region private methods

        private async void RemoveItem(LocationEntry item)
        {
            // The engine closes the location first; the view is cleared only when the removed
            // entry is the one on screen.
            await BrowserEngine.Instance.CloseLocation(item.Location, CancellationToken.None);

            if (_activeItem == item)
            {
                if (_listView != null)
                {
                    // Detaching the handlers stops the removed list view from writing its folder
                    // path or checked count into this control.
                    _listView.FolderChanged -= this.lvwItems_FolderChanged;
                    _listView.CheckedItemsChanged -= this.lvwItems_CheckedItemsChanged;
                    bdrList.Child = null;
                    ctlDirectory.CurrentDirectoryPath = string.Empty;
                    _listView = null;
                }

                // No other location is made active here, so the screen is left with none and its
                // name, image and partition controls hidden.
                _activeItem = null;
                WpfUtil.SetVisibility(
                    false,
                    tbDisplayName,
                    imgImage,
                    tbPartition,
                    cboPartition
                );
            }

            this.UpdateCheckedButton();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Null entries are ignored, which keeps _activeItem and _listView set as before.
        /// </summary>
        private async void SetActiveItem(LocationEntry item)
        {
            if (item == null)
            {
                return;
            }

            _activeItem = item;

            // Handlers are taken off whatever list view the border holds; when the same entry is
            // chosen again, they are removed and then added back, so it never holds two copies.
            if (bdrList.Child is FileListView previousListView)
            {
                previousListView.FolderChanged -= this.lvwItems_FolderChanged;
                previousListView.CheckedItemsChanged -= this.lvwItems_CheckedItemsChanged;
            }

            // Every other tab in the bar is deselected so only the chosen entry's tab shows as
            // selected.
            var otherItems = this.locationBar.Items.Except(new[] { item });

            foreach (var each in otherItems)
            {
                each.Tab.IsSelected = false;
            }

            item.Tab.IsSelected = true;
            _listView = item.ListView;

            bdrList.Child = _listView;
            _listView.FolderChanged += this.lvwItems_FolderChanged;
            _listView.CheckedItemsChanged += this.lvwItems_CheckedItemsChanged;

            // FindResource throws if the key is missing; the as-cast gives null when the resource
            // is not a ContextMenu.
            _listView.SetFolderMenu(this.FindResource(FileListView.ComboButtonContextMenuName) as ContextMenu);
            _listView.SetListMenu(this.FindResource(FileListView.GridContextMenuName) as ContextMenu);

            ctlDirectory.CurrentDirectoryPath = item.Location.Path;

            WpfUtil.SetVisibility(
                true,
                tbDisplayName,
                imgImage
            );
            tbDisplayName.Text = item.Location.DisplayName;
            imgImage.Source = item.Image;

            WpfUtil.SetVisibility(
                item.Location.HasPartitions,
                tbPartition,
                cboPartition
            );
            // The partition box is filled only for locations that have partitions; for others it
            // is hidden.
            if (item.Location.HasPartitions)
            {
                tbPartition.Text = item.Location.PartitionDisplayName;
                var partitions = await item.Location.GetPartitions(CancellationToken.None);
                cboPartition.ItemsSource = partitions;
                // With no current partition the first one is chosen, so the list must have at
                // least one entry; setting SelectedItem may raise SelectionChanged, which runs
                // ChangePartition.
                cboPartition.SelectedItem = item.Location.Partition ?? partitions[0];
            }

            // The list is reloaded before availability and command state are recomputed, so the
            // checked count and the enabled commands match the new contents.
            await _listView.RefreshItems();
            this.SetAvaialabilityOfControls();
            CommandManager.InvalidateRequerySuggested();
        }

        private void SetAvaialabilityOfControls()
        {
            // The location bar shows only in the Locations view mode, and the directory box is
            // enabled only while a location is active.
            WpfUtil.SetVisibility(this.ViewMode == BrowserViewMode.Locations, locationBar);
            WpfUtil.EnableControls(_activeItem != null, ctlDirectory);

            this.UpdateCheckedButton();
        }

        public string FolderPath
        {
            get => this.ctlDirectory.CurrentDirectoryPath;

            set => this.ctlDirectory.CurrentDirectoryPath = value;
        }

        /// <summary>
        /// The typed path is written into the active location as given and the list reloads from
        /// it; with no active list view the request is ignored.
        /// </summary>
        private async void ctlDirectory_GoToDirectoryRequest(object sender, StringEventArgs e)
        {
            if (_listView != null)
            {
                _listView.Location.Path = e.Value;
                await _listView.RefreshItems();
            }
        }

        private void lvwItems_FolderChanged(object sender, EventArgs e)
        {
            // If the list view has no location, the path box receives null.
            this.FolderPath = _listView.Location?.Path;
        }

        private async void ctlDirectory_GoUpRequest(object sender, EventArgs e)
        {
            if (_listView != null)
            {
                await _listView.GoUp();
            }
        }

        private void lnkCheckAll_Click(object sender, RoutedEventArgs e)
        {
            _listView?.CheckAllItems();
        }

        private void lnkUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            _listView?.UncheckAllItems();
        }

        private void UpdateCheckedButton()
        {
            if (_activeItem != null && _listView != null)
            {
                // Example: 3 checked items give "3 Checked" and an enabled button; 0 give "-
                // Checked" and a disabled button.
                btnChecked.Text = (_listView.CheckedItems.Count > 0 ?
                    $"{_listView.CheckedItems.Count} " :
                    "- ") + "Checked";
                WpfUtil.EnableControls(_listView.CheckedItems.Count > 0, btnChecked);
            }
            else
            {
                // With no active location the button shows just "-" and stays disabled.
                btnChecked.Text = "-";
                WpfUtil.EnableControls(false, btnChecked);
            }
        }

        private void lvwItems_CheckedItemsChanged(object sender, EventArgs e)
        {
            // A change in checked items recomputes the checked button along with the rest of
            // control availability.
            this.SetAvaialabilityOfControls();
        }

        private void tsView_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetAvaialabilityOfControls();
        }

        private async void btnOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            // A null result, e.g. when no location was chosen, leaves the screen unchanged.
            var location = LocationResolver.SelectLocation(Window.GetWindow(this));

            if (location != null)
            {
                var item = await locationBar.AddLocation(location);
                this.SetActiveItem(item);
            }
        }

        private void cboPartition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ChangePartition();
        }

        private async void ChangePartition()
        {
            if (_activeItem != null)
            {
                // The as-cast gives null when the selection is cleared or is not a Partition, and
                // then nothing changes.
                var partition = cboPartition.SelectedItem as Partition;

                if (partition != null)
                {
                    // The location switches partition before the list reloads, so the reload reads
                    // the new partition's contents.
                    await _activeItem.Location.ChangePartition(partition, CancellationToken.None);
                    await _listView.RefreshItems();
                }
            }
        }

        private void locationBar_SelectedItemChanged(object sender, ObjectEventArgs<LocationEntry> e)
        {
            // Selecting a tab in the bar makes its entry the active one.
            this.SetActiveItem(e.Object);
        }

        private void locationBar_RemoveRequest(object sender, ObjectEventArgs<LocationEntry> e)
        {
            // The bar only asks for removal; RemoveItem closes the location in the engine and
            // clears the view if it was shown.
            this.RemoveItem(e.Object);
        }

        private void locationBar_ConnectRequest(object sender, ObjectEventArgs<LocationEntry> e)
        {
        }

        private void OpenInExplorer()
        {
            if (!this.CanOpenInExplorer)
            {
                return;
            }

            try
            {
                // Only a FileListItem selection is opened; other selections or none do nothing.
                if (_listView.SelectedItem is FileListItem fileItem)
                {
                    // Folders are launched, while files are shown through ExploreFile.
                    if (fileItem.IsFolder)
                    {
                        Morph.CSContracts.Util.FileSystemUtil.Launch(fileItem.Path, null);
                    }
                    else
                    {
                        Morph.CSContracts.Util.FileSystemUtil.ExploreFile(fileItem.Path);
                    }
                }
            }
            catch (Exception e1)
            {
                // Any failure while launching goes to the global exception handler instead of
                // escaping the command.
                Global.HandleException(e1, null, null);
            }
        }

        private BrowserViewMode ViewMode
        {
            // The tab index is cast straight to the enum, so the tab order must match the enum
            // values, e.g. index 0 maps to the value 0.
            get => (BrowserViewMode)this.tsView.SelectedIndex;

            set => this.tsView.SelectedIndex = (int)value;
        }
        
        public void ReadSettings()
        {
            // Writing the stored mode sets the tab index, which may raise the tab selection event
            // and recompute control availability.
            this.ViewMode = Global.Configuration.FileBrowserConfiguration.ViewMode;
        }
        
        public void SaveSettings()
        {
            // Stores the mode from the current tab index into the shared configuration.
            Global.Configuration.FileBrowserConfiguration.ViewMode = this.ViewMode;
        }

        #endregion
    }
}
