/*
 * Modal WPF dialog for choosing a file in the embedded server browser, picking a local folder and
 * file name, and downloading the file there. The transfer writes to a GUID-named temporary file
 * first. The destination is written only by the later File.Copy, so a cancelled or failed transfer
 * leaves it untouched. The download method, the close handler and RefreshDialogControls share
 * three fields: the in-progress flag, the cancellation source and the temp path.
 * RefreshDialogControls recomputes visibility and enabled state from them after every relevant
 * event. On success the dialog sets DialogResult to true, and ShowDownloadDialog returns the saved
 * local path and the remote source path.
 */
#pragma warning disable 1591
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;

namespace App.Views
{
    internal sealed partial class FileDownloadDialog
    {
        /// <summary>
        /// Created for each download and cleared afterwards; OnClosing cancels it so a running
        /// transfer can stop when the window closes.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// While true, the progress row is shown and both the download button and the server
        /// browser are disabled.
        /// </summary>
        private bool _downloadInProgress;
        /// <summary>
        /// Local destination path, set only after the temp file has been copied successfully;
        /// ShowDownloadDialog returns it as Item1.
        /// </summary>
        private string _selectedFullLocalDestinationShortFileName = string.Empty;
        private string _selectedFullRemoteProjectFileName = string.Empty;
        /// <summary>
        /// Empty whenever no temporary file is pending deletion; DeleteTempationFileIfExists resets
        /// it to empty after deleting.
        /// </summary>
        private string _tempFileDuringTransfer = string.Empty;

        public FileDownloadDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            // Window placement and the default destination folder are restored in the constructor,
            // before Loaded fires.
            ReadConfigurationInfo();
        }


        // ReSharper disable once ParameterHidesMember
        public static Tuple<string, string> ShowDownloadDialog(Window owner)
        {
            // ShowDialog returns bool?, so true.Equals(result) treats both false and null as
            // cancellation.
            var okDialogResult = true;

            var projectBrowser = new FileDownloadDialog
            {
                Owner = owner,
            };

            var projectBrowserShowResult = projectBrowser.ShowDialog();
            if (okDialogResult.Equals(projectBrowserShowResult))
            {
                return System.Tuple.Create(projectBrowser.GetSavedFilePath(), projectBrowser.GetSourceFilePath());
            }

            // On cancellation both items are empty strings rather than null.
            return System.Tuple.Create(string.Empty, string.Empty);
        }

        public string GetSavedFilePath()
        {
            return _selectedFullLocalDestinationShortFileName;
        }

        public void SetSavedFilePath(string value)
        {
            _selectedFullLocalDestinationShortFileName = value;
        }

        public string GetSourceFilePath()
        {
            return _selectedFullRemoteProjectFileName;
        }

        public void SetSourceFilePath(string value)
        {
            _selectedFullRemoteProjectFileName = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);

            // The initial server path is selected once the controls exist, then control state is
            // recomputed to match that selection.
            serverFileSystemBrowser.SetSelectedPath(StringResources.bcp(1620324728));

            RefreshDialogControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Switching to manual sizing with a resize grip lets the window be resized freely
            // instead of tracking its content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing also happens when a successful download sets DialogResult, but by then the
            // source is already null and nothing is cancelled.
            _cancellationTokenSource?.Cancel();

            serverFileSystemBrowser.RefreshBrowser();

            WriteConfigurationInfo();

            // Removes any leftover temp file; because the field is emptied, the later call from
            // the download's finally block does nothing.
            DeleteTempationFileIfExists();

