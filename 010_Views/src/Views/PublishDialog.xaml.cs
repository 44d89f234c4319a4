using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;
using Morph.Server.Sdk.Events;
using System.Threading;
using System.Threading.Tasks;

namespace Views
{
    /// <summary>
    /// Interaction logic for the server upload dialog
    /// </summary>
    internal sealed partial class ServerUploadDialog : DialogWindow
    {
        private CancellationTokenSource _cts;              // Task Cancellation Token Source
        private MorphServerDataConnector _serverConnector; // Connector to use (in-built or shared)
        private MorphServerApiClient _apiClient;           // Api client
        private ApiSession _session;                       // Session (per connector)
        private bool _publishing;                          // True, if operation is still running

        /// <summary>
        /// Container initialization (References (via x:Name="abc") are valid after constructor)
        /// </summary>
        public ServerUploadDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            LoadPositionFromSettings();
        }
        
        /// <summary>
        /// Called whenever the dialog is loaded (DataContext set)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoaded(object sender, EventArgs e)
        {
            // Hint: Needs to be called after this.Loaded, to make sure handle is valid
            WpfUtil.RemoveWindowMinimizeButton(this);

            // Update enabled state of UI Elements
            UpdateUi();

            // Fill connectors
            var serverConnectorName = GetConnectorName();
            // The combo box is filled in Loaded, after UpdateUi, because it needs the project and
            // the window handle.
            connectorComboBox.Initialize(Morph.Properties.Resources.ConnectorMorphServer, AppContext.GetProject(), serverConnectorName, true, true);
            connectorComboBox.Reload();
        }

        /// <summary>
        /// Initialization after the connection handle is valid
        /// (Child is set, Visibility is valid etc)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;

