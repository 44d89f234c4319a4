/*
 * Exports a dataset to a folder on a server. The user picks a destination in the file selector and
 * can edit the name, and the dialog then uploads the dataset's fields through the export driver.
 * Each selection or name change rebuilds the destination path shown as the progress bar's text.
 * SetAvailabilityOfControls enables publishing only when there is a connection, a selection and no
 * export already running. Publish checks for name conflicts, attaches progress handlers and runs
 * the export under a token that closing the window cancels; it then selects the new file and
 * writes the final name and folder back for the static entry points to return.
 */
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.IO;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using System;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Morph.ServerLink
{
    partial class PublishDatasetDialog : DialogWindowBase
    {
        /// <summary>
        /// Created for each publish run and cleared in the finally block. OnClosing cancels it, so
        /// closing the window during an export stops the export.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True while an export runs; while set, the publish button and the file selector are
        /// disabled.
        /// </summary>
        private bool _isInProgress;

        public IDataset Dataset { get; set; }
        public AnalysisView AnalysisView { get; set; }
        /// <summary>
        /// Default file name, without extension, used when the name box is blank. After a
        /// successful publish it holds the file name with the extension added.
        /// </summary>
        public string TableName { get; set; } = string.Empty;
        /// <summary>
        /// Folder the selector opens at first; on success it is set to the folder the dataset was
        /// published to.
        /// </summary>
        public string FolderPath { get; set; } = string.Empty;

        public PublishDatasetDialog()
        {
            InitializeComponent();
            // Restores the saved window position and size before the window is shown.
            ReadSettings();
        }

        private void window_Loaded(Object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            ctlFileSelector.Initialize(Constants.DataSetDef, String.Empty);

            // Browses only when a start folder was passed in, such as one returned by an earlier
            // publish through the ref overload.
            if (!String.IsNullOrEmpty(FolderPath))
                ctlFileSelector.BrowsePath(FolderPath);

            SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _cts?.Cancel();
            ctlFileSelector.Unload();
            SaveSettings();
            base.OnClosing(e);
        }

        private void ctlFileSelector_DataConnectorChanged(Object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlFileSelector_SelectionChanged(Object sender, EventArgs e)
        {
            // Unhooked while the name box is filled in code, so txtName_TextChanged does not
            // overwrite the path set here. It is hooked again below.
            txtName.TextChanged -= txtName_TextChanged;

            if (ctlFileSelector.SelectedFile != null)
            {
                txtName.Text = ctlFileSelector.SelectedFile.NameWithoutExtension;
                pbProgress.Text = ctlFileSelector.SelectedFile.FullPath;
            }
            else if (ctlFileSelector.SelectedFolder != null)
            {
                // At the root the path is just the name plus the extension, with no leading
                // separator.
                if (ctlFileSelector.SelectedFolder.IsRoot)
                    pbProgress.Text = $"{TableName}{Constants.DataSetDef}";
                else
                    pbProgress.Text = $"{ctlFileSelector.SelectedFolder.FullPath}{ctlFileSelector.PathSeparator}{TableName}{Constants.DataSetDef}";
                txtName.Text = TableName;
            }
            else
            {
                pbProgress.Text = string.Empty;
            }

            txtName.TextChanged += txtName_TextChanged;

            SetAvailabilityOfControls();
        }

        private void txtName_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Same naming rule Publish uses: a blank box falls back to TableName, otherwise the
            // text is trimmed.
            var name = String.IsNullOrWhiteSpace(txtName.Text) ? TableName : txtName.Text.Trim();

            if (ctlFileSelector.SelectedFile != null)
            {
                // With a file selected, that file's folder is the destination. An empty Path means
                // the root, so no separator is added.
                var path = ctlFileSelector.SelectedFile.Path;
                if (!String.IsNullOrEmpty(path))
                    path += ctlFileSelector.PathSeparator;

                pbProgress.Text = $"{path}{name}{Constants.DataSetDef}";
            }
            else if (ctlFileSelector.SelectedFolder != null)
            {
                if (ctlFileSelector.SelectedFolder.IsRoot)
                    pbProgress.Text = $"{name}{Constants.DataSetDef}";
                else
                    pbProgress.Text = $"{ctlFileSelector.SelectedFolder.FullPath}{ctlFileSelector.PathSeparator}{name}{Constants.DataSetDef}";
            }
            else
            {
                pbProgress.Text = string.Empty;
            }
        }

        private void btnPublish_Click(Object sender, RoutedEventArgs e)
        {
            Publish();
        }

        private async void Publish()
        {
            // Does nothing without a connection and a selected file or folder.
            if (!ctlFileSelector.IsConnected || ctlFileSelector.SelectedItem == null)
                return;

            // Rejects characters that are invalid in local file names before any server call is
            // made.
            if (txtName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageDisplay.Error(Labels.Notify_NameIncludesInvalidCharacters, this);
                return;
            }

            var logMsg = $"Publish dataset {TableName} from {ctlFileSelector.DataConnector.ServerUrl}";

            try
            {
                // A blank name uses TableName with the extension added. A typed
                // name is trimmed and gets the extension.
                var filename = String.IsNullOrWhiteSpace(txtName.Text) ? $"{TableName}{Constants.DataSetDef}" : $"{txtName.Text.Trim()}{Constants.DataSetDef}";
                // With a file selected, the new dataset goes into that file's folder; otherwise
                // the selected folder is used.
                var currentFolder = ctlFileSelector.SelectedFile != null ? ctlFileSelector.SelectedFile.Path : ctlFileSelector.SelectedFolder.FullPath;
                var path = FileBrowserItem.CombinePath(currentFolder, filename, ctlFileSelector.PathSeparator, false);
                // When the name matches the selected file (ignoring case), the user confirms a
                // replace and the server existence check is skipped.
                var isSameFile = (ctlFileSelector.SelectedFile != null && ctlFileSelector.SelectedFile.Name.AreStringsEqualCaseInsensitive(filename));
                if (isSameFile)
                {
                    if (!MessageDisplay.Confirmation(Labels.Notify_DatasetReplaceQuestion, this))
                        return;
                }
                else
                {
                    // For any other name, the server is asked whether a file already exists at the
                    // combined path; if one does, overwriting must be confirmed.
                    var fileExists = await ctlFileSelector.ApiClient.SpaceFileExistsAsync(ctlFileSelector.Session, path, CancellationToken.None);
                    if (fileExists)
                    {
                        if (!MessageDisplay.Confirmation(Labels.Notify_DatasetOverwriteQuestion, this))
                            return;
                    }
                }
                Mouse.OverrideCursor = Cursors.Wait;
                Loggers.Ui.Debug(logMsg);

                // These handlers are attached for the duration of the export. They are detached
                // in the finally block, on the success, cancel and error paths alike.
                ctlFileSelector.ApiClient.OnDataDownloadProgress += apiClient_FileProgress;
                ctlFileSelector.ApiClient.OnDataUploadProgress += apiClient_FileProgress;

                _cts = new CancellationTokenSource();
                _isInProgress = true;
                SetAvailabilityOfControls();

                try
                {
                    // Wraps the selector's existing client and session, so the export reuses the
                    // open connection.
                    var existingConnection = new MorphServerConnection(ctlFileSelector.ApiClient, ctlFileSelector.Session, ctlFileSelector.DataConnector);
                    // An empty analysis view is replaced by a new instance before the export.
                    await DatasetExportDriver.RunQuickExportToServerAsync(
                        Dataset.ToFields(_cts.Token),
                        AnalysisView.IsNullOrEmpty(this.AnalysisView) ? new AnalysisView() : this.AnalysisView,
                        existingConnection,
                        currentFolder,
                        filename,
                        false,
                        _cts.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation returns quietly; the finally block still detaches the handlers
                    // and resets the controls.
                    Mouse.OverrideCursor = null;
                    return;
                }

                pbProgress.Value = 100;
                pbProgress.Refresh();

                // refresh and select the published dataset
                if (ctlFileSelector.SelectedItem != null && !isSameFile)
                {
                    // Refreshes and reselects only when a new file was created, since a replaced
                    // file is already the selection.
                    await ctlFileSelector.RefreshSelectedItem();
                    ctlFileSelector.SelectPath(path);
                }

                ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                ctlFileSelector.ApiClient.OnDataUploadProgress -= apiClient_FileProgress;
                Mouse.OverrideCursor = null;
                // TableName now includes the extension; ShowPublishDatasetDialog strips it off
                // again.
                TableName = filename;
                FolderPath = currentFolder;
                MessageDisplay.Info(Labels.Notify_DatasetPublished, this);
                // Setting DialogResult closes the dialog, which runs OnClosing.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Loggers.App.Error(ex, logMsg);
                MessageDisplay.Error($"{Labels.Notify_DatasetPublishFailed} {ex.Message}", this);
            }
            finally
            {
                ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                ctlFileSelector.ApiClient.OnDataUploadProgress -= apiClient_FileProgress;
                _isInProgress = false;
                // Cleared so OnClosing has nothing to cancel once the run is over.
                _cts = null;
                SetAvailabilityOfControls();
                pbProgress.Value = 0;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the transfer thread until the progress bar has been updated.
        /// </summary>
        private void apiClient_FileProgress(Object sender, FileTransferProgressEventArgs e)
        {
            // invoked in another thread, so we need to wrap it
            Application.Current.Dispatcher.Invoke(() =>
            {
                pbProgress.Value = e.Percent;
            }
            );
        }

        private void SetAvailabilityOfControls()
        {
            // Returns early until the window is initialized, since event handlers can fire before
            // that.
            if (!this.IsInitialized)
                return;

            // The name, extension, destination and progress controls are shown only while
            // connected.
            WpfUtil.SetVisibility(ctlFileSelector.IsConnected, tbName, txtName, tbExtension, tbDestination, pbProgress);
            btnPublish.IsEnabled = ctlFileSelector.IsConnected && ctlFileSelector.SelectedItem != null && !_isInProgress;
            ctlFileSelector.IsEnabled = !_isInProgress;
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.PublishDatasetDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.PublishDatasetDialogLocationAndSize);
        }

        public static Boolean ShowPublishDatasetDialog(IDataset ds, Table table, Window owner)
        {
            var tableName = table.Name;
            // Starts with no folder, so the selector opens at its default location, and the chosen
            // folder is not returned to the caller.
            var folderPath = String.Empty;

            return ShowPublishDatasetDialog(ds, table.AnalysisView, ref tableName, ref folderPath, owner);
        }

        public static Boolean ShowPublishDatasetDialog(IDataset ds, AnalysisView analysisView, ref String tableName, ref String folderPath, Window owner)
        {
            // The table name is sanitized for file system use before it becomes the default file
            // name.
            var dlg = new PublishDatasetDialog()
            {
                Dataset = ds,
                AnalysisView = analysisView,
                Owner = owner,
                TableName = tableName.SanitizeNameForFileSystem(null),
                FolderPath = folderPath
            };

            if (dlg.ShowDialog() == true)
            {
                // Gives back the name without the dataset extension and the destination folder, so
                // a later call can start from there.
                tableName = dlg.TableName.RemoveIfEndsWith(Constants.DataSetDef);
                folderPath = dlg.FolderPath;

                return true;
            }

            return false;
        }
    }
}