            base.OnClosing(e);
        }

        private async void ButtonDownloadSelectedProjectClick(object sender, RoutedEventArgs e)
        {
            await DownloadSelectedFileAsync();
        }

        private async Task DownloadSelectedFileAsync()
        {
            // The same conditions that enable the button are rechecked here, because a
            // double-click in the browser reaches this method without going through the button.
            if (!serverFileSystemBrowser.CanBrowse())
            {
                return;
            }

            if (serverFileSystemBrowser.GetSelectedFile() == null)
            {
                return;
            }

            if (!folderPathBoxLocalDestination.IsInputValid(true, null))
            {
                return;
            }

            if (!textBoxDownloadSelectedFile.IsInputValid(StringResources.bcp(1620434755), false, null))
            {
                return;
            }

            // Example: folder C:\Data and name report.csv combine to C:\Data\report.csv.
            var destinationFileName =
                    Path.Combine(folderPathBoxLocalDestination.GetFolderPath(),
                        textBoxDownloadSelectedFile.Text);

            //check if destination file exists
            if (File.Exists(destinationFileName) &&
                !MessageDialogs.faf(StringResources.bcp(1620487212) + destinationFileName + StringResources.bcp(1620487204), this))
            {
                return;
            }

            //download
            var msg = StringResources.bcp(1620487666) +
                      ((FileBrowserItem)serverFileSystemBrowser.GetSelectedFile()).FullPath +
                      StringResources.bcp(1620487662) + 
                      serverFileSystemBrowser.GetConnector().ServerUrl;
            try
            {
                // Each path out of this try block resets the cursor to null.
                Mouse.OverrideCursor = Cursors.Wait;
                ErrorLogger.cri(msg);

                ((MorphServerApiClient)serverFileSystemBrowser.GetApiClient()).OnDataDownloadProgress += MorphApiClientOnDataDownloadProgress;

                _cancellationTokenSource = new CancellationTokenSource();

                // Set before RefreshDialogControls so the button and browser are disabled for the
                // whole transfer.
                _downloadInProgress = true;

                // A fresh GUID name cannot clash with an earlier temp file in that directory.
                _tempFileDuringTransfer = Path.Combine(AppContext2.bwg(), Guid.NewGuid().ToString());

                RefreshDialogControls();

                try
                {
                    //calling the download action
                    await new DataTransferUtility((IMorphServerApiClient)serverFileSystemBrowser.GetApiClient(), serverFileSystemBrowser.GetApiSession())
                        .SpaceDownloadFileIntoFileAsync(
                        ((FileBrowserItem)serverFileSystemBrowser.GetSelectedFile()).FullPath,
                        _tempFileDuringTransfer,
                        _cancellationTokenSource.Token,
                        true);

                    // The overwrite flag is true because the user has already confirmed replacing
                    // an existing destination.
                    File.Copy(_tempFileDuringTransfer, destinationFileName, true);

                    SetSourceFilePath(((FileBrowserItem)serverFileSystemBrowser.GetSelectedFile()).FullPath);
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                    return;
                }
                //show 100% progess
                progressBarDownloadProgress.Value = 100;
                WpfUtil.Refresh(progressBarDownloadProgress);

                SetSavedFilePath(destinationFileName);

                _cancellationTokenSource = null;

                ((MorphServerApiClient)serverFileSystemBrowser.GetApiClient()).OnDataDownloadProgress -= MorphApiClientOnDataDownloadProgress;

                // The chosen folder becomes the working directory, which ReadConfigurationInfo
                // offers as the default next time.
                AppContext2.buk().WorkingDirectory = folderPathBoxLocalDestination.GetFolderPath();

                Mouse.OverrideCursor = null;

                // Setting DialogResult closes the modal window, which runs OnClosing; the finally
                // block continues afterwards.
                DialogResult = true;//closing the dialog

            }
            catch (Exception ex)
            {
                _cancellationTokenSource = null;

                _downloadInProgress = false;

                ((MorphServerApiClient)serverFileSystemBrowser.GetApiClient()).OnDataDownloadProgress -= MorphApiClientOnDataDownloadProgress;

                RefreshDialogControls();

                Mouse.OverrideCursor = null;

                ErrorLogger.crf(ex, msg);

                MessageDialogs.fae(StringResources.bcp(1620487579)+ex.Message,this);
            }
            finally
            {
                // Runs after success, cancellation and failure alike, so the flag, token source,
                // progress bar and temp file are always reset.
                _downloadInProgress = false;

                _cancellationTokenSource = null;

                RefreshDialogControls();

                progressBarDownloadProgress.Value = 0;

                DeleteTempationFileIfExists();
            }
        }


        private void serverFileSystemBrowser_SelectionChanged(object sender, EventArgs e)
        {
            if (serverFileSystemBrowser.GetSelectedFile() != null)
            {
                // Selecting a remote file pre-fills the destination name with that file's name;
                // clearing the selection empties the box.
                textBoxDownloadSelectedFile.Text = ((FileBrowserItem)serverFileSystemBrowser.GetSelectedFile()).Name;
            }
            else
            {
                textBoxDownloadSelectedFile.Text = string.Empty;
            }

            RefreshDialogControls();
        }

        private void serverFileSystemBrowser_MorphServerConnectionChanged(object sender, System.EventArgs e)
        {
            RefreshDialogControls();
        }

        private async void serverFileSystemBrowser_FileItemDoubleClick(object sender, ObjectEventArgs e)
        {
            await DownloadSelectedFileAsync();
        }

        private void folderPathBoxLocalDestination_FolderPathChanged(object sender, System.EventArgs e)
        {
            RefreshDialogControls();
        }

        private void textBoxDownloadSelectedFile_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            RefreshDialogControls();
        }

        private void MorphApiClientOnDataDownloadProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Invoke runs the update on the UI dispatcher, so the handler works whichever thread
            // raises the progress event.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    progressBarDownloadProgress.Value = e.Percent;
                })); 
        }
        

        private void RefreshDialogControls()
        {
            // Change handlers can fire while XAML is still being loaded; the IsInitialized check
            // skips those early calls.
            if (IsInitialized)
            {
                WpfUtil.SetVisibility(serverFileSystemBrowser.CanBrowse(),
                    labelSelectedFile, textBoxDownloadSelectedFile);

                WpfUtil.SetVisibility(_downloadInProgress,
                    labelDownloading, progressBarDownloadProgress);

                // Example: connected, file selected, folder C:\Data, name report.csv and no
                // transfer running enables the button; a blank name disables it.
                buttonDownloadSelectedProject.IsEnabled = serverFileSystemBrowser.CanBrowse()
                                                      &&
                                                      (serverFileSystemBrowser.GetSelectedFile() != null)
                                                      && !string.IsNullOrWhiteSpace(folderPathBoxLocalDestination.GetFolderPath())
                                                      && !string.IsNullOrWhiteSpace(textBoxDownloadSelectedFile.Text)
                                                      && !_downloadInProgress;

                serverFileSystemBrowser.IsEnabled = !_downloadInProgress;
            }
        }

        private void ReadConfigurationInfo()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext2.buk().OpenProjectFromServerDialogLocationAndSize, false);

            // Falls back to the user's Personal (Documents) folder when no working directory has
            // been saved.
            folderPathBoxLocalDestination.SetFolderPath(string.IsNullOrEmpty(AppContext2.buk().WorkingDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                : AppContext2.buk().WorkingDirectory);
        }

        private void WriteConfigurationInfo()
        {
            // Saves the layout into the same setting that ReadConfigurationInfo reads it from.
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext2.buk().OpenProjectFromServerDialogLocationAndSize);
        }

        private void DeleteTempationFileIfExists()
        {
            if (!string.IsNullOrEmpty(_tempFileDuringTransfer))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(
                    _tempFileDuringTransfer, System.Threading.CancellationToken.None);
                _tempFileDuringTransfer = string.Empty;
            }
        }

    }
}
#pragma warning restore 1591
