/*
 * Saves a project to a folder on a server space and validates its tasks there. LoadProject stores
 * the project and starts the file selector. Selecting a tree item or typing in the name box
 * rebuilds the target-path preview shown as the UploadProgress text. SaveAsync checks the
 * connection, the selection and the name, and asks before replacing an existing file. It then
 * uploads the serialized project, records the new FileOrigin and runs server task validation. The
 * save-in-progress flag and the cancellation source are shared with CanSave, UpdateControls and
 * Unload, and Unload cancels a save that is still running.
 */
#pragma warning disable CC0022 // Should dispose object

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Model;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;

#nullable enable
namespace Editors
{
    internal sealed partial class ServerSaveDialog
    {
        public ServerSaveDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set only through LoadProject. Most members dereference GetProject() without a null
        /// check, so LoadProject must run before any selection, typing or saving.
        /// </summary>
        private Morph.CSContracts.Project? _project;

        /// <summary>
        /// Created fresh for each save and cleared in SaveAsync's finally block. Unload cancels it,
        /// so a pending upload, sync or validation ends in OperationCanceledException, which
        /// SaveAsync turns into a false result.
        /// </summary>
        private CancellationTokenSource? _currentTaskCancellationTokenSource;

        /// <summary>
        /// True from just before the upload until SaveAsync's finally block. While it is set,
        /// CanSave returns false and UpdateControls disables the file selector.
        /// </summary>
        private bool _projectSaveInProgress;

        /// <summary>
        /// Unload deletes this file only when the path is non-empty.
        /// </summary>
        private readonly string _tempFilePath = string.Empty;

        /// <summary>
        /// Raised through RaiseContentChanged after a file option or tree selection changes. It is
        /// not raised when only the name box text changes.
        /// </summary>
        public event EventHandler? ContentChanged;

        /// <summary>
        ///     Returns the project this dashboard refers to.
        /// </summary>
        public Morph.CSContracts.Project? GetProject()
        {
            return this._project;
        }

        private void SetProject(Morph.CSContracts.Project value)
        {
            this._project = value;
        }

        /// <summary>
        ///     Initialize this dashboard.
        /// </summary>
        public void LoadProject(Morph.CSContracts.Project project)
        {
            this.SetProject(project);
            string filePath = string.Empty;
            // The existing server path is used only for a Linked origin with a non-empty
            // ProjectPath. Otherwise the selector starts with an empty path.
            if (this.GetProject().FileOrigin is Morph.CSContracts.FileOrigins.FileOrigin.Linked link &&  !string.IsNullOrEmpty(link.ProjectPath))
            {
                filePath = link.ProjectPath;
            }

            this.FileSelector.Initialize(Constants.MorphProjectFileExtensionWithLeadingDot, filePath);
        }

