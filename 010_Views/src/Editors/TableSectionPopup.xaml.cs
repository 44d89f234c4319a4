/*
 * A WPF popup view for a board's table section loads the section's dataset from the default server
 * and shows it in a grid, along with error, download-progress and incomplete-configuration states.
 * LoadSectionAsync resets the error flag. For catalog-sourced sections it then fetches the catalog
 * item. It streams the section dataset unless an error was recorded, and finally binds the grid,
 * builds per-column row commands and updates visibility. Two flags drive UpdateVisibility:
 * _busyLoading marks a recorded error and _boardLoading marks a running download. Each load step
 * cancels the previous CancellationTokenSource before creating a new one, and OnUnloaded cancels
 * the current one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;

namespace Editors
{
    /// <summary>
    /// Interaction logic for TableSectionPopup.xaml
    /// </summary>
    internal sealed partial class TableSectionPopup : SectionView
    {
        /// <summary>
        /// Filled by LoadCatalogItem and read by the detail click, the row-command mapping and the
        /// context menu.
        /// </summary>
        private CatalogItem _catalogItem;

        private Dataset _dataset;

        private AnalysisView _analysisView;

        /// <summary>
        /// True means SetDataError recorded an error. That skips the dataset load and makes
        /// UpdateVisibility show only StatusText; ResetDataState clears it when each load starts.
        /// </summary>
        private bool _busyLoading;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// True while the dataset is streaming, and checked before _busyLoading in
        /// UpdateVisibility, so progress wins over the error display.
        /// </summary>
        private bool _boardLoading;

        /// <summary>
        /// Indexed by dataset field position; each entry lists the row commands that use that
        /// column, or is null when none do.
        /// </summary>
        private List<CatalogItemCommandBase>[] _gridRowCommandMapping;

        public TableSectionPopup(TableSection tableSection, Board board)
        {
            InitializeComponent();
            // The retry action reruns the whole load through RetryClick and LoadData.
            StatusText.Initialize("GenericRetry", 75, 10, HorizontalAlignment.Center, RetryClick);
            PopulateBoardInformation(board);
            PopulateSectionInformation(tableSection);
            SectionGrid.AddContextMenu(PopulateGridRowContextMenus);
            // The menu items are rebuilt on every open from the current dataset and the grid's
            // selected field index and name hash.
            SectionGrid.GetContextMenu().Opened += (x, y) => PopulateContextMenu(SectionGrid.GetContextMenu().Items, _dataset, SectionGrid.GetSelectedFieldIndex(), SectionGrid.GetSelectedFieldNameHash());
        }

        protected TableSection GetSection()
        {
            return (TableSection)Section;
        }

        public override async void LoadSectionAsync()
        {
            ResetDataState();

            // Get the dataset and its post actions
            if (GetSection().IsIncomplete == false)
            {
                if (GetSection().Source == TableSectionSource.Catalog)
                {
                    await LoadCatalogItem();
                }

                // A catalog error sets _busyLoading through SetDataError, so the dataset is not
                // requested after a failed catalog lookup.
                if (_busyLoading == false)
                {
                    await LoadDataset();
                }
            }

            // Binding runs even for incomplete sections or failed loads, in which case _dataset
            // may be null.
            SectionGrid.BindData(_dataset);

            PopulateRowCommands();
            UpdateVisibility();
        }

        public override void OnUnloaded()
        {
            _cancellationTokenSource?.Cancel();
        }

        private void LoadData()
        {
            LoadSectionAsync();
        }

        private void RetryClick(object d, RoutedEventArgs e)
        {
            LoadData();
        }

        private void FileDownloadProgress(object d, FileTransferProgressEventArgs e)
        {
            UpdateLongRunningProgress(e.ProcessedBytes, e.FileSize);
        }

        private void ResetDataState()
        {
            _busyLoading = false;

            StatusText.SetError((Exception)null, null);
        }

        private void SetDataError(Exception error)
        {
            // Besides showing the error, this flag stops LoadSectionAsync from loading the dataset
            // and switches UpdateVisibility to the status-only state.
            _busyLoading = true;

            StatusText.SetError(error, null);
        }

        private void SetDataError(string error)
        {
            _busyLoading = true;

            StatusText.Text = error;
        }

        private void PopUpDetailClick(object d, RoutedEventArgs e)
        {
            if (_dataset != null)
            {
                // The catalog case acts only once a catalog item has loaded; any other source
                // value does nothing.
                switch (GetSection().Source)
                {
                    case TableSectionSource.Catalog
                        when _catalogItem != null:
                        Morph.Global.ExplorerAppControl.HandleCatalogSelect(_catalogItem, _dataset, _analysisView);
                        break;
                    case TableSectionSource.File:
                        Morph.Global.ExplorerAppControl.HandleFileSelect(GetSection().DsetFilePath, _dataset, _analysisView);
                        break;
                }
            }
        }

        private void IncompleteBorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Edit requests are raised only when IsReadOnly() returns false.
            if (!IsReadOnly())
            {
                OnEditRequested(EventArgs.Empty);
            }
        }

        protected override void UpdateVisibility()
        {
            if (_boardLoading)
            {
                // While downloading, only the progress control is visible.
                WpfUtil.SetVisibility(false, ActionButton, SectionGrid, IncompleteBorder, StatusText);
                WpfUtil.SetVisibility(true, DownloadProgress);
            }
            else if (_busyLoading)
            {
                WpfUtil.SetVisibility(false, ActionButton, SectionGrid, IncompleteBorder, DownloadProgress);
                WpfUtil.SetVisibility(true, StatusText);
            }
            else
            {
                WpfUtil.SetVisibility(false, DownloadProgress, StatusText);

                // Set visibility based on being incomplete
                WpfUtil.SetVisibility(!IsReadOnly() && GetSection().IsIncomplete == false, ActionButton);
                WpfUtil.SetVisibility(GetSection().IsIncomplete == false, SectionGrid);
                WpfUtil.SetVisibility(GetSection().IsIncomplete, IncompleteBorder);

                // The button is enabled only with a loaded dataset, which PopUpDetailClick
                // requires before it does anything.
                WpfUtil.EnableControls(_dataset != null, ActionButton);

                // Update the label
                if (GetSection().IsIncomplete)
                {
                    ErrorText.Text = GetSection().ConfigurationError;
                }
            }
        }

        public override bool IsReadOnly()
        {
            return base.IsReadOnly();
        }

        public override void OnIsActiveChanged(bool value)
        {
            base.OnIsActiveChanged(value);
            if (value)
            {
                // Make sure the grid is updated
                SectionGrid.SetCurrentSection();
            }
        }

        private async Task LoadCatalogItem()
        {
            try
            {
                _catalogItem = null;
                // Cancels any earlier request before its token source is replaced, so a stale load
                // cannot keep running.
                OnUnloaded();
                _cancellationTokenSource = new CancellationTokenSource();
                // The session is opened before the id check, so a missing CatalogItemId is
                // reported only after a session was obtained.
                IPooledSession pooledSession = await ServerSessionHub.GetInstance().GetOrOpenSessionAsync(ServerLinkManager.GetDefaultServer(), _cancellationTokenSource.Token);

                if (GetSection().CatalogItemId == null)
                {
                    SetDataError("Boards_Section_CatalogNotDefinedError");
                    return;
                }

                var result = await pooledSession.ApiClient.CatalogGetEntity(
                    pooledSession.Session, GetSection().CatalogItemId.Value, false, false, true, false, _cancellationTokenSource.Token);

                // If the result is neither ok nor error, _catalogItem stays null and the check
                // below reports it as invalid.
                if (result.IsOk)
                    _catalogItem = result.ResultValue as CatalogItem;
                else if (result.IsError)
                {
                    SetDataError(result.ErrorValue);
                    return;
                }

                // This also covers a null item: the null-conditional gives null, `null is
                // DatasetResult` is false, so the invalid error is set.
                if (_catalogItem?.Result is DatasetResult == false)
                {
                    SetDataError("Boards_Section_CatalogInvalidError");
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Clears any download state so UpdateVisibility can show the error.
                SetBoardLoaded();
                SetDataError(ex);
            }
        }

        private async Task LoadDataset()
        {
            // Cleared first so that a failed or cancelled load leaves them null.
            _dataset = null;
            _analysisView = null;

            IPooledSession pooledSession = null;

            try
            {
                try
                {
                    OnUnloaded();
                    _cancellationTokenSource = new CancellationTokenSource();
                    pooledSession = await ServerSessionHub.GetInstance().GetOrOpenSessionAsync(ServerLinkManager.GetDefaultServer(), _cancellationTokenSource.Token);

                    // Progress is shown only after a session is obtained, so connection failures
                    // go straight to the error state.
                    SetBoardLoading();

                    // The handler is attached per load and detached in the finally block, so
                    // repeated loads do not stack handlers on a pooled client.
                    pooledSession.ApiClient.OnDataDownloadProgress += FileDownloadProgress;

                    using (ServerStreamingData serverStreamingData =
                        await pooledSession.ApiClient.BoardsOpenSectionDatasetStreamingAsync(pooledSession.Session, Board.Id, Section.Id.Value, _cancellationTokenSource.Token))
                    {
                        DatasetImportDriver driver = new DatasetImportDriver(_cancellationTokenSource.Token);
                        // Parsing runs on a thread-pool thread; the token can stop it before it
                        // starts, and the driver receives the same token for cancellation inside
                        // the parse.
                        DatasetImportResult result = await Task.Run(() => driver.LoadDatasetFromStream(serverStreamingData.Stream, true), _cancellationTokenSource.Token);
                        Tuple<Dataset, AnalysisView> pair = new Tuple<Dataset, AnalysisView>(result.GetDataset(), result.AnalysisView);
                        _dataset = pair.Item1;
                        _analysisView = pair.Item2;
                    }

                    // Reached only on success. An error or a cancellation goes through its catch,
                    // which clears the flag there.
                    SetBoardLoaded();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation restores the normal view without recording an error.
                    SetBoardLoaded();
                }
                catch (Exception ex)
                {
                    SetBoardLoaded();
                    SetDataError(ex);
                }
            }
            finally
            {
                // pooledSession stays null when opening the session failed, so nothing was
                // subscribed.
                if (pooledSession?.ApiClient != null)
                {
                    pooledSession.ApiClient.OnDataDownloadProgress -= FileDownloadProgress;
                }
            }
        }

        private void SetBoardLoading()
        {
            _boardLoading = true;
            UpdateVisibility();
        }

        private void SetBoardLoaded()
        {
            _boardLoading = false;
            UpdateVisibility();
        }

        private void UpdateLongRunningProgress(long completed, long? total)
        {
            DownloadProgress.UpdateProgress(completed, total);
        }

        /// <summary>
        /// The grid's context-menu predicate offers a menu only when the hash matches the current
        /// selection, the column has commands, and the view is editable.
        /// </summary>
        private bool PopulateGridRowContextMenus(int fieldIndex, int fieldNameHash)
        {
            return SectionGrid.GetSelectedFieldNameHash() == fieldNameHash && !CollectionUtil.IsListNullOrEmpty(GetCommandsForIndex(fieldIndex)) && !IsReadOnly();
        }

        private List<CatalogItemCommandBase> GetCommandsForIndex(int fieldIndex)
        {
            // Inclusive bounds 0 to Length-1; with three fields, index 3 or -1 returns null, as
            // does a missing mapping.
            if (CollectionUtil.IsListNullOrEmpty(_gridRowCommandMapping) || NumberUtil.IsBetween(fieldIndex, 0, _gridRowCommandMapping.Length - 1, true, true) == false)
                return null;

            return _gridRowCommandMapping[fieldIndex];
        }

        private void PopulateRowCommands()
        {
            // File-sourced sections and failed loads get no mapping, so no row-command menus
            // appear.
            if (_dataset == null || _catalogItem == null)
            {
                _gridRowCommandMapping = null;
                return;
            }

            // The array has one slot per field, so it stays aligned with the indexes the grid
            // reports.
            _gridRowCommandMapping = new List<CatalogItemCommandBase>[_dataset.Fields.Length];

            for (int fieldIndex = 0; fieldIndex < _dataset.Fields.Length; fieldIndex++)
            {
                // A command that uses several columns is added to each of their lists; for fields
                // A, B, C and a command using A and C, it lands at indexes 0 and 2.
                foreach (CatalogItemRowCommand rowCommand in _catalogItem.RowCommands)
                {
                    if (rowCommand.UsesColumn(_dataset.Fields[fieldIndex].Name))
                    {
                        if (_gridRowCommandMapping[fieldIndex] == null)
                            _gridRowCommandMapping[fieldIndex] = new List<CatalogItemCommandBase>();

                        _gridRowCommandMapping[fieldIndex].Add(rowCommand);
                    }
                }
            }
        }

        private void PopulateContextMenu(ItemCollection items, IDataset dataset, int fieldIndex, int fieldNameHash)
        {
            List<CatalogItemCommandBase> commandsForIndex = GetCommandsForIndex(fieldIndex);

            // The same conditions as the open predicate are rechecked here; when they fail,
            // CatalogMenus removes the header instead of adding command items.
            if (_catalogItem != null && !CollectionUtil.IsListNullOrEmpty(commandsForIndex) && !IsReadOnly())
                CatalogMenus.AddCommandMenuItems(
                    items, _catalogItem, null, commandsForIndex, true, dataset, null, fieldNameHash, null,
                    Window.GetWindow(
                        this));
            else
                CatalogMenus.RemoveContextMenuHeader(items);
        }
    }
}
