/*
 * Runs a dialog that exports a dataset as a file to a server folder picked in ctlFileSelector.
 * Selector and name-box events rebuild a destination path, shown as the progress bar's text.
 * Publish checks the name, builds the path, opens a connection and asks before replacing an
 * existing file. It then runs the export under a cancellation token that OnClosing can cancel. On
 * success it stores the output name and folder, which the static factory hands back to the caller
 * through ref parameters. _isInProgress and _cts carry the run state, and
 * SetAvailabilityOfControls reads it to lock the UI.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataDrivers.MorphServer;
using Morph.CSContracts.Analysis;
using Morph.DataDrivers.Hibc;
using Morph.Server.Sdk.Events;
using Shared;

namespace Morph.Publish
{
    /// <summary>
    /// Write a dataset (table) to the Morph Server.
    /// </summary>
    internal partial class PublishDatasetDialog : DialogBase
    {
        #region Fields

        /// <summary>
        /// Created for each export run and disposed and set to null in Publish's finally block, so
        /// OnClosing cancels only a running export.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True from just before the connection opens until Publish's finally block; while set, the
        /// publish button and file selector are disabled.
        /// </summary>
        private bool _isInProgress;

        #endregion

        #region Constructors

        public PublishDatasetDialog()
        {
            InitializeComponent();
            // Restores the saved window location and size; SaveSettings in OnClosing writes them
            // back to the same configuration entry.
            ReadSettings();
        }

        #endregion

        #region Properties

        public IDataset Dataset { get; set; }

        public AnalysisView AnalysisView { get; set; }

        /// <summary>
        /// Holds the sanitized dataset name on entry; after a successful publish it holds the
        /// output file name including the extension.
        /// </summary>
        public string TableName { get; set; } = string.Empty;

        /// <summary>
        /// Folder to browse to on load; after a successful publish it holds the destination folder.
        /// </summary>
        public string FolderPath { get; set; } = string.Empty;

        #endregion

        #region Event Handlers 

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            ctlFileSelector.Initialize(FileConstants.TELVOTRA_FILE_EXT, string.Empty);
            // Browsing happens only when the caller passed a folder, such as one returned by an
            // earlier publish.
            if (!string.IsNullOrEmpty(FolderPath))
            {
                ctlFileSelector.BrowsePath(FolderPath);
            }
            SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing keeps the size restored by ReadSettings instead of fitting the window
            // to its content.
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling makes the awaited export throw OperationCanceledException, which Publish
            // catches and returns from quietly.
            _cts?.Cancel();

            ctlFileSelector.Unload();
            SaveSettings();

            base.OnClosing(e);
        }

        private void ctlFileSelector_DataConnectorChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void ctlFileSelector_SelectionChanged(object sender, EventArgs e)
        {
            // Detached while the name is set in code, so txtName_TextChanged does not rebuild the
            // path a second time; it is reattached after the update.
            txtName.TextChanged -= txtName_TextChanged;
            if (ctlFileSelector.SelectedFile != null)
            {
                txtName.Text = ctlFileSelector.SelectedFile.NameWithoutExtension;
                pbProgress.Text = ctlFileSelector.SelectedFile.FullPath;
            }
            else if (ctlFileSelector.SelectedFolder != null)
            {
                // For a root folder the path is just the name plus extension. Otherwise it is
                // folder, separator and name, e.g. folder "Reports", separator "/", TableName
                // "Sales" gives "Reports/Sales" plus the extension.
                pbProgress.Text = ctlFileSelector.SelectedFolder.IsRoot 
                    ? TableName + FileConstants.TELVOTRA_FILE_EXT 
                    : ctlFileSelector.SelectedFolder.FullPath + ctlFileSelector.PathSeparator + TableName + FileConstants.TELVOTRA_FILE_EXT;
                txtName.Text = TableName;
            }
            else
            {
                pbProgress.Text = string.Empty;
            }
            txtName.TextChanged += txtName_TextChanged;

            SetAvailabilityOfControls();
        }

        private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // A blank name falls back to TableName, so the destination never shows only the
            // extension.
            var name = string.IsNullOrWhiteSpace(txtName.Text) ? TableName : txtName.Text.Trim();
            if (ctlFileSelector.SelectedFile != null)
            {
                // With a file selected, its Path, plus a separator when not empty, is used as the
                // folder, so the typed name targets a file beside it.
                var selFile = ctlFileSelector.SelectedFile.Path;
                if (!string.IsNullOrEmpty(selFile))
                {
                    selFile += ctlFileSelector.PathSeparator;
                }
                pbProgress.Text = selFile + name + FileConstants.TELVOTRA_FILE_EXT;
            }
            else if (ctlFileSelector.SelectedFolder != null)
            {
                pbProgress.Text = ctlFileSelector.SelectedFolder.IsRoot
                    ? name + FileConstants.TELVOTRA_FILE_EXT
                    : ctlFileSelector.SelectedFolder.FullPath + ctlFileSelector.PathSeparator + name + FileConstants.TELVOTRA_FILE_EXT;
            }
            else
            {
                pbProgress.Text = string.Empty;
            }
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            Publish();
        }

        private void apiClient_FileProgress(object sender, FileTransferProgressEventArgs e)
        {
            // The progress bar is a WPF control, so the update is marshalled to the UI thread
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(() => { pbProgress.Value = e.Percent; });
        }
        
        #endregion

        #region Core Functions

        private void SetAvailabilityOfControls()
        {
            // Skipped until the window is initialized, because selector events can fire before the
            // controls are ready.
            if (IsInitialized)
            {
                // The name, extension, destination and progress controls are visible only while
                // connected.
                WpfUtil.SetVisibility(ctlFileSelector.IsConnected, tbName, txtName, tbExtension, tbDestination, pbProgress);
                btnPublish.IsEnabled = ctlFileSelector.IsConnected 
                    && ctlFileSelector.SelectedItem != null 
                    && !_isInProgress;
                ctlFileSelector.IsEnabled = !_isInProgress;
            }
        }

        /// <summary>
        /// async void because it is started from a click handler; the catch below logs and shows
        /// every exception, so none escape.
        /// </summary>
        private async void Publish()
        {
            if (ctlFileSelector.IsConnected && ctlFileSelector.SelectedItem != null)
            {
                // The raw text is checked against the file-name invalid characters before any
                // connection is opened.
                if (txtName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    FlexibleMessageBox.ShowError(Properties.Resources.INVALID_DATASET_NAME, this);
                    return;
                }

                var msg = $"Publish dataset: {TableName} to Morph Server: {ctlFileSelector.ServerUrl}";
                IServerConnection cnn = null;
                try
                {
                    // If they provided a different dataset name than the original.
                    var outFileName = (string.IsNullOrWhiteSpace(txtName.Text)
                        ? TableName
                        : txtName.Text.Trim()) + FileConstants.TELVOTRA_FILE_EXT;

                    // If they provided a a subfolder path for the new dataset.
                    var folderPath = ctlFileSelector.SelectedFile != null
                        ? ctlFileSelector.SelectedFile.Path
                        : ctlFileSelector.SelectedFolder.FullPath;
                    // The path is the chosen folder combined with the name and extension, and it
                    // is used for the existence check and for reselecting afterwards.
                    var outFilePath = FileBrowserItem.CombinePath(folderPath, outFileName,
                       ctlFileSelector.PathSeparator, false);

                    // Set before the first await so the UI is locked while connecting and
                    // uploading.
                    _isInProgress = true;
                    SetAvailabilityOfControls();

                    cnn = await ctlFileSelector.ctlConnection.CreateConnection();

                    // Determine if a file with the desired name already exists
                    var overwrite = ctlFileSelector.SelectedFile != null
                        && StringUtil.AreStringsEqualCaseInsensitive(ctlFileSelector.SelectedFile.Name, outFileName);
                    // overwrite is true only when the selected file's name equals outFileName,
                    // ignoring case. In that case the user is asked directly; otherwise the server
                    // is queried for an existing file.
                    if (!overwrite)
                    {
                        var fileExists = await cnn.ApiClient.SpaceFileExistsAsync(cnn.ApiSession, cnn.SpaceName, outFilePath, CancellationToken.None);
                        if (fileExists)
                        {
                            var replace = FlexibleMessageBox.AskYesNo("File already exists in the selected folder.\r\nDo you want to replace it?", this);
                            if (!replace)
                            {
                                // Returning here still runs the finally block, which unlocks the
                                // controls.
                                return;
                            }
                        }
                    }
                    else if (!FlexibleMessageBox.AskYesNo("Do you want to replace the selected file?", this))
                    {
                        return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;

                    Loggers.Ui.Debug(msg);
                    // Both download and upload progress feed the bar; the finally block
                    // unsubscribes so the connection's client no longer references this dialog.
                    cnn.ApiClient.OnDataDownloadProgress += apiClient_FileProgress;
                    cnn.ApiClient.OnDataUploadProgress += apiClient_FileProgress;

                    _cts = new CancellationTokenSource();

                    // A null or empty AnalysisView is replaced by a new one; cancellation from
                    // OnClosing ends the method without any message.
                    try
                    {
                        // Perform the actual data driver work
                        await DatasetExportDriver.RunQuickExportToServerAsync(
                            Dataset.ToFields(_cts.Token),
                            AnalysisView.IsNullOrEmpty(this.AnalysisView) ? new AnalysisView() : this.AnalysisView,
                            cnn, folderPath, outFileName, false, _cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    // Forced to 100 and refreshed so the full bar is drawn before the blocking
                    // message box appears.
                    pbProgress.Value = 100;
                    WpfUtil.Refresh(pbProgress);

                    // Update the server path (only if it is a new file).
                    if (ctlFileSelector.SelectedItem != null)
                    {
                        // For a new file, the selected item is refreshed so the file appears, and
                        // then it is selected by its path.
                        if (!overwrite)
                        {
                            await ctlFileSelector.RefreshSelectedItem();
                            ctlFileSelector.SelectPath(outFilePath);
                        }
                    }

                    Mouse.OverrideCursor = null;
                    // Exposed to the factory; this value includes the extension, which the factory
                    // strips.
                    TableName = outFileName;
                    FolderPath = folderPath;

                    FlexibleMessageBox.ShowInformation(Properties.Resources.DATASET_PUBLISHED_QUASH, this);
                    // Setting DialogResult closes the window and makes ShowDialog return true.
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    Loggers.App.Error(ex, msg);
                    FlexibleMessageBox.ShowError("Failed to publish the dataset: " + ex.Message, this);
                }
                finally
                {
                    if (cnn != null)
                    {
                        cnn.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                        cnn.ApiClient.OnDataUploadProgress -= apiClient_FileProgress;
                    }

                    // Runs after success, a declined replace, cancellation or an error, and resets
                    // the state so the dialog can publish again.
                    _isInProgress = false;
                    _cts?.Dispose();
                    _cts = null;
                    SetAvailabilityOfControls();
                    pbProgress.Value = 0;
                    Mouse.OverrideCursor = null;
                }
            }
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.PublishDatasetDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.PublishDatasetDialogLocationAndSize);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Convenience overload that uses the table's name and analysis view, starts with no folder
        /// and discards the updated name and folder.
        /// </summary>
        public static bool ShowPublishDatasetDialog(IDataset ds, CSContracts.Table table, Window owner)
        {
            var tableName = table.Name;
            var folderPath = string.Empty;

            return ShowPublishDatasetDialog(ds, table.AnalysisView, ref tableName, ref folderPath, owner);
        }

        public static bool ShowPublishDatasetDialog(IDataset ds, AnalysisView analysisView,
            ref string tableName, ref string folderPath, Window owner)
        {
            // The table name is sanitized for the file system before it becomes the default name.
            var dlg = new PublishDatasetDialog
            {
                Dataset = ds,
                AnalysisView = analysisView,
                Owner = owner,
                TableName = ContractsUtil.SanitizeNameForFileSystem(tableName, null),
                FolderPath = folderPath
            };

            // Returns true only after Publish has succeeded; closing the window any other way
            // leaves it not true.
            var dr = dlg.ShowDialog();
            if (dr == true)
            {
                // Remove the data file extension because it will be added in the dialog
                // box when it is configured.
                tableName = StringUtil.RemoveIfEndsWith(dlg.TableName, FileConstants.TELVOTRA_FILE_EXT);
                // Passed back so a later call can start browsing in the same folder.
                folderPath = dlg.FolderPath;
                return true;
            }

            return false;
        }

        #endregion
    }
}