        /// <summary>
        ///     Cleanup actions when the user is navigating away from this page.
        /// </summary>
        public void Unload()
        {
            // Cancellation is requested before the selector unloads, so a running SaveAsync stops
            // at its next cancellable await.
            this._currentTaskCancellationTokenSource?.Cancel();
            this.FileSelector.Unload();

            if (!string.IsNullOrEmpty(this._tempFilePath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(this._tempFilePath,
                    CancellationToken.None);
            }
        }


        /// <summary>
        ///     Register file selection changes.
        /// </summary>
        private void HandleFileOptionSelected(object sender, EventArgs e)
        {
            this.UpdateControls();
            this.RaiseContentChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Update the selection name and path.
        /// </summary>
        private void HandleOnTreeItemSelected(object sender, EventArgs e)
        {
            // The name-box handler is detached while Text is set from the selection, so the
            // programmatic change does not run OnFileNameTextChanged and rebuild the preview
            // computed here. It is attached again after the branches.
            this.FileNameBox.TextChanged -= this.OnFileNameTextChanged;
            if (this.FileSelector.SelectedFile != null)
            {
                // Selecting an existing file fills the name box with that file's name without
                // extension and previews its full path, so the save targets that file by default.
                this.FileNameBox.Text = this.FileSelector.SelectedFile.NameWithoutExtension;
                this.UploadProgress.Text = this.FileSelector.SelectedFile.FullPath;
            }
            else if (this.FileSelector.SelectedFolder != null)
            {
                // For the root folder the preview is just the project's file name with extension.
                // For any other folder it is the folder's FullPath, the server separator and that
                // name.
                if (this.FileSelector.SelectedFolder.IsRoot)
                {
                    this.UploadProgress.Text = this.GetProject().FileNameWithExtension;
                }
                else
                {
                    this.UploadProgress.Text = this.FileSelector.SelectedFolder.FullPath
                                                    + Morph.CSContracts.PluginInterfaces.MorphServer.IMorphServerApiClient.SERVER_SPACE_SEPARATOR
                                                    + this.GetProject().FileNameWithExtension;
                }

                // The name box gets FileName without extension, while the preview above uses
                // FileNameWithExtension.
                this.FileNameBox.Text = this.GetProject().FileName;
            }
            else
            {
                this.UploadProgress.Text = string.Empty;
            }

            this.FileNameBox.TextChanged += this.OnFileNameTextChanged;
            this.UpdateControls();
            this.RaiseContentChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Register interactive changes typed into the file name box.
        /// </summary>
        private void OnFileNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace-only text falls back to the project's FileName; otherwise the
            // trimmed text is used. This matches how GetTargetFileName picks the name.
            var filename = string.IsNullOrWhiteSpace(this.FileNameBox.Text)
                ? this.GetProject().FileName
                : this.FileNameBox.Text.Trim();

            if (this.FileSelector.SelectedFile != null)
            {
                // The preview starts from the selected file's parent Path, not its FullPath, so
                // the typed name replaces the file's name. The separator is added only when Path
                // is non-empty, so a file at the root previews as just the name plus extension.
                string nameOfParentItem = this.FileSelector.SelectedFile.Path;
                if (!string.IsNullOrEmpty(nameOfParentItem))
                {
                    nameOfParentItem += Morph.CSContracts.PluginInterfaces.MorphServer.IMorphServerApiClient.SERVER_SPACE_SEPARATOR;
                }

                this.UploadProgress.Text = nameOfParentItem + filename + Constants.MorphProjectFileExtensionWithLeadingDot;
            }
            else if (this.FileSelector.SelectedFolder != null)
            {
                if (this.FileSelector.SelectedFolder.IsRoot)
                {
                    this.UploadProgress.Text = filename + Constants.MorphProjectFileExtensionWithLeadingDot;
                }
                else
                {
                    this.UploadProgress.Text = this.FileSelector.SelectedFolder.FullPath
                                                    + Morph.CSContracts.PluginInterfaces.MorphServer.IMorphServerApiClient.SERVER_SPACE_SEPARATOR
                                                    + filename + Constants.MorphProjectFileExtensionWithLeadingDot;
                }
            }
            else
            {
                this.UploadProgress.Text = string.Empty;
            }
        }

        /// <summary>
        ///     Handle project file transfer progress by updating the UI.
        /// </summary>
        private void SaveProjectProgressHandler(object sender, FileTransferProgressEventArgs e)
        {
            // Dispatcher.Invoke runs the assignment synchronously on the UI thread, so the bar can
            // be updated whichever thread raises the progress event.
            Application.Current.Dispatcher.Invoke(() => { this.UploadProgress.Value = e.Percent; });
        }

        /// <summary>
        ///     Update the visibility of the controls under the server file tree.
        /// </summary>
        private void UpdateControls()
        {
            // Nothing is updated until WPF reports the control as initialized.
            if (!this.IsInitialized)
            {
                return;
            }

            // The title, name box, separator, hint and preview controls are visible only while the
            // selector is connected.
            WpfUtil.SetVisibility(this.FileSelector.IsConnected,
                this.TitleLabel,
                this.FileNameBox,
                this.SeparatorLabel,
                this.HintLabel,
                this.UploadProgress);
            // Browsing is disabled during a save, so the selection read by GetServerFolder and
            // GetFullPath stays the same across the upload and validation.
            this.FileSelector.IsEnabled = !this._projectSaveInProgress;
        }

        public bool CanSave()
        {
            // Repeats SaveAsync's connection and selection checks plus the in-progress flag.
            // Invalid characters in the name are only caught inside SaveAsync.
            return this.FileSelector.IsConnected && this.FileSelector.SelectedItem != null && !this._projectSaveInProgress;
        }

        public ExtendedMorphServerApiClient? GetApiClient()
        {
            return this.FileSelector?.ApiClient;
        }

        public ApiSession? GetSession()
        {
            return this.FileSelector?.Session;
        }

        public MorphServerDataConnector? DataConnector
        {
            get { return this.FileSelector?.DataConnector; }
        }

        public string GetTargetFileName()
        {
            // For example, a box containing " report " yields "report" followed by the project
            // extension. Blank text falls back to the project's own name with extension.
            if (!string.IsNullOrWhiteSpace(this.FileNameBox.Text))
            {
                return this.FileNameBox.Text.Trim() + Constants.MorphProjectFileExtensionWithLeadingDot;
            }

            return this.GetProject().FileNameWithExtension;
        }

        public string GetServerFolder()
        {
            // With no file selected, the selected folder's FullPath is the target. With a file
            // selected, its parent Path is used, so the new name lands beside or over that file.
            if (this.FileSelector.SelectedFile == null)
            {
                return this.FileSelector.SelectedFolder.FullPath;
            }

            return this.FileSelector.SelectedFile.Path;
        }

        public string GetFullPath()
        {
            return FileBrowserItem.CombinePath(this.GetServerFolder(), this.GetTargetFileName(), this.FileSelector.PathSeparator, false);
        }

        /// <summary>
        ///     Upload the project to the selected server location and validate its tasks.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // These early returns come before the try, so the finally block does not reset the
            // bar, cursor or flags for them.
            if (!this.FileSelector.IsConnected)
            {
                return false;
            }

            if (this.FileSelector.SelectedItem == null)
            {
                return false;
            }

            // The raw, untrimmed text is checked against invalid file-name characters. An empty
            // box passes, because GetTargetFileName then uses the project's name.
            if (this.FileNameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                DialogHelper.msj(LocalizedStrings.mal(977434202), this);
                return false;
            }

            // Built once and reused for the debug log, the validation-failure log and the
            // exception log.
            string logMessage = string.Concat(LocalizedStrings.mal(977474011), this.GetProject().FilePath,
                LocalizedStrings.mal(977391422), this.FileSelector.DataConnector.ServerUrl);

            try
            {
                try
                {
                    // Replacing the selected file is detected by a case-insensitive match of its
                    // Name against the target name, and needs one confirmation. Otherwise the
                    // server is asked whether a file exists at the full path, and confirmation is
                    // needed only if it does. A declined prompt returns false, and because that
                    // return is inside the try, the finally block still runs.
                    bool overwritingSelectedFile = this.FileSelector.SelectedFile != null
                                                   && StringUtil.AreStringsEqualCaseInsensitive(this.FileSelector.SelectedFile.Name, this.GetTargetFileName());
                    if (overwritingSelectedFile)
                    {
                        if (!DialogHelper.msk(LocalizedStrings.mal(977340320), this))
                        {
                            return false;
                        }
                    }
                    else if (await this.FileSelector.ApiClient.SpaceFileExistsAsync(this.FileSelector.Session, this.GetFullPath(), CancellationToken.None)
                             && !DialogHelper.msk(LocalizedStrings.mal(977473978), this))
                    {
                        return false;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;
                    Loggers.Ui.Debug(logMessage);
                    // The progress handler is attached before the upload starts so the bar follows
                    // the transfer. It is detached in the finally block.
                    this.FileSelector.ApiClient.OnDataDownloadProgress += this.SaveProjectProgressHandler;
                    // Both download and upload progress events drive the same bar.
                    this.FileSelector.ApiClient.OnDataUploadProgress += this.SaveProjectProgressHandler;
                    // The cancellation source is created before the flag is set and the controls
                    // are updated, so Unload can cancel any step that follows.
                    this._currentTaskCancellationTokenSource = new CancellationTokenSource();
                    this._projectSaveInProgress = true;
                    this.UpdateControls();
                    bool saved = false;

                    try
                    {
                        var syncService = new FileSyncService();
                        // The sync service's result decides what comes next. NoFileResult proceeds
                        // without asking, FileExistsResult asks again, and any other result type
                        // throws NotSupportedException, which the outer catch logs and reports.
                        SpaceFileResult fileResult = await syncService.cws(this.GetApiClient(), this.GetSession(), this.GetProject().FileOrigin,
                            this.DataConnector, this.GetFullPath(), this._currentTaskCancellationTokenSource.Token);

                        bool proceed;
                        if (fileResult is SpaceFileResult.NoFileResult)
                        {
                            proceed = true;
                        }
                        else if (fileResult is SpaceFileResult.FileExistsResult existing)
                        {
                            string question = LocalizedStrings.mal(977473890);
                            // When remote file details are present, the question names the file
                            // and its modified time. Otherwise a generic question is shown.
                            if (OptionExt.IsSome(existing.msx()))
                            {
                                SpaceFileResult.RemoteFileInfo info = existing.msx().Value;
                                // The modified time is converted to local time and formatted with
                                // the invariant full date and time pattern, so the text does not follow
                                // the user's regional settings.
                                string modified = info.msv().ToLocalTime()
                                    .ToString(CultureInfo.InvariantCulture.DateTimeFormat.FullDateTimePattern, CultureInfo.InvariantCulture);
                                question = string.Concat(LocalizedStrings.mal(977473787), info.Name,
                                    LocalizedStrings.mal(977473689), modified, LocalizedStrings.mal(977340298));
                            }

                            proceed = DialogHelper.msk(question, this);
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }

                        if (proceed)
                        {
                            // The project is serialized into memory and rewound to position 0, so
                            // the upload reads from the start. FileSize comes from the stream
                            // length after writing. OverwriteExistingFile is true because any
                            // replacement was already confirmed above.
                            using (var stream = new MemoryStream())
                            {
                                this.GetProject().SaveStream(stream, false);
                                stream.Seek(0L, SeekOrigin.Begin);
                                var request = new SpaceUploadDataStreamRequest
                                {
                                    DataStream = stream,
                                    FileName = this.GetTargetFileName(),
                                    FileSize = stream.Length,
                                    OverwriteExistingFile = true,
                                    ServerFolder = this.GetServerFolder()
                                };
                                await this.FileSelector.ApiClient.SpaceUploadDataStreamAsync(this.FileSelector.Session, request,
                                    this._currentTaskCancellationTokenSource.Token);
                            }

                            // saved is set as soon as the upload returns. The sync service is then
                            // asked for the new origin, which replaces the project's FileOrigin,
                            // and IsChanged is set to true.
                            saved = true;
                            var origin = await syncService.cwv(this.GetApiClient(), this.GetSession(), this.DataConnector,
                                this.GetFullPath(), this._currentTaskCancellationTokenSource.Token);
                            this.GetProject().FileOrigin = origin;
                            this.GetProject().IsChanged = true;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the sync check, upload or origin lookup returns
                        // false, and the finally block restores the controls.
                        Mouse.OverrideCursor = null;
                        return false;
                    }

                    // saved stays false when the user declines the second existence question.
                    if (!saved)
                    {
                        return false;
                    }

                    // The bar is forced to 100 and refreshed so completion shows before validation
                    // starts. The finally block later resets it to 0.
                    this.UploadProgress.Value = 100;
                    WpfUtil.Refresh(this.UploadProgress);
                    // The selector is refreshed and moved to the new path only when a new file was
                    // created, because a replaced selected file is already in the tree.
                    if (this.FileSelector.SelectedItem != null && !overwritingSelectedFile)
                    {
                        await this.FileSelector.RefreshSelectedItem();
                        this.FileSelector.SelectPath(this.GetFullPath());
                    }

                    ValidateTasksResult validation;
                    try
                    {
                        // Validation runs against the path just uploaded, using the same
                        // cancellation token.
                        validation = await this.FileSelector.ApiClient.ValidateTasksAsync(this.FileSelector.Session, this.GetFullPath(),
                            this._currentTaskCancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }

                    Mouse.OverrideCursor = null;
                    // A null or empty FailedTasks list counts as success. Otherwise the server's
                    // message is logged along with logMessage and shown as an error. In both cases
                    // the method returns saved, which is true at this point.
                    if (CollectionUtil.IsListNullOrEmpty(validation.FailedTasks))
                    {
                        DialogHelper.msi(LocalizedStrings.mal(977473580), this);
                    }
                    else
                    {
                        Loggers.Ui.Error(LocalizedStrings.mal(977473628), validation.Message, logMessage);
                        DialogHelper.msj(validation.Message, this);
                    }

                    this.FileSelector.ApiClient.OnDataDownloadProgress -= this.SaveProjectProgressHandler;
                    this.FileSelector.ApiClient.OnDataUploadProgress -= this.SaveProjectProgressHandler;
                    return saved;
                }
                catch (Exception ex)
                {
                    // Any other exception resets the cursor and is logged with logMessage and
                    // shown to the user. The method then falls through to the final return of
                    // false.
                    Mouse.OverrideCursor = null;
                    Loggers.App.Error(ex, logMessage);
                    DialogHelper.msm(ex, LocalizedStrings.mal(977340226), this);
                }
            }
            finally
            {
                // The finally block runs on every path past the early checks, including the
                // returns inside the try. It detaches the progress handlers, clears the flag and
                // the cancellation source, re-enables the selector, resets the bar to 0 and
                // restores the cursor.
                this.FileSelector.ApiClient.OnDataDownloadProgress -= this.SaveProjectProgressHandler;
                this.FileSelector.ApiClient.OnDataUploadProgress -= this.SaveProjectProgressHandler;
                this._projectSaveInProgress = false;
                this._currentTaskCancellationTokenSource = null;
                this.UpdateControls();
                this.UploadProgress.Value = 0;
                Mouse.OverrideCursor = null;
            }

            return false;
        }

        protected void RaiseContentChanged(EventArgs e)
        {
            // The null-conditional invoke makes raising the event with no subscribers a no-op.
            this.ContentChanged?.Invoke(this, e);
        }
    }
}
