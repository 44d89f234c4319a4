/*
 * Lets the user choose a server folder and file name in an embedded server file browser, then
 * uploads the current project file there. ApplyProject must run first, since it stores the project
 * that supplies names, paths and the uploaded file, and it sets up the browser for the project
 * extension. Browser selection and file-name edits keep the target path shown in the progress
 * bar's text. UploadFileAsync confirms overwrites, uploads a temporary copy of the project,
 * reselects it in the browser and has the server validate its tasks. The busy flag and
 * cancellation source are shared between the upload and CleanUp, which cancels any transfer and
 * deletes the temporary copy.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.FSContracts.Types;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CS = Morph.CSContracts;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ProjectFileView.xaml
    /// </summary>
    internal sealed partial class ProjectFileView : UserControl
    {
        #region Fields

        CS.Project curProject = null;
        /// <summary>
        /// Non-null only while UploadFileAsync runs, so CleanUp can cancel an upload or task
        /// validation in progress.
        /// </summary>
        CancellationTokenSource downloadTaskCTS = null;
        /// <summary>
        /// True during an upload. It disables the browser through updateStatus and makes CanUpload
        /// false.
        /// </summary>
        bool morphServerBrowserIsBusy = false;
        /// <summary>
        /// Path of the last temporary project copy. It is kept after the upload and deleted before
        /// the next upload or in CleanUp.
        /// </summary>
        string tempPath = string.Empty;

        #endregion

        #region Public methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProjectFileView()
        {
            InitializeComponent();
        }

        #endregion

        #region Public events

        /// <summary>
        /// Project events
        /// </summary>
        public event EventHandler ContentChanged;

        #endregion

        #region Public methods

        /// <summary>
        /// Current project
        /// </summary>
        public CS.Project GetProject()
        {
            return this.curProject;
        }
        void setCurProject(CS.Project project)
        {
            this.curProject = project;
        }

        /// <summary>
        /// Initialize the morph server file browser
        /// </summary>
        public void ApplyProject(CS.Project project)
        {
            setCurProject(project);
            // The browser is set up for the project file extension, which is also appended to
            // every remote name built here.
            this.browser.fileBrowserInit(CS.Project.STR_FileExtension);
        }

        /// <summary>
        /// Cancel all worker threads started from this form
        /// </summary>
        public void CleanUp()
        {
            // Cancelling the token makes a running UploadFileAsync return false at its next
            // cancellable await.
            downloadTaskCTS?.Cancel();
            this.browser.fileBrowserCancelWork();
            if (!string.IsNullOrEmpty(this.tempPath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(this.tempPath, CancellationToken.None);
            }
        }

        #endregion

        #region Handle events

        /// <summary>
        /// Trigger events in browser
        /// </summary>
        void browser_ProjectEvent(object sender, EventArgs e)
        {
            updateStatus();
            OnContentChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Update status in main gui
        /// </summary>
        void browser_ItemChanged(object sender, EventArgs e)
        {
            // The handler is detached while the box is filled in code; otherwise it would
            // recompute the path text set below from the new name.
            this.fileNameBox.TextChanged -= fileNameBox_TextChanged;
            if (this.browser.SelectedTreeViewItem() != null)
            {
                this.fileNameBox.Text = this.browser.SelectedTreeViewItem().NameWithoutExtension;
                this.progressBar.Text = this.browser.SelectedTreeViewItem().FullPath;
            }
            else
            if (this.browser.SelectedTreeViewItemRootNode() != null)
            {
                // With a root node selected, the path is the project file name alone; under
                // another node it becomes "nodepath/name" plus the extension.
                if (this.browser.SelectedTreeViewItemRootNode().IsRoot)
                    this.progressBar.Text = this.GetProject().FileNameWithExtension;
                else
                    this.progressBar.Text = this.browser.SelectedTreeViewItemRootNode().FullPath + @"/" + this.GetProject().FileNameWithExtension;
                this.fileNameBox.Text = this.GetProject().FileName;
            }
            else
            {
                this.progressBar.Text = string.Empty;
            }
            // Re-attaching here resumes live path updates for the user's own typing.
            this.fileNameBox.TextChanged += new TextChangedEventHandler(fileNameBox_TextChanged);
            updateStatus();
            OnContentChanged(EventArgs.Empty);
        }

        /// <summary>
        /// File name changed
        /// </summary>
        void fileNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A blank box falls back to the project name. For example, item path "a/b" and name
            // "report" give "a/b/report" plus the extension; an empty item path adds no slash.
            string fileName = string.IsNullOrWhiteSpace(this.fileNameBox.Text) ? this.GetProject().FileName : this.fileNameBox.Text.Trim();
            if (this.browser.SelectedTreeViewItem() != null)
            {
                string itemPath = this.browser.SelectedTreeViewItem().Path;
                if (!string.IsNullOrEmpty(itemPath))
                    itemPath += @"/";
                this.progressBar.Text = itemPath + fileName + CS.Project.STR_FileExtension;
            }
            else
            if (this.browser.SelectedTreeViewItemRootNode() != null)
            {
                if (this.browser.SelectedTreeViewItemRootNode().IsRoot)
                    this.progressBar.Text = fileName + CS.Project.STR_FileExtension;
                else
                    this.progressBar.Text = this.browser.SelectedTreeViewItemRootNode().FullPath + @"/" + fileName + CS.Project.STR_FileExtension;
            }
            else
            {
                this.progressBar.Text = string.Empty;
            }
        }

        /// <summary>
        /// Handle file transfer events
        /// </summary>
        void apiClient_OnFileTransferProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Dispatcher.Invoke runs the update on the UI thread, which WPF controls need when the
            // event is raised on another thread.
            Application.Current.Dispatcher.Invoke(new Action(() => { this.progressBar.Value = e.Percent; }));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Show/Hide as applicable depending on morph server mode
        /// </summary>
        void updateStatus()
        {
            if (this.IsInitialized)
            {
                // The name and path fields show only while the browser is connected. The browser
                // is disabled during an upload.
                WpfUtil.SetVisibility(this.browser.connectedToServer(), this.headerLabel, this.fileNameBox, this.pathLabel, this.statusLabel, this.progressBar);
                this.browser.IsEnabled = !morphServerBrowserIsBusy;
            }
        }

        /// <summary>
        /// Is control ready to save a project item
        /// </summary>
        public bool CanUpload()
        {
            // Mirrors the first checks of UploadFileAsync and also refuses while an upload is
            // running.
            return this.browser.connectedToServer() &&
                this.browser.SelectedServerFolder() != null &&
                !morphServerBrowserIsBusy;
        }

        /// <summary>
        /// API client
        /// </summary>
        public ExtendedMorphServerApiClient GetApiClient()
        {
            return this.browser?.MorphServerApiClient();
        }

        /// <summary>
        /// API session
        /// </summary>
        public ApiSession GetSession()
        {
            return this.browser?.MorphServerApiSession();
        }

        /// <summary>
        /// Server data connector
        /// </summary>
        public MorphServerDataConnector GetDataConnector()
        {
            return this.browser?.MorphServerDataConnector();
        }

        /// <summary>
        /// File name including extension
        /// </summary>
        public string GetRemoteFileName()
        {
            // A blank box falls back to the project's own file name with its extension.
            if (!string.IsNullOrWhiteSpace(this.fileNameBox.Text))
                return this.fileNameBox.Text.Trim() + CS.Project.STR_FileExtension;
            else
                return this.GetProject().FileNameWithExtension;
        }

        /// <summary>
        /// Path to folder on the server where project is saved
        /// </summary>
        public string GetTargetFolder()
        {
            // With no item selected, this reads the selected root node, so one of the two must be
            // selected.
            if (this.browser.SelectedTreeViewItem() != null)
                return this.browser.SelectedTreeViewItem().Path;
            else
                return this.browser.SelectedTreeViewItemRootNode().FullPath;
        }

        /// <summary>
        /// Combine folder path and file name
        /// </summary>
        public string GetRemoteFullPath()
        {
            // The organisation root name is passed along so CombinePath can build the full server
            // path for the existence check and task validation.
            return FileBrowserItem.CombinePath(GetTargetFolder(), GetRemoteFileName(), browser.OrgFolderRootName());
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Save project 
        /// </summary>
        public async Task<bool> UploadFileAsync()
        {
            if (!this.browser.connectedToServer())
                return false;
            if (this.browser.SelectedServerFolder() == null)
                return false;
            // The check runs on the untrimmed text. An empty box passes and falls back to the
            // project file name.
            if (this.fileNameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                ErrorReporter.ShowError(MorphInvariants.STR_INVALID_FILENAME, this);
                return false;
            }
            string eventText = MorphLogs.STR_MSG_2 + this.GetProject().FilePath + MorphLogs.STR_MSG_3 + browser.MorphServerDataConnector().ServerUrl;
            try
            {
                // the file selected on the server gets overwritten
                bool overwritesSelectedFile = this.browser.SelectedTreeViewItem() != null &&
                    StringUtil.AreStringsEqualCaseInsensitive(this.browser.SelectedTreeViewItem().Name, this.GetRemoteFileName());
                if (overwritesSelectedFile &&
                    !ErrorReporter.Confirm(MorphInvariants.STR_CONFIRM_REPLACE, this))
                {
                    return false;
                }
                // some extra check if (and only if) file already exists on server
                if (!overwritesSelectedFile && 
                    await GetApiClient().SpaceFileExistsAsync(GetSession(), GetRemoteFullPath(), CancellationToken.None) &&
                    !ErrorReporter.Confirm(MorphInvariants.STR_CONFIRM_OVERWRITE, this)
                    )
                {
                    // The server is only asked whether the file exists when the selected file is
                    // not the target. Declining either confirmation ends the upload here, without
                    // transferring anything.
                    return false;
                }

                // start uploading
                Mouse.OverrideCursor = Cursors.Wait;
                ErrorLogger.LogMsg(eventText);

                // Both progress events feed the same handler. They are detached in finally however
                // the method exits.
                GetApiClient().OnDataDownloadProgress += new EventHandler<FileTransferProgressEventArgs>(apiClient_OnFileTransferProgress);
                GetApiClient().OnDataUploadProgress += new EventHandler<FileTransferProgressEventArgs>(apiClient_OnFileTransferProgress);
                downloadTaskCTS = new CancellationTokenSource();
                this.morphServerBrowserIsBusy = true;
                this.updateStatus();// Show/hide
                // Do a temporary copy of current saved project to avoid
                // crash when uploading current project and it recently has been saved
                string projectPath = this.GetProject().FilePath;
                // Only one temporary copy is kept at a time: the previous one is deleted before
                // the new name is made.
                if (!string.IsNullOrEmpty(this.tempPath))
                {
                    FileSystemUtil.DeleteTempFileWithSeveralAttempts(this.tempPath, CancellationToken.None);
                }
                this.tempPath = Path.Combine(AppContext.TempFolder(), Guid.NewGuid().ToString());
                // The copy gets a fresh GUID name, so it never collides with an earlier copy that
                // could not be deleted.
                File.Copy(projectPath, this.tempPath);
                string remoteFolder = GetTargetFolder();
                string remoteFileName = GetRemoteFileName();
                string remoteFullPath = GetRemoteFullPath();
                DataTransferUtility dataTransferSvc = new DataTransferUtility(this.GetApiClient(), this.GetSession());
                try
                {
                    await dataTransferSvc.SpaceUploadFileAsync(this.tempPath, remoteFolder, remoteFileName, downloadTaskCTS.Token, true);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled transfer reports false without an error message.
                    Mouse.OverrideCursor = null;
                    return false;
                }
                this.progressBar.Value = 100;
                WpfUtil.Refresh(this.progressBar);

                // Refresh the server folder and select the uploaded file
                if (this.browser.SelectedServerFolder() != null && !overwritesSelectedFile)
                {
                    // Only a newly created file needs the refresh and selection; an overwritten
                    // selected file is already shown.
                    await this.browser.RefreshAsync();
                    this.browser.FileBrowserRaiseFileSelected(remoteFullPath);
                }

                // Check that the tasks of the uploaded project are authorized
                ValidateTasksResult authorizedScriptTasks = null;
                try
                {
                    authorizedScriptTasks = await GetApiClient().ValidateTasksAsync(GetSession(), remoteFullPath, downloadTaskCTS.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancelling during validation reports false even though the file is already
                    // on the server.
                    return false;
                }
                Mouse.OverrideCursor = null;

                // An empty or null list of failed tasks counts as fully authorized; otherwise the
                // server's message is logged and shown.
                if (CollectionUtil.IsListNullOrEmpty(authorizedScriptTasks.FailedTasks))
                {
                    ErrorReporter.ShowMessage(MorphInvariants.STR_OVERWRITE, this);
                }
                else
                {
                    ErrorLogger.LogMsg(MorphInvariants.STR_SCRIPT_NOT_AUTHORIZED_MSG + authorizedScriptTasks.Message, eventText);
                    ErrorReporter.ShowError(authorizedScriptTasks.Message, this);
                }
                // True means the file was uploaded, even when some tasks failed validation.
                return true;
            }
            catch (Exception exp)
            {
                // Any other failure is logged with the upload description and shown as a
                // connection error, then the method returns false.
                Mouse.OverrideCursor = null;
                ErrorLogger.LogException(exp, eventText);
                ErrorReporter.ShowException(exp, MorphLogs.STR_UNABLE_TO_CONNECT_SERVER, this);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, and resets the
                // busy flag, token source, progress and cursor.
                GetApiClient().OnDataDownloadProgress -= new EventHandler<FileTransferProgressEventArgs>(apiClient_OnFileTransferProgress);
                GetApiClient().OnDataUploadProgress -= new EventHandler<FileTransferProgressEventArgs>(apiClient_OnFileTransferProgress);
                this.morphServerBrowserIsBusy = false;
                downloadTaskCTS = null;
                this.updateStatus();// Show/hide
                this.progressBar.Value = 0;
                Mouse.OverrideCursor = null;
            }
            return false;
        }

        /// <summary>
        /// On transfer project
        /// </summary>
        protected void OnContentChanged(EventArgs e)
        {
            ContentChanged?.Invoke(this, e);
        }

        #endregion
    }
}
