/*
 * Hosts a modal editor for a tabular dataset that is held in memory, in a local file or on a
 * server. On load, PerformServerImport fills m_Dataset from the file path, or keeps a dataset
 * already set, and the grid widget WidgetTryout gets an EditableDataset built from its fields.
 * Edits, selection changes and background work come back through callbacks set in the constructor,
 * and those callbacks call UpdateControls to enable, show and size the panels. OK runs
 * CommitAsync, which turns the grid back into fields and, depending on the source, stores them,
 * writes the local file or uploads them to the server. DialogResult is set only after that
 * succeeds. Each long operation first cancels the previous one through CancelWork, then creates a
 * fresh CancellationTokenSource.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.EditableDataset;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Global.Configuration;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;


namespace CatalogBrowser
{
    /// <summary>
    /// Interaction logic for DatasetEditorDialog.xaml
    /// </summary>
    internal sealed partial class DatasetEditorDialog
    {
        /// <summary>
        /// Height in device-independent pixels given to the cell edit bar row when no saved height
        /// can be read from configuration.
        /// </summary>
        private const double DEFAULT_CELL_EDITBAR_HEIGHT = 100d;
        /// <summary>
        /// Fixed row height used while the cell edit bar is collapsed; UpdateControls applies it
        /// instead of the remembered expanded height.
        /// </summary>
        private const double COLLAPSED_CELL_EDITBAR_HEIGHT = 28d;

        /// <summary>
        /// The dataset going in and coming out: EditDataset sets it before the dialog is shown, the
        /// import fills it on load, each commit path replaces it, and the static Edit methods read
        /// it and then clear it.
        /// </summary>
        private Dataset m_Dataset;
        private AnalysisView m_AnalysisView;
        /// <summary>
        /// Set only after a successful commit, so that OnClosing does not ask to discard changes
        /// when the dialog closes through OK.
        /// </summary>
        private bool m_OK;
        /// <summary>
        /// True between the widget's work-started and work-finished callbacks; while it is set,
        /// UpdateControls disables the panels and Command_CanExecute refuses every command.
        /// </summary>
        private bool m_WorkInProgress;
        /// <summary>
        /// Belongs to the most recent long operation; CancelWork cancels it, and each import,
        /// export or transfer then replaces it with a new source.
        /// </summary>
        private CancellationTokenSource m_CancellationSource;
        private bool m_IsServerSourced;
        private string m_WindowTitle = "Dataset editor";
        /// <summary>
        /// Height the edit bar row returns to when it is expanded; a splitter drag updates it, and
        /// it is loaded from and saved to configuration.
        /// </summary>
        private GridLength m_cellEditBarExpandedHeight = new GridLength(DEFAULT_CELL_EDITBAR_HEIGHT);
        private string m_FilePath = string.Empty;
        
        public DatasetEditorDialog()
        {
            InitializeComponent();

            // Attaches the keyboard shortcuts before any command can be invoked.
            AddInputGestures();

            WidgetTryout.SetDatasetChangedCallback(OnDatasetChanged);
            // On a selection change, the edit bar is pointed at the newly selected cell before the
            // panels are refreshed, so it never shows a stale value.
            WidgetTryout.SetSelectionChangedCallback(() =>
            {
                WidgetCellEditBar.SetCell(WidgetTryout.GetSelectedCell(), WidgetTryout.GetChildVector());
                UpdateControls();
            });
            WidgetTryout.SetStateChangedCallback(UpdateControls);
            WidgetTryout.SetWorkStartedCallback(OnWorkStarted);
            WidgetTryout.SetWorkFinishedCallback(OnWorkFinished);

            // The sort and filter panel works directly on the grid widget.
            WidgetSortAndFilter.SetEditor(WidgetTryout);
            // The same list of bindings is detached again in OnClosed, so any binding added here
            // must also be added there.
            WpfUtil.RegisterClassCommandBindings(typeof(ContextMenu), new[]
            {
                InsertColumnBinding,
                ClearBinding,
                DeleteColumnBinding,
                RenameColumnBinding,
                InsertRowBinding,
                DeleteRowBinding,
                PasteBinding,
                FilterRowsBinding,
                ConvertTypeBinding,
                AddColumnBinding,
                TrimWhitespaceBinding,
                CopyCellsBinding,
                SortBinding,
                SortAscendingBinding,
                SortDescendingBinding,
                FillDownBinding,
                FillRightBinding,
                RemoveDuplicatesBinding,
                ShowStatisticsBinding,
                ShowColumnInfoBinding,
                ShowRowInfoBinding,
            });
        }


        #region Commands

        public static RoutedCommand UndoCommand =
            new RoutedCommand(nameof(UndoCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand RedoCommand =
            new RoutedCommand(nameof(RedoCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ReloadCommand =
            new RoutedCommand(nameof(ReloadCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand InsertColumnCommand =
            new RoutedCommand(nameof(InsertColumnCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ClearCommand =
            new RoutedCommand(nameof(ClearCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand InsertRowCommand =
            new RoutedCommand(nameof(InsertRowCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand PasteCommand =
            new RoutedCommand(nameof(PasteCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand DeleteRowCommand =
            new RoutedCommand(nameof(DeleteRowCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand DeleteColumnCommand =
            new RoutedCommand(nameof(DeleteColumnCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand FilterRowsCommand =
            new RoutedCommand(nameof(FilterRowsCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand CopyCellsCommand =
            new RoutedCommand(nameof(CopyCellsCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand SortCommand =
            new RoutedCommand(nameof(SortCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand SortAscendingCommand =
            new RoutedCommand(nameof(SortAscendingCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand SortDescendingCommand =
            new RoutedCommand(nameof(SortDescendingCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand FillDownCommand =
            new RoutedCommand(nameof(FillDownCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand FillRightCommand =
            new RoutedCommand(nameof(FillRightCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand RemoveDuplicatesCommand =
            new RoutedCommand(nameof(RemoveDuplicatesCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ShowStatisticsCommand =
            new RoutedCommand(nameof(ShowStatisticsCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ToggleCellBarCommand =
            new RoutedCommand(nameof(ToggleCellBarCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand TrimWhitespaceCommand =
            new RoutedCommand(nameof(TrimWhitespaceCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ShowColumnInfoCommand =
            new RoutedCommand(nameof(ShowColumnInfoCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ConvertTypeCommand =
            new RoutedCommand(nameof(ConvertTypeCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand AddColumnCommand =
            new RoutedCommand(nameof(AddColumnCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand RenameColumnCommand =
            new RoutedCommand(nameof(RenameColumnCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand SaveCommand =
            new RoutedCommand(nameof(SaveCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ExportDataCommand =
            new RoutedCommand(nameof(ExportDataCommand), typeof(DatasetEditorDialog));

        public static RoutedCommand ShowRowInfoCommand =
            new RoutedCommand(nameof(ShowRowInfoCommand), typeof(DatasetEditorDialog));
        #endregion


        #region Methods

        /// <summary>
        /// Switches the window to manual sizing with a resize grip, which lets the size read from
        /// configuration in the Loaded handler take effect.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// async void because it is an event handler: the window appears at once, and the dataset
        /// is fetched while it is already visible.
        /// </summary>
        private async void DatsetEditorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            UpdateStatusIndicator();
            // Also restores the edit bar's expanded state and height, which calls UpdateControls
            // once the saved state has been applied.
            ReadWindowLocationAndSizeFromConfiguration();

            // A false result means the import was cancelled or failed; in that case the grid stays
            // without a dataset and UpdateControls keeps the panels disabled.
            if (await PerformServerImport())
            {
                 // When there is no dataset, for example an in-memory dialog opened with null, the
                 // grid is handed null rather than an empty dataset.
                 var colEditableDataset = GetResultDataset() == null ? null : await EditableDataset.Create(GetResultDataset().Fields);
                 WidgetTryout.SetEditableDataset(colEditableDataset);
            }
        }


        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancels any running operation before the close starts; OnClosing cancels again and
            // may still ask to discard changes.
            m_CancellationSource?.Cancel();
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Work is cancelled before the prompt, so a background job does not keep running while
            // the question is open, even if the close is then refused.
            CancelWork();

            // Asks only when there is something to undo and the dialog is not closing after a
            // successful OK; if the user declines, the window stays open.
            if (WidgetTryout.CanUndo()
                && !m_OK
                && !ErrorDialog.Confirm("The dataset has been modified. Discard the changes?", this))
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }


        /// <summary>
        /// Saves the layout, releases the grid's data and the analysis view, and removes the
        /// command handlers that were attached to the shared bindings.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SaveWindowLocationAndSizeInConfiguration();
            WidgetTryout.Clear();
            SetAnalysisView(null);

            DetachCommandBindings(new[]
            {
                InsertColumnBinding,
                ClearBinding,
                DeleteColumnBinding,
                RenameColumnBinding,
                InsertRowBinding,
                DeleteRowBinding,
                PasteBinding,
                FilterRowsBinding,
                ConvertTypeBinding,
                AddColumnBinding,
                TrimWhitespaceBinding,
                CopyCellsBinding,
                SortBinding,
                SortAscendingBinding,
                SortDescendingBinding,
                FillDownBinding,
                FillRightBinding,
                RemoveDuplicatesBinding,
                ShowStatisticsBinding,
                ShowColumnInfoBinding,
                ShowRowInfoBinding,
            });

            base.OnClosed(e);
        }


        private void ColumnContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // For one selected column the item gets a plain header; for several it gets a
            // templated header built from the count, for example 3 selected columns give an icon
            // header with "3" and "columns".
            if (WidgetTryout.CanInsertColumns())
            {
                if (WidgetTryout.GetSelectedColumns().Count == 1)
                {
                    insertColumnsMenuItem.Header = "_Insert column";
                }
                else
                {
                    MenuHeaderUtil.SetMenuItemTemplatedHeader(insertColumnsMenuItem, "InsertIcon",
                        WidgetTryout.GetSelectedColumns().Count.ToString(), "columns", false);
                }
            }

            if (WidgetTryout.CanDeleteColumns())
            {
                if (WidgetTryout.GetSelectedColumns().Count == 1)
                {
                    removeColumnsMenuItem.Header = "_Remove column";
                    // Returns early only after setting the single-column header; the templated
                    // header below is used when several columns are selected.
                    return;
                }

                MenuHeaderUtil.SetMenuItemTemplatedHeader(removeColumnsMenuItem, "RemoveIcon",
                    WidgetTryout.GetSelectedColumns().Count.ToString(), "columns", false);
            }
        }


        private void RowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Uses the same one-or-many header scheme for the row menu, based on the number of
            // selected rows.
            if (WidgetTryout.CanDeleteRows())
            {
                if (WidgetTryout.GetSelectedRows().Count == 1)
                {
                    exportMenuItem.Header = "_Export row";
                    return;
                }

                MenuHeaderUtil.SetMenuItemTemplatedHeader(exportMenuItem, "RemoveIcon",
                    WidgetTryout.GetSelectedRows().Count.ToString(), "rows", false);
            }
        }


        private void CellEditBarSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Remembers the height the user dragged to, so collapsing and expanding the bar again
            // restores it, and it is saved when the window closes.
            m_cellEditBarExpandedHeight = CellEditBarRow.Height;
        }


        /// <summary>
        /// A value typed into the edit bar is written to the grid's selected cell as text.
        /// </summary>
        private void WidgetCellEditBar_TextCommitted(object sender, StringEventArgs e)
        {
            WidgetTryout.SetCellText(e.Value);
        }


        /// <summary>
        /// Unlike a text commit, this passes a complete Cell object to the grid.
        /// </summary>
        private void WidgetCellEditBar_CellCommitted(object sender, ObjectEventArgs<Cell> e)
        {
            WidgetTryout.CommitCell(e.Object);
        }


        private void WidgetCellEditBar_ActualIsExpandedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }


        private void WidgetCellEditBar_Expanded(object sender, EventArgs e)
        {
            SetCellBarExpanded(true);
            UpdateControls();
        }


        private void WidgetCellEditBar_Collapsed(object sender, EventArgs e)
        {
            SetCellBarExpanded(false);
            UpdateControls();
        }


        private async void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes only when the commit succeeds; after a failure or a cancel the dialog stays
            // open with its edits intact.
            if (await CommitAsync())
            {
                // m_OK must be set before DialogResult, because setting DialogResult closes the
                // window, and OnClosing checks m_OK to decide whether to ask about discarding
                // changes.
                m_OK = true;
                DialogResult = true;
            }
        }


        /// <summary>
        /// The source is decided in this order: in-memory, then local file, and otherwise server
        /// file.
        /// </summary>
        private void UpdateStatusIndicator()
        {
            if (IsInMemory())
            {
                WidgetStatus.Text = "In-memory dataset";
                WidgetStatus.Image = ImageResources.Load("DatasetInMemory");
                return;
            }

            if (IsLocalFile())
            {
                WidgetStatus.Text = "Local file";
                WidgetStatus.Image = ImageResources.Load("LocalFile");
                return;
            }

            WidgetStatus.Text = "Server file";
            WidgetStatus.Image = ImageResources.Load("ServerFile");
        }


        private void OnDatasetChanged()
        {
            WidgetSortAndFilter.Refresh();
            UpdateControls();
        }


        private void OnWorkStarted()
        {
            m_WorkInProgress = true;
            UpdateControls();
            // Makes WPF query CanExecute again at once, so command buttons grey out as soon as
            // work starts and not only after the next input.
            CommandManager.InvalidateRequerySuggested();
        }


        private void OnWorkFinished()
        {
            m_WorkInProgress = false;
            UpdateControls();
            CommandManager.InvalidateRequerySuggested();
        }


        private void UpdateControls()
        {
            // The grid and its panels need both a loaded dataset and no running work; OK needs
            // only the second.
            WpfUtil.EnableControls(WidgetTryout.GetEditableDataset() != null && !m_WorkInProgress,
                WidgetTryout, WidgetCellEditBar, WidgetSortAndFilter, WidgetStatus);
            WpfUtil.EnableControls(!m_WorkInProgress, ButtonOK);

            // Layout is left alone while work runs, so panels do not jump about during an
            // operation.
            if (!m_WorkInProgress)
            {
                WpfUtil.SetVisibility(WidgetTryout.GetSelectedCell() != null, WidgetCellEditBar);
                WpfUtil.SetVisibility(WidgetCellEditBar.ActualIsExpanded, CellEditBarSplitter);
                WpfUtil.SetVisibility(WidgetTryout.HasColumnSelection(), WidgetSortAndFilter);
                // The placeholder shows only when neither the edit bar nor the sort and filter
                // panel is visible, so exactly one of them fills the area when no cell is
                // selected.
                WpfUtil.SetVisibility(WidgetTryout.GetSelectedCell() == null && !WidgetTryout.HasColumnSelection(), TBPlaceholder);
                // Example: when expanded after a drag to 150, the row is 150 high; when collapsed
                // it is 28, whatever was dragged.
                CellEditBarRow.Height = WidgetCellEditBar.ActualIsExpanded
                    ? m_cellEditBarExpandedHeight
                    : new GridLength(COLLAPSED_CELL_EDITBAR_HEIGHT);
                WidgetCellEditBar.BorderThickness = WidgetCellEditBar.ActualIsExpanded
                    ? new Thickness(0, 0, 0, 1)
                    : new Thickness(0);
                UpdatePlaceholderText();
            }
        }


        private void UpdatePlaceholderText()
        {
            if (WidgetTryout.GetSelectedCell() == null && !WidgetTryout.HasColumnSelection())
            {
                // With nothing else selected, the placeholder reports the row count, for example
                // "4 rows selected", or a hint when no rows are selected either.
                TBPlaceholder.Text = WidgetTryout.HasSelectedRows()
                    ? string.Format("{0} rows selected", WidgetTryout.GetSelectedRows().Count)
                    : "Select a cell to view or edit its value";
                return;
            }

            TBPlaceholder.Text = string.Empty;
        }


        /// <summary>
        /// Cancels the current operation's token and discards the grid's pending edit. Every
        /// operation calls this first, and so does closing.
        /// </summary>
        private void CancelWork()
        {
            m_CancellationSource?.Cancel();
            WidgetTryout.CancelEdit();
        }


        private async Task<bool> CommitAsync()
        {
            // If the pending cell edit cannot be committed, nothing is saved and the dialog stays
            // open.
            if (!WidgetTryout.CommitEdit())
                return false;

            // Chooses the save path by source: in-memory returns the fields to the caller, a local
            // file is rewritten in place, and a server file is uploaded.
            if (IsInMemory())
                return ReFetchDataset();

            if (IsLocalFile())
                return PerformLocalQuickExport();

            return await PerformServerTransfer();
        }


        private bool ReFetchDataset()
        {
            try
            {
                CancelWork();
                m_CancellationSource = new CancellationTokenSource();
                Mouse.OverrideCursor = Cursors.Wait;
                // Converts the grid back into fields on the UI thread, which is why the wait
                // cursor is shown.
                var colFields = WidgetTryout.GetEditableDataset().ToFields(m_CancellationSource.Token);
                SetResultDataset(new Dataset(colFields));
                Mouse.OverrideCursor = null;
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception cause)
            {
                Mouse.OverrideCursor = null;
                ErrorDialog.Open(cause.Message, this);
                return false;
            }
        }


        private bool PerformLocalQuickExport()
        {
            try
            {
                CancelWork();
                Mouse.OverrideCursor = Cursors.Wait;
                m_CancellationSource = new CancellationTokenSource();
                var colFields = WidgetTryout.GetEditableDataset().ToFields(m_CancellationSource.Token);
                SetResultDataset(new Dataset(colFields));
                // The fields are stored as the result before the export, so the caller still gets
                // them even if writing the file throws.
                DatasetExportDriver.RunQuickExport(GetFilePath(), colFields,
                    GetAnalysisView() ?? new AnalysisView(),
                    m_CancellationSource.Token);
                Mouse.OverrideCursor = null;
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception cause)
            {
                Mouse.OverrideCursor = null;
                ErrorDialog.Open(cause.Message, this);
                return false;
            }
        }

        private async Task<bool> PerformServerTransfer()
        {
            try
            {
                CancelWork();
                // Shows the progress bar, because this is not a local file, and the upload
                // progress handler fills it.
                DisplayOperationInProgress("Transferring data");
                Mouse.OverrideCursor = Cursors.Wait;
                m_CancellationSource = new CancellationTokenSource();
                var colFields = WidgetTryout.GetEditableDataset().ToFields(m_CancellationSource.Token);
                SetResultDataset(new Dataset(colFields));

                // The upload progress handler is attached only for the duration of this transfer
                // and removed after it completes.
                var connection = await Servers.ConnectAsync(m_CancellationSource.Token);

                ((IMorphServerApiClient)connection.ApiClient).OnDataUploadProgress += ApiClient_OnDataTransferProgress;

                // The server path is split into two parts, which are passed as separate arguments
                // to the export.
                var tupStubDirAndFilenameOnly = NixBasedPathUtil.SplitPath(GetFilePath());
                await DatasetExportDriver.RunQuickExportToServerAsync(colFields,
                    AnalysisView.IsNullOrEmpty(GetAnalysisView()) ? new AnalysisView() : GetAnalysisView(), connection,
                    tupStubDirAndFilenameOnly.Item1, tupStubDirAndFilenameOnly.Item2,
                    true, m_CancellationSource.Token);

                Mouse.OverrideCursor = null;
                ((IMorphServerApiClient)connection.ApiClient).OnDataUploadProgress -= ApiClient_OnDataTransferProgress;
                return true;
            }
            catch (OperationCanceledException)
            {
                Mouse.OverrideCursor = null;
                return false;
            }
            catch (Exception cause)
            {
                Mouse.OverrideCursor = null;
                ErrorDialog.Open(cause.Message, this);
                return false;
            }
            finally
            {
                // Runs on every exit, including cancel and error, so the working area always gives
                // way to the normal view again.
                DisplayOperationComplete();
            }
        }


        private async Task<bool> PerformServerImport()
        {
            try
            {
                CancelWork();
                m_CancellationSource = new CancellationTokenSource();
                
                // For an in-memory dataset neither branch runs, and true is returned with the
                // dataset set by EditDataset left in place.
                if (IsLocalFile())
                {
                    DatasetImportResult jobResult = null;
                    DisplayOperationInProgress("Performing import from file on local disk");
                    // The local import runs on a thread-pool thread so the window stays
                    // responsive; the result is passed back through the captured variable.
                    await Task.Run(() => { jobResult = DatasetImportDriver.RunQuickImport(GetFilePath(), true, m_CancellationSource.Token); });
                    SetResultDataset(new Dataset(jobResult.Fields));
                    SetAnalysisView(jobResult.AnalysisView);
                    DisplayOperationComplete();
                }
                else if (IsServerSourced())
                {
                    DisplayOperationInProgress("Connecting to server...");

                    // Connects to the server, attaches the download progress handler, imports the
                    // file, and detaches the handler once the dataset is in hand.
                    var connection = await Servers.ConnectAsync(m_CancellationSource.Token);

                    ((IMorphServerApiClient)connection.ApiClient).OnDataDownloadProgress += ApiClient_OnDataTransferProgress;
                    
                    var jobResult = await DatasetImportDriver.RunQuickImportFromServerAsync(connection, GetFilePath(),
                        true, m_CancellationSource.Token);
                    SetResultDataset(jobResult.GetDataset());
                    SetAnalysisView(jobResult.AnalysisView);

                    ((IMorphServerApiClient)connection.ApiClient).OnDataDownloadProgress -= ApiClient_OnDataTransferProgress;
                    DisplayOperationComplete();
                }
                
                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is silent: no message is shown, and the caller leaves the grid
                // empty.
                return false;
            }
            catch (Exception cause)
            {
                ErrorDialog.Open($"Could not fetch dataset from server. Error message reads:{Environment.NewLine}{Environment.NewLine}{cause.Message}", this);
                DisplayOperationComplete();
                return false;
            }
        }


        private void PasteDataFromFile_Executed()
        {
            var colPastedData = PasteDataDialog.ShowPasteDataDialog(Preferences.GetInstance(), false, this);
            if (colPastedData != null)
            {
                // Builds a column-major jagged array, one inner array per field. For example, 3
                // fields and 5 rows give 3 arrays of 5 cells, indexed [field][row].
                var arrCells = new Cell[colPastedData.Fields.Length][];
                for (var index = 0; index <= colPastedData.Fields.Length - 1; index++)
                {
                    arrCells[index] = new Cell[colPastedData.Length];
                    for (var cellIndex = 0; cellIndex <= colPastedData.Length - 1; cellIndex++)
                        arrCells[index][cellIndex] = colPastedData.RefCell(index, cellIndex);
                }

                // The pasted cells are appended to the grid, not inserted at the selection.
                WidgetTryout.Append(arrCells);
            }
        }


        private void ApiClient_OnDataTransferProgress(object sender, FileTransferProgressEventArgs e)
        {
            // Transfer events may be raised off the UI thread, so the progress value is set
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(() => SIOperationInProgress.Value = e.Percent);
        }


        private void ReadWindowLocationAndSizeFromConfiguration()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, DatasetEditorWindowConfiguration.GetWindowSettings());
            var cellEditBarHeight = ConfigurationUtil.GridLengthFromString(DatasetEditorWindowConfiguration.GetCellEditBarHeight());
            // An unreadable saved height falls back to the default of 100.
            m_cellEditBarExpandedHeight = cellEditBarHeight ?? new GridLength(DEFAULT_CELL_EDITBAR_HEIGHT);
            // Applying the saved expanded state also runs UpdateControls, which puts the restored
            // height into effect.
            SetCellBarExpanded(DatasetEditorWindowConfiguration.IsCellEditBarExpanded());
        }


        private void SaveWindowLocationAndSizeInConfiguration()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, DatasetEditorWindowConfiguration.GetWindowSettings());
            DatasetEditorWindowConfiguration.SetCellEditBarExpanded(IsCellBarExpanded());
            // Saves the remembered expanded height even when the bar is currently collapsed, so
            // the next session expands to the same size.
            DatasetEditorWindowConfiguration.SetCellEditBarHeight(ConfigurationUtil.GridLengthToString(m_cellEditBarExpandedHeight));
        }

        #endregion
    }
}
