/*
 * Shows a modal dialog in which the user picks a file on a connected server and receives it in one
 * of three ways. It can load the file's analysis view straight from the server, quick-import it
 * into a new or existing sandbox, or download it to a local file and load that. The file selector
 * control supplies the connection, API client, session and selected file. The Receive button and
 * item double-click both run ReceiveDataset, which stores the results in properties and closes
 * with DialogResult true. The static ShowReceiveDatasetFromServerDialog then copies those
 * properties into out parameters according to the chosen mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Morph.ServerLink
{
    internal partial class ReceiveDatasetFromServerDialog : DialogWindowBase
    {
        #region Constructor

        /// <summary>
        /// </summary>
        public ReceiveDatasetFromServerDialog()
        {
            InitializeComponent();
            // Restores the saved window location and size; it runs after InitializeComponent so
            // the window's controls and layout already exist.
            ReadSettings();
        }

        #endregion


        /// <summary>
        /// Result properties filled by ReceiveDataset and read by the static show method after the
        /// dialog closes; each mode fills only its own subset.
        /// </summary>
        public string FilePath { get; private set; } = "";
        public string SandboxName { get; private set; } = "";
        public Module Module { get; private set; }
        public Dataset Dataset { get; private set; }
        public AnalysisView AnalysisView { get; private set; }
        public DataConnectorDefinition DataConnectorDefinition { get; private set; }
        public bool UseServerLink { get; private set; }

        /// <summary>
        /// Holds the temp download path only during a File-mode receive; DeleteTempFile clears it
        /// back to empty.
        /// </summary>
        private string _tempFilePath = "";    // used with the SourceMode.File


        #region Window Events

        /// <summary>
        /// Created for each receive and cancelled in OnClosing; set back to null whenever a receive
        /// ends.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True while a transfer runs; SetAvailabilityOfControls reads it to show the progress bar
        /// and lock the inputs.
        /// </summary>
        private bool _isInProgress;

        /// <summary>
        /// Runs after construction, so Module has already been set by the static method's object
        /// initializer, which the sandbox list needs.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            InitializeSandboxComboBox();
            ctlFileSelector.Initialize(AnalysisView.GetNewSandboxName(), string.Empty);
            // The dialog always opens in server mode, whatever mode was used last.
            Mode = SourceMode.Server;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Fired before the dialog is shown.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            // Manual sizing keeps the restored width and height instead of letting the content
            // decide the window size.
            SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancels any running receive, which ends it through the OperationCanceledException
            // branch, before the settings are saved and the temp file is removed.
            _cts?.Cancel();
            ctlFileSelector.Unload();
            SaveSettings();
            DeleteTempFile();

            base.OnClosing(e);
        }

        /// <summary>
        /// Transfer progress can be reported off the UI thread, so the progress bar update is
        /// marshalled through the dispatcher.
        /// </summary>
        private void apiClient_FileProgress(object sender, FileTransferProgressEventArgs e)
        {
            Application
                .Current
                .Dispatcher
                .Invoke(() => pbProgress.Value = e.Percent);
        }

        #endregion


        #region Control Events

        private void ctlFileSelector_SelectionChanged(object sender, EventArgs e)
        {
            // Suggests a local target of the project folder (or Documents) plus the server file
            // name; for a project at C:\p\a.morph and a file named x.csv this gives C:\p\x.csv.
            this.txtFileName.Text = ctlFileSelector.SelectedFile == null ? string.Empty : Path.Combine(GetLocalFilePath(), ctlFileSelector.SelectedFile.Name);
            SetAvailabilityOfControls();
        }

        private void ctlFileSelector_DataConnectorChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Double-clicking a server item starts the same receive as the Receive button.
        /// </summary>
        private async void ctlFileSelector_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            await ReceiveDataset();
        }

        private void rbServerFile_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbLocalFile_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void txtFileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void rbSandbox_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        #endregion


        #region Receive

        /// <summary>
        /// </summary>
        private async void btnReceive_Click(object sender, RoutedEventArgs e)
        {
            await ReceiveDataset();
        }

        private async Task ReceiveDataset()
        {
            if (!ctlFileSelector.IsConnected || ctlFileSelector.SelectedFile == null)  // Just in case, the button should be disabled anyway.
            {
                return;
            }

            if (Mode == SourceMode.File)
            {
                // Stops here if the file name text box fails its check.
                if (!this.txtFileName.IsTextBoxOkTo(true))
                {
                    return;
                }

                // Declining the overwrite prompt abandons the receive; accepting it is what allows
                // File.Copy to overwrite later.
                if (System.IO.File.Exists(txtFileName.Text) && !MessageDialogs.ConfirmYesNo($"This file already exists on your local storage:\r\n\r\n{txtFileName.Text}\r\n\r\nReplace?", this))
                {
                    return;
                }
            }

            // The same text goes to the debug log at the start and to the error log on failure.
            var errorLogText = $"Receive dataset from {ctlFileSelector.SelectedFile.FullPath} at {ctlFileSelector.DataConnector.ServerUrl}";

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                Loggers.Ui.Debug(errorLogText);

                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataDownloadProgress += apiClient_FileProgress;
                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataUploadProgress += apiClient_FileProgress;

                // The flag and the disabled controls are set before the first await, so the user
                // cannot start a second receive while one is running.
                _cts = new CancellationTokenSource();
                _isInProgress = true;
                SetAvailabilityOfControls();

                try
                {
                    // Server mode only loads the analysis view. A data connector definition of
                    // type List is recorded only when the server link is not used.
                    if (Mode == SourceMode.Server)
                    {
                        this.FilePath = ctlFileSelector.SelectedFile.FullPath;
                        UseServerLink = ctlFileSelector.UseServerLink;
                        if (!UseServerLink)
                        {
                            this.DataConnectorDefinition = new DataConnectorDefinition(ctlFileSelector.DataConnector.Name, ctlFileSelector.DataConnector.IsShared, DataConnectorDefinitionType.List);
                        }

                        this.AnalysisView = await DatasetImportDriver.LoadAnalysisViewFromServerAsync(new MorphServerConnection(ctlFileSelector.ApiClient, ctlFileSelector.Session, ctlFileSelector.DataConnector), ctlFileSelector.SelectedFile.FullPath, _cts.Token);
                    }
                    else if (Mode == SourceMode.Sandbox)
                    {
                        // Sandbox mode runs a quick import, which returns both the dataset and its
                        // analysis view.
                        var res = await DatasetImportDriver.RunQuickImportFromServerAsync(new MorphServerConnection(ctlFileSelector.ApiClient, ctlFileSelector.Session, ctlFileSelector.DataConnector), ctlFileSelector.SelectedFile.FullPath, true, _cts.Token);
                        this.Dataset = res.GetDataset();
                        this.AnalysisView = res.AnalysisView;
                    }
                    else
                    {
                        var filePath = txtFileName.Text;

                        // To have full control over the file on your local storage's safety (an exclusive access may be required for that), first save it to the temp file.
                        // Otherwise, WPF blocks the target file (actually, one of the base DLLs contain WPF dialogs).
                        _tempFilePath = Path.Combine(Global.TempPath, Guid.NewGuid().ToString());
                        await new DataTransferUtility(this.ctlFileSelector.ApiClient, this.ctlFileSelector.Session).SpaceDownloadFileIntoFileAsync(ctlFileSelector.SelectedFile.FullPath, _tempFilePath, _cts.Token, true);
                        // The downloaded temp file is copied over the chosen target, which the
                        // user already agreed to replace.
                        System.IO.File.Copy(_tempFilePath, filePath, true);
                        this.AnalysisView = DatasetImportDriver.LoadAnalysisViewFromFile(filePath, _cts.Token);

                        this.FilePath = filePath;
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancelled receive just restores the cursor and returns without setting
                    // DialogResult; the finally block still resets the state and deletes the temp
                    // file.
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Forces the bar to full and redraws it before the dialog closes.
                pbProgress.Value = 100;
                WpfUtil.Refresh(pbProgress);

                if (Mode == SourceMode.Sandbox)
                {
                    // Index 0 is the "New Sandbox" entry, which maps to an empty sandbox name;
                    // other entries are existing table view names.
                    this.SandboxName = cboSandbox.SelectedIndex == 0 ? "" : (string)cboSandbox.SelectedItem;
                }

                _cts = null;
                Mouse.OverrideCursor = null;
                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataDownloadProgress -= apiClient_FileProgress;
                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataUploadProgress -= apiClient_FileProgress;

                // Setting DialogResult closes the window, which runs OnClosing, and makes
                // ShowDialog return true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // On failure the handlers are removed and the controls re-enabled. The dialog
                // stays open with the error shown, so the user can retry.
                _isInProgress = false;
                _cts = null;
                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataDownloadProgress -= apiClient_FileProgress;
                ((MorphServerApiClient)ctlFileSelector.ApiClient).OnDataUploadProgress -= apiClient_FileProgress;
                SetAvailabilityOfControls();
                Mouse.OverrideCursor = null;
                Loggers.App.Error(ex, errorLogText);
                MessageDialogs.ShowError($"Error receiving data from the link.\r\n\r\n{ex.Message}", this);
            }
            finally
            {
                // Runs after success, cancellation and failure alike, leaving the dialog idle with
                // the progress bar at zero.
                _isInProgress = false;
                _cts = null;
                SetAvailabilityOfControls();
                pbProgress.Value = 0;
                // Has no effect unless the dialog is in File mode with a temp path recorded.
                DeleteTempFile();
            }
        }

        #endregion


        private void InitializeSandboxComboBox()
        {
            // The fixed first entry stands for creating a new sandbox; it is followed by the
            // module's table views that have open sandboxes.
            var list = new List<string>()
            {
                "New Sandbox"
            };

            foreach (var table in DataLinkQueries.GetTableViewsWithOpenSandboxes(Module))
            {
                list.Add(table.Name);
            }

            cboSandbox.ItemsSource = list;
            cboSandbox.SelectedIndex = 0;
        }

        private string GetLocalFilePath()
        {
            // With no saved project path, the user's Documents folder is used.
            if (string.IsNullOrEmpty(Global.Project.FilePath))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                return Path.GetDirectoryName(Global.Project.FilePath);
            }
        }

        private void DeleteTempFile()
        {
            if (Mode == SourceMode.File && !string.IsNullOrEmpty(_tempFilePath))
            {
                // Uses the same token-free deletion from both the finally block and OnClosing;
                // clearing the path afterwards makes the second call a no-op.
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePath, CancellationToken.None);
                _tempFilePath = string.Empty;
            }
        }

        /// <summary>
        /// Sets visibility and enabled state from the connection state, the selected mode, the
        /// current selection and the in-progress flag.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // The receive-as choices appear only once the file selector is connected.
            WpfUtil.SetVisibility(ctlFileSelector.IsConnected, tbReceiveAs, rbSandbox, rbLocalFile, rbServerFile);
            WpfUtil.SetVisibility(_isInProgress, tbReceiving, pbProgress);
            WpfUtil.SetVisibility(ctlFileSelector.IsConnected && Mode == SourceMode.File, txtFileName);
            WpfUtil.SetVisibility(ctlFileSelector.IsConnected && Mode == SourceMode.Sandbox, cboSandbox);

            if (!_isInProgress)
            {
                // Receiving needs a connection and a selected file, plus a sandbox choice in
                // Sandbox mode or a non-empty file name in File mode.
                var canReceive = ctlFileSelector.IsConnected && ctlFileSelector.SelectedFile != null;
                if (canReceive)
                {
                    if (Mode == SourceMode.Sandbox)
                    {
                        // The combo box starts at index 0, so this holds unless the selection is
                        // cleared.
                        canReceive = cboSandbox.SelectedIndex > -1;
                    }
                    else if (Mode == SourceMode.File)
                    {
                        canReceive = !string.IsNullOrEmpty(this.txtFileName.Text);
                    }
                }
                btnReceive.IsEnabled = canReceive;

                WpfUtil.EnableControls(true, ctlFileSelector, rbSandbox, rbLocalFile, rbServerFile, cboSandbox, txtFileName);
            }
            else
            {
                // During a transfer every input, including the Receive button, is disabled.
                WpfUtil.EnableControls(false, ctlFileSelector, rbSandbox, rbLocalFile, rbServerFile, btnReceive, cboSandbox, txtFileName);
            }
        }

        /// <summary>
        /// The mode lives only in the radio buttons; Sandbox is returned whenever neither the
        /// server nor the local file button is checked.
        /// </summary>
        public SourceMode Mode
        {
            get
            {
                if (rbServerFile.IsChecked.Value)
                {
                    return SourceMode.Server;
                }
                else if (rbLocalFile.IsChecked.Value)
                {
                    return SourceMode.File;
                }
                else
                {
                    return SourceMode.Sandbox;
                }
            }
            set
            {
                switch (value)
                {
                    case SourceMode.Server:
                        rbServerFile.IsChecked = true;
                        break;

                    case SourceMode.File:
                        rbLocalFile.IsChecked = true;
                        break;

                    case SourceMode.Sandbox:
                        rbSandbox.IsChecked = true;
                        break;
                }
            }
        }

        #region static method


        /// <summary>
        /// </summary>
        public static bool ShowReceiveDatasetFromServerDialog(Module module, out SourceMode mode, out string filePath, out Dataset ds, out AnalysisView analysisView,
                                                              out string sandboxName, out DataConnectorDefinition dataConnectorDefinition, out bool useServerLink)
        {
            // ShowDialog returns a nullable bool, so the comparison is made against true
            // explicitly.
            const bool modalResultOk= true;

            var window = new ReceiveDatasetFromServerDialog
                         {
                             Module = module
                         };
            // The out parameters get defaults before the dialog is shown, so a cancel still leaves
            // every one of them assigned.
            mode = SourceMode.Sandbox;
            filePath = "";
            ds = null;
            analysisView = null;
            sandboxName = "";
            dataConnectorDefinition = null;
            useServerLink = false;

            // when dialog closes the result value equals the dialog window's result value, which can be null, true or false
            var result = window.ShowDialog();

            // A null or false result, whether from closing or cancelling, returns false with the
            // defaults unchanged.
            if (result == modalResultOk)
            {
                mode = window.Mode;

                // Each mode copies only the properties ReceiveDataset set for it; server mode also
                // passes on the connector definition and the server link flag.
                if (mode == SourceMode.Sandbox)
                {
                    ds = window.Dataset;
                    analysisView = window.AnalysisView;
                    sandboxName = window.SandboxName;
                }
                else if (mode == SourceMode.File)
                {
                    filePath = window.FilePath;
                    analysisView = window.AnalysisView;
                }
                else
                {
                    filePath = window.FilePath;
                    analysisView = window.AnalysisView;
                    dataConnectorDefinition = window.DataConnectorDefinition;
                    useServerLink = window.UseServerLink;
                }

                return true;    // process the results
            }

            return false;       // modal result = cancel (either null or false)
        }

        #endregion


        #region settings

        private void ReadSettings()
        {
            // Both settings methods use the same configuration entry, so the size saved on closing
            // is the size restored next time.
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.ReceiveDatasetFromServerDialogLocationAndSize);
        }

        private void SaveSettings()
        {
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.ReceiveDatasetFromServerDialogLocationAndSize);
        }

        #endregion
    }
}