            // Set window Icon to MorphEngine default
            Icon = AppContext.GetIcon();
        }

        /// <summary>
        /// When closing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // It might still be running
            _cts?.Cancel();
            
            // Close session of server connector
            CloseSession();

            // Save size and dimension
            SavePositionToSettings();

            // Cleanup like allocated resources in Gui
            AppContext.OnWindowClosing();

            // Continue
            base.OnClosing(e);
        }
        
        /// <summary>
        /// Store window position to settings
        /// </summary>
        private void SavePositionToSettings()
        {
            // If connector is a shared connector then use the name
            if (_serverConnector != null && _serverConnector.IsShared) {
                // Only a shared connector's name is remembered; embedded connectors are not
                // written to settings.
                AppContext.GetSettings().ServerConnectorName = _serverConnector.Name;
            }

            // Save size and location to settings
            ConnectorBindingHelper.SaveSizeAndLocation(this, AppContext.GetSettings().PublishDialogLocationAndSize);
        }

        /// <summary>
        /// Read window position from settings
        /// </summary>
        private void LoadPositionFromSettings()
        {
            // Restore Window Position from settings
            ConnectorBindingHelper.RestoreSizeAndLocation(this, AppContext.GetSettings().PublishDialogLocationAndSize, false);
        }


        /// <summary>
        /// Handler if selected connector has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnConnectorChanged(object sender, EventArgs e)
        {
            // The old session is closed before the connector changes; the client is dropped so a
            // new login is needed and the browser is hidden.
            CloseSession();
            _serverConnector = GetServerConnector();
            _apiClient = null;
            UpdateUi();
        }

        /// <summary>
        /// Open the connector management and reload the connectors afterwards
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnManageConnectors(object sender, RoutedEventArgs e)
        {
            string connectorName = _serverConnector != null ? _serverConnector.Name : string.Empty;
            // With no connector selected, the combo box is reinitialized preferring shared
            // connectors.
            bool isShared = _serverConnector != null ? _serverConnector.IsShared : true;
            ConnectorsManagerDialog.ShowForOwner(null);
            // Initialize is called again after the manager closes so added, renamed or removed
            // connectors appear.
            connectorComboBox.Initialize(Morph.Properties.Resources.ConnectorMorphServer, AppContext.GetProject(), connectorName, isShared, true);
        }

        /// <summary>
        /// Click on Login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnLogin(object sender, RoutedEventArgs e)
        {
            if (_serverConnector == null) {
                return;
            }

            try {
                // Create API Client
                Mouse.OverrideCursor = Cursors.Wait;
                _apiClient = new MorphServerApiClient(_serverConnector.ServerUrl);

                // Check server status
                var status = await _apiClient.GetServerStatusAsync(CancellationToken.None);
                // Any status other than Ok stops the login before a session opens; _apiClient is
                // cleared so the file browser stays hidden.
                if (status.StatusCode != ServerStatusCode.Ok) {
                    ActionLogger.Warn(string.Format(Res.Text("Login.InitFailed"), _serverConnector.ServerUrl, status.StatusCode), null);
                    DialogService.Warning(string.Format(Res.Text("LoginFailed.Message.ServerNotAvailable"), status.StatusCode), this);
                    _apiClient = null;
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Open session for accessing spaces and files (if password present)
                if (!string.IsNullOrEmpty(_serverConnector.Password)) {
                    _session = await _apiClient.OpenSessionAsync(_serverConnector.Space, _serverConnector.Password, CancellationToken.None);
                } else {
                    _session = ApiSession.Anonymous(_serverConnector.Space);
                }

                // Read current space status
                await _apiClient.GetSpaceStatusAsync(_session, CancellationToken.None);

                // Handle uncommitted tasks
                ConnectionInfo newClient = new ConnectionInfo(_serverConnector, _apiClient, _session, true, new[]{TaskState.Committed.ToString()});
                fileBrowser.SetBrowser(newClient);
                Mouse.OverrideCursor = null;
            } catch (Exception ex) {
                _apiClient = null;
                // Unauthorized and not-found errors are expected user errors, so they are not
                // logged; the warning dialog is still shown for every failure.
                if (ex is MorphApiUnauthorizedException || ex is MorphApiNotFoundException) {
                    // No additional error messsage for "Login failed" and "Not Found"
                } else {
                    ActionLogger.Error(ex, string.Format(Res.Text("Login.Failed"), _serverConnector.ServerUrl));
                }
                Mouse.OverrideCursor = null;
                DialogService.Warning(string.Format(Res.Text("LoginFailed.Message"), ex.Message), this);
            } finally {
                UpdateUi();
            }
        }

        /// <summary>
        /// Handle errors reported by the file browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFileBrowserError(object sender, ErrorEventArgs e)
        {
            ActionLogger.Error(e.GetException(), string.Format(Res.Text("FileBrowser.ActionFailed"), e.GetAction(), _serverConnector.ServerUrl));
            DialogService.Warning(string.Format(Res.Text("FileBrowser.ActionFailed.Message"), e.GetAction().ToLower(), e.GetException().Message), this);
        }

        /// <summary>
        /// Handle if selention of file browser changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFileBrowserSelectionChanged(object sender, EventArgs e)
        {
            // The path line shows the final remote target: the selected file's path, or folder
            // plus project file name, or just the name at the root.
            if (fileBrowser.GetSelectedFile() != null) {
                uploadProgress.SetText(fileBrowser.GetSelectedFile().FullPath);
            } else if (fileBrowser.GetSelectedFolder() != null) {
                // Add file name to the end of the path
                if (fileBrowser.GetSelectedFolder().IsRoot) {
                    uploadProgress.SetText(AppContext.GetProject().FileNameWithExtension);
                } else {
                    uploadProgress.SetText(fileBrowser.GetSelectedFolder().FullPath + @"/" + AppContext.GetProject().FileNameWithExtension);
                }
            } else {
                uploadProgress.SetText(string.Empty);
            }
            UpdateUi();
        }

        /// <summary>
        /// Show the transfer progress of the api client
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnApiClientFileProgress(object sender, FileEventArgs e)
        {
            // The progress event may be raised off the UI thread, so the bar is only touched
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                uploadProgress.Value = e.Percent;
            }));
        }


        /// <summary>
        /// On Upload
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnUpload(object sender, RoutedEventArgs e)
        {
            if (_serverConnector == null || _apiClient == null || _session == null ) {
                return;
            }
            string uploadFileOperation = string.Format(Res.Text("FileOperationOp.Publish"), AppContext.GetProject().FilePath, _serverConnector.ServerUrl);

            try {
                // A file or folder must be selected
                if (fileBrowser.GetSelectedItem() == null) {
                    return;
                }
                // An existing file keeps its remote name; a folder target gets the project's file
                // name with extension.
                string destFileName = fileBrowser.GetSelectedFile() != null
                                        ? fileBrowser.GetSelectedFile().Name
                                        : AppContext.GetProject().FileNameWithExtension;

                // Ask to overwrite or create new file
                if (fileBrowser.GetSelectedFile() != null) {
                    // Picking an existing file always needs confirmation, because the upload
                    // replaces it.
                    if (!DialogService.YesNo(Res.Text("FileOperation.OverwriteRemoteFile"), this)) {
                        return;
                    }
                } else {
                    // Filename is fixed, must no exist (would have been caught above (FILE))
                    bool fileExists = await _apiClient.FileExistsAsync(_session, fileBrowser.GetSelectedFolder().FullPath, destFileName, CancellationToken.None);
                    // For a folder target the server is asked whether a file with the project name
                    // already exists, and the user confirms only then.
                    if (fileExists) {
                        if (!DialogService.YesNo(Res.Text("FileOperation.OverrideRemoteFileConfirm"), this)) {
                            return;
                        }
                    }
                }

                // File does not exist or should be overwritten
                Mouse.OverrideCursor = Cursors.Wait;

                // "Publish", File Progress Event handler
                ActionLogger.LogOperation(uploadFileOperation);
                // The handler is attached before the upload and detached in the finally block, so
                // repeated uploads on the same client never add a second handler.
                _apiClient.FileProgress += OnApiClientFileProgress;

                // Create cancel Token
                _cts = new CancellationTokenSource();
                // While true, UpdateUi disables Login and Upload, so no second login or upload can
                // start while this one runs.
                _publishing = true;

                // Get a disposable copy of the st3 file
                // (the st3 file might change or multiple upload dialogs can be open)
                // Send the st3 file using the Upload API, Streaming the file
                var sourceFilePath = AppContext.GetProject().FilePath;
                var uploadSrcCopy = Path.Combine(AppContext.GetProjectTempFolder(), Guid.NewGuid().ToString());
                System.IO.File.Copy(sourceFilePath, uploadSrcCopy);
                // The upload streams a private copy under a fresh GUID name in the project temp
                // folder, so later edits to the project file or another open upload dialog cannot
                // change the bytes being sent. The copy is not deleted in this method; it stays in
                // the temp folder after the upload.
                using (var inputStream = System.IO.File.OpenRead(uploadSrcCopy)) {
                    try {
                        // Upload File
                        string destPath = fileBrowser.GetSelectedItem() is Morph.CSContracts.FileBrowser.File 
                                        ? fileBrowser.GetSelectedFile().Path
                                        : fileBrowser.GetSelectedFolder().FullPath;
                        // inputStream.Length is taken from the copy, so the size sent matches the
                        // streamed bytes. Cancelling _cts while this runs (closing the dialog)
                        // ends in TaskCanceledException, which returns without a message; the
                        // finally block still resets the state.
                        await _apiClient.UploadFileAsync(_session, inputStream,  destFileName, inputStream.Length, destPath, _cts.Token, true);
                    } catch (TaskCanceledException) {
                        return;
                    }
                }

                // File transfer sent 100% on success
                uploadProgress.Value = 100;
                WpfUtil.Refresh(uploadProgress);

                // Refresh the folder (marks new files)
                if (fileBrowser.GetSelectedFolder() != null) {
                    await fileBrowser.SelectCurrentAsync();
                }

                // Ask for uncommitted (valid) tasks
                // User might have aborted the job while the upload was still running (Comitted flag not set anymore)
                // --> File should be deleted again
                ValidateTasksResult result = null;
                // Tasks are validated against the full remote path. For a selected file in folder
                // "a" named "p.st3", remoteFile is Path combined with that name; for a selected
                // folder it is the folder path plus the project file name; with neither, the bare
                // name is used.
                try {
                    var remoteFile = destFileName;
                    if (fileBrowser.GetSelectedFile() != null) {
                        remoteFile = FileBrowserItem.CombinePath(fileBrowser.GetSelectedFile().Path, destFileName);
                    } else if (fileBrowser.GetSelectedFolder() != null) {
                        remoteFile = FileBrowserItem.CombinePath(fileBrowser.GetSelectedFolder().FullPath, destFileName);
                    }
                    // The same token as the upload is used, so closing the dialog during
                    // validation also ends here without a message.
                    result = await _apiClient.ValidateTasksAsync(_session, remoteFile, _cts.Token);
                } catch (TaskCanceledException) {
                    return;
                }
                
                // Publishing done
                Mouse.OverrideCursor = null;
                // An empty or null FailedTasks list counts as success; otherwise the server's
                // message is shown as-is.
                if (CollectionUtil.IsListNullOrEmpty(result.FailedTasks)) {
                    DialogService.Info(Res.Text("UploadSuccess.Message"), this);
                } else {
                    // Show error message from server ("fatal"-only)
                    ActionLogger.Warn(string.Format(Res.Text("Publish-TasksFailed.Message"), result.Message), uploadFileOperation);
                    DialogService.Warning(result.Message, this);
                }

                // Close dialog and notify that a project was published
                DialogResult = true;
                Close();
            } catch (Exception ex) {
                Mouse.OverrideCursor = null;
                ActionLogger.Error(ex, uploadFileOperation);
                DialogService.Warning(string.Format(Res.Text("UploadFailed.Message"), ex.Message), this);
            } finally {
                _publishing = false;
                Mouse.OverrideCursor = null;
                // _apiClient may have been cleared by a connector change while the upload ran.
                if (_apiClient != null) {
                    _apiClient.FileProgress -= OnApiClientFileProgress;
                }
                _cts = null;
                UpdateUi();
                // The bar is reset only after UpdateUi, so a finished upload shows 100 until the
                // dialog is refreshed.
                uploadProgress.Value = 0;
            }
        }

        /// <summary>
        /// Calls SessionClose on server.
        /// </summary>
        private async void CloseSession()
        {
            // The method is async void, so callers (connector change, closing) do not wait for it.
            // _session is cleared only on success; after a failure the old session stays
            // referenced.
            if (_serverConnector == null || _apiClient == null || _session == null) {
                return;
            }

            try{
                // CloseSession is "best effort" / optimized away on the server
                await _apiClient.CloseSessionAsync(_session, CancellationToken.None);
                _session = null;
            }
            catch (Exception e){
                ActionLogger.Error(e, string.Format(Res.Text("CloseSession.Failed"), _serverConnector.ServerUrl, _serverConnector.Space));
            }
        }


        /// <summary>
        /// Update UI Buttons
        /// </summary>
        void UpdateUi()
        {
            // Check if initialized
            if (!IsInitialized) {
                return;
            }

            // Login
            connectButton.IsEnabled = _serverConnector != null
                                    && !string.IsNullOrWhiteSpace(_serverConnector.ServerUrl)
                                    && !_publishing;

            // Filebrowser & Indicator
            WpfUtil.SetVisibility(_apiClient != null, 
                                        fileBrowser, 
                                        statusText, 
                                        pathText, 
                                        uploadProgress);

            // Publish
            uploadButton.IsEnabled = fileBrowser.GetSelectedItem() != null && !_publishing;
        }


        #region << Gui construction >>

        /// <summary>
        /// Show the modal dialog
        /// </summary>
        /// <param name="project">The owning project</param>
        /// <returns>True, if operation has succeeded, otherwise false</returns>
        public static bool ShowForProject(Project project)
        {
            ServerUploadDialog dlg = new ServerUploadDialog();
            // ShowDialog returns a nullable bool; for a modal window closed normally it has a
            // value, so .Value does not throw here.
            return dlg.ShowDialog().Value;
        }



        /// <summary>
        /// Get the currently selected server connector
        /// </summary>
        /// <returns></returns>
        public MorphServerDataConnector GetServerConnector()
        {
            return connectorComboBox.GetDataConnector<MorphServerDataConnector>();
        }

        /// <summary>
        /// Get the name of the connector to preselect from the settings
        /// </summary>
        /// <returns></returns>
        private string GetConnectorName()
        {
            var definition = new DataConnectorDefinition();
            ConnectorLoader.SaveSettings<MorphServerDataConnector>(definition, false);

            // Shared name from settings
            if (!String.IsNullOrEmpty(AppContext.GetSettings().ServerConnectorName)) {
                // The remembered shared name is used only if that connector still exists in the
                // project; otherwise an embedded shared definition, then an empty name, is used.
                if (AppContext.GetProject().SharedDataConnectors.FindByKey(AppContext.GetSettings().ServerConnectorName) != null) {
                    return AppContext.GetSettings().ServerConnectorName;
                }
            }

            // Embedded name if shared
            if (definition.IsShared) {
                return definition.Name;
            }

            return String.Empty;
        }
        #endregion
    }
}
