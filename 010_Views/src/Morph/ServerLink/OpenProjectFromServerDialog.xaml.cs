/*
 * Lets the user pick a project file on a connected server, choose a local folder and file name,
 * and download the file there. Opening first fetches the file's origin data, then streams the
 * server file into an XDocument, stores the origin in its root element, writes it to a temp file
 * and swaps that temp file into the target path. The fields _cts, _isInProgress and _tempFilePath
 * are shared by the open operation, SetAvailabilityOfControls and OnClosing, which cancels a
 * running download and deletes any leftover temp file. Progress events from the API client are
 * subscribed only while a download runs. On success the dialog closes with DialogResult true, and
 * ShowOpenProjectFromServerDialog returns the local and server paths.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Events;

namespace Morph.ServerLink
{
    /// <summary>
    /// The task of this dialog is to select the file in the server and start download it 
    /// in background with openning it in Morph when the download is complete.
    /// </summary>
    internal partial class OpenProjectFromServerDialog
    {
        #region Data Members

        /// <summary>
        /// Created for each download and nulled when it ends; OnClosing cancels it, which surfaces
        /// in OpenProject as OperationCanceledException.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Holds a GUID-named path under Global.TempPath during a download; an empty value means no
        /// temp file is pending, which DeleteTempFile relies on.
        /// </summary>
        private string _tempFilePath = string.Empty;

        /// <summary>
        /// While true, SetAvailabilityOfControls shows the progress bar and disables both the Open
        /// button and the file selector, so a second open cannot start.
        /// </summary>
        private bool _isInProgress;
        
        #endregion

        #region Properties

        /// <summary>
        /// Local file path of the downloaded project file.
        /// </summary>
        public string ProjectFilePath { get; set; } = string.Empty;

        /// <summary>
        /// Full server file path of the opened project file.
        /// </summary>
        public string ServerFilePath { get; set; } = string.Empty;

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public OpenProjectFromServerDialog()
        {
            InitializeComponent();
            // ReadSettings sets ctlWorkingDirectory, so it must run after InitializeComponent has
            // created that control.
            ReadSettings();
        }

        private void window_Loaded
        (
            object sender,
            RoutedEventArgs e
        )
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            // The selector lists only files matching "*" followed by the project extension.
            ctlFileSelector.Initialize("*" + Consts.MorphSpaceExtension, string.Empty);
            SetAvailabilityOfControls();
        }

        #endregion

        #region Overrides of Window base class

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing lets the grip resize the window instead of the window fitting its
            // content.
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Null-conditional because no download may have started; a running one is aborted
            // before cleanup.
            _cts?.Cancel();

            ctlFileSelector.Unload();
            SaveSettings();
            // Removes a temp file left behind when the window closes mid-download.
            DeleteTempFile();
            
            base.OnClosing(e);
        }

        #endregion

        #region Event handling

        private async void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            await OpenProject();
        }

        private void ctlFileSelector_SelectionChanged(object sender, EventArgs e)
        {
            // The local name defaults to the selected file's name and is cleared when nothing is
            // selected, which also disables Open.
            txtFileName.Text = ctlFileSelector.SelectedFile != null ? ctlFileSelector.SelectedFile.Name : string.Empty;

            SetAvailabilityOfControls();
        }

        private void ctlFileSelector_DataConnectorChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private async void ctlFileSelector_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            await OpenProject();
        }

        private void ctlWorkingDirectory_FolderPathChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void txtFileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void apiClient_FileProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Progress events may come from a non-UI thread, so the bar is updated through the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() => pbProgress.Value = e.Percent);
        }

        #endregion

        #region Private methods

        private async Task OpenProject()
        {
            // Rechecks the same conditions that enable the Open button, because a double-click in
            // the selector reaches here whatever the button state.
            if (!ctlFileSelector.IsConnected || ctlFileSelector.SelectedFile == null ||
                !ctlWorkingDirectory.CheckValueOfFolderPath() || !txtFileName.CheckValueOfTextBox(Consts.MorphExtension))
            { return; }

            var projectFilePath = Path.Combine(ctlWorkingDirectory.FolderPath, txtFileName.Text);
            // Declining the overwrite aborts before any state or control is changed.
            if (File.Exists(projectFilePath) && !MessageDisplay.Ask(@"План """ + projectFilePath + @""" уже существует. Перезаписать его?", this))
            { return; }

            var userActionDescription = @"Открытие плана """ + ctlFileSelector.SelectedFile.FullPath + 
                @""" с сервера """ + ctlFileSelector.DataConnector.ServerUrl;
            
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Loggers.Ui.Debug(userActionDescription);

                ctlFileSelector.ApiClient.OnDataDownloadProgress += apiClient_FileProgress;
                // The flags and temp path are set before SetAvailabilityOfControls so the progress
                // bar appears and Open is disabled for the whole download.
                _cts = new CancellationTokenSource();
                _isInProgress = true;
                _tempFilePath = Path.Combine(Global.TempPath, Guid.NewGuid().ToString());
                SetAvailabilityOfControls();

                var serverFilePath = ctlFileSelector.SelectedFile.FullPath;
                // The origin is fetched first so it can be stored in the downloaded document's
                // root element before it is saved.
                var fileOrigin = await new OriginDownloader().GetFileOriginAsync(ctlFileSelector.ApiClient, ctlFileSelector.Session,
                    ctlFileSelector.DataConnector, serverFilePath, _cts.Token);

                try
                {
                    XDocument xDoc;
                    using (var stream = await ctlFileSelector.ApiClient.SpaceOpenStreamingDataAsync(ctlFileSelector.Session, serverFilePath, _cts.Token))
                    {
                        // PreserveWhitespace keeps the server file's formatting when the document
                        // is saved again locally.
                        xDoc = XDocument.Load(stream.Stream, LoadOptions.PreserveWhitespace);
                    }

                    fileOrigin.Save(xDoc.Root);
                    // The document goes to the temp file first; the existing project at
                    // projectFilePath is replaced only after the whole document has been written.
                    using (var writer = File.Open(_tempFilePath, FileMode.Create))
                    {
                        xDoc.Save(writer);
                    }

                    FileSystemUtil.ReplaceTargetFileWithTempFile(projectFilePath, _tempFilePath, 
                                                                 FileExistsOptionWithRename.Overwrite, _cts.Token);
                    ServerFilePath = ctlFileSelector.SelectedFile.FullPath;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation here unsubscribes and restores the cursor; the return still
                    // passes through the outer finally, which resets the flags and deletes the
                    // temp file.
                    ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                    Mouse.OverrideCursor = null;

                    return;
                }

                // Success path: the bar is shown full and repainted before the dialog closes.
                pbProgress.Value = 100;
                WpfUtil.Refresh(pbProgress);
                ProjectFilePath = projectFilePath;
                _cts = null;
                ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                // The chosen folder is remembered so ReadSettings offers it next time.
                Global.Configuration.WorkingDirectory = ctlWorkingDirectory.FolderPath;
                Mouse.OverrideCursor = null;
                // Setting DialogResult ends ShowDialog with true, which the static method turns
                // into the returned paths.
                DialogResult = true;
            }
            catch (OperationCanceledException)
            {
                ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Any other failure resets state, logs and shows the error, and leaves the dialog
                // open so the user can retry.
                _cts = null;
                _isInProgress = false;
                ctlFileSelector.ApiClient.OnDataDownloadProgress -= apiClient_FileProgress;
                SetAvailabilityOfControls();
                Mouse.OverrideCursor = null;
                Loggers.App.Error(ex, userActionDescription);
                MessageDisplay.Stop(@"При открытии плана с сервера возникла ошибка: " + ex.Message, this);
            }
            finally
            {
                // Runs on every exit from the try, including the inner catch's return, so the
                // flags, progress bar and temp file are always reset.
                _isInProgress = false;
                _cts = null;
                SetAvailabilityOfControls();
                pbProgress.Value = 0;

                DeleteTempFile();
            }
        }
        
        /// <summary>
        /// Called from Loaded and from every change handler to keep visibility and enabled state
        /// consistent.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // Handlers such as TextChanged can fire while InitializeComponent is still building
            // the window; until IsInitialized is true the controls are left alone.
            if (IsInitialized)
            {
                WpfUtil.SetVisibility(ctlFileSelector.IsConnected, tbFileName, txtFileName);
                WpfUtil.SetVisibility(_isInProgress, tbOpening, pbProgress);
                btnOpen.IsEnabled = ctlFileSelector.IsConnected && ctlFileSelector.SelectedFile != null &&
                                    !string.IsNullOrWhiteSpace(ctlWorkingDirectory.FolderPath) &&
                                    !string.IsNullOrWhiteSpace(txtFileName.Text) && !_isInProgress;
                ctlFileSelector.IsEnabled = !_isInProgress;
            }
        }

        private void DeleteTempFile()
        {
            if (!string.IsNullOrEmpty(_tempFilePath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePath, CancellationToken.None);
                // Clearing the path makes later calls, from the finally block and from OnClosing,
                // do nothing.
                _tempFilePath = string.Empty;
            }
        }
        
        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerDialogLocationAndSize);

            // Falls back to the user's Personal folder when no working directory has been saved.
            ctlWorkingDirectory.FolderPath = string.IsNullOrEmpty(Global.Configuration.WorkingDirectory) 
                ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Global.Configuration.WorkingDirectory;
        }
        
        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerDialogLocationAndSize);
        }

        #endregion

        #region ShowOpenProjectFromServerDialog

        /// <summary>
        /// Shows the dialog with settings of operation of opening project from server.
        /// </summary>
        public static Tuple<string, string> ShowOpenProjectFromServerDialog(Window owner = null)
        {
            // ShowDialog returns a nullable bool; comparing with true treats null and false alike
            // as cancel.
            const bool dialogResult = true;

            var dialog = new OpenProjectFromServerDialog {Owner = owner};
            // Returns the local path and server path, or two empty strings when the dialog was
            // cancelled or closed.
            return dialog.ShowDialog() == dialogResult
                ? new Tuple<string, string>(dialog.ProjectFilePath, dialog.ServerFilePath)
                : new Tuple<string, string>(string.Empty, string.Empty);
        }
        
        #endregion
    }
}
