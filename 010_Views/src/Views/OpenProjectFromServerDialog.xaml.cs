/*
 * Downloads a project file from the server space currently selected in the app into a folder and
 * file name the user picks, and returns the local path to the caller. SelectServerPath sets the
 * server path and shows the dialog modally; on success DownloadFileAsync stores the result path
 * and sets DialogResult to true. The transfer first goes into a GUID-named temp file, which is
 * copied over the target only after the transfer completes. _downloadInProgress and _cancelSource
 * are shared by the download, the button-state logic and OnClosing, which cancels any running
 * transfer and deletes the temp file.
 */
using Morph;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for OpenProjectFromServerDialog2.xaml
    /// </summary>
    internal sealed partial class OpenProjectFromServerDialog2
    {
        #region Fields

        /// <summary>
        /// Local path of the downloaded copy; it stays empty unless a download completes, and
        /// SelectServerPath returns it only when the dialog result is true.
        /// </summary>
        private string _localProjectFile = string.Empty;

        /// <summary>
        /// Server-side path of the project in the selected space; it feeds the path label, the
        /// default file name and the download itself.
        /// </summary>
        private string _spaceAndFilePath = string.Empty;

        /// <summary>
        /// Temp download target under Global.TempPath; empty means no temp file is pending, which
        /// DeleteTempFile relies on.
        /// </summary>
        private string _tempFile = string.Empty;

        // Cancels the download when the dialog closes.
        private CancellationTokenSource _cancelSource;

        /// <summary>
        /// True while a transfer runs; it shows the progress controls and keeps the download button
        /// disabled.
        /// </summary>
        private bool _downloadInProgress;

        #endregion

        #region Constructors & Destructor

        public OpenProjectFromServerDialog2()
        {
            InitializeComponent();

            // Must follow InitializeComponent because it writes into FolderPicker, which exists
            // only once the XAML is loaded.
            ReadLocationAndSize();
        }

        #endregion

        #region Properties & Indexers

        public string GetResultPath()
        {
            return _localProjectFile;
        }

        public void SetResultPath(string value)
        {
            _localProjectFile = value;
        }

        public string GetProjectPath()
        {
            return _spaceAndFilePath;
        }

        public void SetProjectPath(string value)
        {
            _spaceAndFilePath = value;
        }

        #endregion

        #region Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplyStyles<Button>(ResourceStrings.ResolveString(548643164), Array.Empty<string>());

            ProjectPathText.Text = GetProjectPath();
            // The default local name is the server file's name, e.g. "Reports/Sales.proj" gives
            // "Sales.proj".
            NameBox.Text = Path.GetFileName(GetProjectPath());

            // Set window MaxHeight equal to MinHeight to stop user resizing vertically.
            MinHeight = Height;
            MaxHeight = Height;

            EnableOrDisableOpenButton();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // The window takes its height from its content; Window_Loaded then fixes that height
            // as both minimum and maximum.
            SizeToContent = SizeToContent.Height;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops a running transfer; DownloadFileAsync catches the resulting
            // OperationCanceledException and returns without setting a result.
            _cancelSource?.Cancel();

            WriteLocationAndSize();
            // Also covers closing the window in the middle of a download.
            DeleteTempFile();

            base.OnClosing(e);
        }

        private async void DownloadButton_OnClick(object sender, RoutedEventArgs e)
        {
            await DownloadFileAsync();
        }

        private void FolderPicker_OnPathChanged(object sender, EventArgs e)
        {
            EnableOrDisableOpenButton();
        }

        private void NameBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            EnableOrDisableOpenButton();
        }

        private void ApiClient_OnDataDownloadProgress(object? sender, FileTransferProgressEventArgs e)
        {
            // Progress events can be raised off the UI thread, so the bar update is marshalled
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressIndicator.Value = e.Percent;
            }));
        }

        private async Task DownloadFileAsync()
        {
            // Validation failures return before any cursor, state or temp-file change.
            if (!FolderPicker.ValidatePath(true, null))
            {
                return;
            }

            if (!NameBox.ValidateInput(ResourceStrings.ResolveString(548545309), false, null, false))
            {
                return;
            }

            var localFile = Path.Combine(FolderPicker.GetPathText(), NameBox.Text);

            if (File.Exists(localFile) &&
                !MessageDialogs.ConfirmYesNo("The local file " + localFile + " already exists" + Environment.NewLine + "Overwrite?", this))
            {
                return;
            }

            IServerConnection? connection = null;

            var logMessage = "Downloading project file " + GetProjectPath() + " from server ";

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                Morph.CSContracts.Logging.Loggers.Ui.Debug(logMessage);

                _cancelSource = new CancellationTokenSource();

                // Opened with CancellationToken.None, so closing the dialog does not interrupt
                // obtaining the connection; the check inside the inner try catches that case
                // afterwards.
                connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                    CancellationToken.None);

                // Attached per download and detached in finally, so repeated downloads do not
                // stack handlers on the shared client.
                connection.ApiClient.OnDataDownloadProgress += ApiClient_OnDataDownloadProgress;

                _downloadInProgress = true;

                _tempFile = Path.Combine(Global.TempPath, Guid.NewGuid().ToString());

                EnableOrDisableOpenButton();

                try
                {
                    // Catches a close of the dialog that happened while the connection was being
                    // opened.
                    _cancelSource.Token.ThrowIfCancellationRequested();

                    await new DataTransferUtility(connection.ApiClient, connection.ApiSession, connection.SpaceName).SpaceDownloadFileIntoFileAsync(GetProjectPath(), _tempFile,
                        _cancelSource.Token, true);

                    // Overwrite is passed as true because the user already confirmed replacing an
                    // existing file.
                    File.Copy(_tempFile, localFile, true);
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                    // The finally block still detaches the handler, resets state and deletes the
                    // temp file.
                    return;
                }

                // Set the progress bar to full if no final callback has been received from the progress event receiver.
                ProgressIndicator.Value = 100;

                // Forces a redraw so the full bar is shown before the dialog closes.
                WpfUtil.Refresh(ProgressIndicator);

                SetResultPath(localFile);

                _cancelSource = null;

                // ReadLocationAndSize uses this folder as the default next time.
                Global.Configuration.WorkingDirectory = FolderPicker.GetPathText();

                Mouse.OverrideCursor = null;

                // Setting DialogResult closes the modal dialog and makes ShowDialog return true;
                // OnClosing then runs.
                DialogResult = true;
            }
            catch (Exception exc)
            {
                _cancelSource = null;
                _downloadInProgress = false;
                EnableOrDisableOpenButton();

                Mouse.OverrideCursor = null;

                Morph.CSContracts.Logging.Loggers.App.Error(exc, logMessage);

                MessageDialogs.ShowError("An error occurred downloading or saving the project file." + Environment.NewLine + Environment.NewLine + "Error is " + exc.Message, this);
            }
            finally
            {
                // connection is still null if GetOrOpenConnectionAsync threw.
                if (connection?.ApiClient != null)
                {
                    connection.ApiClient.OnDataDownloadProgress -= ApiClient_OnDataDownloadProgress;
                }

                _cancelSource = null;
                _downloadInProgress = false;
                EnableOrDisableOpenButton();

                ProgressIndicator.Value = 0;
                DeleteTempFile();
            }
        }

        private void EnableOrDisableOpenButton()
        {
            if (IsInitialized)
            {
                // The file name label and progress bar are visible only during a download.
                WpfUtil.SetVisibility(_downloadInProgress, new UIElement[] { FileNameLabel, ProgressIndicator });

                // Don't allow another download while one is in progress.
                DownloadButton.IsEnabled = !string.IsNullOrEmpty(GetProjectPath())
                                     && !string.IsNullOrWhiteSpace(FolderPicker.GetPathText())
                                     && !string.IsNullOrWhiteSpace(NameBox.Text)
                                     && !_downloadInProgress;
            }
        }

        private void DeleteTempFile()
        {
            if (!string.IsNullOrEmpty(_tempFile))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFile, CancellationToken.None);

                _tempFile = string.Empty;
            }
        }

        private void ReadLocationAndSize()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerSimpleDialogLocationAndSize);

            // Falls back to the user's Documents folder when no working directory is saved.
            FolderPicker.SetPathText(string.IsNullOrEmpty(Global.Configuration.WorkingDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                : Global.Configuration.WorkingDirectory);
        }

        private void WriteLocationAndSize()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerSimpleDialogLocationAndSize);
        }

        public static string SelectServerPath(string projectPath, Window owner)
        {
            var dialog = new OpenProjectFromServerDialog2();

            dialog.SetProjectPath(projectPath);
            dialog.Owner = owner;

            // ShowDialog returns a nullable bool; null or false yields an empty string.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                return dialog.GetResultPath();
            }

            return string.Empty;
        }

        #endregion
    }
}
