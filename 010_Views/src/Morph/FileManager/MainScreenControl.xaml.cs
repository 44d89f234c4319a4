/*
 * Drives a WPF file-manager screen made of a bar of open storage locations, a browser view of the
 * active location, a command strip with file and folder context menus, and drop zones used while
 * dragging. A shared engine from FileManagerEngineProvider is started in InitializeService, and
 * its location appeared, updated and disappeared events are passed to the UI thread and mirrored
 * into LocationBar. Most code reads the field _activeItem: SetActiveItem moves the listing
 * handlers and context menus onto it, and each command's status, visibility and action is derived
 * from it. After a change of location, selection, listing or tab, the code mostly calls
 * UpdateCommands, which asks the ShortcutManager for every command's state, and
 * SetAvailabilityOfControls. The actions mostly hand the active item and the owner window to a
 * dialog, or switch the main window to another mode and open the item there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Views;

namespace Morph.FileManager
{
    /// <summary>
    /// Interaction logic for MainScreenControl.xaml
    /// </summary>
    internal partial class MainScreenControl : UserControl
    {
        /// <summary>
        /// Set only after InitializeService has started the engine, attached the handlers and
        /// loaded the repository without an exception. A failed attempt leaves it false, so a later
        /// call tries again, and SaveSettings saves locations only while it is true.
        /// </summary>
        private bool _isServiceInitialized;

        /// <summary>
        /// Context menus taken from the control's resources in InitializeMenus. SubscribeListView
        /// hands them to the active listing, and UnsubscribeListView takes them back.
        /// </summary>
        private ContextMenu _cmnuFile;
        private ContextMenu _cmnuFolder;
        /// <summary>
        /// Filled in InitializeMenus. The file and folder menus hold items with the same names, so
        /// each lookup is scoped to its own menu and each menu's item is kept in its own field.
        /// </summary>
        private MenuItem _mnuFileDownload;
        private MenuItem _mnuFileUpload;
        private MenuItem _mnuFileCopyPath;
        private MenuItem _mnuFileOpenInWindowsExplorer;
        private MenuItem _mnuFileOpenProjectFromServer;
        private MenuItem _mnuFileAddToCatalog;
        private MenuItem _mnuFileImportInWorkflowEditor;
        private MenuItem _mnuFileOpenInExplorer;
        private MenuItem _mnuFileEditDataset;
        private MenuItem _mnuFileZip;
        private MenuItem _mnuFileUnzip;
        private MenuItem _mnuFileRename;
        private MenuItem _mnuFileDelete;
        private MenuItem _mnuFolderCopyPath;
        private MenuItem _mnuFolderOpenAsLocation;
        private MenuItem _mnuFolderOpenInWindowsExplorer;
        private MenuItem _mnuFolderAddToCatalog;
        private MenuItem _mnuFolderImportInWorkflowEditor;
        private MenuItem _mnuFolderZip;
        private MenuItem _mnuFolderRename;
        private MenuItem _mnuFolderDelete;

        /// <summary>
        /// The location tile whose view is shown, or null when none is selected or the active one
        /// was removed. Almost every Can* property, visibility rule and action reads it, and only
        /// SetActiveItem and RemoveItem assign it.
        /// </summary>
        private LocationItem _activeItem;

        /// <summary>
        /// Public field. The constructor shares it with ToolTipHelper, and InitializeCommands fills
        /// it with the registrations and the three handlers.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager(false);
        public MainScreenHost AppControl { get; set; }

        /// <summary>
        /// Command keys. The same string is used in a Register call and as a case label in the
        /// handlers for status, visibility and execution, so a new command needs a constant here, a
        /// registration, and a case in each switch that should handle it.
        /// </summary>
        public const String BackCommandName = "Back";
        public const String UpCommandName = "Up";
        public const String BrowseCommandName = "Browse";
        public const String SelectAllCommandName = "SelectAll";
        public const String UnselectAllCommandName = "UnselectAll";
        public const String RenameCommandName = "Rename";
        public const String MoveCommandName = "Move";
        public const String DeleteCommandName = "Delete";
        public const String UploadCommandName = "Upload";
        public const String UploadToRemoteCommandName = "UploadToRemote";
        public const String DownloadCommandName = "Download";
        public const String DownloadToLocalCommandName = "DownloadToLocal";
        public const String CopyPathCommandName = "CopyPath";
        public const String AddToCatalogCommandName = "AddToCatalog";
        public const String AddLocationToCatalogCommandName = "AddLocationToCatalog";
        public const String OpenInWindowsExplorerCommandName = "OpenInWindowsExplorer";
        public const String OpenAsLocationCommandName = "OpenAsLocation";
        public const String OpenProjectFromServerCommandName = "OpenProjectFromServer";
        public const String ImportInWorkflowEditorCommandName = "ImportInWorkflowEditor";
        public const String OpenInExplorerCommandName = "OpenInExplorer";
        public const String EditDatasetCommandName = "EditDataset";
        public const String NewFolderCommandName = "NewFolder";
        public const String RefreshCommandName = "Refresh";
        public const String GoUpCommandName = "GoUp";
        public const String GoBackCommandName = "GoBack";
        public const String ZipFilesCommandName = "ZipFiles";
        public const String ZipFolderCommandName = "ZipFolder";
        public const String UnzipCommandName = "Unzip";

        public MainScreenControl()
        {
            // Must run first, because the tab selector, buttons and menu resources used below come
            // from the markup.
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.tsView.AddItems(System.Enum.GetNames(typeof(StorageMode)));
            // Starts on the locations tab. SetAvailabilityOfControls later reads this value to
            // show either LocationBar or FileTasksControl.
            ViewMode = StorageMode.Locations;

            // Menus are looked up before commands are registered because InitializeCommands passes
            // the menu item fields to Register. In the reverse order those fields would still be
            // null.
            InitializeMenus();
            InitializeCommands();

            // Runs after InitializeCommands, with the same manager that now holds every
            // registration.
            ToolTipHelper.AttachTooltips(pnlCommands1, this.CommandManager);
        }

        /// <summary>
        /// As an async void method it cannot be awaited by callers, so the engine start and the
        /// repository load may finish after the call returns. Exceptions are caught inside and
        /// shown in a dialog, so they do not reach the caller.
        /// </summary>
        public async void InitializeService()
        {
            // Skips all work once a start has succeeded.
            if (!_isServiceInitialized)
            {
                try
                {
                    // The collection getter is passed as a delegate rather than called here, so
                    // the engine fetches the connectors itself when it needs them.
                    await FileManagerEngineProvider.InitializeEngineAsync(DataConnectorRepositoryManager.GetDataConnectorCollection, CancellationToken.None);

                    // Handlers are attached only after the engine exists. They route engine
                    // changes to LocationBar on the UI thread.
                    FileManagerEngineProvider.GetEngine().LocationAppeared += engine_LocationAppeared;
                    FileManagerEngineProvider.GetEngine().LocationDisappeared += engine_LocationDisappeared;
                    FileManagerEngineProvider.GetEngine().LocationUpdated += engine_LocationUpdated;

                    // The lambda reads the engine's current locations and adds them to the bar in
                    // one call. Locations that appear later arrive through
                    // engine_LocationAppeared.
                    RepositoryProgressController.LoadRepository(() =>
                    {
                        ILocation[] locations = FileManagerEngineProvider.GetEngine().GetLocations();
                        LocationBar.AddLocations(locations);
                    }, false, null);

                    // Reached only when every step above ran without throwing.
                    _isServiceInitialized = true;
                }
                catch (Exception exc)
                {
                    // The message is shown with this control's window as owner, and the flag stays
                    // false.
                    MessageDialogs.ShowError(exc.Message, Window.GetWindow(this));
                }
                finally
                {
                    // Runs on success and on failure, so commands, visible controls and the tab
                    // count match whatever state was reached.
                    UpdateCommands();
                    SetAvailabilityOfControls();
                    UpdateLocationCount();
                }
            }
        }

        private void InitializeMenus()
        {
            // FindResource throws when a key is missing, so both menu resources must exist in the
            // markup.
            _cmnuFile = (ContextMenu)FindResource("CmnuFile");
            _cmnuFolder = (ContextMenu)FindResource("CmnuFolder");
            // FindLogicalNode returns null when no element with that name exists in the menu's
            // logical tree, and the cast keeps that null.
            _mnuFileDownload = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuDownload");
            _mnuFileUpload = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuUpload");
            _mnuFileCopyPath = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuCopyPath");
            _mnuFileOpenInWindowsExplorer = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuOpenInWindowsExplorer");
            _mnuFileOpenProjectFromServer = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuOpenProjectFromServer");
            _mnuFileAddToCatalog = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuAddToCatalog");
            _mnuFileImportInWorkflowEditor = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuImportInWorkflowEditor");
            _mnuFileOpenInExplorer = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuOpenInExplorer");
            _mnuFileEditDataset = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuEditDataset");
            _mnuFileZip = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuZip");
            _mnuFileUnzip = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuUnzip");
            _mnuFileRename = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuRename");
            _mnuFileDelete = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFile, "mnuDelete");
            // Only eight folder items are looked up. They repeat some of the file commands and add
            // OpenAsLocation.
            _mnuFolderOpenInWindowsExplorer = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuOpenInWindowsExplorer");
            _mnuFolderAddToCatalog = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuAddToCatalog");
            _mnuFolderImportInWorkflowEditor = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuImportInWorkflowEditor");
            _mnuFolderCopyPath = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuCopyPath");
            _mnuFolderOpenAsLocation = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuOpenAsLocation");
            _mnuFolderZip = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuZip");
            _mnuFolderRename = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuRename");
            _mnuFolderDelete = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFolder, "mnuDelete");
        }

        private void InitializeCommands()
        {
            CommandManager.Reset();
            // Register takes one of two forms. The first is a command name with one element and an
            // optional gesture. The second is a name with an array of elements that share the
            // command, for example a file menu item, a folder menu item and a toolbar button that
            // act alike.
            CommandManager.Register(BackCommandName, btnBack, new KeyGesture(Key.Back));
            CommandManager.Register(UpCommandName, btnUp, null);
            CommandManager.Register(BrowseCommandName, btnBrowse, null);
            CommandManager.Register(SelectAllCommandName, lnkSelectAll, null);
            CommandManager.Register(UnselectAllCommandName, lnkUnselectAll, null);
            // F2 applies to both rename menu items and to btnRename under one command name.
            CommandManager.Register(RenameCommandName, new UIElement[] { _mnuFileRename, _mnuFolderRename, btnRename }, new KeyGesture(Key.F2));
            CommandManager.Register(MoveCommandName, btnMove, null);
            CommandManager.Register(DeleteCommandName, new UIElement[] { _mnuFileDelete, _mnuFolderDelete, btnDelete });
            CommandManager.Register(UploadCommandName, new UIElement[] { _mnuFileUpload, btnUpload });
            CommandManager.Register(UploadToRemoteCommandName, btnUploadToRemote, null);
            CommandManager.Register(DownloadCommandName, new UIElement[] { _mnuFileDownload, btnDownload });
            CommandManager.Register(DownloadToLocalCommandName, btnDownloadToLocal, null);
            CommandManager.Register(CopyPathCommandName, new UIElement[] { _mnuFileCopyPath, _mnuFolderCopyPath });
            CommandManager.Register(AddToCatalogCommandName, new UIElement[] { _mnuFileAddToCatalog, _mnuFolderAddToCatalog });
            CommandManager.Register(AddLocationToCatalogCommandName, btnAddLocationToCatalog, null);
            CommandManager.Register(OpenInWindowsExplorerCommandName, new UIElement[] { _mnuFileOpenInWindowsExplorer, _mnuFolderOpenInWindowsExplorer });
            CommandManager.Register(OpenAsLocationCommandName, _mnuFolderOpenAsLocation, null);
            CommandManager.Register(OpenProjectFromServerCommandName, _mnuFileOpenProjectFromServer, null);
            CommandManager.Register(ImportInWorkflowEditorCommandName, new UIElement[] { _mnuFileImportInWorkflowEditor, _mnuFolderImportInWorkflowEditor });
            CommandManager.Register(OpenInExplorerCommandName, _mnuFileOpenInExplorer, null);
            CommandManager.Register(EditDatasetCommandName, _mnuFileEditDataset, null);
            CommandManager.Register(NewFolderCommandName, btnNewFolder, null);
            CommandManager.Register(RefreshCommandName, btnRefresh, new KeyGesture(Key.F5));
            // GoUp and GoBack get a key gesture and no element, so they are reached only through
            // the keyboard.
            CommandManager.Register(GoUpCommandName, new KeyGesture(Key.Up, ModifierKeys.Alt));
            CommandManager.Register(GoBackCommandName, new KeyGesture(Key.Back));
            CommandManager.Register(ZipFilesCommandName, new UIElement[] { _mnuFileZip, btnZipFiles });
            CommandManager.Register(ZipFolderCommandName, new UIElement[] { _mnuFolderZip, btnZipFolder });
            CommandManager.Register(UnzipCommandName, new UIElement[] { _mnuFileUnzip, btnUnzip });

            // The three handler kinds are attached after every command exists. One answers status
            // with SetIsHandled, one answers visibility with SetProceed, and one runs the command.
            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

            // First query of all commands. It runs before any location is active, so every status
            // answer is false at this point.
            UpdateCommands();
        }

        private void UpdateCommands()
        {
            // Central refresh point for command state. It is called after most changes in
            // selection, listing, location or tab, so buttons, menus and gestures follow
            // _activeItem.
            CommandManager.RequestAll();
        }

        #region ====================================================================================================

        /// <summary>
        /// Re-checks the active item's selection. With no active item it completes at once without
        /// doing anything.
        /// </summary>
        public async Task Refresh()
        {
            if (_activeItem != null)
                await _activeItem.CheckSelectionAsync();
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        private void engine_LocationAppeared(ILocation obj)
        {
            ILocation location = obj;

            // Dispatcher.Invoke runs the body on the application's UI thread and blocks the
            // raising thread until the body ends. This lets the handler touch the bar and controls
            // whichever thread raises the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A location that appears is added to the bar and made active at once, which also
                // swaps the listing handlers and the shown view.
                var item = LocationBar.AddLocation(location);
                SetActiveItem(item);
                UpdateLocationCount();
                UpdateCommands();
            });
        }

        private void engine_LocationUpdated(ILocation obj, String changedPropertyName)
        {
            ILocation location = obj;

            // The change is routed by the property name the engine passes. The branches for
            // IconResname, IsActive and Path return after their work, and names that no branch
            // knows are ignored.
            if (changedPropertyName == nameof(ILocation.DisplayName))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LocationBar.CloseLocation(location);
                });
            }

            if (changedPropertyName == nameof(ILocation.IconResname))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LocationBar.OpenLocation(location);
                });
                return;
            }

            if (changedPropertyName == nameof(ILocation.IsActive))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LocationBar.RefreshLocation(location);
                });
                return;
            }

            if (changedPropertyName == nameof(ILocation.Path))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    FolderPath = location.Path;
                    LocationBar.ProcessLocationAsync(location);
                });
                return;
            }

            // Partition changes are applied only when the changed location is the active one; for
            // any other location the callback does nothing.
            if (changedPropertyName == nameof(ILocation.Partition))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (location == _activeItem?.Location)
                    {
                        // Locations without partitions, and Partition.None, leave the combo as it
                        // is, but the location is still reprocessed below.
                        if (location.HasPartitions &&
                            location.Partition != Partition.None)
                        {
                            // The handler is detached while the combo is set from code. Otherwise
                            // cboPartition_SelectionChanged would call SwitchPartitionAsync for a
                            // partition the location already has. GoBack and GoToDirectory use the
                            // same pattern.
                            cboPartition.SelectionChanged -= cboPartition_SelectionChanged;
                            cboPartition.SelectedItem = location.Partition;
                            cboPartition.SelectionChanged += cboPartition_SelectionChanged;
                        }
                        LocationBar.ProcessLocationAsync(location);
                    }
                });
            }

        }

        private void engine_LocationDisappeared(ILocation obj)
        {
            ILocation location = obj;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Removes the location's tile and refreshes the count and commands. Unlike
                // RemoveItem, this does not change _activeItem.
                LocationBar.RemoveLocation(location);
                UpdateLocationCount();
                UpdateCommands();
            });
        }

        #endregion ====================================================================================================

        private void SetAvailabilityOfControls()
        {
            // The two conditions test ViewMode against different values, so the tab choice shows
            // either the location bar or the file tasks view, never both.
            WpfUtil.SetVisibility(this.ViewMode == StorageMode.Locations, this.LocationBar);
            WpfUtil.SetVisibility(this.ViewMode == StorageMode.FileTasks, this.FileTasksControl);

            if (_activeItem != null)
            {
                // Partition controls follow the location's HasPartitions. The selection text and
                // the second command panel show only while something is selected.
                WpfUtil.SetVisibility(
                    _activeItem.Location.HasPartitions,
                    this.sepPartition, this.tbPartition, this.cboPartition);
                WpfUtil.SetVisibility(
                    _activeItem.HasSelection(),
                    this.tbSelected, this.sepCommands, this.pnlCommands2);
                WpfUtil.SetVisibility(false, this.tbNoLocation);
            }
            else
            {
                // With no active item, every location-specific control is hidden. tbNoLocation
                // then asks the user to select an existing location or to add one, depending on
                // whether the bar has any.
                WpfUtil.SetVisibility(false, this.tbPartition, this.cboPartition, this.tbSelected, this.sepCommands, this.pnlCommands2);
                this.tbNoLocation.Text = LocationBar.HasItems() ? Constants.SelectLocation : Constants.AddLocation;
                WpfUtil.SetVisibility(true, this.tbNoLocation);
            }

            // Refreshing the count here means every caller of this method also updates the "N
            // selected" text.
            UpdateSelectedItemCount();
        }

        /// <summary>
        /// Backed by the path text box. Reads are trimmed and writes are stored as given, so "
        /// C:\data " is read back as "C:\data". Setting it does not navigate; GoToDirectory does
        /// that.
        /// </summary>
        public String FolderPath
        {
            get
            {
                return this.txtPath.Text.Trim();
            }
            set
            {
                this.txtPath.Text = value;
            }
        }

        private void cmnuFile_Opened(object sender, RoutedEventArgs e)
        {
            // Command state is refreshed first because the selection may have changed since the
            // last query, and the menu items show the result.
            UpdateCommands();

            // Headers are rewritten each time the menu opens. With no active item both checks fall
            // back to false, and the headers become "Pack" and "Import in Workflow Editor".
            this._mnuFileZip.Header = (_activeItem?.IsFileSelected() ?? false) ? "Extract" : "Pack";
            this._mnuFileImportInWorkflowEditor.Header = (_activeItem?.HasFirstExtension() ?? false)
                        ? "Edit Dataset" : "Import in Workflow Editor";
        }

        private void cmnuFolder_Opened(object sender, RoutedEventArgs e)
        {
            // The folder menu only needs the command refresh; its headers are not changed.
            UpdateCommands();
        }

        /// <summary>
        /// Each Can* property asks the active item one question and is false when no location is
        /// active. The status handler, the visibility handler and the action methods read these, so
        /// a change here affects whichever of the three use it.
        /// </summary>
        private bool CanRename => _activeItem?.CanDeleteItem() ?? false;
        private bool CanMove => _activeItem?.CanCreateOrShare() ?? false;
        private bool CanDelete => _activeItem?.CanRenameOrDownloadItem() ?? false;
        private bool CanUpload => _activeItem?.CanWriteSelectedItem() ?? false;
        private bool CanUploadFolder => _activeItem?.CanWriteSelectedFolder() ?? false;
        private bool CanUploadToRemote => _activeItem?.IsNotLocalType() ?? false;
        private bool CanDownload => _activeItem?.CanBrowseSelectedItem() ?? false;
        private bool CanDownloadFolder => _activeItem?.CanBrowseSelectedFolder() ?? false;
        private bool CanDownloadToLocal => _activeItem?.HasLocalType() ?? false;
        private bool CanCopyPath => _activeItem?.HasSelectionAccess() ?? false;
        private bool CanAddToCatalog => _activeItem?.HasTypedSelectionAccess() ?? false;
        private bool CanAddLocationToCatalog => _activeItem?.IsNonLocalType() ?? false;
        private bool CanOpenInWindowsExplorer => _activeItem?.CanCompressLocal() ?? false;
        private bool CanOpenAsLocation => _activeItem?.HasFolderAccess() ?? false;
        private bool CanOpenProjectFromServer => _activeItem?.IsPartitionWithFirstExtension() ?? false;
        private bool CanImportInWorkflowEditor => _activeItem?.IsLocalWithAccess() ?? false;
        private bool CanOpenInExplorer => _activeItem?.HasPartitionAccess() ?? false;
        private bool CanEditDataset => _activeItem?.CanUsePartitionFolder() ?? false;
        private bool CanCreateFolder => _activeItem?.CanMoveItem() ?? false;
        /// <summary>
        /// Refresh needs only an active location, not a selection.
        /// </summary>
        private bool CanRefresh => _activeItem != null;
        private bool CanGoUp => _activeItem?.HasListingError() ?? false;
        private bool CanGoBack => _activeItem?.CanLoadListing() ?? false;
        private bool CanZipFiles => _activeItem?.CanExtractSelectedItem() ?? false;
        private bool CanZipFolder => _activeItem?.CanPreviewFolder() ?? false;
        private bool CanUnzip => _activeItem?.CanSyncWithSecondExtension() ?? false;

        #region ====================================================================================================

        /// <summary>
        /// Answers each registered command's status through SetIsHandled. While the active item
        /// reports a pending action, every command gets false. Names with no case below get true.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            if (IsShowingFiles)
            {
                e.SetIsHandled(false);
                return;
            }

            // Back, Up and the two select commands test _activeItem directly, and the rest go
            // through the Can* properties. For example, with any active item and no pending
            // action, Browse, SelectAll, UnselectAll and Refresh answer true.
            switch (e.GetMessage())
            {
                case BackCommandName:
                    e.SetIsHandled(_activeItem?.CanLoadListing() ?? false);
                    return;
                case UpCommandName:
                    e.SetIsHandled(_activeItem?.HasListingError() ?? false);
                    return;
                case BrowseCommandName:
                    e.SetIsHandled(_activeItem != null);
                    return;
                case SelectAllCommandName:
                    e.SetIsHandled(_activeItem != null);
                    return;
                case UnselectAllCommandName:
                    e.SetIsHandled(_activeItem != null);
                    return;
                case RenameCommandName:
                    e.SetIsHandled(this.CanRename);
                    return;
                case MoveCommandName:
                    e.SetIsHandled(this.CanMove);
                    return;
                case DeleteCommandName:
                    e.SetIsHandled(this.CanDelete);
                    return;
                case UploadCommandName:
                    e.SetIsHandled(this.CanUpload);
                    return;
                case UploadToRemoteCommandName:
                    e.SetIsHandled(this.CanUploadToRemote);
                    return;
                case DownloadCommandName:
                    e.SetIsHandled(this.CanDownload);
                    return;
                case DownloadToLocalCommandName:
                    e.SetIsHandled(this.CanDownloadToLocal);
                    return;
                case CopyPathCommandName:
                    e.SetIsHandled(this.CanCopyPath);
                    return;
                case AddToCatalogCommandName:
                    e.SetIsHandled(this.CanAddToCatalog);
                    return;
                case AddLocationToCatalogCommandName:
                    e.SetIsHandled(this.CanAddLocationToCatalog);
                    return;
                case OpenInWindowsExplorerCommandName:
                    e.SetIsHandled(this.CanOpenInWindowsExplorer);
                    return;
                case OpenAsLocationCommandName:
                    e.SetIsHandled(this.CanOpenAsLocation);
                    return;
                case OpenProjectFromServerCommandName:
                    e.SetIsHandled(this.CanOpenProjectFromServer);
                    return;
                case ImportInWorkflowEditorCommandName:
                    e.SetIsHandled(this.CanImportInWorkflowEditor);
                    return;
                case OpenInExplorerCommandName:
                    e.SetIsHandled(this.CanOpenInExplorer);
                    return;
                case EditDatasetCommandName:
                    e.SetIsHandled(this.CanEditDataset);
                    return;
                case NewFolderCommandName:
                    e.SetIsHandled(this.CanCreateFolder);
                    return;
                case RefreshCommandName:
                    e.SetIsHandled(this.CanRefresh);
                    return;
                case GoUpCommandName:
                    e.SetIsHandled(this.CanGoUp);
                    return;
                case GoBackCommandName:
                    e.SetIsHandled(this.CanGoBack);
                    return;
                case ZipFilesCommandName:
                    e.SetIsHandled(this.CanZipFiles);
                    return;
                case ZipFolderCommandName:
                    e.SetIsHandled(this.CanZipFolder);
                    return;
                case UnzipCommandName:
                    e.SetIsHandled(this.CanUnzip);
                    return;
            }

            e.SetIsHandled(true);
        }

        /// <summary>
        /// Answers visibility through SetProceed. Commands with no case here, such as Back, Browse,
        /// Refresh and NewFolder, are left as the event arrives.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                // IsLocalLocation splits Upload from UploadToRemote, so at most one of them shows
                // for a given location. Both also need IsWriteAllowed.
                case UploadCommandName:
                    e.SetProceed(this.IsLocalLocation && (_activeItem?.IsWriteAllowed() ?? false));
                    break;
                case UploadToRemoteCommandName:
                    e.SetProceed(!this.IsLocalLocation && (_activeItem?.IsWriteAllowed() ?? false));
                    break;
                case DownloadCommandName:
                    e.SetProceed(!this.IsLocalLocation && (_activeItem?.IsBrowseAllowed() ?? false));
                    break;
                // DownloadToLocal shows only for local locations, the opposite of Download just
                // above.
                case DownloadToLocalCommandName:
                    e.SetProceed(this.IsLocalLocation);
                    break;
                case MoveCommandName:
                    e.SetProceed(_activeItem?.IsCreateAllowed() ?? false);
                    break;
                case RenameCommandName:
                    e.SetProceed(_activeItem?.CanDeleteOrUpload() ?? false);
                    break;
                case DeleteCommandName:
                    e.SetProceed(_activeItem?.CanRenameOrDownload() ?? false);
                    break;
                // Both catalog commands show only for non-local locations. With no active item
                // IsLocalLocation is false, so they count as visible.
                case AddToCatalogCommandName:
                    e.SetProceed(!this.IsLocalLocation);
                    break;
                case AddLocationToCatalogCommandName:
                    e.SetProceed(!this.IsLocalLocation);
                    break;
                case OpenInWindowsExplorerCommandName:
                    e.SetProceed(this.IsLocalLocation && (_activeItem?.IsCompressAllowed() ?? false));
                    break;
                case OpenProjectFromServerCommandName:
                    e.SetProceed(this.CanOpenProjectFromServer);
                    break;
                case ImportInWorkflowEditorCommandName:
                    e.SetProceed(this.IsLocalLocation);
                    break;
                case OpenInExplorerCommandName:
                    e.SetProceed(this.CanOpenInExplorer);
                    break;
                case EditDatasetCommandName:
                    e.SetProceed(this.CanEditDataset);
                    break;
                // Pack and unpack exclude each other: when CanUnzip is true, both zip commands are
                // hidden and only Unzip shows. For example, CanUnzip false with CanZipFiles true
                // shows ZipFiles only.
                case ZipFilesCommandName:
                    e.SetProceed(!this.CanUnzip && this.CanZipFiles);
                    break;
                case ZipFolderCommandName:
                    e.SetProceed(!this.CanUnzip && this.CanZipFolder);
                    break;
                case UnzipCommandName:
                    e.SetProceed(this.CanUnzip);
                    break;
            }
        }

        /// <summary>
        /// Runs the command named in the event. Navigation cases are awaited. The others call
        /// methods that re-check their Can* property and then open a dialog or act directly.
        /// </summary>
        private async void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case BackCommandName:
                    await this.GoBack();
                    break;
                case UpCommandName:
                    await this.GoUp();
                    break;
                case BrowseCommandName:
                    await this.PickAndGoToDirectory();
                    break;
                case SelectAllCommandName:
                    _activeItem?.BeginOperation();
                    break;
                case UnselectAllCommandName:
                    _activeItem?.EndOperation();
                    break;
                case RenameCommandName:
                    this.Rename();
                    break;
                case DeleteCommandName:
                    this.Delete();
                    break;
                case UploadCommandName:
                    this.Upload();
                    break;
                case UploadToRemoteCommandName:
                    this.UploadToRemote();
                    break;
                case DownloadCommandName:
                    this.Download();
                    break;
                case DownloadToLocalCommandName:
                    this.DownloadLocal();
                    break;
                case CopyPathCommandName:
                    this.CopyPath();
                    break;
                case AddToCatalogCommandName:
                    this.AddToCatalog();
                    break;
                case AddLocationToCatalogCommandName:
                    this.AddLocationToCatalog();
                    break;
                case OpenInWindowsExplorerCommandName:
                    this.OpenInWindowsExplorer();
                    break;
                case OpenAsLocationCommandName:
                    this.OpenAsLocation();
                    break;
                case OpenProjectFromServerCommandName:
                    this.OpenProjectFromServer();
                    break;
                case ImportInWorkflowEditorCommandName:
                    this.ImportInWorkflowEditor();
                    break;
                case OpenInExplorerCommandName:
                    this.OpenInExplorer();
                    break;
                case EditDatasetCommandName:
                    this.EditDataset();
                    break;
                case NewFolderCommandName:
                    this.CreateFolder();
                    break;
                case RefreshCommandName:
                    await this.Refresh();
                    break;
                case GoUpCommandName:
                    await this.GoUp();
                    break;
                case GoBackCommandName:
                    await this.GoBack();
                    break;
                case ZipFilesCommandName:
                    this.ZipFiles();
                    break;
                case ZipFolderCommandName:
                    this.ZipFolder();
                    break;
                case UnzipCommandName:
                    this.Unzip();
                    break;
            }
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Re-checks CanRename because the F2 gesture reaches here as well as the menus. A selected
        /// folder gets EditNameWindow, a selected file gets FileNameDialog, and any other selection
        /// gets nothing.
        /// </summary>
        private void Rename()
        {
            if (this.CanRename == false)
                return;

            if (_activeItem?.IsFolderSelected() ?? false)
            {
                EditNameWindow.ShowEditor(_activeItem, Window.GetWindow(this));
            }
            else if (_activeItem?.IsFileSelected() ?? false)
            {
                FileNameDialog.ShowForFileTarget(_activeItem, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// Re-checks CanDelete because the delete drop zone calls this directly. A selected folder
        /// opens DeleteFolderWindow, and any other selected item opens FileTaskWindow.
        /// </summary>
        private void Delete()
        {
            if (this.CanDelete == false)
                return;

            if (_activeItem?.IsFolderSelected() ?? false)
            {
                DeleteFolderWindow.ShowLocationDialog(_activeItem, Window.GetWindow(this));
            }
            else if (_activeItem?.IsItemSelected() ?? false)
            {
                FileTaskWindow.Open(_activeItem, Window.GetWindow(this));
            }
        }

        /// <summary>
        /// This and the actions below share one shape: return when the matching Can* is false,
        /// otherwise open a dialog on the active item with this control's window as owner.
        /// </summary>
        private void Download()
        {
            if (this.CanDownload == false)
                return;

            FileDownloadDialog.Show(_activeItem, Window.GetWindow(this));
        }

        private void DownloadLocal()
        {
            if (this.CanDownloadToLocal == false)
                return;

            LocationWindow.OpenLocation(_activeItem, Window.GetWindow(this));
        }

        private void Upload()
        {
            if (this.CanUpload == false)
                return;

            FileUploadWindow.Open(_activeItem, Window.GetWindow(this));
        }

        private void UploadToRemote()
        {
            if (this.CanUploadToRemote == false)
                return;

            LocationDialog2.Show(_activeItem, Window.GetWindow(this));
        }

        private void CreateFolder()
        {
            if (this.CanCreateFolder == false)
                return;

            NewFolderDialog.Open(_activeItem, Window.GetWindow(this));
        }

        private void ZipFiles()
        {
            if (this.CanZipFiles == false)
                return;

            ZipFileDialog.OpenSelection(_activeItem, Window.GetWindow(this));
        }

        private void ZipFolder()
        {
            if (this.CanZipFolder == false)
                return;

            LocationDialog3.ShowFor(_activeItem, Window.GetWindow(this));
        }

        private void Unzip()
        {
            if (this.CanUnzip == false)
                return;

            UnzipFileDialog.Open(_activeItem, Window.GetWindow(this));
        }
        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Acts only when CanGoUp holds, and then asks the active item to refresh its listing.
        /// </summary>
        private async Task GoUp()
        {
            if (this.CanGoUp)
            {
                await _activeItem?.RefreshListingAsync();
            }
        }

        /// <summary>
        /// Loads a partition from the active item. When one is returned, the combo is set without
        /// firing its handler. Commands and controls are refreshed whether or not a partition came
        /// back.
        /// </summary>
        private async Task GoBack()
        {
            if (this.CanGoBack)
            {
                Partition partition = await _activeItem?.LoadPartitionAsync();
                if (partition != null)
                {
                    cboPartition.SelectionChanged -= cboPartition_SelectionChanged;
                    cboPartition.SelectedItem = partition;
                    cboPartition.SelectionChanged += cboPartition_SelectionChanged;
                }
                UpdateCommands();
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Records the path before the picker opens and navigates only on a non-null result that
        /// differs by ordinal comparison. For example, if the box shows "C:\a" and the picker
        /// returns "C:\a", nothing happens; if it returns "C:\b", the box is set and GoToDirectory
        /// runs.
        /// </summary>
        private async Task PickAndGoToDirectory()
        {
            String selectedFolderPath = this.FolderPath;

            String pickedFolderPath = await this.PickDirectory(this.FolderPath);
            if (pickedFolderPath != null &&
                selectedFolderPath != pickedFolderPath)
            {
                this.FolderPath = pickedFolderPath;
                await this.GoToDirectory(this.FolderPath);
            }
        }

        /// <summary>
        /// Chooses the picker by location type. No active item gives an empty string, Local uses
        /// the system folder browser, ServerConnector uses FileBrowserHelper2, and browsable
        /// connector-backed locations use FileBrowserRouter. Any other case returns the given path,
        /// which PickAndGoToDirectory treats as no change.
        /// </summary>
        private async Task<String> PickDirectory(String path)
        {
            if (_activeItem == null)
            {
                return String.Empty;
            }

            if (_activeItem.Location.LocationType == LocationType.Local)
            {
                return FileDialogService.ShowFolderBrowser("Select Folder", path, Window.GetWindow(this));
            }
            else if (_activeItem.Location.LocationType == LocationType.ServerConnector)
            {
                return await FileBrowserHelper2.PickDirectoryAsync(path, this.txtPath, true);
            }

            if (_activeItem.Location is ILocationWithDataConnector locationWithDataConnector)
            {
                DataConnectorBase dataConnector = await locationWithDataConnector.GetConnectorAsync(CancellationToken.None);

                if (dataConnector != null)
                {
                    // Empty for locations without partitions, and null when the location's
                    // partition is null.
                    String partitionName = _activeItem.Location.HasPartitions ? _activeItem.Location.Partition?.Name : String.Empty;
                    ISet<FileManagerCapability> capabilities = await _activeItem.Location.GetCapabilities(CancellationToken.None);
                    // Browsing needs both a connector the router can browse and the location's
                    // CanNavigateDirectoryStructure capability. Otherwise an error is shown and
                    // the original path comes back.
                    if (FileBrowserRouter.CanBrowse(dataConnector) &&
                        capabilities.Contains(FileManagerCapability.CanNavigateDirectoryStructure))
                    {
                        String pickedFolderPath = await
                            FileBrowserRouter.BrowseAsync(
                                dataConnector,
                                FileBrowserRouter.BrowseOptions.Create()
                                                               .WithoutFileSelection()
                                                               .WithTitle(path)
                                                               .WithPath(partitionName)
                                                               .WithOwnerWindow(Window.GetWindow(this)),
                                CancellationToken.None);

                        return pickedFolderPath;
                    }
                    else
                    {
                        MessageDialogs.ShowError("The location's files cannot be browsed using a folder picker when it is connected to via a connector.", this);
                    }
                }
            }
            return path;
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// For local locations, the drive of the target path is compared case-insensitively with
        /// the current partition name. A different drive switches partition and path together,
        /// while the same drive only applies the path as a filter. Non-local locations always just
        /// filter.
        /// </summary>
        private async Task GoToDirectory(String path)
        {
            if (_activeItem?.IsLocalType() ?? false)
            {
                String drivePath = FileSystemUtil.GetDrivePath(path);
                if (StringUtil.AreStringsEqualCaseInsensitive(_activeItem?.GetPartitionName(), drivePath) == false)
                {
                    // SingleOrDefault gives null when no combo entry matches the drive and throws
                    // if more than one does. A null result is then both selected and applied.
                    Partition partition = cboPartition.Items.OfType<Partition>().SingleOrDefault(b => StringUtil.AreStringsEqualCaseInsensitive(b.Name, drivePath));
                    cboPartition.SelectionChanged -= cboPartition_SelectionChanged;
                    cboPartition.SelectedItem = partition;
                    cboPartition.SelectionChanged += cboPartition_SelectionChanged;
                    await _activeItem?.ApplyPartitionAsync(partition, path);
                }
                else
                {
                    _activeItem?.ApplyFilter(path);
                }
            }
            else
            {
                _activeItem?.ApplyFilter(path);
            }

            // Runs after either branch so commands and controls follow the new folder.
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Commands and the count are refreshed before the switch, and SetActiveItem refreshes
        /// again after it. The hint shows whenever the bar still holds any location.
        /// </summary>
        private void locationBar_SelectedItemChanged(object sender, ObjectEventArgs<LocationItem> e)
        {
            UpdateCommands();
            UpdateLocationCount();
            SetActiveItem(e.Object);
            SetHint(LocationBar.GetItems().Count > 0);
        }

        /// <summary>
        /// RemoveItem is async void, so the hint is set as soon as its first await yields, before
        /// the location is closed.
        /// </summary>
        private void locationBar_RemoveRequest(object sender, ObjectEventArgs<LocationItem> e)
        {
            RemoveItem(e.Object);
            SetHint(LocationBar.GetItems().Count > 0);
        }

        /// <summary>
        /// Reopens the tile's location through the engine, passing the connector when the location
        /// has one. The returned location is not used here.
        /// </summary>
        private async void locationBar_ConnectRequest(object sender, ObjectEventArgs<LocationItem> e)
        {
            if (e.Object.Location is ILocationWithDataConnector locationWithDataConnector)
            {
                DataConnectorBase dataConnector = await locationWithDataConnector.GetConnectorAsync(CancellationToken.None);
                await FileManagerEngineProvider.GetEngine().OpenLocation(e.Object.Location.LocationType, dataConnector, CancellationToken.None);
            }
            else
            {
                await FileManagerEngineProvider.GetEngine().OpenLocation(e.Object.Location.LocationType, CancellationToken.None);
            }
        }

        /// <summary>
        /// Drop zones are hidden first, then the drop action picks the dialog. Each dialog gets the
        /// active item and the event's location. Actions not listed only hide the zones.
        /// </summary>
        private void locationBar_FilesDrop(object sender, LocationEventArgs e)
        {
            HideDropZones();

            if (e.GetPayload() == DropAction.DownloadFiles)
            {
                DownloadConflictWindow.ShowWindow(this._activeItem, e.Location, Window.GetWindow(this));
            }
            else if (e.GetPayload() == DropAction.DownloadFolder)
            {
                ConflictDialog.Open(this._activeItem, e.Location, Window.GetWindow(this));
            }
            else if (e.GetPayload() == DropAction.UploadFiles)
            {
                UploadConflictWindow.Open(this._activeItem, e.Location, Window.GetWindow(this));
            }
            else if (e.GetPayload() == DropAction.UploadFolder)
            {
                DownloadFolderDialog.ShowDownloadDialog(this._activeItem, e.Location, Window.GetWindow(this));
            }
            else if (e.GetPayload() == DropAction.CopyListOfFiles)
            {
                FileLocationWindow.ShowFileLocation(this._activeItem, e.Location, Window.GetWindow(this));
            }
            else if (e.GetPayload() == DropAction.CopyFolder)
            {
                Control_CopyDirectory_Target.OpenWindowForItem(this._activeItem, e.Location, Window.GetWindow(this));
            }
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Folders go to FileSystemUtil.Launch and files to FileSystemUtil.ExploreFile. Nothing
        /// happens without a selection, and errors go to Global.HandleException.
        /// </summary>
        private void OpenInWindowsExplorer()
        {
            if (this.CanOpenInWindowsExplorer == false)
                return;

            try
            {
                var selectedItem = _activeItem?.GetSelectedItem();

                if (selectedItem != null)
                {
                    if (selectedItem.IsFolder)
                    {
                        FileSystemUtil.Launch(selectedItem.Path);
                    }
                    else
                    {
                        FileSystemUtil.ExploreFile(selectedItem.Path);
                    }
                }
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Switches the main window to explorer mode before opening. Local items then open as
        /// files, and remote items open as a workflow with a dataset. The guard sits inside the
        /// try, so any failure is passed to Global.HandleException.
        /// </summary>
        private async void OpenInExplorer()
        {
            try
            {
                if (this.CanOpenInExplorer == false)
                    return;

                FileListItem selectedItem = _activeItem?.GetSelectedItem();
                this.AppControl.MainWindow.AppMode = AppMode.Explorer;

                if (_activeItem?.IsLocalType() ?? false)
                {
                    await this.AppControl.MainWindow.ExplorerAppControl.OpenFileAsync(selectedItem.Path);
                }
                else if (_activeItem?.IsRemoteType() ?? false)
                {
                    await this.AppControl.MainWindow.ExplorerAppControl.OpenWorkflowWithDatasetAsync(selectedItem.Path, null, null);
                }
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Opens a second location of the same type, with the same connector when there is one, and
        /// copies the partition when the source has partitions. It then points the new location at
        /// the selected folder's path. It returns quietly when there is no selection or location.
        /// </summary>
        private async void OpenAsLocation()
        {
            if (this.CanOpenAsLocation == false)
                return;

            FileListItem selectedItem = _activeItem?.GetSelectedItem();
            if (selectedItem == null)
            {
                return;
            }
            ILocation location = _activeItem?.Location;
            if (location == null)
            {
                return;
            }

            try
            {
                ILocation locationNew;
                if (location is ILocationWithDataConnector locationWithDataConnector)
                {
                    DataConnectorBase dataConnector = await locationWithDataConnector.GetConnectorAsync(CancellationToken.None);

                    locationNew = await FileManagerEngineProvider.GetEngine().OpenLocation(
                        location.LocationType, dataConnector, CancellationToken.None);
                }
                else
                {
                    locationNew = await FileManagerEngineProvider.GetEngine().OpenLocation(
                        location.LocationType, CancellationToken.None);
                }

                if (location.HasPartitions)
                {
                    await locationNew.ChangePartition(location.Partition, CancellationToken.None);
                }
                // Assigned after the partition change has completed, so the path is set on a
                // location already in the copied partition.
                locationNew.Path = selectedItem.Path;
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Builds a catalog entry for the selected file or folder and opens its window. The entry's
        /// parent is the catalog id currently selected in the explorer.
        /// </summary>
        public async void AddToCatalog()
        {
            if (this.CanAddToCatalog == false)
            {
                return;
            }

            FileListItem selectedItem = _activeItem?.GetSelectedItem();
            if (selectedItem == null)
            {
                return;
            }
            ILocation location = _activeItem?.Location;
            if (location == null)
            {
                return;
            }

            CatalogResultType catalogResultType = selectedItem.IsFolder ? CatalogResultType.Folder : CatalogResultType.File;
            var catalogItem = new CatalogItem(catalogResultType);
            catalogItem.Name = selectedItem.Name;
            catalogItem.ParentId = AppControl.MainWindow.ExplorerAppControl.GetSelectedCatalogId();
            if (selectedItem.IsFolder)
            {
                // The cast expects a CatalogItem built as Folder to carry a FolderResult; the file
                // branch expects a FileResult in the same way.
                FolderResult result = catalogItem.Result as FolderResult;
                // ServerConnector locations are stored with the Local source and no connector
                // name. Others get the Connector source plus the connector's name when one is
                // found. OpenLocationFromCatalog reads these fields back the same way.
                if (location.LocationType == LocationType.ServerConnector)
                {
                    result.Source = StaticFolderResultSource.Local;
                }
                else
                {
                    result.Source = StaticFolderResultSource.Connector;
                    DataConnectorBase dataConnector = await (location as ILocationWithDataConnector).GetConnectorAsync(CancellationToken.None);
                    if (dataConnector != null)
                    {
                        result.ConnectorName = dataConnector.Name;
                    }
                }
                result.FolderPath = selectedItem.Path;
            }
            else
            {
                FileResult result = catalogItem.Result as FileResult;
                if (location.LocationType == LocationType.ServerConnector)
                {
                    result.Source = StaticFileResultSource.Local;
                }
                else
                {
                    result.Source = StaticFileResultSource.Connector;
                    DataConnectorBase dataConnector = await (location as ILocationWithDataConnector).GetConnectorAsync(CancellationToken.None);
                    if (dataConnector != null)
                    {
                        result.ConnectorName = dataConnector.Name;
                    }
                }
                result.FilePath = selectedItem.Path;
            }
            // A partition is recorded only when the location has partitions and one other than
            // Partition.None is chosen. Without it, OpenLocationFromCatalog falls back to the
            // connector's default partition.
            if (location.HasPartitions &&
                location.Partition != Partition.None)
            {
                catalogItem.Configuration = new ItemWithPartitionConfiguration
                {
                    PartitionName = location.Partition.Name
                };
            }
            CatalogOperations.ApplyIconName(catalogItem);
            MainTabsControl.OpenCatalogItemWindow(catalogItem);
        }

        /// <summary>
        /// Like AddToCatalog, but the entry is always a folder for the whole location at its
        /// current Path, with the same source and partition rules.
        /// </summary>
        private async void AddLocationToCatalog()
        {
            if (this.CanAddLocationToCatalog == false)
            {
                return;
            }

            ILocation location = _activeItem?.Location;

            if (location == null)
            {
                return;
            }

            var catalogItem = new CatalogItem(CatalogResultType.Folder);
            // Falls back to the display name when the folder name is blank.
            catalogItem.Name = String.IsNullOrWhiteSpace(location.FolderName)
                                    ? location.DisplayName
                                    : location.FolderName;
            FolderResult result = catalogItem.Result as FolderResult;
            if (location.LocationType == LocationType.ServerConnector)
            {
                result.Source = StaticFolderResultSource.Local;
            }
            else
            {
                result.Source = StaticFolderResultSource.Connector;
                DataConnectorBase dataConnector = await (location as ILocationWithDataConnector).GetConnectorAsync(CancellationToken.None);
                if (dataConnector != null)
                {
                    result.ConnectorName = dataConnector.Name;
                }
            }
            result.FolderPath = location.Path;
            if (location.HasPartitions &&
                location.Partition != Partition.None)
            {
                catalogItem.Configuration = new ItemWithPartitionConfiguration
                {
                    PartitionName = location.Partition.Name
                };
            }
            CatalogOperations.ApplyIconName(catalogItem);
            MainTabsControl.OpenCatalogItemWindow(catalogItem);
        }

        /// <summary>
        /// Switches to the workflow editor and hides its home screen, then opens the selected
        /// item's path as a project.
        /// </summary>
        private void OpenProjectFromServer()
        {
            if (this.CanOpenProjectFromServer == false)
                return;

            AppControl.MainWindow.AppMode = AppMode.WorkflowEditor;
            AppControl.MainWindow.WorkflowAppControl.HideHomeScreen(true);

            AppControl.MainWindow.WorkflowAppControl.OpenProjectFromServer(_activeItem.GetSelectedItem().Path);
        }

        private void ImportInWorkflowEditor()
        {
            if (this.CanImportInWorkflowEditor == false)
                return;

            try
            {
                // Paths come from the active item's tags. The mode switches only when
                // FileSystemActionHelper reports they can be opened, so a set that cannot be
                // opened leaves the screen as it is.
                String[] paths = _activeItem?.GetTags().ToArray();
                if (FileSystemActionHelper.CanFolderOrFilesBeOpened(paths))
                {
                    AppControl.MainWindow.AppMode = AppMode.WorkflowEditor;
                    AppControl.MainWindow.WorkflowAppControl.HideHomeScreen(true);
                    AppControl.MainWindow.WorkflowAppControl.HandleFilesDrop(paths);
                }
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Remote items open read-only, and only when a space is selected and the path is
        /// non-empty. Local items open in the editor when the path is non-empty. In both cases the
        /// listing is refreshed afterwards, and errors are shown with the exception text.
        /// </summary>
        private async void EditDataset()
        {
            if (this.CanEditDataset == false)
                return;

            try
            {
                if (_activeItem?.IsRemoteType() ?? false)
                {
                    String path = _activeItem?.GetSelectedItem()?.Path;
                    if (ServerLinkManager.GetSelectedSpaceId().IsNone == false && String.IsNullOrEmpty(path) == false)
                    {
                        DatasetEditorWindow.ViewFileReadOnly(path, Window.GetWindow(this));
                        await this.Refresh();
                    }
                }
                else if (_activeItem?.IsLocalType() ?? false)
                {
                    String path = _activeItem?.GetSelectedItem()?.Path;
                    if (String.IsNullOrEmpty(path) == false)
                    {
                        DatasetEditorWindow.OpenFileEditor(path, Window.GetWindow(this));
                        await this.Refresh();
                    }
                }
            }
            catch (Exception exc)
            {
                MessageDialogs.ShowError("Error editing dataset: " + exc.Message, this);
            }
        }

        /// <summary>
        /// Clipboard.SetText throws on a null string and can throw while another process holds the
        /// clipboard; both cases are passed to Global.HandleException.
        /// </summary>
        private void CopyPath()
        {
            if (this.CanCopyPath == false)
                return;

            try
            {
                var selectedItem = _activeItem?.GetSelectedItem();

                if (selectedItem != null)
                {
                    Clipboard.SetText(selectedItem.Path);
                }
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Opens a server-connector location through the engine, sets its path and mirrors it in
        /// the path box. It does not select or list the location itself.
        /// </summary>
        public async Task OpenServerFolder(String path)
        {
            try
            {
                ILocation selectedLocation = await FileManagerEngineProvider.GetEngine().OpenLocation(LocationType.ServerConnector, CancellationToken.None);
                selectedLocation.Path = path;

                this.FolderPath = selectedLocation.Path;
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Splits the path, so "a\b\report.csv" becomes "a\b" and "report.csv", and opens a server
        /// location at the folder. It then lists the active item, selects the file by name and runs
        /// Download, which re-checks CanDownload. The listing and selection act on whichever item
        /// is active at that moment.
        /// </summary>
        public async Task DownloadServerFile(String path)
        {
            try
            {
                String folderPath = Path.GetDirectoryName(path);
                String fileName = Path.GetFileName(path);
                ILocation selectedLocation = await FileManagerEngineProvider.GetEngine().OpenLocation(LocationType.ServerConnector, CancellationToken.None);
                selectedLocation.Path = folderPath;
                this.FolderPath = selectedLocation.Path;

                await _activeItem?.GetListingState().ListAsync();
                _activeItem?.GetListingState().SelectItemByName(fileName);
                this.Download();
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        /// <summary>
        /// Reverses AddToCatalog for folder entries. The Local source opens a server-connector
        /// location. Other sources look the connector up by name, check that the file manager
        /// supports it, and open the location type mapped from it. Any failure is logged and then
        /// shown.
        /// </summary>
        public async Task OpenLocationFromCatalog(CatalogItem asset)
        {
            try
            {
                DataConnectorBase dataConnector = null;
                var item = asset.Result as FolderResult;
                // Non-folder entries raise an exception that the catch below reports.
                if (item == null)
                {
                    throw new Exception("Invalid asset response!");
                }

                ILocation location;
                if (item.Source == StaticFolderResultSource.Local)
                {
                    location = await FileManagerEngineProvider.GetEngine().OpenLocation(LocationType.ServerConnector, CancellationToken.None);
                }
                else
                {
                    DataConnectorCollection dataConnectorCollection = DataConnectorRepositoryManager.GetDataConnectorCollection();
                    if (dataConnectorCollection != null)
                    {
                        dataConnector = dataConnectorCollection.FindByKey(item.ConnectorName);
                        if (dataConnector == null)
                        {
                            throw new Exception("Data connector '" + StringUtil.InDoubleQuotes(item.ConnectorName) + "' cannot be found!");
                        }
                        if (!ActionIcons.IsSupportedByFileManager(dataConnector))
                        {
                            throw new Exception("Data connector '" + StringUtil.InDoubleQuotes(item.ConnectorName) + "' is not supported!");
                        }
                    }
                    // If no location type is mapped, .Value throws and the catch below reports it.
                    LocationType? locationType = ActionIcons.GetLocationType(dataConnector);
                    location = await FileManagerEngineProvider.GetEngine().OpenLocation(locationType.Value, dataConnector, CancellationToken.None);
                }

                if (location.HasPartitions)
                {
                    var parameter = asset.Configuration as ItemWithPartitionConfiguration;
                    var partitionName = parameter?.PartitionName;
                    // For example, an entry with no partition name and a connector whose
                    // DefaultPartition is "main" selects the partition named "main". The match is
                    // exact and case-sensitive. A miss raises one of two errors, depending on
                    // whether any name was found.
                    if (String.IsNullOrWhiteSpace(partitionName))
                    {
                        var helper = dataConnector as IHasDefaultPartition;
                        if (helper != null)
                        {
                            partitionName = helper.DefaultPartition;
                        }
                    }
                    Partition[] partitions = await location.GetPartitions(CancellationToken.None);
                    Partition partition = partitions.SingleOrDefault(b => b.Name == partitionName);
                    if (partition == null)
                    {
                        if (String.IsNullOrWhiteSpace(partitionName))
                        {
                            throw new Exception("No partitions are identified in data connector '" + StringUtil.InDoubleQuotes(dataConnector?.Name) + "'!");
                        }
                        throw new Exception("Partition '" + StringUtil.InDoubleQuotes(partitionName) +
                                            "' is not identified in data connector '" + StringUtil.InDoubleQuotes(dataConnector?.Name) + "'!");
                    }
                    await location.ChangePartition(partition, CancellationToken.None);
                }
                // Set after any partition change, then copied into the path box.
                location.Path = item.FolderPath;
                this.FolderPath = location.Path;
            }
            catch (Exception exc)
            {
                Loggers.App.Error(exc, "Error encountered while opening folder from catalog");
                MessageDialogs.ShowError("Error encountered while opening folder from catalog: " + exc.Message, this);
            }
        }

        /// <summary>
        /// Derives the partition from the path's drive, then asks the engine to reuse a matching
        /// local location or open one at that path.
        /// </summary>
        public async Task GetOrOpenLocalLocation(String path)
        {
            try
            {
                String drivePath = FileSystemUtil.GetDrivePath(path);
                Partition partition = LocalFileSystemLocation.PartitionForDrive(drivePath);
                var parameterBag = OpenLocationOptions.ForPath(path)
                                                      .WithPartition(partition.Name);
                await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(LocationType.Local, parameterBag, CancellationToken.None);
            }
            catch (Exception exc)
            {
                Global.HandleException(exc);
            }
        }

        public void SelectLocation(ILocation location)
        {
            LocationBar.SelectLocation(location);
        }

        /// <summary>
        /// Refreshes only when the given location is the active one; == on the interface compares
        /// references.
        /// </summary>
        public async Task RefreshLocation(ILocation location)
        {
            if (_activeItem?.Location == location)
            {
                await this.Refresh();
            }
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Reads and writes the tab selector's index as a StorageMode; setting it selects that tab.
        /// </summary>
        public StorageMode ViewMode
        {
            get
            {
                return (StorageMode)this.tsView.SelectedIndex;
            }
            set
            {
                this.tsView.SelectedIndex = (Int32)value;
            }
        }

        /// <summary>
        /// Highlights the delete drop zone while a drag is over it, and the leave handler clears
        /// it.
        /// </summary>
        private void dzDelete_DragEnter(object sender, DragEventArgs e)
        {
            dzDelete.IsHighlighted = true;
        }

        private void dzDelete_DragLeave(object sender, DragEventArgs e)
        {
            dzDelete.IsHighlighted = false;
        }

        /// <summary>
        /// Deletes the active item's current selection rather than the drag data; Delete re-checks
        /// CanDelete.
        /// </summary>
        private void dzDelete_Drop(object sender, DragEventArgs e)
        {
            this.HideDropZones();
            Delete();
        }

        /// <summary>
        /// Undoes what lvwItems_ItemsDragStarting shows: the delete zone is hidden, the
        /// open-location button returns, the tiles are reset and both app bar drop hints are
        /// hidden.
        /// </summary>
        private void HideDropZones()
        {
            WpfUtil.SetVisibility(false, this.dzDelete);
            WpfUtil.SetVisibility(true, this.btnOpenLocation);

            LocationBar.UpdateAllTiles();
            AppControl.MainWindow.AppBar.HideFileManagerDropHint();
            AppControl.MainWindow.AppBar.HideExplorerDropHint();
        }

        /// <summary>
        /// A tab switch changes which of LocationBar and FileTasksControl is shown and which
        /// commands apply.
        /// </summary>
        private void tsView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        private void btnOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            ILocation availableLocation = LocationDialog.ShowLocationDialog(Window.GetWindow(this));
            this.SelectLocation(availableLocation);
        }

        /// <summary>
        /// Switches partition from the combo. Code that sets the combo detaches this handler first,
        /// so switches here follow the user's choices rather than values set from code.
        /// </summary>
        private async void cboPartition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await _activeItem?.SwitchPartitionAsync(cboPartition.SelectedItem as Partition);
        }

        /// <summary>
        /// Shows the item's view in place of the active one (the reverse of what RemoveItem does when the active
        /// item is removed): the list view handlers move to the new item, and the folder path follows its location.
        /// </summary>
        private void SetActiveItem(LocationItem item)
        {
            // The old item is detached before the field changes, so its listing events stop
            // reaching this control and it gives back the shared context menus.
            UnsubscribeListView(_activeItem);
            _activeItem = item;
            SubscribeListView(_activeItem);
            // The shown view and the path box follow the new item; with null, the view is cleared
            // and the path becomes empty.
            this.bdrView.Child = _activeItem?.GetLocationModel();
            this.FolderPath = _activeItem?.Location.Path ?? String.Empty;

            UpdateCommands();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Attaches this control's handlers and the two context menus to an item's listing. Every
        /// handler added here is removed in UnsubscribeListView, and the two methods must stay in
        /// step or a former item keeps calling into this control.
        /// </summary>
        private void SubscribeListView(LocationItem location)
        {
            LocationBrowser lvw = location?.GetListingState();
            if (lvw != null)
            {
                lvw.AddLocationChangedHandler(lvwItems_FolderChanged);
                lvw.AddSelectionChangedHandler(lvwItems_SelectionChanged);
                lvw.ListingStarted += lvwItems_ShowFilesStarted;
                lvw.ListingFailed += lvwItems_ShowFilesError;
                lvw.ListingCompleted += lvwItems_ShowFilesCompleted;
                lvw.AddDragDataHandler(lvwItems_ItemsDragStarting);
                lvw.AddDragCompletedHandler(lvwItems_ItemsDragCompleted);

                lvw.SetFileContextMenu(_cmnuFile);
                lvw.SetFolderContextMenu(_cmnuFolder);
            }
        }

        private void UnsubscribeListView(LocationItem location)
        {
            LocationBrowser lvw = location?.GetListingState();
            if (lvw != null)
            {
                lvw.RemoveLocationChangedHandler(lvwItems_FolderChanged);
                lvw.RemoveSelectionChangedHandler(lvwItems_SelectionChanged);
                lvw.ListingStarted -= lvwItems_ShowFilesStarted;
                lvw.ListingFailed -= lvwItems_ShowFilesError;
                lvw.ListingCompleted -= lvwItems_ShowFilesCompleted;
                lvw.RemoveDragDataHandler(lvwItems_ItemsDragStarting);
                lvw.RemoveDragCompletedHandler(lvwItems_ItemsDragCompleted);
                lvw.SetFileContextMenu(null);
                lvw.SetFolderContextMenu(null);
            }
        }

        /// <summary>
        /// A selection change refreshes commands, visible controls and, through
        /// SetAvailabilityOfControls, the selected count.
        /// </summary>
        private void lvwItems_SelectionChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Navigation inside the listing updates the path box from the location's Path.
        /// </summary>
        private void lvwItems_FolderChanged(object sender, EventArgs e)
        {
            FolderPath = _activeItem?.Location.Path;
            UpdateCommands();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// The hint is hidden while a listing runs and after it fails, and shown after it
        /// completes; SetHint picks the text.
        /// </summary>
        private void lvwItems_ShowFilesStarted(object sender, EventArgs e)
        {
            UpdateCommands();
            SetHint(false);
        }

        /// <summary>
        /// After a listing completes, the active item is told to refresh, and the count and
        /// commands follow.
        /// </summary>
        private void lvwItems_ShowFilesCompleted(object sender, EventArgs e)
        {
            _activeItem?.NotifyRefresh();
            UpdateSelectedItemCount();
            UpdateCommands();
            SetHint(true);
        }

        private void lvwItems_ShowFilesError(object sender, EventArgs e)
        {
            UpdateCommands();
            SetHint(false);
        }

        /// <summary>
        /// Prepares drop targets when items are dragged from the listing, judged by one dragged
        /// item. A drag without an ArrayList payload, with an empty list, or with a first entry
        /// that is not a FileListItem changes nothing.
        /// </summary>
        private void lvwItems_ItemsDragStarting(object sender, ObjectEventArgs<DataObject> e)
        {
            if (_activeItem == null)
                return;

            if (e.Object.GetDataPresent(typeof(ArrayList)) == false)
                return;

            var paths = (ArrayList)e.Object.GetData(typeof(ArrayList));

            // True only for a mixed drag that holds at least one folder and at least one file.
            Boolean hasFolders = paths.OfType<FileListItem>().Any(b => b.IsFolder)
                                 && paths.OfType<FileListItem>().Any(b => b.IsFolder == false);
            FileListItem listItem;
            if (!CollectionUtil.IsListNullOrEmpty(paths))
            {
                listItem = paths[0] as FileListItem;
                if (listItem == null)
                    return;

            }
            else
            {
                return;

            }
            // In a mixed drag the first file stands in for the whole drag, so it is handled as a
            // file drag. For example, [folder A, file b.txt] uses b.txt, and the zone reads
            // "Delete above file".
            if (hasFolders)  // includes both folders and files
            {
                listItem = paths.OfType<FileListItem>().FirstOrDefault(b => b.IsFolder == false);
            }

            // A drag always switches to the locations tab, where the tiles and the drop zone are.
            this.ViewMode = StorageMode.Locations;
            if (this.CanDelete)
            {
                WpfUtil.SetVisibility(true, this.dzDelete);
                WpfUtil.SetVisibility(false, this.btnOpenLocation);
                this.dzDelete.Text = listItem.IsFolder ? "Move to Recycle Bin" : "Delete above file";
            }

            // File drags adjust tiles by the upload, refresh and download checks. Folder drags
            // below use the folder checks and skip server-connector locations in the download
            // case.
            if (listItem.IsFolder == false)
            {
                if ((_activeItem?.IsLocalType() ?? false) && this.CanUpload)
                {
                    LocationBar.RefreshNonDriveTiles();
                }
                if (_activeItem?.IsRefreshAllowed() ?? false)
                {
                    LocationBar.ExpandOtherTiles(_activeItem?.Location);
                }
                else if (_activeItem?.IsLocalType() == false && this.CanDownload)
                {
                    LocationBar.StartDriveTiles();
                }
            }

            if (listItem.IsFolder)
            {
                if (_activeItem?.IsPropertiesAllowed() ?? false)
                {
                    LocationBar.CollapseOtherTiles(_activeItem?.Location);
                }
                if ((_activeItem?.IsLocalType() ?? false) && this.CanUploadFolder)
                {
                    LocationBar.RefreshOtherTiles();
                }

                if (_activeItem?.IsLocalType() == false &&
                    this.CanDownloadFolder && (_activeItem?.Location?.LocationType != LocationType.ServerConnector))
                {
                    LocationBar.StopDriveTiles();
                }
            }

            // Local drags show the explorer drop hint when the file-drop data can be opened.
            // Non-local drags show the file manager hint only when exactly one item is selected.
            if (_activeItem?.IsLocalType() ?? false)
            {
                if (e.Object.GetDataPresent(DataFormats.FileDrop) &&
                    FileSystemActionHelper.CanFolderOrFilesBeOpened(((String[])e.Object.GetData(DataFormats.FileDrop))))
                {
                    AppControl.MainWindow.AppBar.ShowExplorerDropHint(paths);
                }
            }
            else if (_activeItem?.IsLocalType() == false)
            {
                if (_activeItem?.GetSelectionCount() == 1)
                {
                    AppControl.MainWindow.AppBar.ShowFileManagerDropHint();
                }
            }
        }

        private void lvwItems_ItemsDragCompleted(object sender, EventArgs e)
        {
            HideDropZones();
        }

        /// <summary>
        /// A pending action on the active item turns every command's status to false in the status
        /// handler.
        /// </summary>
        private Boolean IsShowingFiles => _activeItem?.HasPendingAction() ?? false;

        /// <summary>
        /// False with no active item, which hides Upload and shows the catalog commands in the
        /// visibility handler.
        /// </summary>
        private Boolean IsLocalLocation => _activeItem?.IsLocalType() ?? false;

        /// <summary>
        /// Closes the location in the engine first. Only if it was the active item is the view
        /// cleared, its handlers and menus detached and its listing reset. The field is set to null
        /// last, after UnsubscribeListView has used it.
        /// </summary>
        private async void RemoveItem(LocationItem item)
        {
            await FileManagerEngineProvider.GetEngine().CloseLocation(item.Location, CancellationToken.None);

            if (_activeItem == item)
            {
                UnsubscribeListView(_activeItem);
                this.bdrView.Child = null;
                this.FolderPath = String.Empty;
                item?.ResetListing();
                _activeItem = null;
            }

            UpdateCommands();
            SetAvailabilityOfControls();
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        /// <summary>
        /// Empty with no active item; otherwise, for example, "3 selected", and a count of 0 shows
        /// "0 selected".
        /// </summary>
        private void UpdateSelectedItemCount()
        {
            Int32? selectedItemCount = _activeItem?.GetSelectionCount();
            this.tbSelected.Text = selectedItemCount == null ? String.Empty : String.Format("{0} selected", selectedItemCount);
        }

        /// <summary>
        /// Tab 0 shows "Locations" with the count in brackets when the bar has items, for example
        /// "Locations (3)", and just "Locations" when it has none.
        /// </summary>
        private void UpdateLocationCount()
        {
            var tabLocationsCountText = "Locations" + (LocationBar.GetItems().Count > 0 ? String.Format(" ({0})", LocationBar.GetItems().Count) : String.Empty);
            this.tsView.SetButtonContent(0, tabLocationsCountText);
        }

        /// <summary>
        /// Updates tab 1 the same way from FileTasksControl, for example "File Tasks (2)" or just
        /// "File Tasks".
        /// </summary>
        public void UpdateOperationCount()
        {
            var tabOperationsCountText = "File Tasks" + (FileTasksControl.GetItemCount() > 0 ? String.Format(" ({0})", FileTasksControl.GetItemCount()) : String.Empty);
            this.tsView.SetButtonContent(1, tabOperationsCountText);
        }

        /// <summary>
        /// Shown only when requested and a location is active. Local locations get the
        /// select-location text, and others get the select-file-or-folder text.
        /// </summary>
        private void SetHint(Boolean isVisible)
        {
            if (isVisible && _activeItem != null)
            {
                if (_activeItem?.IsLocalType() ?? false)
                {
                    this.lblInfo.Text = "Please select a location";
                }
                else
                {
                    this.lblInfo.Text = "Please select a file or folder to work with";
                }
                WpfUtil.SetVisibility(true, this.lblInfo);
            }
            else
            {
                WpfUtil.SetVisibility(false, this.lblInfo);
            }
        }

        #endregion ====================================================================================================

        #region ====================================================================================================

        public void ReadSettings()
        {
        }

        /// <summary>
        /// Locations are saved only after InitializeService has started the engine successfully.
        /// </summary>
        public void SaveSettings()
        {
            if (_isServiceInitialized)
            {
                FileManagerEngineProvider.SaveLocations(CancellationToken.None);
            }
        }

        #endregion ====================================================================================================
    }
}
