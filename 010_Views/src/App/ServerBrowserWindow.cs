using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.CSContracts.DataConnectors;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;

namespace App
{
    /// <summary>
    /// Represents a GUI that publishes (copies) a project to the Morph Server.
    /// </summary>
    internal sealed partial class ServerBrowserWindow : DialogBase
    {
        #region Fields

        private CancellationTokenSource _fileUploadCancellationTokenSource;
        private MorphServerDataConnector _morphServerDataConnector;
        private MorphServerApiClient _morphApiClient;
        private ApiSession _morphApiSession;
        private bool _isPublishing;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerBrowserWindow"/> class.
        /// </summary>
        public ServerBrowserWindow()
        {
            InitializeComponent();
            this.Loaded += WindowOnLoaded;
            RestoreFormSettings();
        }

        #endregion

        #region Events

        #region Overrides

        /// <summary>
        /// Occurs after the window has been initialized.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Icon = Navigator.GetWindowIcon();
        }

        /// <summary>
        /// Occurs when our window is closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling here makes a running upload end quietly through its TaskCanceledException
            // handler.
            if (_fileUploadCancellationTokenSource != null)
            {
                _fileUploadCancellationTokenSource.Cancel();
            }

            // This call is not awaited, so the window goes on closing before the session close
            // finishes.
            EndMorphServerSesson();
            SaveFormSettings();
            Navigator.UpdateIcon();
            base.OnClosing(e);
        }

        #endregion

        /// <summary>
        /// Handles the DataConnectorComboBox.SelectionChanged event of the dctrDataConnectors control.
        /// </summary>
        /// <remarks>
        /// Occurs when a new data connector has been selected.
        /// </remarks>
        private void dctrDataConnectors_SelectionChanged(object sender, EventArgs e)
        {
            // The old session is closed before the connector is replaced. Clearing the client
            // hides the tree until the user connects again.
            EndMorphServerSesson();
            _morphServerDataConnector = GetMorphConnector();
            _morphApiClient = null;
            UpdateUi();
        }

        /// <summary>
        /// Opens a dialog that allows the user to edit the settings of the selected Morph Server data connector
        /// or create a new one.
        /// </summary>
        private void CreateOrEditMorphServerConnectorClick(object sender, RoutedEventArgs e)
        {
            string oldConnectorName = _morphServerDataConnector != null ? _morphServerDataConnector.Name : String.Empty;
            // When no connector is selected, the re-initialized list is told to look for a shared
            // connector.
            bool oldConnectorIsShared = _morphServerDataConnector != null ? _morphServerDataConnector.IsShared : true;

            MorphServerDataConnectorDialog.Show(null);
            dctrDataConnectors.Initialize(
                LocalizedStrings.DefaultTextForNewMorphServerDC, Navigator.GetCurrentProject(), oldConnectorName, oldConnectorIsShared, true);
        }

        /// <summary>
        /// Handles the Click event of the ConnectButton control.
        /// </summary>
        private void ConnectClick(object sender, RoutedEventArgs e)
        {
            OpenMorphApiSession();
        }

        /// <summary>
        /// Handles the Click event of the UploadButton control.
        /// </summary>
        private void PublishClick(object sender, RoutedEventArgs e)
        {
            PublishProject();
        }

        /// <summary>
        /// Handles the SelectedItemChanged event of the SpaceTree control.
        /// </summary>
        /// <remarks>
        /// Occurs when a new remote file has been selected.
        /// </remarks>
        private void tvwRemoteFiles_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem selectedTreeViewItem = SpaceTree.SelectedItem as TreeViewItem;

            if (selectedTreeViewItem != null)
            {
                MorphItemData selectedItemData = (MorphItemData)selectedTreeViewItem.Tag;

                // For the space root, the target shown is just the project's file name. For a
                // folder, it is the folder path, a backslash and the project's file name.
                if (selectedItemData.IsRootSpaceSelected())
                {
                    UploadProgress.SetText(Navigator.GetCurrentProject().FileNameWithExtension);
                }
                else if (selectedItemData.IsFileSelectedToBeUploaded())
                {
                    UploadProgress.SetText(selectedItemData.ExternalFilePath);
                }
                else
                {
                    UploadProgress.SetText(selectedItemData.Folder + @"\" + Navigator.GetCurrentProject().FileNameWithExtension);
                }
            }
            else
            {
                UploadProgress.SetText(String.Empty);
            }

            UpdateUi();
        }

        /// <summary>
        /// Handles the Expanded event of the treeview item control.
        /// </summary>
        private void RemoteTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded and Collapsed bubble up through the tree. Marking the event handled stops
            // every ancestor folder's handler from reloading its own contents as well.
            e.Handled = true;
            TreeViewItem item = (TreeViewItem)e.Source;

            // File items have no children to load.
            if (((MorphItemData)item.Tag).IsFileSelectedToBeUploaded())
            {
                return;
            }

            // The placeholder shows a loading image while the folder is browsed.
            // BrowseRemoteServerFolderAndAddToTreeView clears it before adding the real children.
            SpaceTree.AddDummyChild(item, Navigator.GetImage(LocalizedStrings.LoadingImageKey));
            BrowseRemoteServerFolderAndAddToTreeView(item);
        }

        /// <summary>
        /// Handles the Collapsed event of the treeview item control.
        /// </summary>
        private void RemoteTreeViewItemCollapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TreeViewItem item = (TreeViewItem)e.Source;

            if (((MorphItemData)item.Tag).IsFileSelectedToBeUploaded())
            {
                return;
            }

            // On collapse the children are replaced by a single placeholder. This keeps the
            // expander arrow visible and makes the next expand load the folder again from the
            // server.
            SpaceTree.AddDummyChild(item, Navigator.GetImage(LocalizedStrings.FolderClosedImageKey));
        }

        /// <summary>
        /// Occurs when file is being uploaded.
        /// </summary>
        private void OnFileUploading(object sender, FileEventArgs fileEventArgs)
        {
            // Progress events may be raised off the UI thread, so the progress bar is updated
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(
                new Action(
                    () => { UploadProgress.Value = fileEventArgs.Percent; })
                );
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the data connector of the type of MorphServerDataConnector selected by the user.
        /// </summary>
        public MorphServerDataConnector GetMorphConnector()
        {
            return dctrDataConnectors.GetDataConnector<MorphServerDataConnector>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Attempts to select a Morph Server connector as the data connector to initialize the UI with.
        /// </summary>
        /// <returns>Name of the last Morph Server data connector used to publish a project, if such
        /// connector can be found, or string.Empty otherwise.</returns>
        private string TryToGetMRUMorphServerDataConnectorName()
        {
            DataConnectorDefinition tempConnectorDefinition = new DataConnectorDefinition();
            DataConnectorHelper.TryProvidingOptions<MorphServerDataConnector>(tempConnectorDefinition, false);

            // If no server connector name is stored, or none of the project's shared data connectors
            // has that name, fall back to the default Morph Server connector definition.
            if (String.IsNullOrEmpty(Navigator.GetOptions().ServerConnectorName) ||
                Navigator.GetCurrentProject().SharedDataConnectors.FindByKey(Navigator.GetOptions().ServerConnectorName) == null)
            {
                // The default definition is used only if it is shared, because only shared
                // connector names are remembered (see SaveFormSettings).
                if (tempConnectorDefinition.IsShared)
                {
                    return tempConnectorDefinition.Name;
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                // Else, they have used a Server connector before, either this session or in a previous one.
                return Navigator.GetOptions().ServerConnectorName;
            }
        }

        /// <summary>
        /// Browses the remote Morph Server for the files and folders it contains and
        /// populates the treeview with the results.
        /// </summary>
        /// <remarks>
        /// The Morph Server data connector must have been already validated for this method to work.
        /// </remarks>
        private void BrowseRemoteServerForFilesAndFoldersAndPopulateTree()
        {
            if (_morphServerDataConnector == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                SpaceTree.Items.Clear();

                TreeViewItem spaceRootItem = SpaceTree.AddItem(_morphServerDataConnector.Space,
                    Navigator.GetImage(LocalizedStrings.FolderClosedImageKey), new MorphItemData(String.Empty, null), false,
                    LocalizedStrings.SpaceRootToolTip);

                spaceRootItem.Expanded += RemoteTreeViewItemExpanded;
                spaceRootItem.Collapsed += RemoteTreeViewItemCollapsed;
                // The empty child makes the root show an expander before its contents are loaded.
                spaceRootItem.Items.Add(SpaceTree.AddItem(String.Empty, null, null, false, null));

                SpaceTree.Items.Add(spaceRootItem);
                // Expanding the root raises Expanded, which loads its first level. Selecting it
                // sets the upload target text to the space root.
                spaceRootItem.IsExpanded = true;
                spaceRootItem.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Logger.Error(ex, LocalizedStrings.CannotBrowseRemoteServerAtTheMoment + _morphServerDataConnector.ServerUrl);
                MorphMessageBox.Show(LocalizedStrings.CannotBrowseRemoteServerAtTheMoment + ex.Message, this);
            }
        }

        /// <summary>
        /// Tries to open one Morph Server API session and initialize the
        /// <see cref="_morphApiSession" /> data member.
        /// </summary>
        private async void OpenMorphApiSession()
        {
            if (_morphServerDataConnector == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                await EndMorphServerSesson();

                _morphApiClient = new MorphServerApiClient(_morphServerDataConnector.ServerUrl);
                ServerStatus serverStatus = await _morphApiClient.GetServerStatusAsync(CancellationToken.None);

                // A server that is not running leaves the client null, which keeps the tree and
                // progress controls hidden.
                if (serverStatus.StatusCode != ServerStatusCode.Running)
                {
                    Logger.Warning(string.Format(LocalizedStrings.ServerNotRunning, _morphServerDataConnector.ServerUrl, serverStatus.StatusCode), null);
                    MorphMessageBox.Show(string.Format(LocalizedStrings.RemoteServerIsNotRunning, serverStatus.StatusCode), this);
                    _morphApiClient = null;
                }
                else
                {
                    // With no password, an anonymous session for the space is used and no session
                    // is opened on the server.
                    if (!String.IsNullOrEmpty(_morphServerDataConnector.Password))
                    {
                        _morphApiSession = await _morphApiClient.OpenSessionAsync(
                            _morphServerDataConnector.Space, _morphServerDataConnector.Password, CancellationToken.None);
                    }
                    else
                    {
                        _morphApiSession = ApiSession.Anonymous(_morphServerDataConnector.Space);
                    }

                    // Test that the server returns the space status (sanity check). Let it throw
                    // if the server is unreachable or fails to return a valid space status.
                    await _morphApiClient.GetSpaceStatusAsync(_morphApiSession, CancellationToken.None);

                    BrowseRemoteServerForFilesAndFoldersAndPopulateTree();
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                _morphApiClient = null;

                // Unauthorized and not-found errors are not logged, but the user still sees the
                // message.
                if (!(ex is MorphApiUnauthorizedException) &&
                    !(ex is MorphApiNotFoundException)) // Ignore
                {
                    Logger.Error(ex, string.Format(LocalizedStrings.CannotOpenApiSessionWithServer, _morphServerDataConnector.ServerUrl));
                }

                Mouse.OverrideCursor = null;
                MorphMessageBox.Show(LocalizedStrings.CannotOpenApiSessionWithServer + ex.Message, this);
            }
            finally
            {
                UpdateUi();
            }
        }

        /// <summary>
        /// Closes the Morph Server API session if one exists.
        /// </summary>
        private async Task EndMorphServerSesson()
        {
            if (_morphServerDataConnector == null || _morphApiClient == null || _morphApiSession == null)
            {
                return;
            }

            try
            {
                await _morphApiClient.CloseSessionAsync(_morphApiSession, CancellationToken.None);
                // The session is cleared only when closing succeeds. After a failure the old
                // session object stays in the field.
                _morphApiSession = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, string.Format(LocalizedStrings.CannotCloseMorphServerSesson, _morphServerDataConnector.ServerUrl, _morphServerDataConnector.Space));
            }
        }

        /// <summary>
        /// Retrieves the contents of the remote folder represented by the specified treeViewItem
        /// and populates it with the retrieved subfolders and files.
        /// </summary>
        private async void BrowseRemoteServerFolderAndAddToTreeView(TreeViewItem treeViewItem)
        {
            if (treeViewItem == null || _morphServerDataConnector == null || _morphApiClient == null || _morphApiSession == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                treeViewItem.Items.Clear(); // Remove the dummy item.
                var itemData = (MorphItemData)treeViewItem.Tag;
                string browseAtPath = itemData.Folder;
                SpaceBrowsingInfo result = await _morphApiClient.BrowseSpaceAsync(
                    _morphApiSession, browseAtPath, CancellationToken.None);

                foreach (SpaceFolderInfo folder in result.Folders)
                {
                    string tooltip = LocalizedStrings.LastModified + folder.LastModified.ToString();
                    TreeViewItem folderItem = SpaceTree.AddItem(folder.Name, Navigator.GetImage(LocalizedStrings.FolderClosedImageKey),
                        new MorphItemData(MorphItemData.BuildFolderPathFor(browseAtPath, folder.Name), null), false, tooltip);
                    folderItem.Expanded += RemoteTreeViewItemExpanded;
                    folderItem.Collapsed += RemoteTreeViewItemCollapsed;
                    folderItem.Items.Add(SpaceTree.AddItem(String.Empty, null, null, false, null));

                    if (treeViewItem == null)
                    {
                        SpaceTree.Items.Add(folderItem);
                    }
                    else
                    {
                        treeViewItem.Items.Add(folderItem);
                    }
                }

                foreach (SpaceFileInfo file in result.Files)
                {
                    // Show workspace files only for now.
                    if (file.Extension.ToLower() != Constants.WorkspaceExtensionWithoutDot)
                    {
                        continue;
                    }

                    string tooltip = LocalizedStrings.SizeInBytes + ContractsUtil.FormatSizeInBytes(file.FileSizeBytes) + LocalizedStrings.LastModified + file.LastModified.ToString();

                    TreeViewItem fileItem = SpaceTree.AddItem(file.Name, Navigator.GetImage(LocalizedStrings.WorkspaceImageKey),
                        new MorphItemData(browseAtPath, file.Name), false, tooltip);

                    if (treeViewItem == null)
                    {
                        SpaceTree.Items.Add(fileItem);
                    }
                    else
                    {
                        treeViewItem.Items.Add(fileItem);
                    }
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Logger.Error(ex, LocalizedStrings.CannotBrowseRemoteServerFolder + _morphServerDataConnector.ServerUrl);
                MorphMessageBox.Show(LocalizedStrings.CannotBrowseRemoteServerFolder + ex.Message, this);
            }
        }

        /// <summary>
        /// Updates the UI.
        /// </summary>
        private void UpdateUi()
        {
            // UpdateUi can be called by selection events before the named controls exist, so it
            // returns until initialization is done.
            if (!IsInitialized)
            {
                return;
            }

            // Connecting again is blocked while an upload runs, because that would replace the
            // client and session the upload uses.
            ConnectButton.IsEnabled = _morphServerDataConnector != null && !String.IsNullOrWhiteSpace(_morphServerDataConnector.ServerUrl) && !_isPublishing;
            WpfUtil.SetVisibility(
                _morphApiClient != null, new UIElement[] { SpaceTree, SpaceLabel, ProgressLabel, UploadProgress }
                );

            // Uploading needs a selected target in the tree, which may be the space root, a folder
            // or a file.
            UploadButton.IsEnabled = SpaceTree.SelectedItem != null && !_isPublishing;
        }

        /// <summary>
        /// Publishes the project to the remote Morph Server.
        /// </summary>
        private async void PublishProject()
        {
            if (_morphServerDataConnector == null || _morphApiClient == null || _morphApiSession == null)
            {
                return;
            }

            string publishingMessage = string.Format(LocalizedStrings.PublishingMessage, Navigator.GetCurrentProject().FilePath, _morphServerDataConnector.ServerUrl);
            string copyToDirectoryPath = null;

            try
            {
                // The flag is set inside the try block so that the finally block always clears it,
                // whatever path is taken out.
                _isPublishing = true;

                TreeViewItem selectedTreeViewItem = SpaceTree.SelectedItem as TreeViewItem;

                if (selectedTreeViewItem == null)
                {
                    return;
                }

                MorphItemData selectedItemData = (MorphItemData)selectedTreeViewItem.Tag;
                // When an existing file is selected, its name is kept and that file is
                // overwritten. When a folder or the space root is selected, the project's own file
                // name is used.
                string remoteFileName = selectedItemData.IsFileSelectedToBeUploaded()
                    ? selectedItemData.FileName
                    : Navigator.GetCurrentProject().FileNameWithExtension;

                // A selected file always needs confirmation. For a folder, the user is asked only
                // if a file with the same name already exists there.
                if (selectedItemData.IsFileSelectedToBeUploaded())
                {
                    if (!MorphMessageBox.AskQuestion(LocalizedStrings.QuestionOverwriteSelectedFile, this))
                    {
                        return;
                    }
                }
                else if (await _morphApiClient.FileExistsAsync(_morphApiSession, selectedItemData.Folder, remoteFileName, CancellationToken.None) &&
                    !MorphMessageBox.AskQuestion(LocalizedStrings.QuestionOverwriteExistingFile, this))
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                Logger.Info(publishingMessage);

                // Upload the file to the server.
                _morphApiClient.FileProgress += OnFileUploading;
                // A new token source is made for each upload. OnClosing cancels it, so closing the
                // dialog stops a running upload or task validation. The finally block sets it back
                // to null.
                _fileUploadCancellationTokenSource = new CancellationTokenSource();

                string filePath = Navigator.GetCurrentProject().FilePath;
                copyToDirectoryPath = Path.Combine(Navigator.GetTempDirectory(), Guid.NewGuid().ToString());
                // The project is copied to a new file in the temp directory, named by a fresh
                // GUID, and the upload reads that copy rather than the project file the
                // application has open.
                File.Copy(filePath, copyToDirectoryPath);

                using (FileStream fileStream = File.OpenRead(copyToDirectoryPath))
                {
                    try
                    {
                        await _morphApiClient.UploadFileAsync(_morphApiSession, fileStream, remoteFileName,
                            fileStream.Length, selectedItemData.Folder, _fileUploadCancellationTokenSource.Token, true);
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled upload ends with no message. The finally block still runs,
                        // so the publishing flag, the progress handler and the progress bar are
                        // reset.
                        return;
                    }
                }

                // The bar is set to 100 explicitly, and Refresh makes it repaint before the
                // validation call blocks the dialog with a wait cursor.
                UploadProgress.Value = 100;
                WpfUtil.Refresh(UploadProgress);

                // The target folder is reloaded so that the newly uploaded file appears in it. A
                // file item has no children, so it is not reloaded.
                if (!selectedItemData.IsFileSelectedToBeUploaded())
                {
                    BrowseRemoteServerFolderAndAddToTreeView(selectedTreeViewItem);
                }

                // Validate all tasks on the remote server
                ValidateTasksResult result;

                try
                {
                    // The remote path joins the folder and the file name with a backslash. For the
                    // space root the folder is empty, so only the file name is sent, e.g.
                    // "Reports" + "a.morph" gives "Reports\a.morph", and the root gives "a.morph".
                    string remoteFilePath = remoteFileName;

                    if (!String.IsNullOrEmpty(selectedItemData.Folder))
                    {
                        remoteFilePath = selectedItemData.Folder + @"\" + remoteFilePath;
                    }

                    // This uses the same token as the upload, so closing the dialog also cancels
                    // validation.
                    result = await _morphApiClient.ValidateTasksAsync(_morphApiSession,
                        remoteFilePath, _fileUploadCancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                // Process result.
                Mouse.OverrideCursor = null;

                // A null or empty list of failed tasks counts as success.
                if (CollectionUtil.IsListNullOrEmpty(result.FailedTasks))
                {
                    MorphMessageBox.ShowInformation(LocalizedStrings.PublishedProjectMessage, this);
                }
                else
                {
                    Logger.Warning(LocalizedStrings.FailedTasksMessage + result.Message, publishingMessage);
                    MorphMessageBox.Show(result.Message, this);
                }

                // Close this dialog.
                this.Close();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Logger.Error(ex, publishingMessage);
                MorphMessageBox.Show(LocalizedStrings.PublishingFailedMessage + ex.Message, this);
            }
            finally
            {
                _isPublishing = false;
                // This runs on every exit from the try block, including the early returns taken
                // before the handler was attached. Removing a handler that was never attached does
                // nothing.
                _morphApiClient.FileProgress -= OnFileUploading;
                _fileUploadCancellationTokenSource = null;
                Mouse.OverrideCursor = null;

                if (copyToDirectoryPath != null)
                {
                    FileSystemUtil.DeleteTempFileWithSeveralAttempts(copyToDirectoryPath, CancellationToken.None);
                }
                UpdateUi();
                UploadProgress.Value = 0;
            }
        }

        /// <summary>
        /// Restores the form settings (size, position) from FormSettings.
        /// </summary>
        private void RestoreFormSettings()
        {
            WindowPositioner.RestoreLocationAndSize(this, Navigator.GetOptions().PublishDialogLocationAndSize, false);
        }

        /// <summary>
        /// Saves the form settings (position, size) to FormSettings.
        /// </summary>
        private void SaveFormSettings()
        {
            // Only shared connectors are remembered, since at load the stored name is looked up
            // among the project's shared connectors.
            if (_morphServerDataConnector != null && _morphServerDataConnector.IsShared)
            {
                // Save the connector name.
                Navigator.GetOptions().ServerConnectorName = _morphServerDataConnector.Name;
            }

            WindowPositioner.SaveLocationAndSize(this, Navigator.GetOptions().PublishDialogLocationAndSize);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows this dialog.
        /// </summary>
        public static bool ShowServerBrowser(Project sourceProject)
        {
            var publisher = new ServerBrowserWindow();
            // ShowDialog returns a nullable bool that has a value once the window closes, so Value
            // is read directly.
            return publisher.ShowDialog().Value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Occurs when our window has been loaded.
        /// </summary>
        private void WindowOnLoaded(object inSender, EventArgs inArgs)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            UpdateUi();
            // The most recently used connector is preselected when it can be found, otherwise the
            // default shared one.
            string initialDataConnName = TryToGetMRUMorphServerDataConnectorName();
            dctrDataConnectors.Initialize(LocalizedStrings.DefaultTextForNewMorphServerDC,
                Navigator.GetCurrentProject(), initialDataConnName, true, true);
            dctrDataConnectors.ValidateAndSetDataConnector();
        }

        #endregion
    }
}
