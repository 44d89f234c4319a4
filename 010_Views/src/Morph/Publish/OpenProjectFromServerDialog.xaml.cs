/*
 * Lets the user pick a project file on a connected server, download it and write it, with its
 * origin information added, into a local working directory, then returns the local and server
 * paths. OpenProject is started by the Open button or a double-click; it validates the inputs,
 * downloads the file as XML into a temp file under Global.TempPath, stores origin data from
 * FileOriginService in the root element and replaces the target file with the temp file. The
 * fields _isInProgress, _cts and _tempFilePath are shared by OpenProject,
 * SetAvailabilityOfControls, OnClosing and DeleteTempFile, so closing cancels a running download
 * and removes a leftover temp file. Callers use ShowOpenProjectFromServerDialog, which yields two
 * empty strings unless the dialog ends with success.
 */
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;
using System;
using System.Diagnostics;
using System.IO;
using File = System.IO.File;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Views;

namespace Morph.Publish
{
    /// <summary>
    /// Interaction logic for OpenProjectFromServerDialog.xaml
    /// </summary>
    internal partial class OpenProjectFromServerDialog : DialogWindowBase
    {
        #region Constructor

        public OpenProjectFromServerDialog()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because it writes into ctlWorkingDirectory, which
            // exists only once the XAML has loaded.
            this.ReadSettings();
        }

        #endregion


        #region Properties

        public string ProjectFilePath { get; set; } = string.Empty;
        public string ServerFilePath { get; set; } = string.Empty;

        /// <summary>
        /// True only while OpenProject is downloading; SetAvailabilityOfControls uses it to show
        /// the progress controls and lock the inputs.
        /// </summary>
        private bool _isInProgress;
        /// <summary>
        /// Empty means there is no temp file to delete.
        /// </summary>
        private string _tempFilePath = string.Empty;

        protected override bool HasMaximizeButton => true;

        #endregion


