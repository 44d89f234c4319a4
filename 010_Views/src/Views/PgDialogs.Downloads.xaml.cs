/*
 * Runs a modal WPF dialog that lets the user browse a server through an embedded browser control,
 * pick a file, choose a local destination and download it there. Picking a file in the browser
 * fills the path picker with a default directory joined to the item's name. Every control event
 * ends in UpdateControls, which sets visibility and enablement from the session, the selection,
 * the path and the downloading flag. DownloadAsync shares the cts and downloading fields with
 * OnClosing and UpdateControls, so closing the window cancels a running transfer. A successful
 * download records the local path and sets DialogResult, and SelectServerFile then returns that
 * path or an empty string.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Events;

namespace Views
{
    internal sealed partial class FileDownloadDialog : DialogWindow
    {
        /// <summary>
        /// Token source for the running download, assigned when a transfer starts and cleared when
        /// it ends; OnClosing cancels it through the null-conditional call.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Specifies whether a download is currently underway.
        /// </summary>
        private bool downloading;

        /// <summary>
        /// Assigned only after a successful download, so the path returned by GetSelectedPath is
        /// one that was actually written.
        /// </summary>
        private string selectedProjectFile = String.Empty;

        /// <summary>
        /// Creates a new <see cref="FileDownloadDialog"/> instance.
        /// </summary>
        public FileDownloadDialog()
        {
            this.InitializeComponent();

            this.Loaded += this.FileDownloadDialog_Loaded;

            // Window placement is restored from settings before the dialog is first shown.
            this.RestoreLocationAndSize();
        }

        /// <summary>
        /// Gets the selected mrph project.
        /// </summary>
        /// <returns>The selected mrph project.</returns>
        public string GetSelectedPath()
        {
            return this.selectedProjectFile;
        }

        /// <summary>
        /// Sets the selected mrph project.
        /// </summary>
        /// <param name="path">The mrph project path.</param>
        public void SetSelectedPath(string path)
        {
            this.selectedProjectFile = path;
        }

        private async void FileDownloadDialog_Loaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            await this.browser.InitializeAsync(ResourceStrings.Lookup(1419727039));
            // Called after the browser has been initialized, so the controls match its starting
            // session state.
            this.UpdateControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
            this.Icon = AppServices.GetAppIcon();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling makes the awaited download throw OperationCanceledException, which
            // DownloadAsync handles by returning; the placement is saved on every close.
            this.cts?.Cancel();
            this.SaveLocationAndSize();
            base.OnClosing(e);
        }

        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            await this.DownloadAsync();
        }

        private void Browser_SelectionChanged(object sender, EventArgs e)
        {
            if (this.browser.GetSelectedFile() != null)
            {
                // For example, if the default directory is D:\work and the selected item is named
                // a.mrph, the text becomes D:\work\a.mrph.
                this.pathPicker.Text = Path.Combine(this.GetDefaultDirectory(), ((FileBrowserItem)this.browser.GetSelectedFile()).Name);
            }
            else
            {
                this.pathPicker.Text = String.Empty;
            }

            this.UpdateControls();
        }

        private void Browser_ConnectionChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private async void Browser_FileOpened(object sender, ObjectEventArgs e)
        {
            await this.DownloadAsync();
        }

        private void PathPicker_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateControls();
        }

        private void OnFileProgress(object sender, FileEventArgs e)
        {
            // Dispatcher.Invoke runs the update on the UI thread and blocks the thread that raised
            // the event until the progress bar has been set.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.progressBar.Value = e.Percent;
            }));
        }

        /// <summary>
        /// Downloads the selected server file to the chosen local path.
        /// </summary>
        private async Task DownloadAsync()
        {
            // Returns silently when there is no valid session, no selection, or the chosen path
            // fails validation.
            if (!this.browser.IsSessionValid() || this.browser.GetSelectedFile() == null || !this.pathPicker.ValidatePath(true, null))
            {
                return;
            }

            // Built once so that the start log and the exception log carry the same text.
            var logMessage = ResourceStrings.Lookup(1419716518) + ((FileBrowserItem)this.browser.GetSelectedFile()).FullPath + ResourceStrings.Lookup(1419716530) + this.browser.GetServerConnector().ServerUrl;

            try
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    ErrorReporter.Log(logMessage);
                    // Subscribed before the transfer starts and removed in both the catch and the
                    // finally, so the handler is detached however the method exits.
                    this.browser.GetApiClient().FileProgress += this.OnFileProgress;
                    this.cts = new CancellationTokenSource();
                    this.downloading = true;
                    this.UpdateControls();

                    // File.Create creates or overwrites the target, and the stream is disposed
                    // before progress is set to 100.
                    using (var stream = File.Create(this.pathPicker.GetFilePath()))
                    {
                        try
                        {
                            await this.browser.GetApiClient().DownloadFileAsync(this.browser.GetApiSession(), ((FileBrowserItem)this.browser.GetSelectedFile()).FullPath, stream, this.cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            // Only the cursor is reset here; the outer finally still clears the
                            // flag, the handler, the token and the progress.
                            Mouse.OverrideCursor = null;
                            return;
                        }
                    }

                    this.progressBar.Value = 100d;
                    WpfUtil.Refresh(this.progressBar);
                    this.SetSelectedPath(this.pathPicker.GetFilePath());
                    // Cleared before DialogResult is set, because setting it closes the window and
                    // runs OnClosing, which then has nothing to cancel.
                    this.cts = null;
                    Mouse.OverrideCursor = null;
                    this.DialogResult = true;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as file creation or a network error, is logged and
                    // shown to the user while the dialog stays open.
                    this.cts = null;
                    this.downloading = false;
                    this.browser.GetApiClient().FileProgress -= this.OnFileProgress;
                    this.UpdateControls();
                    Mouse.OverrideCursor = null;
                    ErrorReporter.LogException(ex, logMessage);
                    MessageService.ShowError(ResourceStrings.Lookup(1419716541) + ex.Message, this);
                }
            }
            finally
            {
                // Runs on success, cancellation and failure alike, returning the dialog to its
                // idle state.
                this.downloading = false;
                this.browser.GetApiClient().FileProgress -= this.OnFileProgress;
                this.cts = null;
                this.UpdateControls();
                this.progressBar.Value = 0d;
            }
        }

        private void UpdateControls()
        {
            if (this.IsInitialized)
            {
                // The path controls appear only with a valid session and the progress controls
                // only while downloading.
                WpfUtil.SetVisibility(this.browser.IsSessionValid(), new UIElement[] { this.pathLabel, this.pathPicker });
                WpfUtil.SetVisibility(this.downloading, new UIElement[] { this.progressLabel, this.progressBar });
                // All four conditions must hold; the browser itself is disabled during a download
                // so the selection cannot change mid-transfer.
                this.downloadButton.IsEnabled = this.browser.IsSessionValid() && this.browser.GetSelectedFile() != null && !String.IsNullOrEmpty(this.pathPicker.GetFilePath()) && !this.downloading;
                this.browser.IsEnabled = !this.downloading;
            }
        }

        private string GetDefaultDirectory()
        {
            if (String.IsNullOrEmpty(AppServices.GetDefault().FilePath))
            {
                // Falls back to the user's Personal folder when the default file has no path;
                // otherwise that file's directory is used.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return Path.GetDirectoryName(AppServices.GetDefault().FilePath);
        }

        private void RestoreLocationAndSize()
        {
            // Uses the same settings entry that SaveLocationAndSize writes to when the dialog
            // closes.
            WindowPlacement.Restore(this, AppServices.GetSettings().OpenProjectFromServerDialogLocationAndSize, false);
        }

        private void SaveLocationAndSize()
        {
            WindowPlacement.Save(this, AppServices.GetSettings().OpenProjectFromServerDialogLocationAndSize);
        }

        /// <summary>
        /// Gets the selected mrph project from a server via a dialog.
        /// </summary>
        /// <returns>The local path of the downloaded project, or an empty string.</returns>
        public static string SelectServerFile()
        {
            var success = true;

            var fileDownloadDialog = new FileDownloadDialog();
            var result = fileDownloadDialog.ShowDialog();
            
            // ShowDialog returns a nullable bool, so a false or a null result both lead to the
            // empty string.
            if (result == success)
            {
                return fileDownloadDialog.GetSelectedPath();
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
