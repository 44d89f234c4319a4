/*
 * Lets the user choose a file or folder on a connected server, builds a target dataset file name
 * from it, and uploads the dataset together with its analysis view. Setup must run first: it
 * initializes the selector with the dataset extension and builds a default name from the export
 * name plus today's date, and UpdateControlState does nothing before it. Selection changes and
 * name edits recompute the path shown in targetPathBox. RunExportAsync validates the input, asks
 * before overwriting, forwards transfer progress and runs the export under a token that Cancel2
 * can cancel. In its finally block it resets the shared _isExporting and _cts state and raises
 * TransferFinished.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Publish;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Control for exporting a dataset/analysis to a Morph server.
    /// </summary>
    internal sealed partial class FileExportControl : UserControl
    {
        //===============================================================================================================
        // Member variables
        //===============================================================================================================
        private IDataset _dataset;                              // the dataset to export
        /// <summary>
        /// If this is null or empty when the export runs, a new empty AnalysisView is sent instead.
        /// </summary>
        private AnalysisView _view;                             // the analysis to export
        /// <summary>
        /// Set through SetExportName and read by Setup, so it must be set before Setup for the
        /// default name to include it.
        /// </summary>
        private string _datasetName = string.Empty;             // suggested dataset name
        /// <summary>
        /// Built once in Setup as the export name, an underscore and the local date as yyyyMMdd. It
        /// stays empty until Setup runs, and later SetExportName calls do not change it.
        /// </summary>
        private string _defaultDatasetName = string.Empty;      // dataset name based on dataset name and current date

        /// <summary>
        /// Until this is true, UpdateControlState leaves control visibility and enabled state
        /// untouched.
        /// </summary>
        private bool _initialized;              // true when a server has been initialized
        /// <summary>
        /// Created for each export and set back to null in RunExportAsync's finally block, so
        /// outside an export Cancel2 only cancels the selector.
        /// </summary>
        private CancellationTokenSource _cts;   // used to cancel a long-running operation
        /// <summary>
        /// Read by UpdateControlState to disable the file selector while an upload runs.
        /// </summary>
        private bool _isExporting;              // true when a file is being exported

        //===============================================================================================================
        // Events
        //===============================================================================================================
        /// <summary>
        /// Raised when the file selector is initialized.
        /// </summary>
        public event EventHandler ExportCompleted;

        /// <summary>
        /// Raised when export operation starts.
        /// </summary>
        public event EventHandler TransferStarted;

        /// <summary>
        /// Raised when export operation completes.
        /// </summary>
        public event EventHandler TransferFinished;

        //===============================================================================================================
        // Constructors
        //===============================================================================================================
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileExportControl()
        {
            InitializeComponent();
            // This has no effect here because _initialized is still false. Setup repeats the call
            // once the control is initialized.
            UpdateControlState();
        }

        //===============================================================================================================
        // Properties
        //===============================================================================================================
        /// <summary>
        /// Gets the dataset to be exported.
        /// </summary>
        public IDataset GetDataset()
        {
            return _dataset;
        }

        /// <summary>
        /// Sets the dataset to be exported.
        /// </summary>
        public void SetDataset(IDataset dataset)
        {
            _dataset = dataset;
        }

        /// <summary>
        /// Gets the analysis passed to the data preparation.
        /// </summary>
        public AnalysisView GetAnalysisView()
        {
            return _view;
        }

        /// <summary>
        /// Sets the analysis passed to the data preparation.
        /// </summary>
        public void SetAnalysisView(AnalysisView view)
        {
            _view = view;
        }

        /// <summary>
        /// Gets the dataset name.
        /// </summary>
        public string GetExportName()
        {
            return _datasetName;
        }

        /// <summary>
        /// Sets the dataset name.
        /// </summary>
        public void SetExportName(string name)
        {
            _datasetName = name;
        }

        /// <summary>
        /// Gets a value indicating whether the file is being exported.
        /// </summary>
        public bool IsBusy()
        {
            return _isExporting;
        }

        /// <summary>
        /// Gets value indicating whether the control has been initialized.
        /// </summary>
        public bool IsActive()
        {
            return _initialized;
        }

        //===============================================================================================================
        // Methods
        //===============================================================================================================
        /// <summary>
        /// Initializes the object.
        /// </summary>
        public void Setup()
        {
            // Set before UpdateControlState below so that the visibility rules are actually
            // applied.
            _initialized = true;
            fileSelector.Initialize(new[] { Import.DatasetFileExtension });
            // The date is taken once, at Setup time.
            _defaultDatasetName = $"{GetExportName()}_{DateTime.Now.Date:yyyyMMdd}";
            UpdateControlState();
        }

        /// <summary>
        /// Cancels the current export if there is one.
        /// </summary>
        public void Cancel2()
        {
            // _cts is null unless an export is running, hence the null-conditional call.
            _cts?.Cancel();
            fileSelector.Cancel();
        }

        /// <summary>
        /// Gets a value indicating whether the server is connected.
        /// </summary>
        public bool IsServerConnected()
        {
            return fileSelector.IsConnected;
        }

        protected void OnExportCompleted(EventArgs e)
        {
            ExportCompleted?.Invoke(this, e);
        }

        protected void OnTransferStarted(EventArgs e)
        {
            TransferStarted?.Invoke(this, e);
        }

        protected void OnTransferFinished(EventArgs e)
        {
            TransferFinished?.Invoke(this, e);
        }

        //===============================================================================================================
        // Event handlers
        //=============================================================================================================== 
        private void OnFileGridSelectionChanged(object sender, EventArgs e)
        {
            // Detached so that the programmatic SetDatasetName calls below do not fire
            // OnDatasetNameTextChanged and rebuild the path a second time. It is reattached at the
            // end.
            fileNameBox.TextChanged -= OnDatasetNameTextChanged;

            if (fileSelector.SelectedFile != null)
            {
                // When a file is selected, the name box shows its name without extension and the
                // target path is the file's own full path.
                SetDatasetName(fileSelector.SelectedFile.NameWithoutExtension);
                targetPathBox.Text = fileSelector.SelectedFile.FullPath;
            }
            else if (fileSelector.SelectedFolder != null)
            {
                if (fileSelector.SelectedFolder.IsRoot)
                {
                    // In the root folder the target path is just the file name, with no leading
                    // separator.
                    targetPathBox.Text = _defaultDatasetName + Import.DatasetFileExtension;
                }
                else
                {
                    targetPathBox.Text = fileSelector.SelectedFolder.FullPath 
                        + FileBrowserItemConstants.PathSeparator 
                        + _defaultDatasetName 
                        + Import.DatasetFileExtension; 
                }
                // Choosing a folder replaces whatever name the user had typed with the default
                // name.
                SetDatasetName(_defaultDatasetName);
            }
            else
            {
                targetPathBox.Text = string.Empty;
            }

            fileNameBox.TextChanged += OnDatasetNameTextChanged;
            UpdateControlState();
        }

        private void OnConnectClick(object sender, EventArgs e)
        {
            // Clears the status, shows the busy grid and hides the result panel. The same event
            // args are passed on to ExportCompleted.
            resultPanel.SetStatus(string.Empty);
            WpfUtil.SetVisibility(true, busyGrid);
            WpfUtil.SetVisibility(false, resultPanel);
            OnExportCompleted(e);
        }

        private void OnConnectComplete(object sender, ExceptionEventArgs e)
        {
            // Shows the exception from the args in the result panel, hides the busy grid and
            // raises ExportCompleted.
            resultPanel.SetError(e.GetException(), null, string.Empty);
            WpfUtil.SetVisibility(false, busyGrid);
            WpfUtil.SetVisibility(true, resultPanel);
            OnExportCompleted(e);
        }

        private void OnServerUploadComplete(object sender, EventArgs e)
        {
            errorPanel.SetStatus(string.Empty);
            WpfUtil.SetVisibility(false, errorPanel);
        }

        private void OnServerUploadFailed(object sender, ExceptionEventArgs2 e)
        {
            // The message is the localized upload word, the lower-cased details and a period, then
            // the exception message on the next line.
            errorPanel.SetStatus($"{Strings.Word_UploadToServer} {e.GetDetails().ToLower()}.\r\n{e.GetException().Message}");
            WpfUtil.SetVisibility(true, errorPanel);
        }

        private void OnDatasetNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // A blank or whitespace-only name falls back to _defaultDatasetName, so the path is
            // never built from an empty name.
            string name = string.IsNullOrWhiteSpace(GetDatasetName()) ? _defaultDatasetName : GetDatasetName();

            if (fileSelector.SelectedFile != null)
            {
                // Path is used here rather than FullPath, so the typed name replaces the selected
                // file's name. For example, Path "reports" and name "q1" give "reports", the
                // separator, "q1" and the extension. An empty Path gets no leading separator.
                string path = fileSelector.SelectedFile.Path; 
                if (!string.IsNullOrEmpty(path))
                {
                    path += FileBrowserItemConstants.PathSeparator;
                }
                targetPathBox.Text = path + name + Import.DatasetFileExtension;
            }
            else if (fileSelector.SelectedFolder != null)
            {
                if (fileSelector.SelectedFolder.IsRoot)
                {
                    targetPathBox.Text = name + Import.DatasetFileExtension;
                }
                else
                {
                    targetPathBox.Text 
                        = fileSelector.SelectedFolder.FullPath + FileBrowserItemConstants.PathSeparator 
                        + name + Import.DatasetFileExtension;
                }
            }
            else
            {
                targetPathBox.Text = string.Empty;
            }
        }

        private void OnDataExportProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Progress is marshalled onto the application dispatcher before the value of the UI
            // control is set.
            Application.Current.Dispatcher.Invoke(() => targetPathBox.Value = e.Percent);
        }

        //===============================================================================================================
        // Public async methods
        //===============================================================================================================
        public async Task<bool> RunExportAsync()
        {
            // return false if not connected
            if (!fileSelector.IsConnected)
            {
                return false;
            }

            // return false if there is no target
            if (fileSelector.SelectedItem == null)
            {
                return false;
            }

            // validate the dataset name, return false if it's invalid
            if (!fileNameBox.ValidateInput("Dataset name", false, null, false))
            {
                return false;
            }

            // make sure it is a legal filename - Windows's filename rules are a superset of UNIX's rules
            if (GetDatasetName().IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                // Focus moves to the offending field before the error dialog, and the method
                // returns false instead of throwing.
                fileNameBox?.Focus();
                MessageDialogs.ShowError(Strings.Msg_IllegalDatasetNameCharacters, this);
                return false;
            }

            // Used only as the context text for the debug and error log entries.
            string url = $"{Strings.Word_GrpcClient} - {ServerFileSelectorSimple.ServerUrl}";
            // Declared outside the try so the finally block can unsubscribe the progress handlers.
            IServerConnection? connection = null;

            try
            {
                // Built from the trimmed name that was validated above.
                string filename = $"{GetDatasetName()}{Import.DatasetFileExtension}";
                // With a file selected, the export goes into that file's folder. Otherwise it
                // relies on SelectedFolder being set, which the SelectedItem check above is
                // expected to guarantee.
                string targetFolderPath = fileSelector.SelectedFile != null ? 
                    fileSelector.SelectedFile.Path : fileSelector.SelectedFolder!.FullPath;
                string path = FileBrowserItem.CombinePath(targetFolderPath, filename, fileSelector.PathSeparator, false);

                // get the server connection
                connection = await fileSelector.GetConnectionAsync();

                // warn if file is already selected
                bool fileAlreadySelected = fileSelector.SelectedFile != null
                    && StringUtil.AreStringsEqualCaseInsensitive(fileSelector.SelectedFile.Name, filename);
                // A case-insensitive match with the selected file's name means the user is
                // overwriting that file. Only the confirmation dialog is shown, and the server
                // existence check is skipped.
                if (fileAlreadySelected)
                {
                    if (!MessageDialogs.ConfirmYesNo(Strings.Msg_OverwriteExistingFile, this))
                    {
                        return false;
                    }
                }
                // warn if file already exists
                else if (await connection!.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, path,
                    CancellationToken.None) && !MessageDialogs.ConfirmYesNo(Strings.Msg_OverwriteExistingFile, this))
                {
                    // Declining overwrite returns false. The existence check uses
                    // CancellationToken.None because _cts has not been created yet, so Cancel2
                    // cannot interrupt it.
                    return false;
                }

                // The wait cursor is set only after the confirmation dialogs have closed.
                Mouse.OverrideCursor = Cursors.Wait;
                Loggers.Ui.Debug(url);

                // subscribe to data transfer events
                connection.ApiClient.OnDataDownloadProgress += OnDataExportProgress;
                // Download and upload progress both go to the same handler, which drives the
                // progress value in targetPathBox.
                connection.ApiClient.OnDataUploadProgress += OnDataExportProgress;

                // set the cancellation token
                _cts = new CancellationTokenSource();

                // start exporting
                OnTransferStarted(EventArgs.Empty);
                // Set after TransferStarted is raised, and followed by UpdateControlState so the
                // selector is disabled during the upload.
                _isExporting = true;
                UpdateControlState();

                // Only cancellation is caught here and turned into a false result. Other
                // exceptions reach the outer catch. Every return, including the early ones after
                // the dialogs, passes through finally, so TransferFinished is raised even when
                // TransferStarted was not.
                try
                {
                    // export to the server
                    await DatasetExportDriver.RunQuickExportToServerAsync(
                        GetDataset().ToFields(_cts.Token),
                        AnalysisView.IsNullOrEmpty(GetAnalysisView()) ? new AnalysisView() : GetAnalysisView(),
                        connection,
                        targetFolderPath,
                        filename,
                        false,
                        _cts.Token);
                }
                catch (OperationCanceledException)
                {
                    Mouse.OverrideCursor = null;
                    return false;
                }

                // The bar is forced to 100 and redrawn immediately, because the finally block
                // resets it to 0.
                targetPathBox.Value = 100;
                WpfUtil.Refresh(targetPathBox);

                // refresh and select the file
                if (fileSelector.SelectedItem != null && !fileAlreadySelected)
                {
                    // The listing is refreshed and the new path selected only when a new file was
                    // created, not when the selected file was overwritten.
                    await fileSelector.RefreshSelectedItem();
                    fileSelector.SelectPath(path);
                }

                Mouse.OverrideCursor = null;
                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // The error is logged with the url context and rethrown, so callers of
                // RunExportAsync must handle it.
                Loggers.App.Error(ex, url);
                throw;
            }
            finally
            {
                // connection is still null if GetConnectionAsync threw, in which case there is
                // nothing to unsubscribe.
                if (connection != null)
                {
                    connection.ApiClient.OnDataDownloadProgress -= OnDataExportProgress;
                    connection.ApiClient.OnDataUploadProgress -= OnDataExportProgress;
                }
                // The export flag and token are cleared before UpdateControlState so the selector
                // is re-enabled.
                _isExporting = false;
                _cts = null;
                UpdateControlState();
                targetPathBox.Value = 0;
                Mouse.OverrideCursor = null;
                OnTransferFinished(EventArgs.Empty);
            }
        }

        //===============================================================================================================
        // Private methods
        //===============================================================================================================
        private void UpdateControlState()
        {
            // Before Setup this is a no-op, which is why the constructor's call has no visible
            // effect.
            if (_initialized)
            {
                // is the server connected?
                WpfUtil.SetVisibility(fileSelector.IsConnected,
                    selectorLabel, fileNameBox, pathLabel, hintLabel, targetPathBox);
                // The selector stays disabled for the whole upload.
                fileSelector.IsEnabled = !_isExporting;
            }
        }

        private string GetDatasetName()
        {
            // The trimmed text is used for validation, the illegal-character check and the file
            // name.
            return fileNameBox.Text.Trim();
        }

        private void SetDatasetName(string name)
        {
            // Setting Text fires OnDatasetNameTextChanged unless the handler has been detached, as
            // OnFileGridSelectionChanged does.
            fileNameBox.Text = name;
        }
    }
}
