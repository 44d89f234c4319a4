/*
 * Browses a catalog of directories and items one directory at a time, and turns each item into an
 * asset action that is added by click or carried by drag. Navigation within the control goes
 * through EnterDirectoryAsync or GoBackAsync, which set the current directory and call
 * ReloadContentsAsync to fetch records and rebuild ItemsPanel as directory and item tiles. Back
 * history is a stack of directory ids, with null standing for the root. Each fetch cancels the
 * previous _cts before creating a new one, so only the latest request holds a live token. Four
 * navigation commands are registered with Navigator on load, and their enabled state is queried
 * again through RefreshCommands after each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.ActionCatalog;
using Morph.Workflow.WorkArea;

namespace Views
{
    internal sealed partial class CatalogBrowserControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Directories from the last listing, or none after a search; replaced wholesale on each
        /// rebuild.
        /// </summary>
        private List<CatalogDirectory> _allDirectories;
        /// <summary>
        /// Items from the last listing or search, already narrowed by the result-type filter.
        /// </summary>
        private List<CatalogItem> _allItems;
        private readonly WorkAreaControl _workArea;

        /// <summary>
        /// Source for the request in flight; CancelLoading cancels it and each load replaces it
        /// with a new one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Null stands for the catalog root, both here and in the id passed to the listing request.
        /// </summary>
        private CatalogDirectory _currentDirectory;

        /// <summary>
        /// An empty array means no filtering; the filter narrows items only, never directories, and
        /// must not be null since its Length is read on each rebuild.
        /// </summary>
        private CatalogResultType[] _resultTypes = [];
        public ShortcutManager Navigator = new();

        /// <summary>
        /// Ids of directories left through EnterDirectoryAsync, most recent on top, with null for
        /// the root. Example: root, then A, then B leaves A.Id over null, so two Back steps return
        /// to A and then the root.
        /// </summary>
        private readonly Stack<Guid?> _breadcrumbs = new();

        /// <summary>
        /// SetIsEnabled also applies this flag to the descriptions of tiles already in ItemsPanel.
        /// </summary>
        private bool _initialized = true;

        #endregion

        public CatalogBrowserControl()
        {
            InitializeComponent();
            _workArea = Global.WorkArea;

            Breadcrumb.HideAction();
            // The error panel gets a retry button that reloads the current directory's contents.
            ErrorPanel.AddRowButton(ResourceStrings.ResolveString(548666039), 75, 10, HorizontalAlignment.Center, ErrorPanelRetry_Click);
        }

        #region Properties

        public CatalogResultType[] GetResultTypeFilter()
        {
            return _resultTypes;
        }

        /// <summary>
        /// A new filter takes effect on the next ReloadContentsAsync or ShowSearchResults; tiles
        /// already shown are not refiltered.
        /// </summary>
        public void SetResultTypeFilter(CatalogResultType[] resultTypes)
        {
            _resultTypes = resultTypes;
        }

        #endregion

        #region Event Handlers

        private void PaneControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registration waits for Loaded because Window.GetWindow returns null until the
            // control is inside a window, and the host element comes from it.
            InitContextMenu();
        }

        private void PaneControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Navigator.Clear3();
        }

        private void InitContextMenu()
        {
            Navigator.Reset();
            // Only Back gets a key gesture, Backspace. The resolved names registered here are the
            // ones both handlers below compare against, so the ids must match across all three
            // methods.
            Navigator.Register(ResourceStrings.ResolveString(548666098), BackButton, new KeyGesture(Key.Back));
            Navigator.Register(ResourceStrings.ResolveString(548666081), UpButton, null);
            Navigator.Register(ResourceStrings.ResolveString(548666002), HomeButton, null);
            Navigator.Register(ResourceStrings.ResolveString(548665989), RefreshButton, null);
            Navigator.SetHostElement(Window.GetWindow(this));
            Navigator.AddDiagramRequestedHandler(ActionCatalogContextMenuEnabledHandler);
            Navigator.AddTriggeredHandler(ActionCatalogContextMenuClickHandler);
            RefreshCommands();
        }

        public void RefreshCommands()
        {
            Navigator.RequestAll();
        }

        private async void ActionCatalogContextMenuClickHandler(object sender, NamedValueEventArgs e)
        {
            var item = e.GetName();
            if (item == ResourceStrings.ResolveString(548666098))
            {
                await GoBackAsync();
            }
            else if (item == ResourceStrings.ResolveString(548666081))
            {
                await NavigateUpAsync();
            }
            else if (item == ResourceStrings.ResolveString(548666002))
            {
                // The command registered with HomeButton enters the directory Breadcrumb reports,
                // and only when TryBrowse returns true.
                if (Breadcrumb.TryBrowse())
                {
                    await EnterDirectoryAsync(Breadcrumb.GetDirectory());
                }
            }
            else if (item == ResourceStrings.ResolveString(548665989))
            {
                await ReloadContentsAsync();
            }
        }

        /// <summary>
        /// Back and Up report their Can methods, the HomeButton command reports CanRefresh, and any
        /// other name, the refresh command included, is reported enabled.
        /// </summary>
        private void ActionCatalogContextMenuEnabledHandler(object sender, StatusEventArgs e)
        {
            var item = e.GetMessage();

            if (item == ResourceStrings.ResolveString(548666098))
            {
                e.SetIsHandled(CanNavigateBack());
                return;
            }

            if (item == ResourceStrings.ResolveString(548666081))
            {
                e.SetIsHandled(CanNavigateUp());
                return;
            }

            if (item == ResourceStrings.ResolveString(548666002))
            {
                e.SetIsHandled(CanRefresh());
                return;
            }

            e.SetIsHandled(true);
        }

        public bool CanNavigateUp()
        {
            // At the root there is no parent, so Up is disabled there.
            return !IsBusy() && GetCurrentDirectory() is not null;
        }

        public async Task NavigateUpAsync()
        {
            if (CanNavigateUp())
            {
                // A null ParentId leads to the root without a fetch; otherwise the parent is
                // fetched by id. Both paths pass through EnterDirectoryAsync, so going Up is also
                // recorded in the back history.
                if (GetCurrentDirectory().ParentId is null)
                {
                    await LoadDirectoryByIdAsync(null);
                }
                else
                {
                    await LoadDirectoryByIdAsync(GetCurrentDirectory().ParentId.Value);
                }
            }
        }

        public bool CanRefresh()
        {
            return !IsBusy();
        }

        public async Task LoadDirectoryByIdAsync(Guid? directoryId)
        {
            // The root needs no fetch.
            if (!directoryId.HasValue)
            {
                await EnterDirectoryAsync(null);
                return;
            }

            CancelLoading();

            _cts = new CancellationTokenSource();
            var directory = await CatalogOperations.GetDirectoryAsync(directoryId.Value, Window.GetWindow(this), ShowLoading, null, HideLoading, _cts);
            await EnterDirectoryAsync(directory);
        }

        public async Task EnterDirectoryAsync(CatalogDirectory directory)
        {
            // The directory being left is pushed before the switch, null when leaving the root, so
            // GoBackAsync can return to it. Entering the same directory again still adds an entry.
            _breadcrumbs.Push(GetCurrentDirectory()?.Id);
            SetCurrentDirectory(directory);

            await ReloadContentsAsync();
        }

        public bool CanNavigateBack()
        {
            return !IsBusy() && !CollectionUtil.IsEnumerableNullOrEmpty(_breadcrumbs);
        }

        public async Task GoBackAsync()
        {
            if (CanNavigateBack())
            {
                // Nothing is pushed here, so Back only moves backwards and keeps no forward
                // history.
                var previousId = _breadcrumbs.Pop();
                CatalogDirectory directory = null;

                // A null id is the root and needs no fetch.
                if (previousId.HasValue)
                {
                    CancelLoading();
                    _cts = new CancellationTokenSource();
                    directory = await CatalogOperations.GetDirectoryAsync(previousId.Value, Window.GetWindow(this), ShowLoading, null, HideLoading, _cts);
                }

                SetCurrentDirectory(directory);
                await ReloadContentsAsync();
            }
        }

        public void CancelLoading()
        {
            _cts?.Cancel();
        }

        private async void ErrorPanelRetry_Click(object sender, RoutedEventArgs e)
        {
            await ReloadContentsAsync();
        }

        private void ActionCatalogItem_click(object sender, RoutedEventArgs e)
        {
            // Tag holds the CatalogItem set when the tile was built in ReloadContentsAsync or
            // ShowSearchResults; any other Tag makes the cast throw.
            var item = (CatalogItem)((InfoTile)sender).Tag;
            // The item's fields map one to one onto the asset action, the same mapping
            // Item_MouseMove builds for a drag.
            AddActionButtonsControl.AddAction(new AssetAction
            {
                AssetId = item.Id,
                AssetDescription = item.Description,
                AssetIconName = item.IconName,
                AssetPath = item.FullPath,
                AssetName = item.Name,
            }, _workArea, Window.GetWindow(this));
        }

        private void Item_MouseMove(object sender, MouseEventArgs e)
        {
            var itemControl = (InfoTile)sender;

            var catalogItem = (CatalogItem)itemControl.Tag;
            var dataObject = new List<ActionBase> { new AssetAction
            {
                AssetId = catalogItem.Id,
                AssetDescription = catalogItem.Description,
                AssetIconName = catalogItem.IconName,
                AssetPath = catalogItem.FullPath,
                AssetName = catalogItem.Name,
            } };

            // Drop zones are shown before the drag and hidden after it, since DragDrop.DoDragDrop
            // blocks until the drop completes or is cancelled.
            _workArea.SelectedWorkspace.ShowActionDropZones(false, null);

            // Drop targets must ask for the List<ActionBase> type as the data format to read the
            // single action.
            var data = new DataObject(typeof(List<ActionBase>), dataObject);
            _ = DragDrop.DoDragDrop(itemControl, data, DragDropEffects.Move);

            itemControl.ResetDragCursor();
            _workArea.SelectedWorkspace.HideActionDropZones();
        }

        private async void Catalog_itemDir_OnClick(object sender, RoutedEventArgs e)
        {
            // A folder tile click enters the directory through EnterDirectoryAsync, so Back
            // from here returns to the directory being left.
            var dir = (CatalogDirectory)((IconLabel)sender).Tag;
            await EnterDirectoryAsync(dir);
        }

        /// <summary>
        /// Panel, lists and error state are reset before the request, so a failed or empty load
        /// leaves no stale tiles.
        /// </summary>
        public async Task ReloadContentsAsync()
        {
            CancelLoading();
            Breadcrumb.SetDirectory(GetCurrentDirectory());

            _allDirectories = new List<CatalogDirectory>();
            _allItems = new List<CatalogItem>();
            ItemsPanel.Children.Clear();
            // Clearing the message also makes IsBusy false for the new request.
            ErrorPanel.ShowException(null, null, string.Empty);
            WpfUtil.SetVisibility(false, [ErrorPanel]);

            _cts = new CancellationTokenSource();

            // Errors come back through the callback rather than as exceptions. Cancellation by a
            // newer load or a search is ignored; any other error hides the indicator and shows the
            // error panel, which disables Back, Up and the HomeButton command through IsBusy.
            var items = await CatalogOperations.ListRecordsAsync(GetCurrentDirectoryId(), Window.GetWindow(this), ShowLoading, HideLoading,
                e1 =>
                {
                    if (e1 is not OperationCanceledException)
                    {
                        HideLoading();
                        ErrorPanel.ShowException(e1, null, string.Empty);
                        WpfUtil.SetVisibility(ErrorPanel.HasMessage(), [ErrorPanel]);
                    }
                }, _cts.Token);

            // A null result leaves ItemsPanel empty, since the panel is cleared before the
            // request.
            if (items is not null)
            {
                _allDirectories = items.OfType<CatalogDirectory>().ToList();
                // Every record that is not a directory must be a CatalogItem, or Cast throws.
                _allItems = items.Where(x => x is not CatalogDirectory).Cast<CatalogItem>().ToList();

                // Example: with a one-type filter, items of other types are dropped while every
                // directory stays.
                if (GetResultTypeFilter().Length != 0)
                {
                    _allItems = _allItems.Where(IsResultTypeInFilter).ToList();
                }

                // Cleared again after the await, since ShowSearchResults can fill the panel while
                // the request runs.
                ItemsPanel.Children.Clear();

                foreach (var dir in _allDirectories)
                {
                    // Directories are added before items, and each tile keeps its directory in Tag
                    // for Catalog_itemDir_OnClick.
                    var directoryControl = new IconLabel
                    {
                        Image = IconLibrary.GetDefaultImage(),
                        Text = dir.Name,
                        Margin = new Thickness(0, 5, 10, 5),
                        Padding = new Thickness(5),
                        Tag = dir,
                        IconWidth = 24,
                        IconHeight = 24
                    };

                    directoryControl.Click += Catalog_itemDir_OnClick;
                    _ = ItemsPanel.Children.Add(directoryControl);
                }

                foreach (var catalogItem in _allItems)
                {
                    var actionCatalogItemControl = new InfoTile
                    {
                        Image = IconLibrary.FindIcon(catalogItem.IconName)?.Image,
                        Title = catalogItem.Name,
                        Description = catalogItem.Description,
                        Margin = new Thickness(0, 5, 10, 5),
                        Padding = new Thickness(5),
                        Tag = catalogItem
                    };

                    // A null or empty description hides the description area rather than showing a
                    // blank one.
                    if (string.IsNullOrEmpty(catalogItem.Description))
                    {
                        actionCatalogItemControl.ApplyDescriptionVisibility(false);
                    }

                    actionCatalogItemControl.Click += ActionCatalogItem_click;
                    actionCatalogItemControl.AddDragMoved(Item_MouseMove);
                    _ = ItemsPanel.Children.Add(actionCatalogItemControl);
                }
            }

            // The back history and error state may have changed, so command states are queried
            // again.
            RefreshCommands();
        }

        /// <summary>
        /// Shows the items a catalog search found in place of the directory's contents: a tile each, as the directory
        /// listing gives its items (the item's type, name, path and directory as the search reports them, so that a
        /// click adds its asset step and a drag carries it), and no directories.
        /// </summary>
        public void ShowSearchResults(List<CatalogSearchResult> results)
        {
            // Signals the token of any listing still in flight before the panel is replaced.
            CancelLoading();
            // The current directory and back history stay as they were, so Refresh reloads that
            // directory over the results, and Back and Up start from it.
            _allDirectories = new List<CatalogDirectory>();
            // A result without a type becomes ComputedDataset. Example path: directory path
            // Reports\Sales and name Q1 give Reports\Sales\Q1, while an empty directory path gives
            // just Q1.
            _allItems = results.Select(r => new CatalogItem(r.ResultType ?? CatalogResultType.ComputedDataset)
            {
                Id = r.EntityId,
                Name = r.CatalogItemName,
                ParentId = r.DirectoryId,
                // A full path holds the directory and the item's own name, parted by a backslash.
                FullPath = string.IsNullOrEmpty(r.DirectoryPath) ? r.CatalogItemName : r.DirectoryPath + "\\" + r.CatalogItemName,
            }).ToList();
            if (GetResultTypeFilter().Length != 0)
            {
                _allItems = _allItems.Where(IsResultTypeInFilter).ToList();
            }

            ItemsPanel.Children.Clear();
            foreach (var catalogItem in _allItems)
            {
                var tile = new InfoTile
                {
                    Image = IconLibrary.FindIcon(catalogItem.IconName)?.Image,
                    Title = catalogItem.Name,
                    Margin = new Thickness(0, 5, 10, 5),
                    Padding = new Thickness(5),
                    Tag = catalogItem
                };
                // A search result brings no description.
                tile.ApplyDescriptionVisibility(false);
                tile.Click += ActionCatalogItem_click;
                tile.AddDragMoved(Item_MouseMove);
                _ = ItemsPanel.Children.Add(tile);
            }

            RefreshCommands();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An item passes when its ResultType appears in the filter array.
        /// </summary>
        private bool IsResultTypeInFilter(CatalogItem c)
        {
            return GetResultTypeFilter().Contains(c.ResultType);
        }

        /// <summary>
        /// Ignoring cancellations means a superseded load shows no error; the same handling runs in
        /// the error callback of ReloadContentsAsync.
        /// </summary>
        private void ShowError(Exception e)
        {
            if (e is not OperationCanceledException)
            {
                HideLoading();
                ErrorPanel.ShowException(e, null, string.Empty);
                WpfUtil.SetVisibility(ErrorPanel.HasMessage(), [ErrorPanel]);
            }
        }

        /// <summary>
        /// Busy is read from the error panel: while it holds a message, Back, Up and the HomeButton
        /// command stay disabled until ReloadContentsAsync clears it.
        /// </summary>
        private bool IsBusy()
        {
            return ErrorPanel.HasMessage();
        }

        #endregion

        #region Properties

        public bool GetIsEnabled()
        {
            return _initialized;
        }

        /// <summary>
        /// Only tiles already in ItemsPanel are updated; tiles built later set their description
        /// visibility from their own content, not from this flag.
        /// </summary>
        public void SetIsEnabled(bool isInitialized)
        {
            _initialized = isInitialized;

            // Directory tiles are IconLabels, so they are left untouched.
            foreach (var tile in ItemsPanel.Children.OfType<InfoTile>())
            {
                tile.ShowDescription(_initialized);
            }
        }

        public CatalogDirectory GetCurrentDirectory()
        {
            return _currentDirectory;
        }

        public void SetCurrentDirectory(CatalogDirectory currentDir)
        {
            _currentDirectory = currentDir;
        }

        /// <summary>
        /// Null at the root, and the listing request receives it as the directory to list.
        /// </summary>
        public Guid? GetCurrentDirectoryId()
        {
            return GetCurrentDirectory()?.Id;
        }

        /// <summary>
        /// Passed as a callback to the catalog requests. The panel hides at once, while the
        /// indicator is only requested through ShowAfterDelay with a delay argument of 200.
        /// </summary>
        public void ShowLoading()
        {
            WpfUtil.SetVisibility(false, [ItemsPanel]);
            LoadingIndicator.ShowAfterDelay(string.Empty, 200, null, null);
        }

        public void HideLoading()
        {
            LoadingIndicator.Hide(true);
            WpfUtil.SetVisibility(true, [ItemsPanel]);
        }

        /// <summary>
        /// Only hides the indicator; unlike HideLoading, it leaves ItemsPanel hidden if it was
        /// hidden.
        /// </summary>
        public void StartSpinner()
        {
            LoadingIndicator.Hide(true);
        }

        /// <summary>
        /// Calls CancelPending on the indicator and leaves ItemsPanel's visibility unchanged.
        /// </summary>
        public void StopSpinner()
        {
            LoadingIndicator.CancelPending();
        }

        #endregion
    }
}
