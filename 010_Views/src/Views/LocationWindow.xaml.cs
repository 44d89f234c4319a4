/*
 * Lets the user pick a file from a local connector or a remote server link, lists the connector's
 * partitions, and starts a download through FileOperationService. While the task runs it shows
 * progress and conflict choices. OnStarted recomputes which controls are visible from the current
 * state: source kind, the base class's CanCancel/IsStopped, loaded partitions and error text.
 * Nearly every handler ends by calling OnStarted. Partition loading runs asynchronously and is
 * guarded by a shared token source and a loading flag, so only the newest query resets the UI.
 */
using System;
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
    /// <summary>
    /// Interaction logic for LocationWindow.xaml
    /// </summary>
    internal sealed partial class LocationWindow : FileTaskWindowBase
    {
        /// <summary>
        /// Belongs to the newest partition query. LoadPartitions replaces it on each call and
        /// CancelPartitionListQuery cancels it. It is set back to null only by the LoadPartitions
        /// call that still owns it.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// True while a partition query runs. OnStarted reads it to keep the browse action disabled
        /// for local sources until the query ends.
        /// </summary>
        private bool _isLoadingPartitions;

        public LocationWindow()
        {
            InitializeComponent();

            // The combo filters and matches its connectors through these two ActionIcons checks.
            ConnectorCombo.ExternalIsMatchCallback = ActionIcons.IsSupportedByFileManager;
            ConnectorCombo.ExternalMappingIsMatchCallback = ActionIcons.IsCloudConnector;
            ConnectorCombo.Initialize(string.Empty, null, null, false, false);
            ServerIndicator.Initialize();
            // The input's action button hands the typed text to ResolvePathAsync, which returns
            // the chosen path, or null after a reported error.
            LocationInput.ConfigureAsyncAction(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)),
                ResourceStrings.ResolveString(548614936),
                async text => await ResolvePathAsync(text));
            // Fills ConflictBox from the enum; GetConflictChoice relies on this item order.
            ConflictBox.SetEnumOptionsExcept<OnDownloadedFileExists>(null);
            // Starts in local mode, so validation, visibility and path resolution treat the window
            // as local until Remote is picked.
            SetLocationSourceKind(LocationSourceKind.Local);
            MessageText.AddCopyButton(null, false);
        }

        #region Logic

        /// <summary>
        /// Shows the location's display path as a placeholder, fills the file name header from the
        /// current input, then applies the initial visibility.
        /// </summary>
        protected override void RunOnLoaded()
        {
            PathDisplay.ShowPlaceholder(Location.DisplayPath);
            CustomizeFileNameBox(FileNameBox);
            OnStarted();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. Local mode needs a valid connector
        /// selection, remote mode needs a connected server link, and both need valid location
        /// input.
        /// </summary>
        private bool IsValidSelection()
        {
            if (GetLocationSourceKind() == LocationSourceKind.Local && !ConnectorCombo.ValidateSelection(ResourceStrings.ResolveString(548551038), null))
            {
                return false;
            }

            if (GetLocationSourceKind() == LocationSourceKind.Remote && ServerLinkManager.GetConnectionState() != ConnectionState.Connected)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548519488), this);
                return false;
            }

            if (!LocationInput.ValidateInput(ResourceStrings.ResolveString(548594084), false, null, false))
            {
                return false;
            }

            return true;
        }

        protected override void OnStarted()
        {
            // Before a task is cancellable or stopped, the hint panel and root grid show. While it
            // can be cancelled, the partition grid shows. Once stopped, the message text and
            // cancel button show.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), HintPanel, RootGrid);
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), PartitionGrid);
            WpfUtil.SetVisibility(IsStopped(), MessageText, CancelButton);
            UpdateButtonLabel(ChooseButton);

            // Show/hide selection controls
            WpfUtil.SetVisibility(GetLocationSourceKind() == LocationSourceKind.Local, ConnectorCombo);
            // The partition controls appear only for local sources whose list actually holds
            // items.
            WpfUtil.SetVisibility(GetLocationSourceKind() == LocationSourceKind.Local && PartitionList.HasItems,
                    PartitionLabel, PartitionList);

            if (GetLocationSourceKind() != LocationSourceKind.Local)
            {
                WpfUtil.SetVisibility(false, ConnectorNotes, ErrorBox);
            }
            else
            {
                UpdateConnectorNotes();
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(ErrorBox.Text), ErrorBox);
            }

            // && binds tighter than ||. Remote always enables the action. Local enables it only
            // with a selected connector and no query in progress. Local with no connector disables
            // it.
            LocationInput.SetActionEnabled(GetLocationSourceKind() == LocationSourceKind.Remote || DataConnector != null && !_isLoadingPartitions);
        }

        protected override void OnFailed(string message)
        {
            // The failure text becomes visible only once IsStopped() is true, through the refresh
            // below.
            MessageText.Text = message;
            OnStarted();
        }

        protected override void OnStatusMessage(string text)
        {
            FileNameInput.SetTexts(text, string.Empty);
        }

        protected override void OnWaitingForInput(FileTask fileTask)
        {
            FileTaskView.ShowConflict(fileTask);
            // The conflict view stays hidden when the task offers no choices.
            WpfUtil.SetVisibility(FileTaskView.HasChoices(), FileTaskView);
        }

        protected override void ApplyProgress(IFileTaskProgress? counters)
        {
            ApplyProgress(ProgressStatus, counters);
        }

        /// <summary>
        /// Serves both the pre-start header and the progress header. It falls back to the no-name
        /// text when the trimmed input yields no file name.
        /// </summary>
        private void CustomizeFileNameBox(PreviewHeader fileNameControl)
        {
            string fileName = FileSystemUtil.SafeGetFileName(GetFileName());
            fileNameControl.ShowImages(ResourceStrings.ResolveString(548518056), 7);

            if (string.IsNullOrEmpty(fileName))
            {
                fileNameControl.SetTexts(ResourceStrings.ResolveString(548519455), string.Empty);
            }
            else
            {
                fileNameControl.SetTexts(ResourceStrings.ResolveString(548519435), fileName);
            }
        }

        private void LocalRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Switching to local reloads partitions for the selected connector.
            LoadPartitions();
            OnStarted();
        }

        private void RemoteRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Remote sources show no partitions, so any running query is cancelled.
            CancelPartitionListQuery();
            OnStarted();
        }

        private void ConnectorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new connector changes the notes, invalidates the old partition list, and may
            // change whether browsing is enabled.
            UpdateConnectorNotes();
            LoadPartitions();
            OnStarted();
        }

        private void ConnectorCombo_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            // Errors from the combo go through SetError, which also refreshes visibility so
            // ErrorBox follows its text.
            SetError(e.GetException());
        }

        private void ConnectorCombo_ErrorCleared(object? sender, EventArgs e)
        {
            SetError(null);
        }

        private void LocationInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomizeFileNameBox(FileNameBox);
        }

        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before any progress UI is touched, so an invalid selection leaves
            // the window unchanged.
            if (!IsValidSelection())
            {
                return;
            }

            ProgressStatus.SetThumbnail(ResourceLoader.GetImage(ResourceStrings.ResolveString(548517991)));
            ProgressStatus.SetLabelText(GetFileName());
            CustomizeFileNameBox(FileNameInput);
            FileNameInput.ResetPreview();

            FileTask fileTask = await FileOperationService.DownloadFilesAsync(this);
            // A null task leaves the window in its pre-start state.
            if (fileTask == null)
            {
                return;
            }

            SetFileTask(fileTask);
            // The task's FileTransferJob tag supplies the target location shown in the secondary
            // display.
            SecondaryPathDisplay.ShowLocation(GetFileTask().GetTag<FileTransferJob>(null).GetTargetLocation());
            OnStarted();
        }

        private void ChooseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HideAndDismiss();
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Closing the window releases the file task held by the base class.
            ReleaseTask();
        }

        private void FileTaskView_Dismissed(object? sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, FileTaskView);
        }

        /// <summary>
        /// Read from the combo each time. It may be null, and the callers here check for that.
        /// </summary>
        public DataConnectorBase DataConnector
        {
            get
            {
                return ConnectorCombo.GetDataConnector();
            }
        }

        public string GetSelectedPartition()
        {
            // Returns empty when the list is empty or nothing is selected (SelectedIndex -1).
            if (!PartitionList.HasItems || PartitionList.SelectedIndex <= -1)
            {
                return string.Empty;
            }

            return PartitionList.SelectedValue as string;
        }

        private LocationSourceKind GetLocationSourceKind()
        {
            // Remote is the result whenever LocalRadio is not checked.
            if (LocalRadio.IsChecked.Value)
            {
                return LocationSourceKind.Local;
            }

            return LocationSourceKind.Remote;
        }

        private void SetLocationSourceKind(LocationSourceKind kind)
        {
            if (kind == LocationSourceKind.Local)
            {
                LocalRadio.IsChecked = true;
                return;
            }

            RemoteRadio.IsChecked = true;
        }

        public string GetFileName()
        {
            // Trimmed, so "  report.txt " is returned as "report.txt".
            return LocationInput.Text.Trim();
        }

        public void SetFileName(string fileName)
        {
            LocationInput.Text = fileName;
        }

        public OnDownloadedFileExists GetConflictChoice()
        {
            // Casts the index straight to the enum, so the box items must stay in enum order as
            // filled in the constructor.
            return (OnDownloadedFileExists)ConflictBox.SelectedIndex;
        }

        public LocationType? GetLocationType()
        {
            return ActionIcons.GetLocationTypeForKind(GetLocationSourceKind(), DataConnector);
        }

        private void UpdateConnectorNotes()
        {
            DataConnectorBase connector = DataConnector;
            // Without a connector, both note and link are empty and the notes panel hides.
            ConnectorNotes.Note = connector != null ? connector.Note : string.Empty;
            ConnectorNotes.SetLink(connector?.DocumentationLink);
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(ConnectorNotes.Note) || !string.IsNullOrEmpty(ConnectorNotes.GetUrl()), ConnectorNotes);
        }

        private void SetError(Exception? error)
        {
            // A null error comes from ErrorCleared. OnStarted then shows ErrorBox only if its text
            // is non-empty.
            ErrorBox.ShowException(error, null, string.Empty);
            OnStarted();
        }

        /// <summary>
        /// async void so handlers can fire it. Each call cancels the previous query and takes a new
        /// token source. The finally block resets the spinner, source and flag only while this
        /// call's source is still current. Example: query A runs, the user changes connector, and
        /// query B cancels A and replaces the source. When A finishes, its finally sees B's source
        /// and leaves B's state alone.
        /// </summary>
        private async void LoadPartitions()
        {
            CancellationTokenSource? cts = null;
            try
            {
                _isLoadingPartitions = true;
                CancelPartitionListQuery();

                LocationType? locationType = ActionIcons.GetLocationTypeForKind(GetLocationSourceKind(), DataConnector);

                // No location type for the current kind and connector means there is nothing to
                // query.
                if (locationType == null)
                {
                    return;
                }

                WpfUtil.SetVisibility(true, ProgressIndicator);
                ProgressIndicator.StartAnimation();

                _cancellationTokenSource = cts = new();
                Partition[] partitions;
                // Server links are queried without a connector; other types pass the selected one.
                if (locationType == LocationType.ServerLink)
                {
                    partitions = await FileManagerEngineProvider.GetEngine().QueryPartitions(locationType.Value,
                                _cancellationTokenSource.Token);
                }
                else
                {
                    partitions = await FileManagerEngineProvider.GetEngine().QueryPartitions(locationType.Value,
                                DataConnector, _cancellationTokenSource.Token);
                }

                PartitionList.ItemsSource = partitions;

                // Preselects the first partition and shows its name in the label.
                if (!CollectionUtil.IsListNullOrEmpty(partitions))
                {
                    PartitionList.SelectedIndex = 0;
                    PartitionLabel.Text = partitions[0].PartitionDisplayName;
                }
            }
            catch (OperationCanceledException)
            {
                // muted
            }
            catch (Exception ex)
            {
                // Any other failure clears the list, so OnStarted hides the partition controls,
                // and the message is shown.
                PartitionList.ItemsSource = null;
                MessageDialogs.ShowError(ex.Message, this);
            }
            finally
            {
                if (_cancellationTokenSource == cts)
                {
                    ProgressIndicator.StopAnimation();
                    WpfUtil.SetVisibility(false, ProgressIndicator);
                    _cancellationTokenSource = null;
                    _isLoadingPartitions = false;
                    OnStarted();
                }
            }
        }

        /// <summary>
        /// Remote sources use the file picker starting at the typed path. Local sources with no
        /// selected connector return the text unchanged. Otherwise the connector's browser opens on
        /// the selected partition, with the text as its title. Any exception is shown and yields
        /// null.
        /// </summary>
        private async Task<string?> ResolvePathAsync(string path)
        {
            try
            {
                if (GetLocationSourceKind() == LocationSourceKind.Remote)
                {
                    return await FileBrowserHelper2.PickAnyFileAsync(path, LocationInput);
                }

                if (ConnectorCombo.GetSelectedItem() == null)
                {
                    return path;
                }

                return await FileBrowserRouter.BrowseAsync(DataConnector,
                    FileBrowserRouter.BrowseOptions.Create().WithFileSelection().WithTitle(path).WithPath(GetSelectedPartition()).WithOwnerWindow(this),
                    CancellationToken.None);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
                return null;
            }
        }

        private void CancelPartitionListQuery()
        {
            // Only signals cancellation. The field is cleared by the LoadPartitions call that
            // still owns it.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Shows the <see cref="LocationWindow"/>.
        /// </summary>
        public static void OpenLocation(ILocation? location, Window owner)
        {
            var view = new LocationWindow { Location = location, Owner = owner };
            // Non-modal: Show returns at once and the owner stays usable.
            view.Show();
        }
        
        /// <summary>
        /// Shows the <see cref="LocationWindow"/>.
        /// </summary>
        public static void OpenLocation(LocationItem? locationItem, Window owner)
        {
            // A null item opens no window.
            if (locationItem is not null)
            {
                OpenLocation(locationItem.Location, owner);
            }
        }

        #endregion
    }
}