        #region Event Handlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ctlFileSelector.Initialize(Project.STR_FileExtension, string.Empty);
            this.SetAvailabilityOfControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Lets the user resize the window, and manual sizing stops it from resizing itself to
            // fit its content.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels a running download first; OpenProject then returns through its
            // OperationCanceledException handler without setting DialogResult.
            this._cts?.Cancel();
            this.ctlFileSelector.Unload();
            this.SaveSettings();
            // Removes any temp file left by an interrupted download.
            this.DeleteTempFile();
            base.OnClosing(e);
        }

        private async void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            await this.OpenProject();
        }

        private void ctlFileSelector_SelectionChanged(object sender, EventArgs e)
        {
            // Copies the selected server file name into the editable local name, or clears it when
            // nothing is selected.
            this.txtFileName.Text = this.ctlFileSelector.SelectedFile != null ? this.ctlFileSelector.SelectedFile.Name : string.Empty;
            this.SetAvailabilityOfControls();
        }

        private void ctlFileSelector_DataConnectorChanged(object sender, EventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        private async void ctlFileSelector_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            await this.OpenProject();
        }

        private void ctlWorkingDirectory_FolderPathChanged(object sender, EventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        private void txtFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetAvailabilityOfControls();
        }

        #endregion


        #region Methods

        private void apiClient_FileProgress(object? sender, FileTransferProgressEventArgs e)
        {
            // Invoke runs the update on the UI thread, where the progress bar may be changed.
            Application.Current.Dispatcher.Invoke(() => this.pbProgress.Value = e.Percent);
        }

        /// <summary>
        /// Non-null only while OpenProject runs, so OnClosing has something to cancel only during a
        /// download.
        /// </summary>
        private CancellationTokenSource? _cts; 

        private async Task OpenProject()
        {
            // Repeats the Open button's enable conditions and also validates both inputs, so a
            // double-click cannot get past them.
            if (this.ctlFileSelector.IsConnected && 
                this.ctlFileSelector.SelectedFile != null && 
                this.ctlWorkingDirectory.ValidatePath(true, null) && 
                this.txtFileName.ValidateInput("file name", false, null, false))
            {
                var path = Path.Combine(this.ctlWorkingDirectory.GetPathText(), this.txtFileName.Text);
                // Declining the overwrite returns before any connection is opened.
                if (File.Exists(path))
                {
                    if (!MessageDialogs.ConfirmYesNo($"File '{path}' already exists. Do you want to overwrite the file?", this)) return;
                }

                var infoMsg = $"Opening project '{this.ctlFileSelector.SelectedFile.FullPath}' from server '{this.ctlFileSelector.ServerUrl}'";

                IServerConnection? connection = null;
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    Loggers.Ui.Debug(infoMsg);

                    this._cts = new CancellationTokenSource();
                    connection = await this.ctlFileSelector.GetConnectionAsync();
                    // Unsubscribed in the finally block, so the handler never stays attached to
                    // the connection after this call.
                    connection.ApiClient.OnDataDownloadProgress += this.apiClient_FileProgress;
                    this._isInProgress = true;
                    // A new GUID name per download; the target path is touched only after the
                    // whole document has been written here.
                    this._tempFilePath = Path.Combine(Global.TempPath, Guid.NewGuid().ToString());
                    this.SetAvailabilityOfControls();

                    FileOrigin? fileOrigin = null;
                    try
                    {
                        // Stops before any network call if the window was already closing.
                        _cts.Token.ThrowIfCancellationRequested();
                        var serverFileName = this.ctlFileSelector.SelectedFile.FullPath;
                        // Origin data is fetched before the download and later written into the
                        // downloaded document.
                        fileOrigin = await new FileOriginService().FetchOriginAsync(connection.ApiClient, connection.ApiSession, this.ctlFileSelector.ctlConnection.GetServerLinkTarget(), serverFileName, _cts.Token);
                        XDocument doc;
                        // The response stream is disposed as soon as the XML is loaded; whitespace
                        // is preserved so the saved file keeps the server file's layout.
                        using (var response = await connection.ApiClient.SpaceOpenStreamingDataAsync(connection.ApiSession, connection.SpaceName, serverFileName, _cts.Token))
                            doc = XDocument.Load(response.Stream, LoadOptions.PreserveWhitespace);
                        fileOrigin!.Save(doc.Root!);
                        using (var stream = File.Open(this._tempFilePath, FileMode.Create))
                            doc.Save(stream);
                        // Overwrite is used because the user has already confirmed replacing an
                        // existing file.
                        FileSystemUtil.ReplaceTargetFileWithTempFile(path, this._tempFilePath, FileExistsOptionWithRename.Overwrite, _cts.Token);
                        this.ServerFilePath = this.ctlFileSelector.SelectedFile.FullPath;
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation exits quietly; the finally block still resets the controls
                        // and deletes the temp file.
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    this.pbProgress.Value = 100;
                    // Forces a redraw so the full bar shows before the dialog closes.
                    WpfUtil.Refresh(this.pbProgress);
                    this.ProjectFilePath = path;
                    this._cts = null;
                    // Stored so the next ReadSettings starts in this folder.
                    Global.Configuration.WorkingDirectory = this.ctlWorkingDirectory.GetPathText();
                    Mouse.OverrideCursor = null;
                    // Setting DialogResult to true closes the dialog and makes ShowDialog return
                    // true.
                    this.DialogResult = true;
                }
                catch (Exception ex)
                {
                    this._cts = null;
                    this._isInProgress = false;
                    this.SetAvailabilityOfControls();
                    Mouse.OverrideCursor = null;
                    // The full exception is logged, but only its message goes into the error
                    // dialog.
                    Loggers.App.Error(ex, infoMsg);
                    MessageDialogs.ShowError("Failed to download file from server. " + ex.Message, this);
                }
                finally
                {
                    // Stays null when GetConnectionAsync threw, so there is no handler to remove.
                    if (connection != null)
                        connection.ApiClient.OnDataDownloadProgress -= this.apiClient_FileProgress;
                    this._isInProgress = false;
                    this._cts = null;
                    this.SetAvailabilityOfControls();
                    this.pbProgress.Value = 0;
                    // Runs on success, failure and cancellation; DeleteTempFile clears the path so
                    // the later call from OnClosing does nothing.
                    this.DeleteTempFile();
                }
            }
        }

        private void SetAvailabilityOfControls()
        {
            // Change handlers can fire while the XAML is still loading, before all controls exist;
            // updates wait until initialization is finished.
            if (this.IsInitialized)
            {
                WpfUtil.SetVisibility(this.ctlFileSelector.IsConnected, this.tbFileName, this.txtFileName);
                WpfUtil.SetVisibility(this._isInProgress, this.tbOpening, this.pbProgress);
                // Open stays disabled during a download, so a second OpenProject cannot start
                // while one is running.
                this.btnOpen.IsEnabled = this.ctlFileSelector.IsConnected &&
                                         this.ctlFileSelector.SelectedFile != null &&
                                         !string.IsNullOrWhiteSpace(this.ctlWorkingDirectory.GetPathText()) &&
                                         !string.IsNullOrWhiteSpace(this.txtFileName.Text) &&
                                         !this._isInProgress;
                this.ctlFileSelector.IsEnabled = !this._isInProgress;
            }
        }

        private void DeleteTempFile()
        {
            if (!string.IsNullOrEmpty(this._tempFilePath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(this._tempFilePath, CancellationToken.None);
                // Clearing the path makes repeated calls harmless.
                this._tempFilePath = string.Empty;
            }
        }
        
        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerDialogLocationAndSize);
            // With no saved working directory, the user's Documents folder is used.
            this.ctlWorkingDirectory.SetPathText(String.IsNullOrEmpty(Global.Configuration.WorkingDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                : Global.Configuration.WorkingDirectory);
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.OpenProjectFromServerDialogLocationAndSize);
        }

        #endregion


        #region Static Methods

        public static Tuple<string, string> ShowOpenProjectFromServerDialog(Window owner = null)
        {
            var dlg = new OpenProjectFromServerDialog { Owner = owner };
            // ShowDialog returns a nullable bool, and only an explicit true counts as success.
            if (dlg.ShowDialog() == true)
            {
                return new Tuple<string, string>(dlg.ProjectFilePath, dlg.ServerFilePath);
            }
            return new Tuple<string, string>(String.Empty, String.Empty);
        }

        #endregion
    }
}
