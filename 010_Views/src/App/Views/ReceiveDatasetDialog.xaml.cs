/*
 * Modal dialog that lets the user pick an item in the server file browser (Context) and bring it
 * in one of three ways: as a data connector reference, as a raw file saved to a local path, or as
 * a dataset imported for the given module. ShowReceiveDialog creates the dialog, sets the module,
 * shows it modally and, on a true result, copies out only the results that match the chosen
 * source. OnLoaded fills the table list and selects the connector source, and the radio handlers
 * call UpdateControls to keep visibility and enablement in step with the source and the busy flag.
 * ImportAsync does the work, sharing _isBusy, _cancellation and _tempFilePath with UpdateControls,
 * OnClosing and DeleteTempFile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;

namespace App.Views
{
    internal sealed partial class ReceiveDatasetDialog : DialogWindowBase
    {
        /// <summary>
        /// Module whose tables fill TableList; ShowReceiveDialog sets it before ShowDialog, so it
        /// is in place when OnLoaded calls FillTables.
        /// </summary>
        private Module _module;
        private Dataset _resultDataset;
        private DataConnectorDefinition _connectorDefinition;
        private bool _connectorIsShared;
        /// <summary>
        /// Non-null only while a transfer runs; OnClosing cancels it, so closing the window
        /// mid-transfer ends the await with OperationCanceledException.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// True during a transfer; UpdateControls reads it to show the progress bar and disable
        /// input.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Stays empty for the Dataset source, because targetPath is only assigned in the RawFile
        /// case.
        /// </summary>
        private string _resultPath = string.Empty;
        private string _tableName = string.Empty;
        /// <summary>
        /// Local scratch file for raw-file downloads, empty when there is none; DeleteTempFile
        /// empties it again after deleting.
        /// </summary>
        private string _tempFilePath = string.Empty;

        public ReceiveDatasetDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            LoadWindowPlacement();
        }

        public Module GetCurrentModule()
        {
            return _module;
        }

        private void SetCurrentModule(Module module)
        {
            _module = module;
        }

        public string GetResultPath()
        {
            return _resultPath;
        }

        private void SetResultPath(string path)
        {
            _resultPath = path;
        }

        public Dataset GetResultDataset()
        {
            return _resultDataset;
        }

        private void SetResultDataset(Dataset dataset)
        {
            _resultDataset = dataset;
        }

        public string GetTableName()
        {
            return _tableName;
        }

        private void SetTableName(string tableName)
        {
            _tableName = tableName;
        }

        public DataConnectorDefinition GetConnectorDefinition()
        {
            return _connectorDefinition;
        }

        private void SetConnectorDefinition(DataConnectorDefinition definition)
        {
            _connectorDefinition = definition;
        }

        public bool GetConnectorIsShared()
        {
            return _connectorIsShared;
        }

        private void SetConnectorIsShared(bool isShared)
        {
            _connectorIsShared = isShared;
        }

        /// <summary>
        /// Each load starts on the connector source, and UpdateControls runs last so visibility
        /// matches that selection.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            FillTables();
            Context.SetSelectedPath(StringResources.bcp(1620356607));
            SelectSource(ReceiveSource.DataConnector);
            UpdateControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Cancelling comes first so a running transfer stops before the temp file is removed; the
        /// temp file is also deleted in ImportAsync's finally block.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _cancellation?.Cancel();
            Context.RefreshBrowser();
            SaveWindowPlacement();
            DeleteTempFile();
            base.OnClosing(e);
        }

        /// <summary>
        /// The update goes through the application dispatcher so ProgressBar is touched on the UI
        /// thread, whichever thread raises the event.
        /// </summary>
        private void OnTransferProgress(object sender, FileTransferProgressEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => ProgressBar.Value = e.Percent));
        }

        private void ConnectorOption_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void FileOption_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void DatasetOption_Checked(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            await ImportAsync();
        }

        /// <summary>
        /// Does nothing without a browsable context and a selected item. The connector source needs
        /// no transfer: it records the selected path and closes with a true result at once. The
        /// other two sources download under a cancellation token with progress shown in the bar and
        /// close with true on success; a failure is logged and shown, and the dialog stays open.
        /// </summary>
        private async Task ImportAsync()
        {
            if (!Context.CanBrowse() || Context.GetSelectedFile() == null)
            {
                return;
            }

            if (GetSelectedSource() == ReceiveSource.DataConnector)
            {
                SetResultPath(((FileBrowserItem)Context.GetSelectedFile()).FullPath);
                SetConnectorIsShared(Context.IsServerConnected());
                // A definition is built only when no server is connected; otherwise just the
                // shared flag (true) is recorded and the definition stays null.
                if (!GetConnectorIsShared())
                {
                    SetConnectorDefinition(new DataConnectorDefinition(Context.GetConnector().Name, Context.GetConnector().IsShared, DataConnectorDefinitionType.Reference));
                }
                DialogResult = true;
                return;
            }

            if (GetSelectedSource() == ReceiveSource.RawFile)
            {
                // The path box must pass ValidatePath before anything is downloaded.
                if (!txtFile.ValidatePath(true, null))
                {
                    return;
                }
                // When the target file already exists, faf is called with its path, and a false
                // result stops the import.
                if (File.Exists(txtFile.GetPath()) && !MessageDialogs.faf(StringResources.bcp(1620487212) + txtFile.GetPath() + StringResources.bcp(1620487204), this))
                {
                    return;
                }
            }

            string logMessage = StringResources.bcp(1620486272) + ((FileBrowserItem)Context.GetSelectedFile()).FullPath + StringResources.bcp(1620487662) + Context.GetConnector().ServerUrl;
            try
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    ErrorLogger.cri(logMessage);
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataDownloadProgress += OnTransferProgress;
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataUploadProgress += OnTransferProgress;
                    // A fresh token source for each run; setting _isBusy and calling
                    // UpdateControls before the await locks the controls and shows the progress
                    // bar.
                    _cancellation = new CancellationTokenSource();
                    _isBusy = true;
                    UpdateControls();
                    string targetPath = string.Empty;
                    try
                    {
                        switch (GetSelectedSource())
                        {
                            case ReceiveSource.RawFile:
                                targetPath = txtFile.GetPath();
                                // The download goes to a GUID-named file under the folder from
                                // AppContext2.bwg and is then copied over the target with
                                // overwrite, so the target is written only after the download
                                // completes.
                                _tempFilePath = Path.Combine(AppContext2.bwg(), Guid.NewGuid().ToString());
                                await new DataTransferUtility((IMorphServerApiClient)Context.GetApiClient(), Context.GetApiSession()).SpaceDownloadFileIntoFileAsync(((FileBrowserItem)Context.GetSelectedFile()).FullPath, _tempFilePath, _cancellation.Token, true);
                                File.Copy(_tempFilePath, targetPath, true);
                                break;
                            case ReceiveSource.Dataset:
                                // Imports straight from the server into a Dataset; no local path
                                // is involved.
                                SetResultDataset(await DatasetImportDriver.RunQuickImportFromServerAsync(new MorphServerConnection((IMorphServerApiClient)Context.GetApiClient(), Context.GetApiSession()), ((FileBrowserItem)Context.GetSelectedFile()).FullPath, false, _cancellation.Token));
                                break;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation returns without an error message; the outer finally block
                        // still resets the busy state and deletes the temp file.
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    // Sets the bar to 100 and repaints it before the dialog closes.
                    ProgressBar.Value = 100d;
                    WpfUtil.Refresh(ProgressBar);
                    SetResultPath(targetPath);
                    if (GetSelectedSource() == ReceiveSource.Dataset)
                    {
                        // Index 0 is the entry FillTables puts first, so it maps to an empty table
                        // name; any other index gives the chosen table's name.
                        SetTableName(TableList.SelectedIndex == 0 ? string.Empty : (string)TableList.SelectedItem);
                    }
                    _cancellation = null;
                    Mouse.OverrideCursor = null;
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataDownloadProgress -= OnTransferProgress;
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataUploadProgress -= OnTransferProgress;
                    // Setting DialogResult closes the modal dialog and makes ShowDialog return
                    // true.
                    DialogResult = true;
                }
                catch (Exception ex)
                {
                    // The dialog stays open so the user can retry; state is reset and the controls
                    // are re-enabled before the error is logged with the same logMessage and
                    // shown.
                    _isBusy = false;
                    _cancellation = null;
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataDownloadProgress -= OnTransferProgress;
                    ((MorphServerApiClient)Context.GetApiClient()).OnDataUploadProgress -= OnTransferProgress;
                    UpdateControls();
                    Mouse.OverrideCursor = null;
                    ErrorLogger.crf(ex, logMessage);
                    MessageDialogs.fae(StringResources.bcp(1620486315) + ex.Message, this);
                }
            }
            finally
            {
                // Runs after success, cancellation and error alike, so ProgressBar returns to 0
                // and the temp file is deleted in each case.
                _isBusy = false;
                _cancellation = null;
                UpdateControls();
                ProgressBar.Value = 0d;
                DeleteTempFile();
            }
        }

        private void FillTables()
        {
            // The first entry comes from string resources, sits ahead of the module's tables and
            // is selected by default; ImportAsync treats index 0 as no table.
            List<string> tables = new List<string> { StringResources.bcp(1620485255) };
            foreach (Table table in ModuleHelper.ggf(GetCurrentModule()))
            {
                tables.Add(table.Name);
            }
            TableList.ItemsSource = tables;
            TableList.SelectedIndex = 0;
        }

        private void DeleteTempFile()
        {
            // Acts only for the RawFile source; emptying the field afterwards makes a second call,
            // such as from OnClosing after the finally block, do nothing.
            if (GetSelectedSource() == ReceiveSource.RawFile && !string.IsNullOrEmpty(_tempFilePath))
            {
                FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePath, CancellationToken.None);
                _tempFilePath = string.Empty;
            }
        }

        private void UpdateControls()
        {
            // Source options show only when the context can browse, and the path box and table
            // list each show only for their own source.
            WpfUtil.SetVisibility(Context.CanBrowse(), new UIElement[] { SourceHeaderText, DatasetOption, FileOption, ConnectorOption });
            WpfUtil.SetVisibility(_isBusy, new UIElement[] { ProgressLabel, ProgressBar });
            WpfUtil.SetVisibility(Context.CanBrowse() && GetSelectedSource() == ReceiveSource.RawFile, new UIElement[] { txtFile });
            WpfUtil.SetVisibility(Context.CanBrowse() && GetSelectedSource() == ReceiveSource.Dataset, new UIElement[] { TableList });
            // When idle, Import needs a browsable context and a selected item, plus a selected
            // table for Dataset or a non-empty path for RawFile; the connector source needs
            // nothing more. When busy, every control including Import is disabled.
            if (!_isBusy)
            {
                bool canImport = Context.CanBrowse() && Context.GetSelectedFile() != null;
                if (canImport)
                {
                    if (GetSelectedSource() == ReceiveSource.Dataset)
                    {
                        canImport = TableList.SelectedIndex > -1;
                    }
                    else if (GetSelectedSource() == ReceiveSource.RawFile)
                    {
                        canImport = !string.IsNullOrEmpty(txtFile.GetPath());
                    }
                }
                ImportButton.IsEnabled = canImport;
                WpfUtil.EnableControls(true, new UIElement[] { Context, DatasetOption, FileOption, ConnectorOption, TableList, txtFile });
                return;
            }
            WpfUtil.EnableControls(false, new UIElement[] { Context, DatasetOption, FileOption, ConnectorOption, ImportButton, TableList, txtFile });
        }

        public ReceiveSource GetSelectedSource()
        {
            // Checked in order connector, then file; with neither checked the result is Dataset.
            if (ConnectorOption.IsChecked.Value)
            {
                return ReceiveSource.DataConnector;
            }
            if (FileOption.IsChecked.Value)
            {
                return ReceiveSource.RawFile;
            }
            return ReceiveSource.Dataset;
        }

        public void SelectSource(ReceiveSource source)
        {
            switch (source)
            {
                case ReceiveSource.DataConnector:
                    ConnectorOption.IsChecked = true;
                    break;
                case ReceiveSource.RawFile:
                    FileOption.IsChecked = true;
                    break;
                case ReceiveSource.Dataset:
                    DatasetOption.IsChecked = true;
                    break;
            }
        }

        private void LoadWindowPlacement()
        {
            // Reads the placement from this dialog's configuration entry; SaveWindowPlacement
            // writes back to the same entry on close.
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext2.buk().ReceiveDatasetFromServerDialogLocationAndSize, false);
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext2.buk().ReceiveDatasetFromServerDialogLocationAndSize);
        }

        /// <summary>
        /// Outputs default to the Dataset source with empty or null results; on a true result only
        /// the outputs for the chosen source are filled, so choosing RawFile returns path and
        /// leaves dataset null and tableName empty.
        /// </summary>
        public static bool ShowReceiveDialog(Module module, out ReceiveSource source, out string path, out Dataset dataset, out string tableName, out DataConnectorDefinition connectorDefinition, out bool connectorIsShared)
        {
            ReceiveDatasetDialog dialog = new ReceiveDatasetDialog();
            dialog.SetCurrentModule(module);
            source = ReceiveSource.Dataset;
            path = string.Empty;
            dataset = null;
            tableName = string.Empty;
            connectorDefinition = null;
            connectorIsShared = false;
            // ShowDialog gives null or false when the dialog closes without a true result, and
            // both make this return false.
            if (dialog.ShowDialog() == true)
            {
                source = dialog.GetSelectedSource();
                if (source == ReceiveSource.Dataset)
                {
                    dataset = dialog.GetResultDataset();
                    tableName = dialog.GetTableName();
                }
                else if (source == ReceiveSource.RawFile)
                {
                    path = dialog.GetResultPath();
                }
                else
                {
                    path = dialog.GetResultPath();
                    connectorDefinition = dialog.GetConnectorDefinition();
                    connectorIsShared = dialog.GetConnectorIsShared();
                }
                return true;
            }
            return false;
        }
    }
}
