/*
 * Lets the user pick a file on a connected server and bring it into the work area in one of two
 * import modes. The mode radios and the file selection drive UpdateDataTransferControlStates,
 * which shows the parameter grid and table combo and locks the inputs while a transfer runs.
 * AddToWorkAreaAsync checks the connection and selection, awaits LoadData to fetch from the
 * server, then either adds an import action as a table in the selected workspace or puts the
 * dataset into a new or existing sandbox. LoadData passes its results through the private fields,
 * and the cancellation token source is cancelled when the control unloads. Progress events from
 * the server client move the progress bar through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ImportFromAnalysisServerSourceWindow.xaml
    /// </summary>
    internal sealed partial class DatasetImportDialog : NotifyingUserControl
    {
        /// <summary>
        /// Set only by LoadData in Analysis mode and read by AddToWorkAreaAsync when it sends data
        /// to a sandbox.
        /// </summary>
        private Dataset _dataset = null;

        /// <summary>
        /// Set by LoadData in both modes; passed to a new sandbox or to the workspace table.
        /// </summary>
        private AnalysisView _analysisView = null;

        /// <summary>
        /// Server-side full path of the selected file, set in Full mode; AddToWorkAreaAsync uses it
        /// as the action source and takes its file name as the table name.
        /// </summary>
        private string _localSourceFile = string.Empty;

        /// <summary>
        /// Name of an existing sandbox picked in the combo; empty means the "(None)" entry, which
        /// makes AddToWorkAreaAsync create a new sandbox.
        /// </summary>
        private string _saveAsFileName = string.Empty;

        /// <summary>
        /// Created for each LoadData run and set back to null when it ends; OnUnloaded cancels it
        /// so a pending load stops when the control goes away.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True only while LoadData runs; UpdateDataTransferControlStates uses it to lock the
        /// inputs and show the progress bar.
        /// </summary>
        private bool _dataTransferInProgress = false;

        public DatasetImportDialog()
        {
            this.InitializeComponent();

            // Fills the combo first, so it starts with "(None)" selected.
            this.UpdateFileFormatSettingsView();

            this._fileSelector.Initialize(Import.DatasetFileExtension, string.Empty);

            // Full mode is the starting choice, and one state update then makes the grid, combo
            // and progress bar match the state with no file selected.
            this.SetImportMode(ImportMode.Full);
            this.UpdateDataTransferControlStates();
        }

        public string GetSelectedPath() { return this._localSourceFile; }
        public void SetSelectedPath(string value) { this._localSourceFile = value; }

        public Dataset GetDataset() { return this._dataset; }

        public void SetDataset(Dataset value) { this._dataset = value; }

        public AnalysisView GetAnalysisView() { return this._analysisView; }

        public void SetAnalysisView(AnalysisView value) { this._analysisView = value; }

        public string GetSandboxName() { return this._saveAsFileName; }

        public void SetSandboxName(string value) { this._saveAsFileName = value; }

        public override void OnUnloaded() { this._cancellationTokenSource?.Cancel(); }

        public override string GetDescription() { return ResourceStrings.ResolveString(548667144); }

        private void UpdateDataTransferControlStates()
        {
            // The parameter grid is shown only once a server file is selected.
            WpfUtil.SetVisibility(this._fileSelector.SelectedFile != null, this._parameterGrid);

            #region Analysis view import style

            // The table combo only matters in Analysis mode, where its selection picks the target
            // sandbox.
            WpfUtil.SetVisibility(this.GetImportMode() == ImportMode.Analysis,
                this._analysisViewTableNameComboBox);

            #endregion

            // While a transfer runs, the file selector, both radios and the combo are disabled so
            // the mode or file can't change mid-load; the progress bar grid is shown only then.
            if (!this._dataTransferInProgress)
            {
                WpfUtil.EnableControls(true, this._fileSelector, this._radioImportQuick, this._radioImportAnalysis,
                    this._analysisViewTableNameComboBox);
                WpfUtil.SetVisibility(false, this._progressBarGrid);
            }
            else
            {
                WpfUtil.EnableControls(false, this._fileSelector, this._radioImportQuick, this._radioImportAnalysis,
                    this._analysisViewTableNameComboBox);
                WpfUtil.SetVisibility(true, this._progressBarGrid);
            }
        }

        private void UpdateFileFormatSettingsView()
        {
            // Index 0 is "(None)", which LoadData maps to an empty sandbox name, so tables start
            // at index 1; with tables A and B the list is ["(None)", "A", "B"].
            var analysisViewNames = new List<string>(1) { "(None)" };

            var tables = TableActions.GetSortedTables(Global.Module);
            if (!CollectionUtil.IsListNullOrEmpty(tables))
            {
                foreach (var table in tables) { analysisViewNames.Add(table.Name); }
            }

            this._analysisViewTableNameComboBox.ItemsSource = analysisViewNames;
            this._analysisViewTableNameComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns true only when the server fetch completes; a missing connection or file, a
        /// cancellation or an error gives false, and an error also shows a message. Every path
        /// after the try ends in the finally block, which unsubscribes the progress handlers,
        /// clears the transfer flag and token source, refreshes the control states and resets the
        /// bar to 0.
        /// </summary>
        private async Task<bool> LoadData()
        {
            if (!this._fileSelector.IsConnected) { return false; }

            if (this._fileSelector.SelectedFile == null) { return false; }

            var serverConnection = (IServerConnection)null;

            var msgHeader = $"Loading {this._fileSelector.SelectedFile.FullPath} from {this._fileSelector.ServerUrl}";

            try
            {
                // Cancels any earlier load still in flight before its token source is replaced.
                this._cancellationTokenSource?.Cancel();
                Mouse.OverrideCursor = Cursors.Wait;

                Loggers.Ui.Debug(msgHeader);

                this._cancellationTokenSource = new CancellationTokenSource();
                this._dataTransferInProgress = true;

                this.UpdateDataTransferControlStates();

                try
                {
                    serverConnection = await ServerConnections.GetConnectionAsync(this._cancellationTokenSource.Token);
                    // Download and upload progress both go to the same handler, so either
                    // direction moves the bar.
                    serverConnection.ApiClient.OnDataDownloadProgress += this.ServerApiClient_OnDataUploadProgress;
                    serverConnection.ApiClient.OnDataUploadProgress += this.ServerApiClient_OnDataUploadProgress;

                    var importStyle = this.GetImportMode();

                    switch (importStyle)
                    {
                        case ImportMode.Full:

                            this.SetSelectedPath(this._fileSelector.SelectedFile.FullPath);

                            // Full mode records the server path and loads only the analysis view;
                            // the dataset itself is imported later through the action built in
                            // AddToWorkAreaAsync.
                            this.SetAnalysisView(await DatasetImportDriver.LoadAnalysisViewFromServerAsync(serverConnection,
                                this._fileSelector.SelectedFile.FullPath, this._cancellationTokenSource.Token));
                            break;

                        case ImportMode.Analysis:

                            // Analysis mode runs a quick import whose result carries both the
                            // dataset and its analysis view.
                            var importResult = await DatasetImportDriver.RunQuickImportFromServerAsync(await
                                    ServerConnections.GetConnectionAsync(this._cancellationTokenSource.Token),
                                this._fileSelector.SelectedFile.FullPath, true, this._cancellationTokenSource.Token);

                            this.SetDataset(importResult.GetDataset());
                            this.SetAnalysisView(importResult.AnalysisView);
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancellation during the transfer gives false; the finally block still
                    // resets the state.
                    Mouse.OverrideCursor = null;
                    return false;
                }

                // Shows 100 and forces a redraw so completion is visible before the finally block
                // sets the bar back to 0.
                this._progressBar.Value = 100;
                WpfUtil.Refresh(this._progressBar);

                if (this.GetImportMode() == ImportMode.Analysis)
                {
                    // Read after the load. Index 0 ("(None)") becomes an empty string, which
                    // AddToWorkAreaAsync reads as "create a new sandbox".
                    this.SetSandboxName(this._analysisViewTableNameComboBox.SelectedIndex == 0
                        ? string.Empty
                        : (string)this._analysisViewTableNameComboBox.SelectedItem);
                }

                this._cancellationTokenSource = null;

                Mouse.OverrideCursor = null;
                return true;
            }
            catch (OperationCanceledException) { return false; }
            catch (Exception ex)
            {
                this._dataTransferInProgress = false;
                this._cancellationTokenSource = null;

                this.UpdateDataTransferControlStates();

                Mouse.OverrideCursor = null;

                // The log entry reuses the header naming the file and server URL; the user sees
                // only the exception message.
                Loggers.App.Error(ex, msgHeader);

                MessageDialogs.ShowError($"Failed to load dataset. {ex.Message}", this);

                return false;
            }
            finally
            {
                // serverConnection stays null if getting the connection threw, and then there are
                // no handlers to remove.
                if (serverConnection != null)
                {
                    serverConnection.ApiClient.OnDataDownloadProgress -= this.ServerApiClient_OnDataUploadProgress;
                    serverConnection.ApiClient.OnDataUploadProgress -= this.ServerApiClient_OnDataUploadProgress;
                }

                this._dataTransferInProgress = false;
                this._cancellationTokenSource = null;

                this.UpdateDataTransferControlStates();
                this._progressBar.Value = 0;
            }
        }

        /// <summary>
        /// Entry point for the host and for a double-click. Connection and selection problems are
        /// reported here with messages, focusing the file browser when no file is chosen, before
        /// LoadData runs.
        /// </summary>
        public async Task<bool> AddToWorkAreaAsync()
        {
            if (!this._fileSelector.IsConnected)
            {
                MessageDialogs.ShowError("Not connected to a server", this);
                return false;
            }

            if (this._fileSelector.SelectedFile == null)
            {
                this._fileSelector.FocusFileBrowser();
                MessageDialogs.ShowError("Please select a source server file", this);
                return false;
            }

            var dataLoadedSuccessfully = await this.LoadData();

            if (dataLoadedSuccessfully)
            {
                if (this.GetImportMode() == ImportMode.Analysis)
                {
                    // An empty sandbox name opens a new sandbox with the dataset and view;
                    // otherwise the dataset is sent to the existing sandbox of that name.
                    if (string.IsNullOrEmpty(this.GetSandboxName()))
                    {
                        Global.WorkArea.AddSandbox(this.GetDataset(), this.GetAnalysisView(), string.Empty);
                    }
                    else { Global.WorkArea.SendToSandbox(this.GetSandboxName(), this.GetDataset()); }
                }
                else
                {
                    //Create an action to send to the workspace
                    var action = new ImportDatasetAction(true, null, this.GetSelectedPath()) 
                    { IsEdited = true };

                    // Full mode adds a table to the selected workspace built from one
                    // ImportDatasetAction marked edited, named after the file; "/in/sales.csv"
                    // gives "sales.csv".
                    Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase> { action }, null,
                        Path.GetFileName(this.GetSelectedPath()), true, false, this.GetAnalysisView());
                }
            }

            return dataLoadedSuccessfully;
        }

        public ImportMode GetImportMode()
        {
            // Full when the quick radio is checked, otherwise Analysis.
            if (this._radioImportQuick.IsChecked.Value) { return ImportMode.Full; }

            return ImportMode.Analysis;
        }

        public void SetImportMode(ImportMode value)
        {
            // Only checks the matching radio; any other value leaves the selection as it is.
            switch (value)
            {
                case ImportMode.Full: this._radioImportQuick.IsChecked = true; break;

                case ImportMode.Analysis: this._radioImportAnalysis.IsChecked = true; break;
            }
        }

        private void ServerApiClient_OnDataUploadProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Progress events can come from a non-UI thread, so the bar is set through the
            // dispatcher; Invoke blocks the caller until the update runs.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this._progressBar.Value = e.Percent;
            });
        }

        /// <summary>
        /// A double-click runs the whole import, and OnContentChanged is raised only if it
        /// succeeded.
        /// </summary>
        private async void FileSelector_FileDoubleClicked(object sender, ObjectEventArgs e)
        {
            var success = await this.AddToWorkAreaAsync();
            if (success) { this.OnContentChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// A mode change or a new file selection re-runs the state update so visibility and
        /// enabling stay in step.
        /// </summary>
        private void RadioImportType_Checked(object sender, RoutedEventArgs e) { this.UpdateDataTransferControlStates(); }
        private void RadioImportType_CheckedQuickAnalysis_Checked(object sender, RoutedEventArgs e) { this.UpdateDataTransferControlStates(); }
        private void FileSelector_SelectedFileChanged(object sender, EventArgs e) { this.UpdateDataTransferControlStates(); }
    }
}
