/*
 * A WPF dialog that publishes the current project file to a Morph Server space. The user picks a
 * server data connector and connects, which creates a fresh API client and session and fills a
 * lazily loaded tree of the space's folders and matching files. Selecting a node picks the upload
 * target. Publish copies the project to a temporary file, uploads it, refreshes the folder and
 * asks the server to validate the uploaded file's tasks. The connector, client, session,
 * cancellation source and busy flag are fields shared by these async handlers. Closing the window
 * or switching connector closes the open session.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ServerBrowserDialog.xaml
    /// </summary>
    internal sealed partial class ServerBrowserDialog : DialogWindow
    {
        /// <summary>
        /// Created by each publish and set back to null in its finally block; closing the window
        /// cancels whatever upload or validation it still guards.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        // Backing fields
        private Morph.CSContracts.DataConnectors.MorphServerDataConnector _ds;
        /// <summary>
        /// Null whenever there is no working connection; UpdateControls shows the tree, labels and
        /// progress bar only while this is set.
        /// </summary>
        private MorphServerApiClient _client;
        private ApiSession _session;
        /// <summary>
        /// True while Connect or Publish is running; UpdateControls then disables the connect and
        /// select buttons so a second operation can't start.
        /// </summary>
        private bool _operationIsExecuting;

        /// <summary>
        /// Initializes a new instance of the ServerBrowserDialog class.
        /// </summary>
        public ServerBrowserDialog()
        {
            InitializeComponent();
            // The connector combo box is filled only once the window has loaded, because that
            // handler needs the visual tree.
            this.Loaded += this.OnServerBrowserDialogLoaded;
            // Positions the window from the PublishDialogLocationAndSize project setting;
            // WireDownEventHandlers uses the same setting when the dialog closes.
            this.WireUpEventHandlers();
        }

        /// <summary>
        /// Occurs when this window is loaded.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnServerBrowserDialogLoaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.UpdateControls();
            // Preselects the connector named in the project settings, so the last shared connector
            // used is offered again.
            this.ConnectorComboBox.Initialize<Morph.CSContracts.DataConnectors.MorphServerDataConnector>(
                AppActions.GetCurrentProject(), AppActions.GetProjectSettings().ServerConnectorName, true, true);
            this.ConnectorComboBox.Focus();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing stops WPF from resizing the window to fit its content, so the size set
            // by the user or restored from settings is kept.
            this.SizeToContent = SizeToContent.Manual;
            this.Icon = AppActions.FindWindowIcon();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling first lets a running upload or validation stop before the session it uses
            // is closed.
            _cancellationTokenSource?.Cancel();
            this.UpdateMruAndCloseSession();
            this.WireDownEventHandlers();
            // Saves the project, which also stores the connector name and placement that
            // WireDownEventHandlers has just written into the project settings.
            AppActions.SaveProjectChanges();

            base.OnClosing(e);
        }

        /// <summary>
        /// Occurs The active data connector handle is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnDataConnectorChanged(object sender, EventArgs e)
        {
            // This must run before _ds is replaced: the method checks and starts closing the old
            // session synchronously, up to its first await, while the fields still describe the
            // old connector.
            this.UpdateMruAndCloseSession();
            _ds = this.GetSelectedConnector();
            // Dropping the client hides the tree until the user connects to the new connector.
            _client = null;
            this.UpdateControls();
        }

        /// <summary>
        /// Occurs when the data connectors are to be edited.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnEditConnectorsClick(object sender, RoutedEventArgs e)
        {
            // The name and shared flag are captured before the editor opens, so the same connector
            // can be reselected afterwards; with no selection the reload defaults to a shared
            // connector with an empty name.
            var dcName = _ds != null ? _ds.Name : string.Empty;
            var dcIsShared = _ds != null ? _ds.IsShared : true;
            DataConnectorsDialog.OpenDialog(null);
            this.ConnectorComboBox.Initialize<Morph.CSContracts.DataConnectors.MorphServerDataConnector>(AppActions.GetCurrentProject(), dcName, dcIsShared, true);
        }

        /// <summary>
        /// Occurs when the connect button is pushed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnConnectClick(object sender, RoutedEventArgs e)
        {
            this.Connect();
        }

        /// <summary>
        /// Occurs when the publish button is clicked.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnPublishClick(object sender, RoutedEventArgs e)
        {
            this.Publish();
        }

        /// <summary>
        /// Occurs when the selected content is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnTreeItemSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The progress bar's text shows where a publish would write, using the same name
            // choice as Publish.
            TreeViewItem tvi = SpaceTree.SelectedItem as TreeViewItem;
            if (tvi != null)
            {
                var data = (SpaceNodeTag)tvi.Tag;
                if (data.IsRoot())
                {
                    // The root has an empty path, so only the project's file name is shown.
                    UploadProgress.SetText(AppActions.GetCurrentProject().FileNameWithExtension);
                }
                else if (data.IsFile())
                {
                    // A file node is an overwrite target, so its own full path is shown.
                    UploadProgress.SetText(data.GetFullPath());
                }
                else
                {
                    // A folder in the tree is a target for a new file, so the project file name is
                    // added to its path; a folder path Reports with project file Plan shows
                    // Reports/Plan.
                    UploadProgress.SetText(data.GetPath() + "/" + AppActions.GetCurrentProject().FileNameWithExtension);
                }
            }
            else
            {
                UploadProgress.SetText(string.Empty);
            }

            this.UpdateControls();
        }

        /// <summary>
        /// Occurs when a browse item is expanded.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a routed event that bubbles up to the parent items, and each of them has
            // this handler; marking it handled stops the parents from being browsed again.
            e.Handled = true;
            TreeViewItem tvi = (TreeViewItem)e.Source;
            if (((SpaceNodeTag)tvi.Tag).IsFile())
            {
                return;
            }

            // Swaps the icon to an open folder before the contents are loaded.
            SpaceTree.UpdateNode(tvi, AppActions.FindImage(ImageService.ITEM_IMAGE_FOLDER_OPEN));
            // Replaces the placeholder child with the folder's real contents from the server; the
            // call is not awaited.
            this.BrowseTreeViewItem(tvi);
        }

        /// <summary>
        /// Occurs when a browse item is collapsed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnItemCollapsed(object sender, RoutedEventArgs e)
        {
            // Marked handled for the same reason as in OnItemExpanded, so parent folders keep
            // their icons.
            e.Handled = true;
            TreeViewItem tvi = (TreeViewItem)e.Source;
            if (((SpaceNodeTag)tvi.Tag).IsFile())
            {
                return;
            }

            SpaceTree.UpdateNode(tvi, AppActions.FindImage(ImageService.ITEM_IMAGE_FOLDER_CLOSED));
        }

        /// <summary>
        /// Occurs when the data connector file event is raised.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnFileEvent(object sender, Morph.Server.Sdk.Events.FileEventArgs e)
        {
            // Invoke runs the update on the UI thread, so the progress bar can be changed
            // whichever thread raises the SDK's progress event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // FilePosition is scaled by 100, the same value Publish sets when the upload has
                // finished.
                UploadProgress.Value = e.FilePosition * 100;
                WpfUtil.Refresh(UploadProgress);
            });
        }

        /// <summary>
        /// Publishes the current project into Morph Server asynchronously.
        /// </summary>
        private async void Publish()
        {
            // Publishing needs a selected connector and an open connection; otherwise nothing
            // happens.
            if (_ds == null || _client == null || _session == null)
            {
                return;
            }

            string description = "Publishing " + AppActions.GetCurrentProject().FilePath + " to Morph Server " + _ds.ServerUrl;
            string tempPath = null;
            try
            {
                _operationIsExecuting = true;
                this.UpdateControls();
                var parentTvi = SpaceTree.SelectedItem as TreeViewItem;
                if (parentTvi == null)
                {
                    return;
                }

                var parentPath = (SpaceNodeTag)parentTvi.Tag;
                // A selected file is overwritten under its own name, while a selected folder or
                // the root receives the project under its local file name.
                string morphServerFileName = parentPath.IsFile() ?
                    parentPath.GetLocalName() : AppActions.GetCurrentProject().FileNameWithExtension;
                if (parentPath.IsFile())
                {
                    var yesOverwrite = MessageBoxUtil.YesNoMessageBox("Are you sure you want to overwrite the selected remote file?", null);
                    if (!yesOverwrite)
                    {
                        return;
                    }
                }
                else
                {
                    // Only a folder target needs a server-side check; for a file target the user
                    // has already confirmed the overwrite.
                    var fileExists = await _client.FileExistsAsync(_session, parentPath.GetPath(), morphServerFileName).ConfigureAwait(true);
                    if (fileExists)
                    {
                        var yesOverwrite = MessageBoxUtil.YesNoMessageBox("A file with the same name already exists here. Are you sure you want to overwrite it?", null);
                        if (!yesOverwrite)
                        {
                            return;
                        }
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                ErrorLogger.LogInfo(description);
                // The handler is subscribed only for this upload and removed again in the finally
                // block.
                _client.FileProgress += this.OnFileEvent;
                _cancellationTokenSource = new CancellationTokenSource();

                // Copy the file to a temporary location before it's uploaded
                var localPath = AppActions.GetCurrentProject().FilePath;
                // A GUID file name avoids clashes with earlier uploads in the engine temp
                // directory. The finally block deletes the temporary copy.
                tempPath = Path.Combine(AppActions.GetEngineTempDirectoryPath(), Guid.NewGuid().ToString());
                // Only the temporary copy is opened for reading during the upload, never the
                // project file itself.
                File.Copy(localPath, tempPath);
                using (var file = File.OpenRead(tempPath))
                {
                    try
                    {
                        await _client.UploadFileAsync(
                            _session,
                            file,
                            morphServerFileName,
                            file.Length,
                            parentPath.GetPath(),
                            _cancellationTokenSource.Token,
                            true).ConfigureAwait(true);
                    }
                    catch (TaskCanceledException)
                    {
                        // A cancelled upload ends quietly with no message; the finally block still
                        // resets the controls and deletes the temporary copy.
                        return;
                    }
                }

                this.UploadProgress.Value = 100;
                WpfUtil.Refresh(this.UploadProgress);

                if (!parentPath.IsFile())
                {
                    // Reloads the target folder so the new file appears; a file target's folder is
                    // not reloaded.
                    this.BrowseTreeViewItem(parentTvi);
                }

                Morph.Server.Sdk.Model.Commands.ValidateTasksResult result = null;
                try
                {
                    // Builds the uploaded file's server path for validation; the root's empty path
                    // leaves just the file name, so Plan stays Plan while folder Reports gives
                    // Reports/Plan.
                    var path = morphServerFileName;
                    if (!string.IsNullOrEmpty(parentPath.GetPath()))
                    {
                        path = parentPath.GetPath() + "/" + path;
                    }

                    result = await _client.ValidateTasksAsync(_session, path, _cancellationTokenSource.Token)
                        .ConfigureAwait(true);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                Mouse.OverrideCursor = null;
                // The upload counts as successful only if no task failed validation; otherwise the
                // server's message is logged and shown.
                if (CollectionUtil.IsListNullOrEmpty(result.FailedTasks))
                {
                    MessageBoxUtil.InformationMessageBox("The project was successfully published to the specified Morph Server.", null);
                }
                else
                {
                    ErrorLogger.LogWarning("Error publishing the project: " + result.Message, description);
                    MessageBoxUtil.ErrorMessageBox(result.Message, null);
                }

                // The dialog closes once validation has returned, whether or not tasks failed;
                // exceptions caught below leave it open so the user can try again.
                this.Close();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(ex, description);
                MessageBoxUtil.ErrorMessageBox("Could not publish the project to the specified folder: " + ex.Message, null);
            }
            finally
            {
                // Runs on every exit path, including early returns and cancellation, so the busy
                // flag, progress handler, progress bar, cursor and temporary file are always
                // restored.
                _operationIsExecuting = false;
                _client.FileProgress -= this.OnFileEvent;
                _cancellationTokenSource = null;
                this.UpdateControls();
                this.UploadProgress.Value = 0;
                Mouse.OverrideCursor = null;
                if (tempPath != null && File.Exists(tempPath))
                    File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Connects to the data connector.
        /// </summary>
        private async void Connect()
        {
            if (_ds == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _operationIsExecuting = true;
                this.UpdateControls();
                if (_client != null && _session != null)
                {
                    // The field is cleared before the await so no other handler uses a session
                    // that is being closed; a failed close is only logged and does not stop the
                    // reconnect.
                    var oldSession = _session;
                    _session = null;
                    try
                    {
                        await _client.CloseSessionAsync(oldSession).ConfigureAwait(true);
                    }
                    catch (Exception closeEx)
                    {
                        ErrorLogger.LogError(closeEx, $"Error closing session: {_ds.ServerUrl}, {_ds.Space}.");
                    }
                }
                // Each connect builds a new client for the connector's current URL, since the URL
                // may have changed after the connector was edited.
                _client?.Dispose();
                _client = new MorphServerApiClient(_ds.ServerUrl);
                var status = await _client.GetServerStatusAsync().ConfigureAwait(true);
                // Any status other than Online aborts the connection; clearing the client keeps
                // the tree hidden.
                if (status.StatusCode != Morph.Server.Sdk.Model.ServerStatusCode.Online)
                {
                    ErrorLogger.LogWarning(string.Format("Server {0} is not available or not responding: {1}", _ds.ServerUrl, status.StatusCode), null);
                    MessageBoxUtil.ErrorMessageBox(string.Format("Server responded with status: {0}", status.StatusCode), null);
                    _client = null;
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Open session
                if (string.IsNullOrEmpty(_ds.Password))
                {
                    // Connectors without a password use an anonymous session for the space, so no
                    // session has to be opened on the server.
                    _session = ApiSession.Anonymous(_ds.Space);
                }
                else
                {
                    _session = await _client
                        .OpenSessionAsync(_ds.Space, _ds.Password)
                        .ConfigureAwait(true);
                }

                // The returned status is not used; the call checks that the session can reach the
                // space, and any exception lands in the catch below.
                await _client.GetSpaceStatusAsync(_session).ConfigureAwait(true);
                // Rebuilds the tree from the root for the new session.
                this.BrowseTreeRoot();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Any failure leaves the dialog disconnected, which hides the tree.
                _client = null;
                // Unauthorized and not-found errors are not written to the error log, but like all
                // other errors they are still shown to the user.
                if (!(ex is MorphApiUnauthorizedException) &&
                    !(ex is MorphApiNotFoundException))
                {
                    ErrorLogger.LogError(ex, "Error attempting to connect to Morph Server " + _ds.ServerUrl);
                }

                Mouse.OverrideCursor = null;
                MessageBoxUtil.ErrorMessageBox("Could not connect to the data connector: " + ex.Message, null);
            }
            finally
            {
                _operationIsExecuting = false;
                this.UpdateControls();
            }
        }

        /// <summary>
        /// Enables and disabled controls based on the current state.
        /// </summary>
        private void UpdateControls()
        {
            // Without this check, calls made before the window is initialized would touch controls
            // that are not ready yet.
            if (this.IsInitialized)
            {
                this.ConnectButton.IsEnabled = _ds != null && !string.IsNullOrWhiteSpace(_ds.ServerUrl) && !_operationIsExecuting;
                WpfUtil.SetVisibility(_client != null, this.SpaceTree, this.TreeLabel, this.StatusLabel, this.UploadProgress);
                this.SelectButton.IsEnabled = this.SpaceTree.SelectedItem != null && !_operationIsExecuting;
            }
        }

        /// <summary>
        /// Creates the root node of the Designer Server Space and expands it.
        /// </summary>
        private void BrowseTreeRoot()
        {
            if (_ds == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Clearing the tree removes every node from the previous connection before the new
                // root is added.
                this.SpaceTree.Items.Clear();
                var rootTvi = SpaceTree.CreateTreeViewItem(
                    _ds.Space,
                    AppActions.FindImage(ImageService.ITEM_IMAGE_FOLDER_CLOSED),
                    new SpaceNodeTag(string.Empty, null),
                    false,
                    "Space root folder");
                rootTvi.Expanded += this.OnItemExpanded;
                rootTvi.Collapsed += this.OnItemCollapsed;
                // An empty placeholder child gives the root an expander; BrowseTreeViewItem clears
                // it when the real contents load.
                rootTvi.Items.Add(SpaceTree.CreateTreeViewItem(string.Empty, null, null, false, null));
                this.SpaceTree.Items.Add(rootTvi);
                // Expanding raises Expanded, and OnItemExpanded then loads the root's contents
                // from the server.
                rootTvi.IsExpanded = true;
                // Selecting the root gives Publish a target straight away and enables the select
                // button.
                rootTvi.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(
                    ex,
                    "Error browsing " + _ds.ServerUrl);
                MessageBoxUtil.ErrorMessageBox("Error browsing the Designer Server: " + ex.Message, null);
            }
        }

        /// <summary>
        /// Browses a Designer Server Space tree view item.
        /// </summary>
        /// <param name="parentTvi">Parent tree view item to browse.</param>
        private async void BrowseTreeViewItem(TreeViewItem parentTvi)
        {
            if (parentTvi == null || _ds == null || _client == null || _session == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Clearing removes the placeholder or previously loaded children, so expanding a
                // folder again reloads it without duplicates.
                parentTvi.Items.Clear();

                var data = (SpaceNodeTag)parentTvi.Tag;
                var path = data.GetPath();
                var folder = await _client.BrowseSpaceAsync(_session, path).ConfigureAwait(true);
                // Sub-folders get the same lazy-loading setup as the root: expand and collapse
                // handlers plus a placeholder child. Their paths are built from the parent path
                // with SpaceNodeTag.CreatePath.
                foreach (var subFolder in folder.Folders)
                {
                    var status = "Size: Unknown\tLast Modified: " + subFolder.LastModified;
                    var nextTvi = SpaceTree.CreateTreeViewItem(
                        subFolder.Name,
                        AppActions.FindImage(ImageService.ITEM_IMAGE_FOLDER_CLOSED),
                        new SpaceNodeTag(SpaceNodeTag.CreatePath(path, subFolder.Name), null),
                        false,
                        status);
                    nextTvi.Expanded += this.OnItemExpanded;
                    nextTvi.Collapsed += this.OnItemCollapsed;
                    nextTvi.Items.Add(SpaceTree.CreateTreeViewItem(string.Empty, null, null, false, null));
                    parentTvi.Items.Add(nextTvi);
                }

                // Only files whose lower-cased extension equals the ETL process extension are
                // listed; all other files are skipped.
                foreach (var file in folder.Files)
                {
                    if (file.Extension.ToLower() != Morph.DataDrivers.DataDriver.EtlProcessFileExtension)
                    {
                        continue;
                    }

                    var status = "Size: " + Morph.CSContracts.Util.ContractsUtil.FormatSizeInBytes(file.FileSizeBytes) + "\tLast Modified: " + file.LastModified;
                    // A file node stores its folder path and its own name and gets no expand
                    // handlers, since it has no children.
                    var nextTvi = SpaceTree.CreateTreeViewItem(file.Name, AppActions.FindImage(ImageService.ITEM_IMAGE_FILE), new SpaceNodeTag(path, file.Name), false, status);
                    parentTvi.Items.Add(nextTvi);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ErrorLogger.LogError(
                    ex,
                    "Error browsing " + _ds.ServerUrl);
                MessageBoxUtil.ErrorMessageBox("Error browsing the Designer Server: " + ex.Message, null);
            }
        }

        /// <summary>
        /// Closes the open session and clears the field, and only if a connector, client and
        /// session all exist. Errors are only logged, since callers are closing the window or
        /// switching connectors and do not await this method.
        /// </summary>
        private async void UpdateMruAndCloseSession()
        {
            try
            {
                if (_ds != null && _client != null && _session != null)
                {
                    await _client.CloseSessionAsync(_session).ConfigureAwait(true);
                    _session = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, $"Error closing session: {_ds?.ServerUrl}, {_ds?.Space}.");
            }
        }

        /// <summary>
        /// Gets the data connector selected in the dialog.
        /// </summary>
        /// <returns>
        /// Returns the selected data connector
        /// </returns>
        public Morph.CSContracts.DataConnectors.MorphServerDataConnector GetSelectedConnector()
        {
            // Reads the current selection from the combo box; OnDataConnectorChanged stores the
            // result in _ds.
            return this.ConnectorComboBox.GetDataConnector<Morph.CSContracts.DataConnectors.MorphServerDataConnector>();
        }

        private void WireUpEventHandlers()
        {
            WindowPlacement.MoveTo(this, AppActions.GetProjectSettings().PublishDialogLocationAndSize, false);
        }

        private void WireDownEventHandlers()
        {
            // Only a shared connector's name is saved in the project settings, so it can be
            // preselected the next time the dialog loads.
            if (_ds != null && _ds.IsShared)
            {
                AppActions.GetProjectSettings().ServerConnectorName = _ds.Name;
            }

            // Unlike the call made at construction, this call omits the false argument.
            WindowPlacement.MoveTo(this, AppActions.GetProjectSettings().PublishDialogLocationAndSize);
        }

        /// <summary>
        /// Shows this window as a dialog.
        /// </summary>
        /// <returns>Returns a dialog result indicating the disposition to be taken.</returns>
        public static bool ShowForProject(Morph.CSContracts.Project currentProject)
        {
            ServerBrowserDialog dlg = new ServerBrowserDialog();
            // Shows the dialog modally and returns its dialog result once it closes.
            return dlg.ShowDialog().Value;
        }
    }
}
