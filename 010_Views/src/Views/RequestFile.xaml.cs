/*
 * Lets the user pick a destination for an upload, either a data connector with an optional
 * partition or a server path, along with a conflict policy, then starts the upload and shows its
 * progress, conflicts and failure. The static Open methods build the window and hand it the
 * selected file paths and names before it is shown. OnStarted is the single place that recomputes
 * which controls are visible and is called again after every mode change, partition query, failure
 * or new task. RefreshPartitions queries partitions asynchronously and uses _refreshPartitionsCts,
 * shared with CancelPartitionQuerying, so a newer query or a switch to server mode cancels an
 * older one. CreateFileTask validates the choices and passes the window itself to
 * FileOperationService.UploadFilesAsync, which can read the public getters for paths, names,
 * partition, server path and conflict option.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class FileUploadWindow : FileTaskWindowBase
    {
        #region Private fields

        /// <summary>
        /// Allows to cancel asynchronous partition querying
        /// </summary>
        private CancellationTokenSource _refreshPartitionsCts;

        /// <summary>
        /// True while a partition query started by RefreshPartitions is in flight; OnStarted reads
        /// it to keep the path browse action disabled until the query settles.
        /// </summary>
        private bool _isLoadingPartitions;

        /// <summary>
        /// Paths and names of the files to upload; Open sets them before the window is shown, and
        /// RunOnLoaded reads the names, so they are expected to be filled before loading.
        /// </summary>
        private List<string> _selectedPaths = new List<string>();
        private List<string> _selectedNames = new List<string>();

        #endregion

        #region ctor

        public FileUploadWindow()
        {
            InitializeComponent();

            // These two callbacks decide which connectors the combo box offers, so only connectors
            // the file manager supports can be picked as a destination.
            ConnectorComboBox.ExternalIsMatchCallback = ActionIcons.IsSupportedByFileManager;

            ConnectorComboBox.ExternalMappingIsMatchCallback = ActionIcons.IsCloudConnector;

            ConnectorComboBox.Initialize(string.Empty, null, null, false, false);

            ServerStatus.Initialize();

            // The browse action on the path input runs ResolvePathAsync, which branches on the
            // current location source each time it is clicked.
            ServerPathInput.ConfigureAsyncAction(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)),
                ResourceStrings.ResolveString(548614936),
                ResolvePathAsync);

            // Fail is left out, so the user can choose only policies that resolve
            // existing files without failing the upload.
            ConflictPolicy.SetEnumOptionsExcept(new[] { OnUploadedFileExists.Fail });

            // Checking the radio here can fire OnDataConnectorModeChecked if the handler is
            // already wired, which starts the first partition query.
            SetLocationSource(LocationSource.DataConnector);

            LocationNameBox.AddCopyButton(null, false);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the list itself, not a copy, so callers see later calls to SetSelectedPaths only
        /// if they ask again.
        /// </summary>
        public List<string> GetSelectedPaths()
        {
            return _selectedPaths;
        }

        public OnUploadedFileExists GetConflictOption()
        {
            return ConflictPolicy.GetSelectedEnum<OnUploadedFileExists>();
        }

        public void SetSelectedPaths(List<string> selectedPaths)
        {
            _selectedPaths = selectedPaths;
        }

        public List<string> GetSelectedNames()
        {
            return _selectedNames;
        }

        public void SetSelectedNames(List<string> selectedNames)
        {
            _selectedNames = selectedNames;
        }

        /// <summary>
        /// Fills the header and status text once the window is loaded, then runs OnStarted so the
        /// initial visibility matches the current state.
        /// </summary>
        protected override void RunOnLoaded()
        {
            LocationHeader.ShowLocation(Location);
            StatusPanel.ShowImages(ResourceStrings.ResolveString(548518056), 7);

            // For three names, the status line is the resolved prefix followed by
            // ContractsUtil.QuantityString(3, ...); with one name, the single file name is shown
            // as the second text instead. This branch indexes the first name, so it relies on at
            // least one name being set.
            if (GetSelectedNames().Count > 1)
            {
                StatusPanel.SetTexts(
                    ResourceStrings.ResolveString(548516066)
                    + ContractsUtil.QuantityString(GetSelectedNames().Count, ResourceStrings.ResolveString(548655183)),
                    string.Empty);
            }
            else
            {
                StatusPanel.SetTexts(ResourceStrings.ResolveString(548516171), GetSelectedNames()[0]);
            }

            OnStarted();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns false to stop CreateFileTask before any task is created; each mode checks only
        /// its own requirement.
        /// </summary>
        private bool CheckSelections()
        {
            // ValidateRequired returning false stops the upload; the combo box is left to
            // report the reason.
            if (GetLocationSource() == LocationSource.DataConnector
                && !ConnectorComboBox.ValidateRequired(ResourceStrings.ResolveString(548551038), null))
            {
                return false;
            }

            // Server mode needs a live server link; any other connection state shows an error and
            // blocks the upload.
            if (GetLocationSource() == LocationSource.Server
                && ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548519488), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes all visibility from CanCancel(), IsStopped(), the location source and the
        /// partition state, so any handler that changes one of these calls it again afterwards.
        /// </summary>
        protected override void OnStarted()
        {
            // When CanCancel() and IsStopped() both return false, the mode and connector controls
            // and the hint show; when CanCancel() is true and the window is not stopped, the
            // transfer panel shows instead.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), ModeBorder, ConnectorGrid);
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), HintLabel);
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), TransferPanel);
            WpfUtil.SetVisibility(IsStopped(), LocationNameBox, DismissButton);
            WpfUtil.SetVisibility(!IsStopped(), LocationHeader, StatusPanel);

            UpdateButtonLabel(CloseButton);

            WpfUtil.SetVisibility(GetLocationSource() == LocationSource.DataConnector, ConnectorComboBox);
            // The partition controls appear only in connector mode and only once a query has put
            // items into the list.
            WpfUtil.SetVisibility(
                GetLocationSource() == LocationSource.DataConnector && PartitionList.HasItems,
                PartitionLabel,
                PartitionList);

            if (GetLocationSource() != LocationSource.DataConnector)
            {
                WpfUtil.SetVisibility(false, ConnectorNote, PathEditor);
            }
            else
            {
                UpdateConnectorNote();
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(PathEditor.Text), PathEditor);
            }

            // && binds tighter than ||, so the browse action is on in server mode, or in connector
            // mode once a connector is chosen and no partition query is running.
            ServerPathInput.SetActionEnabled(
                GetLocationSource() == LocationSource.Server || DataConnector != null && !_isLoadingPartitions);
        }

        /// <summary>
        /// Puts the failure text into the name box, which OnStarted makes visible because the
        /// window then counts as stopped.
        /// </summary>
        protected override void OnFailed(string message)
        {
            LocationNameBox.Text = message;
            OnStarted();
        }

        protected override void OnStatusMessage(string message)
        {
            StatusPanel.SetTexts(message, string.Empty);
        }

        /// <summary>
        /// The conflict panel is shown only if ShowConflict left choices to pick from.
        /// </summary>
        protected override void OnWaitingForInput(FileTask task)
        {
            ConflictChoices.ShowConflict(task);
            WpfUtil.SetVisibility(ConflictChoices.HasChoices(), ConflictChoices);
        }

        protected override void ApplyProgress(IFileTaskProgress progress)
        {
            ApplyProgress(TransferPanel, progress);
        }

        /// <summary>
        /// The note is shown when either the connector's note or its documentation link is
        /// non-empty; with no connector both are cleared and the note hides.
        /// </summary>
        private void UpdateConnectorNote()
        {
            var dataConnector = DataConnector;
            ConnectorNote.Note = dataConnector != null ? dataConnector.Note : string.Empty;
            ConnectorNote.SetLink(dataConnector?.DocumentationLink);

            WpfUtil.SetVisibility(
                !string.IsNullOrEmpty(ConnectorNote.Note) ||
                !string.IsNullOrEmpty(ConnectorNote.GetUrl())
                , ConnectorNote);
        }

        /// <summary>
        /// Passing null clears the error shown on the path editor; OnStarted then shows or hides
        /// the editor by whether it has text.
        /// </summary>
        private void ReportErrorOnRequestFileTaskProgress(Exception? error)
        {
            PathEditor.ShowError(error, null, string.Empty);
            OnStarted();
        }

        /// <summary>
        /// Async void so event handlers can call it without awaiting; every exception except
        /// cancellation is caught and shown, so none escapes to the dispatcher.
        /// </summary>
        private async void RefreshPartitions()
        {
            var locationType = GetLocationType();
            // Without a location type there is nothing to query, and the list and busy state are
            // left as they are.
            if (locationType == null)
            {
                return;
            }

            _isLoadingPartitions = true;
            // Cancels the previous query before a new source replaces it, so at most one query is
            // effectively live.
            CancelPartitionQuerying();
            WpfUtil.SetVisibility(true, BusyIndicator);
            BusyIndicator.StartAnimation();

            // The local copy is what the finally block compares against, letting it tell whether a
            // newer query has replaced this one.
            var cts = _refreshPartitionsCts = new CancellationTokenSource();
            try
            {
                Partition[] partitions;
                // Local locations are queried without a connector; every other type passes the
                // selected connector.
                if (locationType.Value == LocationType.Local)
                {
                    partitions =
                        await FileManagerEngineProvider
                            .GetEngine()
                            .QueryPartitions(locationType.Value, _refreshPartitionsCts.Token);
                }
                else
                {
                    partitions =
                        await FileManagerEngineProvider
                            .GetEngine()
                            .QueryPartitions(locationType.Value, DataConnector, _refreshPartitionsCts.Token);
                }

                PartitionList.ItemsSource = partitions;

                // With at least one partition, the first is selected and its display name copied
                // to the label, so GetSelectedPartition returns a value without user action.
                if (!CollectionUtil.IsListNullOrEmpty(partitions))
                {
                    PartitionList.SelectedIndex = 0;
                    PartitionLabel.Text = partitions[0].PartitionDisplayName;
                }
            }
            catch (OperationCanceledException)
            {
                // Normal, operation was cancelled, do nothing.
            }
            catch (Exception err)
            {
                // On failure the list is emptied, so OnStarted hides the partition controls.
                PartitionList.ItemsSource = null;
                MessageDialogs.ShowError(err.Message, this);
            }
            finally
            {
                // Only the newest query ends the loading state; a cancelled older one leaves it.
                if (_refreshPartitionsCts == cts)
                {
                    BusyIndicator.StopAnimation();
                    WpfUtil.SetVisibility(false, BusyIndicator);
                    _refreshPartitionsCts = null;
                    _isLoadingPartitions = false;
                    OnStarted();
                }
            }
        }

        /// <summary>
        /// Does nothing when no query is running; the cancelled query's own finally block resets
        /// the loading state only if it is still the newest.
        /// </summary>
        private void CancelPartitionQuerying()
        {
            _refreshPartitionsCts?.Cancel();
        }

        /// <summary>
        /// Returns the chosen directory, the original path when no connector is selected, or null
        /// after an error has been shown.
        /// </summary>
        private async Task<string> ResolvePathAsync(string path)
        {
            try
            {
                if (GetLocationSource() == LocationSource.Server)
                {
                    return await FileBrowserHelper2.PickDirectoryAsync(path, ServerPathInput, true);
                }

                if (ConnectorComboBox.GetSelectedItem() == null)
                {
                    return path;
                }

                // Opens a directory-only browser rooted at the selected partition and owned by
                // this window; it cannot be cancelled from here.
                return await FileBrowserRouter.BrowseAsync(
                    DataConnector,
                    FileBrowserRouter.BrowseOptions.Create()
                        .WithoutFileSelection()
                        .WithTitle(path)
                        .WithPath(GetSelectedPartition())
                        .WithOwnerWindow(this),
                    CancellationToken.None);
            }
            catch (Exception err)
            {
                MessageDialogs.ShowError(err.Message, this);
                return null;
            }
        }

        /// <summary>
        /// Switching to server mode stops any partition query, since partitions belong only to
        /// connector mode.
        /// </summary>
        private void OnServerModeChecked(object sender, RoutedEventArgs e)
        {
            CancelPartitionQuerying();
            OnStarted();
        }

        private void OnDataConnectorModeChecked(object sender, RoutedEventArgs e)
        {
            RefreshPartitions();
            OnStarted();
        }

        /// <summary>
        /// A new connector changes the note, the partitions and the location type, so all three are
        /// refreshed.
        /// </summary>
        private void OnConnectionTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateConnectorNote();
            RefreshPartitions();
            OnStarted();
        }

        private void OnErrorOccurredInConnector(object sender, ExceptionEventArgs args)
        {
            ReportErrorOnRequestFileTaskProgress(args.GetException());
        }

        private void DataConnectorComboBoxOnErrorClear(object? sender, EventArgs e)
        {
            ReportErrorOnRequestFileTaskProgress(null);
        }

        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            await CreateFileTask();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void OnDismissClick(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }

        private void OnWindowClosed(object? sender, EventArgs e)
        {
            ReleaseTask();
        }

        private void ConflictChoicesOnTaskCompleted(object? sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, ConflictChoices);
        }

        /// <summary>
        /// The radio named ServerModeRadio maps to DataConnector and any other state maps to
        /// Server; SetLocationSource uses the same mapping, so the two stay consistent.
        /// </summary>
        private LocationSource GetLocationSource()
        {
            if (ServerModeRadio.IsChecked.Value)
            {
                return LocationSource.DataConnector;
            }

            return LocationSource.Server;
        }

        private void SetLocationSource(LocationSource source)
        {
            if (source == LocationSource.DataConnector)
            {
                ServerModeRadio.IsChecked = true;
                return;
            }

            ServerLinkModeRadio.IsChecked = true;
        }

        public DataConnectorBase? DataConnector => ConnectorComboBox.GetDataConnector();

        /// <summary>
        /// Returns an empty string when the list has no items or no selection (SelectedIndex of
        /// -1).
        /// </summary>
        public string GetSelectedPartition()
        {
            if (!PartitionList.HasItems || PartitionList.SelectedIndex <= -1)
            {
                return string.Empty;
            }

            return PartitionList.SelectedValue as string;
        }

        /// <summary>
        /// Trimmed, so "  /data  " becomes "/data".
        /// </summary>
        public string GetServerPath()
        {
            return ServerPathInput.Text.Trim();
        }

        public void SetServerPath(string? serverPath)
        {
            ServerPathInput.Text = serverPath;
        }

        /// <summary>
        /// May return null, for example when the source needs a connector and none is chosen;
        /// CreateFileTask and RefreshPartitions both stop in that case.
        /// </summary>
        public LocationType? GetLocationType()
        {
            return ActionIcons.GetLocationTypeForSource(GetLocationSource(), DataConnector);
        }

        /// <summary>
        /// Order matters: the selections are validated and the location type resolved before the
        /// transfer panel is prepared and the upload starts.
        /// </summary>
        private async Task CreateFileTask()
        {
            if (!CheckSelections())
            {
                return;
            }

            var locationType = GetLocationType();
            if (locationType == null)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548516155), this);
                return;
            }

            TransferPanel.SetThumbnail(ActionIcons.GetLocationIcon(locationType.Value));
            TransferPanel.SetLabelText(GetServerPath());
            StatusPanel.ResetPreview();

            // The service receives the window itself, so it can read the paths, names, partition,
            // server path and conflict option through the public getters.
            var newTask = await FileOperationService.UploadFilesAsync(this);
            SetFileTask(newTask);
            OnStarted();
        }

        #endregion

        /// <summary>
        /// Shows the window modelessly; Show returns at once and the upload starts only when the
        /// user presses Next.
        /// </summary>
        public static void Open(
            ILocation location,
            List<string> selectedPaths,
            List<string> selectedNames,
            Window? owner)
        {
            var task = new FileUploadWindow
            {
                Location = location
            };
            task.SetSelectedPaths(selectedPaths);
            task.SetSelectedNames(selectedNames);
            task.Owner = owner;
            task.Show();
        }

        public static void Open(LocationItem item, Window? owner)
        {
            // A null item opens nothing.
            if (item != null)
            {
                Open(
                    item.Location,
                    item.GetListingState().GetSelectedFilePaths(),
                    item.GetListingState().GetSelectedFileNames(),
                    owner);
            }
        }
    }
}
