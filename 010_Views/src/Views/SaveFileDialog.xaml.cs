/*
 * A WPF panel that lets the user pick a location and name on a server and upload the current
 * project there. BindProject stores the project and initializes FileSelector, and the selection
 * and name-box handlers keep a preview of the target path in UploadProgress.Text while raising
 * StateChanged. UploadAsync validates the name, confirms any overwrite and asks FileOriginService
 * whether the project may be sent. It then serializes the project to memory, uploads it, refreshes
 * the project's origin and validates the server's tasks. _isSaving and _cts are shared with
 * UpdateOkButtonState, CanUpload and Cleanup, so Cleanup can cancel a running upload.
 */
namespace Views
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Morph.CSContracts.Logging;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.MorphServer;
    using Morph.FSContracts;
    using Morph.Server.Sdk.Events;
    using Morph.Server.Sdk.Model;
    using Morph.Server.Sdk.Model.Commands;
    using Morph.Wpf.Common;
    using Morph.Wpf.Common.Utils;

    using CSContracts = Morph.CSContracts;
    using CSContractsResources = Morph.CSContracts.Properties.Resources;
    using Project = Morph.CSContracts.Project;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    /// <summary>
    /// Interaction logic for SaveFileDialog.xaml
    /// </summary>
    internal sealed partial class SaveToServerPanel : UserControl
    {
        /// <summary>
        /// Invoked when the connection state or the selection changes.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Set only through BindProject; GetProject and every method that reads the project name or
        /// origin expect BindProject to have run first.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Created in UploadAsync once the overwrite prompts are answered and cleared in its
        /// finally block, so it is non-null only while the upload itself runs.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True during the upload phase of UploadAsync; it disables FileSelector and makes
        /// CanUpload return false.
        /// </summary>
        private bool _isSaving;

        private readonly string _proactiveDownloadPath = string.Empty;

        public SaveToServerPanel()
        {
            this.InitializeComponent();
        }

        public Project GetProject()
        {
            return _project;
        }

        private void SetProject(Project project)
        {
            _project = project;
        }

        /// <summary>
        /// Initialize this dialog.
        /// </summary>
        /// <param name="project">Current project</param>
        public void BindProject(Project project)
        {
            // projectPath stays empty unless the project's origin is Linked and carries a
            // non-empty ProjectPath.
            SetProject(project);

            string projectPath = string.Empty;
            if (GetProject().FileOrigin is CSContracts.FileOrigins.FileOrigin.Linked projectFileOrigin)
            {
                if (!string.IsNullOrEmpty(projectFileOrigin.ProjectPath))
                {
                    projectPath = projectFileOrigin.ProjectPath;
                }
            }

            FileSelector.Initialize(CSContractsResources.MorphDotExtension, projectPath);
        }

        /// <summary>
        /// Unload everything being used by this dialog and tidy up.
        /// </summary>
        public void Cleanup()
        {
            // Cancelling makes the pending server call in UploadAsync throw
            // OperationCanceledException, which returns false and still runs its finally cleanup.
            _cts?.Cancel();

            FileSelector.Unload();

            // if we have a proactive download, remove
            if (!string.IsNullOrEmpty(_proactiveDownloadPath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(_proactiveDownloadPath, CancellationToken.None);
            }
        }

        /// <summary>
        /// A connection change shows or hides the name and path controls, and listeners are told
        /// through StateChanged.
        /// </summary>
        private void FileBrowser_FileConnectionStateChanged(object sender, EventArgs e)
        {
            UpdateOkButtonState();
            RaiseStateChanged(EventArgs.Empty);
        }

        private void FileBrowser_SelectionChanged(object sender, EventArgs e)
        {
            // The handler is detached while NameBox.Text is set in code, so OnFileNameChanged does
            // not overwrite the preview set below. It is reattached afterwards.
            NameBox.TextChanged -= new TextChangedEventHandler(OnFileNameChanged);
            if (FileSelector.SelectedFile is not null)
            {
                NameBox.Text = FileSelector.SelectedFile.NameWithoutExtension;
                UploadProgress.Text = FileSelector.SelectedFile.FullPath;
            }
            else if (FileSelector.SelectedFolder is not null)
            {
                // At the root the preview has no folder prefix. Elsewhere it is the folder's
                // FullPath, the separator and the project's file name with extension.
                if (FileSelector.SelectedFolder.IsRoot)
                {
                    UploadProgress.Text = GetProject().FileNameWithExtension;
                }
                else
                {
                    UploadProgress.Text = FileSelector.SelectedFolder.FullPath + CSContracts.FileBrowser.FileBrowserItemConstants.PathSeparator + GetProject().FileNameWithExtension;
                }

                NameBox.Text = GetProject().FileName;
            }
            else
            {
                // With nothing selected only the preview is cleared. NameBox keeps its current
                // text.
                UploadProgress.Text = string.Empty;
            }

            NameBox.TextChanged += new TextChangedEventHandler(OnFileNameChanged);
            UpdateOkButtonState();
            RaiseStateChanged(EventArgs.Empty);
        }

        private void OnFileNameChanged(object sender, TextChangedEventArgs e)
        {
            // A blank name falls back to the project's file name; otherwise surrounding spaces are
            // trimmed, so "  sales " becomes "sales".
            string fileName = string.IsNullOrWhiteSpace(NameBox.Text) ? GetProject().FileName : NameBox.Text.Trim();
            if (FileSelector.SelectedFile is not null)
            {
                string relPath = FileSelector.SelectedFile.Path;

                // An empty Path means the selected file sits at the root, so no separator is
                // added. With Path "data" and name "sales", the preview is "data", the separator,
                // "sales" and the extension.
                if (!string.IsNullOrEmpty(relPath))
                {
                    relPath += CSContracts.FileBrowser.FileBrowserItemConstants.PathSeparator;
                }

                UploadProgress.Text = relPath + fileName + CSContractsResources.MorphDotExtension;
            }
            else if (FileSelector.SelectedFolder is not null)
            {
                if (FileSelector.SelectedFolder.IsRoot)
                {
                    UploadProgress.Text = fileName + CSContractsResources.MorphDotExtension;
                }
                else
                {
                    UploadProgress.Text = FileSelector.SelectedFolder.FullPath + CSContracts.FileBrowser.FileBrowserItemConstants.PathSeparator + fileName + CSContractsResources.MorphDotExtension;
                }
            }
            else
            {
                UploadProgress.Text = string.Empty;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the assignment on the UI thread and waits for it, so this handler
        /// can be raised from any thread.
        /// </summary>
        private void ctlFileBrowser_FileTransferProgress(object? sender, FileTransferProgressEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => UploadProgress.Value = e.Percent);
        }

        /// <summary>
        /// Despite its name, this shows the name, folder, path and progress controls only while
        /// FileSelector is connected, and disables FileSelector while a save runs. Nothing happens
        /// before the control is initialized.
        /// </summary>
        private void UpdateOkButtonState()
        {
            if (IsInitialized)
            {
                WpfUtil.SetVisibility(FileSelector.IsConnected, NameLabel, NameBox, FolderLabel, PathLabel, UploadProgress);
                FileSelector.IsEnabled = !_isSaving;
            }
        }

        /// <summary>
        /// Connection, a selected item and no save in progress are all required.
        /// </summary>
        public bool CanUpload()
        {
            return FileSelector.IsConnected && FileSelector.SelectedItem is not null && !_isSaving;
        }

        /// <summary>
        /// The trimmed NameBox text plus the extension, or the project's own file name with
        /// extension when the box is blank; "  sales " yields "sales" plus the extension.
        /// </summary>
        public string GetUploadFileName()
        {
            if (!string.IsNullOrWhiteSpace(NameBox.Text))
            {
                return NameBox.Text.Trim() + CSContractsResources.MorphDotExtension;
            }

            return GetProject().FileNameWithExtension;
        }

        /// <summary>
        /// For a selected file this is its containing Path, not the file itself; otherwise it reads
        /// SelectedFolder, so a file or a folder must be selected.
        /// </summary>
        public string GetServerFolder()
        {
            if (FileSelector.SelectedFile is not null)
            {
                return FileSelector.SelectedFile.Path;
            }

            return FileSelector.SelectedFolder.FullPath;
        }

        public string GetFullServerPath()
        {
            // The folder and upload name are joined with FileSelector's separator, with
            // pathSeparatorInNames set to false.
            return CSContracts.FileBrowser.FileBrowserItem.CombinePath(GetServerFolder(), GetUploadFileName(), FileSelector.PathSeparator, pathSeparatorInNames: false);
        }

        public async Task<bool> UploadAsync()
        {
            // Returns false without any dialog. This matches CanUpload except for the _isSaving
            // check.
            if (!FileSelector.IsConnected || FileSelector.SelectedItem is null)
            {
                return false;
            }

            // Only characters invalid in local file names are rejected. A blank name passes and
            // falls back to the project's name.
            if (NameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageDialogs.ShowError(CSContractsResources.OutputFilenameInvalid, this);
                return false;
            }

            string logDetails = "SaveMorphProject: " + GetProject().FilePath;
            IServerConnection connection = null;

            // {0} is filled with GetUploadFileName(), the name including its extension.
            const string existingFileOnServerMessage = "File {0} already exists on the server. Do you want to overwrite this file?";
            try
            {
                connection = await FileSelector.GetConnectionAsync().ConfigureAwait(true);

                // A case-insensitive match between the selected file and the upload name counts as
                // overwriting that file. It also skips the server existence query here and the
                // refresh after saving.
                bool isExistingFileSelected = FileSelector.SelectedFile is not null &&
                    StringUtil.AreStringsEqualCaseInsensitive(FileSelector.SelectedFile.Name, GetUploadFileName());
                if (isExistingFileSelected)
                {
                    // User has selected an existing file, if they continue it will be overwritten
                    if (!MessageDialogs.ConfirmYesNo(string.Format(existingFileOnServerMessage, GetUploadFileName()), this))
                    {
                        return false;
                    }
                }
                else
                {
                    // Check if file already exists on server
                    bool exists = await connection.ApiClient.SpaceFileExistsAsync(
                        connection.ApiSession,
                        connection.SpaceName,
                        GetFullServerPath(),
                        CancellationToken.None).ConfigureAwait(true);

                    if (exists && !MessageDialogs.ConfirmYesNo(string.Format(existingFileOnServerMessage, GetUploadFileName()), this))
                    {
                        return false;
                    }
                }

                // Everything changed from here on is undone in the outer finally block. Both
                // download and upload progress drive the same bar.
                Mouse.OverrideCursor = Cursors.Wait;
                Loggers.Ui.Debug(logDetails);
                connection.ApiClient.OnDataDownloadProgress += ctlFileBrowser_FileTransferProgress;
                connection.ApiClient.OnDataUploadProgress += ctlFileBrowser_FileTransferProgress;
                // Created only after the overwrite prompts, so Cleanup called while a prompt is
                // open has nothing to cancel.
                _cts = new CancellationTokenSource();
                _isSaving = true;
                UpdateOkButtonState();

                bool saveSuccessful = false;

                try
                {
                    var fileOriginService = new FileOriginService();
                    // The resulting state decides the next step. Idle sends the file. Completed
                    // asks the user first. Any other state throws NotSupportedException, which the
                    // outer catch reports.
                    var result = await fileOriginService.CheckProjectAsync(
                        connection.ApiClient,
                        connection.ApiSession,
                        connection.SpaceName,
                        GetProject().FileOrigin,
                        FileSelector.GetOriginDescriptor(),
                        GetFullServerPath(),
                        _cts.Token).ConfigureAwait(true);

                    bool sendFile;
                    if (result is ProcessingState.IdleState)
                    {
                        sendFile = true;
                    }
                    else if (result is ProcessingState.CompletedState completed)
                    {
                        // Ask the user if they want to save anyway
                        string message = DialogMessages.ConfirmSaveAnyway;
                        if (OptionExt.IsSome(completed.GetSnapshot()))
                        {
                            var snapshot = completed.GetSnapshot().Value;
                            // The snapshot time is converted to local time and formatted with the
                            // invariant culture's long date pattern, so the text does not depend
                            // on the user's locale.
                            string snapDateStr = snapshot.GetTimestamp().ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.LongDatePattern, System.Globalization.CultureInfo.InvariantCulture);
                            message = $"{DialogMessages.ConfirmSaveAnyway}\n\n" +
                                $"Name: {snapshot.Name}\n" +
                                $"Date created: {snapDateStr}\n\n" +
                                $"Reason: {DialogMessages.ModificationFailedGoodResponseEncode}";
                        }

                        sendFile = MessageDialogs.ConfirmYesNo(message, this);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }

                    if (sendFile)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            // Save project to memory
                            GetProject().SaveStream(memoryStream, false);
                            // The stream is rewound after serialization so the upload reads from
                            // the start; its Length becomes FileSize.
                            memoryStream.Seek(0, SeekOrigin.Begin);

                            // OverwriteExistingFile is true because the file is either new or the
                            // overwrite was already confirmed.
                            SpaceUploadDataStreamRequest request = new SpaceUploadDataStreamRequest
                            {
                                DataStream = memoryStream,
                                FileName = GetUploadFileName(),
                                FileSize = memoryStream.Length,
                                OverwriteExistingFile = true,
                                ServerFolder = GetServerFolder()
                            };
                            await connection.ApiClient.SpaceUploadDataStreamAsync(
                                connection.ApiSession,
                                connection.SpaceName,
                                request,
                                _cts.Token).ConfigureAwait(true);
                        }

                        // Marked successful as soon as the upload returns. If FetchOriginAsync
                        // then throws, the outer catch reports it and the method returns false.
                        saveSuccessful = true;

                        // Grid settings might have been saved...
                        var saveUpdatedOrigin = await fileOriginService.FetchOriginAsync(
                            connection.ApiClient,
                            connection.ApiSession,
                            FileSelector.GetOriginDescriptor(),
                            GetFullServerPath(),
                            _cts.Token).ConfigureAwait(true);

                        // The project takes the origin fetched from the server path it was just
                        // saved to, and is flagged as changed.
                        GetProject().FileOrigin = saveUpdatedOrigin;
                        GetProject().IsChanged = true;
                    }
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                    return false;
                }

                // When the user declined to send the file, saveSuccessful stays false and nothing
                // below runs.
                if (saveSuccessful)
                {
                    UploadProgress.Value = 100;
                    WpfUtil.Refresh(UploadProgress);

                    // Refresh selected item unless the file was picked from the listing
                    if (FileSelector.SelectedItem is not null && !isExistingFileSelected)
                    {
                        await FileSelector.RefreshSelectedItem();
                        FileSelector.SelectPath(GetFullServerPath());
                    }

                    // Cancellation here returns false even though the file is already on the
                    // server.
                    ValidateTasksResult response;
                    try
                    {
                        response = await connection.ApiClient.ValidateTasksAsync(
                            connection.ApiSession,
                            connection.SpaceName,
                            GetFullServerPath(),
                            _cts.Token).ConfigureAwait(true);
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }

                    Mouse.OverrideCursor = null;
                    // A null or empty FailedTasks list counts as success. Otherwise the server's
                    // message is logged and shown, but the method still returns true because the
                    // file was saved.
                    if (CollectionUtil.IsListNullOrEmpty(response.FailedTasks))
                    {
                        MessageDialogs.ShowInformation(DialogMessages.SaveSucceededMessage, this);
                    }
                    else
                    {
                        Loggers.Ui.Error<string, string>("Failed to save Morph Project {ProjectWithDetails} (from {OriginalFilePath})", response.Message, logDetails);
                        MessageDialogs.ShowError(response.Message, this);
                    }
                }

                return saveSuccessful;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Loggers.App.Error(ex, logDetails);
                ExceptionDialog.ShowException(ex, CSContractsResources.FailedSaveFile, Window.GetWindow(this));
            }
            finally
            {
                // Runs on every exit path, so the selector is re-enabled, the progress bar resets
                // to 0, the wait cursor is cleared and the progress handlers are detached.
                _isSaving = false;
                _cts = null;
                UpdateOkButtonState();
                UploadProgress.Value = 0;
                Mouse.OverrideCursor = null;

                if (connection is not null)
                {
                    connection.ApiClient.OnDataDownloadProgress -= ctlFileBrowser_FileTransferProgress;
                    connection.ApiClient.OnDataUploadProgress -= ctlFileBrowser_FileTransferProgress;
                }
            }

            // Reached only after the outer catch has logged and shown an exception.
            return false;
        }

        protected void RaiseStateChanged(EventArgs e)
        {
            // Raised with the panel as sender after connection or selection changes.
            StateChanged?.Invoke(this, e);
        }
    }
}
