using global::Microsoft.FSharp.Core;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Morph.Server.Sdk.Exceptions;
using Morph.Wpf.Common.Utils;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mouse = System.Windows.Input.Mouse;
namespace Views
{
    internal sealed class CatalogBrowserView : UserControl, System.Windows.Markup.IComponentConnector
    {
        private List<CatalogDirectory> directories;

        private List<CatalogItemBase> items;

        private bool isLoaded;

        private Stack<Guid?> navigationHistory = new Stack<Guid?>();

        private bool accessDenied;

        private CatalogViewMode viewMode;

        private CatalogDirectory currentDirectory;

        private EventHandler loadedHandler;

        private ObjectEventHandler<CatalogItem> itemActivatedHandler;

        private ObjectEventHandler<CatalogItem> itemCopiedHandler;

        private ObjectEventHandler<CatalogItem> itemDeleteRequestedHandler;

        private ObjectEventHandler<CatalogItem> itemMoveRequestedHandler;

        private ObjectEventHandler<CatalogItem> itemRenameRequestedHandler;

        private ObjectEventHandler<CatalogItem> itemUploadRequestedHandler;

        private ObjectEventHandler<CatalogDirectory> directoryOpenedHandler;

        private ObjectEventHandler<CatalogItemBase> baseItemSelectedHandler;

        private ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> itemPlacedHandler;

        private ObjectEventHandler<CatalogItemBase> itemRemovedHandler;

        internal MessageLabel resultsList;

        internal ScrollHost emptyPanel;

        internal CatalogDirectoryView directoryTree;

        internal CatalogItemsPanel itemList;

        internal LoadingIndicator searchBar;

        internal System.Windows.Controls.Grid placeholderGrid;

        private bool contentLoaded;
        public CatalogBrowserView()
        {
            InitializeComponent();
            CatalogEvents.AddCatalogItemEventHandler(new ObjectEventHandler<CatalogItem>(OnItemLocated));
            MessageLabel label = resultsList;
            string text = ResourceStrings.ResolveString(548666039);
            RoutedEventHandler handler = new RoutedEventHandler(OnRetryClick);
            label.AddColumnButton(text, 75d, handler);
        }

        private async void OnItemLocated(object sender, ObjectEventArgs<CatalogItem> e)
        {
            if (e.Object.ParentId != CurrentFolderId())
            {
                await NavigateToAsync(e.Object.ParentId);
            }
            await LoadContentAsync();
        }
        private async void OnRetryClick(object sender, RoutedEventArgs e)
        {
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
            await ServerLinkHub.InitializeAsync(CancellationToken.None);
            await LoadContentAsync();
        }
        public async Task LoadContentAsync()
        {
            directories = new List<CatalogDirectory>();
            items = new List<CatalogItemBase>();
            directoryTree.SetItems(null);
            itemList.SetItems(null);
            SetAccessDenied(false);
            List<CatalogItemBase> records = await CatalogOperations.ListRecordsAsync(CurrentFolderId(), Window.GetWindow(this), HideListing, ShowListing, OnLoadError, null);
            if (records != null)
            {
                directories = records.OfType<CatalogDirectory>().ToList();
                items = records.Where(((record) => !(record is CatalogDirectory))).ToList();
                List<CatalogDirectoryItem> directoryEntries = directories.Select(((directory) => new CatalogDirectoryItem(directory))).ToList();
                List<CatalogItemViewModel> itemEntries = items.Select(((item) => new CatalogItemViewModel(item))).ToList();
                directoryTree.SetItems(directoryEntries.Where(IsInCurrentFolder).ToList());
                List<CatalogItemViewModel> visibleItems = itemEntries.Where(((entry) => entry.GetParentId() == CurrentFolderId())).ToList();
                switch (GetViewMode())
                {
                    case CatalogViewMode.All:
                        {
                            itemList.SetItems(visibleItems);
                        }
                        break;
                    case CatalogViewMode.Datasets:
                        {
                            itemList.SetItems(visibleItems.Where(((entry) => CatalogResultBase.IsDataset(entry.GetResultType()))).ToList());
                        }
                        break;
                    case CatalogViewMode.Files:
                        {
                            itemList.SetItems(visibleItems.Where(((entry) => CatalogResultBase.IsFile(entry.GetResultType()))).ToList());
                        }
                        break;
                    case CatalogViewMode.Urls:
                        {
                            itemList.SetItems(visibleItems.Where(((entry) => CatalogResultBase.IsUrl(entry.GetResultType()))).ToList());
                        }
                        break;
                    case CatalogViewMode.Workflows:
                        {
                            itemList.SetItems(visibleItems.Where(((entry) => CatalogResultBase.IsWorkflow(entry.GetResultType()))).ToList());
                        }
                        break;
                    case CatalogViewMode.Metrics:
                        {
                            itemList.SetItems(visibleItems.Where(((entry) => CatalogResultBase.IsMetric(entry.GetResultType()))).ToList());
                        }
                        break;
                }
                resultsList.ShowError(null, null, string.Empty);
            }
            isLoaded = true;
            UpdateVisibility();
            OnLoaded(EventArgs.Empty);
        }

        private async Task<bool> DeleteItemAsync(CatalogItem item)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                FSharpResult<bool, Exception> result = await connection.ApiClient.CatalogDeleteItem(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item.Id, CancellationToken.None);
                if (result.IsOk)
                {
                    await LoadContentAsync();
                    return true;
                }
                if (result.IsError)
                {
                    throw result.ErrorValue;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionDialog.ShowException(ex, Window.GetWindow(this));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return false;
        }
        public void ClearView()
        {
            directories = new List<CatalogDirectory>();
            items = new List<CatalogItemBase>();
            SetCurrentDirectory(null);
            directoryTree.SetItems(null);
            itemList.SetItems(null);
            NavigationHistory().Clear();
            isLoaded = false;
            UpdateVisibility();
        }
        private bool HasContent()
        {
            return CurrentDirectory() != null || !CollectionUtil.IsListNullOrEmpty(directories) || !CollectionUtil.IsListNullOrEmpty(items);
        }
        private void UpdateVisibility()
        {
            if (isLoaded)
            {
                WpfUtil.SetVisibility(HasContent(), emptyPanel);
                WpfUtil.SetVisibility(!HasContent() && !resultsList.HasMessage(), placeholderGrid);
            }
            else
            {
                WpfUtil.SetVisibility(false, placeholderGrid, emptyPanel);
            }
            WpfUtil.SetVisibility(resultsList.HasMessage(), resultsList);
        }
        public bool CanNavigateUp()
        {
            if (!IsFilterActive())
            {
                if (CurrentDirectory() != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public async Task NavigateUpAsync()
        {
            if (CanNavigateUp())
            {
                Guid? parentId = CurrentDirectory().ParentId;
                await NavigateToAsync(parentId);
            }
        }
        public bool IsNotFiltering()
        {
            if (!IsFilterActive())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public async Task NavigateToAsync(Guid? folderId)
        {
            if (folderId.HasValue)
            {
                CatalogDirectory directory = await CatalogOperations.GetDirectoryAsync(folderId.Value, Window.GetWindow(this), HideListing, null, ShowListing, null);
                await NavigateToAsync(directory);
                OnDirectoryOpened(directory);
            }
            else
            {
                await NavigateToAsync((CatalogDirectory)null);
                OnDirectoryOpened((CatalogDirectory)null);
            }
        }
        public async Task NavigateToAsync(CatalogDirectory directory)
        {
            NavigationHistory().Push(CurrentDirectory()?.Id);
            SetCurrentDirectory(directory);
            await LoadContentAsync();
        }
        public Stack<Guid?> NavigationHistory()
        {
            return navigationHistory;
        }
        private void SetNavigationHistory(Stack<Guid?> history)
        {
            navigationHistory = history;
        }
        public bool CanNavigateBack()
        {
            if (!IsFilterActive())
            {
                if (!CollectionUtil.IsEnumerableNullOrEmpty(NavigationHistory()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public async Task NavigateBackAsync()
        {
            if (CanNavigateBack())
            {
                Guid? folderId = NavigationHistory().Pop();
                CatalogDirectory directory = null;
                if (folderId.HasValue)
                {
                    directory = await CatalogOperations.GetDirectoryAsync(folderId.Value, Window.GetWindow(this), HideListing, null, ShowListing, null);
                }
                SetCurrentDirectory(directory);
                await LoadContentAsync();
                OnDirectoryOpened(CurrentDirectory());
            }
        }
        public bool IsAccessDenied()
        {
            return accessDenied;
        }
        private void SetAccessDenied(bool value)
        {
            accessDenied = value;
        }
        public bool IsFilterActive()
        {
            return resultsList.HasMessage();
        }
        private async void OnNavigateUpClick(object sender, EventArgs e)
        {
            await NavigateUpAsync();
        }
        private async void OnDirectoryNavigated(object sender, ObjectEventArgs<CatalogDirectory> e)
        {
            await NavigateToAsync(e.Object);
            OnDirectoryOpened(e.Object);
        }
        private async void OnNavigateBackClick(object sender, EventArgs e)
        {
            await NavigateBackAsync();
        }
        private async void OnDirectoryOpenRequested(object sender, ObjectEventArgs<CatalogDirectory> e)
        {
            await NavigateToAsync(e.Object);
            OnDirectoryOpened(e);
        }
        private async void OnDirectoryDropped(object sender, ObjectEventArgs<CatalogDirectory> e)
        {
            Tuple<bool, CatalogDirectory> result = await MoveDirectoryAsync(e.Object);
            if (result.Item1)
            {
                await NavigateToAsync(result.Item2);
                OnItemPlaced(e.Object, result.Item2);
            }
        }
        private async void OnDirectoryDeleteRequested(object sender, ObjectEventArgs<CatalogDirectory> e)
        {
            if (await DeleteDirectoryAsync(e.Object))
            {
                OnItemRemoved(e.Object);
            }
        }
        private void OnPanelItemSelected(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemActivated(e);
        }
        private void OnPanelItemActivated(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemUploadRequested(e);
        }
        private void OnPanelItemOpenRequested(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemCopied(e);
        }
        private void OnPanelItemEditRequested(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemDeleteRequested(e);
        }
        private void OnPanelItemCopyRequested(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemMoveRequested(e);
        }
        private void OnPanelItemMoveRequested(object sender, ObjectEventArgs<CatalogItem> e)
        {
            OnItemRenameRequested(e);
        }
        private async void OnItemDropped(object sender, ObjectEventArgs<CatalogItem> e)
        {
            Tuple<bool, CatalogDirectory> result = await MoveItemAsync(e.Object);
            if (result.Item1)
            {
                await NavigateToAsync(result.Item2);
                OnItemPlaced(e.Object, result.Item2);
            }
        }
        private async void OnItemDeleteClicked(object sender, ObjectEventArgs<CatalogItem> e)
        {
            if (await DeleteItemAsync(e.Object))
            {
                OnItemRemoved(e.Object);
            }
        }
        public async Task CreateFolderAsync()
        {
            string name = string.Empty;
            if (InputDialog.ShowDialog(ref name, ResourceStrings.ResolveString(548658437), 100, true, false, null, null, Window.GetWindow(this)))
            {
                CatalogDirectory directory = await CatalogOperations.CreateDirectoryAsync(CurrentFolderId(), name, Window.GetWindow(this));
                if (directory != null)
                {
                    await NavigateToAsync(directory);
                    OnDirectoryOpened(directory);
                }
                UpdateVisibility();
            }
        }
        private async Task<Tuple<bool, CatalogDirectory>> MoveDirectoryAsync(CatalogDirectory directory)
        {
            try
            {
                if (FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, Window.GetWindow(this)), out object selection, directory.FullPath, ResourceStrings.ResolveString(548658478), null, null, false, false, true, string.Empty, ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), Window.GetWindow(this)) != null)
                {
                    CatalogDirectory target = selection as CatalogDirectory;
                    if (directory.ParentId == target?.Id)
                    {
                        MessageDialogs.ShowError(ResourceStrings.ResolveString(548658391), this);
                    }
                    else if (directory.Id == target?.Id)
                    {
                        MessageDialogs.ShowError(ResourceStrings.ResolveString(548658323), this);
                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                        FSharpResult<CatalogDirectory, Exception> result = await connection.ApiClient.CatalogMoveDirectory(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, directory, target, CancellationToken.None);
                        if (result.IsOk)
                        {
                            return new Tuple<bool, CatalogDirectory>(true, target);
                        }
                        if (result.IsError)
                        {
                            throw result.ErrorValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionDialog.ShowException(ex, Window.GetWindow(this));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return new Tuple<bool, CatalogDirectory>(false, null);
        }
        private async Task<Tuple<bool, CatalogDirectory>> MoveItemAsync(CatalogItem item)
        {
            try
            {
                if (FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, Window.GetWindow(this)), out object selection, item.FullPath, ResourceStrings.ResolveString(548658478), null, null, false, false, true, string.Empty, ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), Window.GetWindow(this)) != null)
                {
                    CatalogDirectory target = selection as CatalogDirectory;
                    if (item.ParentId == target?.Id)
                    {
                        MessageDialogs.ShowError(ResourceStrings.ResolveString(548658391), this);
                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                        FSharpResult<CatalogItem, Exception> result = await connection.ApiClient.CatalogMoveItem(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, item, target, default(ExtendedMorphServerApiClient.OnConflict), CancellationToken.None);
                        if (result.IsOk)
                        {
                            return new Tuple<bool, CatalogDirectory>(true, target);
                        }
                        if (result.IsError)
                        {
                            throw result.ErrorValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionDialog.ShowException(ex, Window.GetWindow(this));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return new Tuple<bool, CatalogDirectory>(false, null);
        }
        private async Task<bool> DeleteDirectoryAsync(CatalogDirectory directory)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                FSharpResult<bool, Exception> result = await connection.ApiClient.CatalogDeleteDirectory(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, directory.Id, CancellationToken.None);
                if (result.IsOk)
                {
                    await LoadContentAsync();
                    return true;
                }
                if (result.IsError)
                {
                    throw result.ErrorValue;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionDialog.ShowException(ex, Window.GetWindow(this));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return false;
        }
        public CatalogViewMode GetViewMode()
        {
            return viewMode;
        }
        public void SetViewMode(CatalogViewMode mode)
        {
            viewMode = mode;
        }
        private void OnOverviewClick(object sender, RoutedEventArgs e)
        {
            Global.OpenCatalogOverviewPage();
        }
        public CatalogDirectory CurrentDirectory()
        {
            return currentDirectory;
        }
        public void SetCurrentDirectory(CatalogDirectory directory)
        {
            currentDirectory = directory;
        }
        public Guid? CurrentFolderId()
        {
            return CurrentDirectory()?.Id;
        }
        public void HideListing()
        {
            WpfUtil.SetVisibility(false, directoryTree, itemList);
            searchBar.ShowAfterDelay(string.Empty, 200, null, null);
        }
        public void ShowListing()
        {
            searchBar.Hide(true);
            WpfUtil.SetVisibility(true, directoryTree, itemList);
        }
        public void ShowSearchPanel()
        {
            searchBar.Hide(true);
        }
        public void ClearSearchPanel()
        {
            searchBar.CancelPending();
        }
        private bool IsInCurrentFolder(CatalogDirectoryItem entry)
        {
            return entry.GetParentId() == CurrentFolderId();
        }
        private void OnLoadError(Exception error)
        {
            ShowSearchPanel();
            resultsList.ShowError(error, null, string.Empty);
            SetAccessDenied(error is MorphApiForbiddenException);
        }
        public event EventHandler Loaded
        {
            add
            {
                EventHandler current = loadedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref loadedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                EventHandler current = loadedHandler;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref loadedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemActivated
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemActivatedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemActivatedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemActivatedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemActivatedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemCopied
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemCopiedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemCopiedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemCopiedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemCopiedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemDeleteRequested
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemDeleteRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemDeleteRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemDeleteRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemDeleteRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemMoveRequested
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemMoveRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemMoveRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemMoveRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemMoveRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemRenameRequested
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemRenameRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemRenameRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemRenameRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemRenameRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItem> ItemUploadRequested
        {
            add
            {
                ObjectEventHandler<CatalogItem> current = itemUploadRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemUploadRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItem> current = itemUploadRequestedHandler;
                ObjectEventHandler<CatalogItem> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItem> combined = (ObjectEventHandler<CatalogItem>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemUploadRequestedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogDirectory> DirectoryOpened
        {
            add
            {
                ObjectEventHandler<CatalogDirectory> current = directoryOpenedHandler;
                ObjectEventHandler<CatalogDirectory> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogDirectory> combined = (ObjectEventHandler<CatalogDirectory>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref directoryOpenedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogDirectory> current = directoryOpenedHandler;
                ObjectEventHandler<CatalogDirectory> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogDirectory> combined = (ObjectEventHandler<CatalogDirectory>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref directoryOpenedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public void AddBaseItemSelectedHandler(ObjectEventHandler<CatalogItemBase> handler)
        {
            ObjectEventHandler<CatalogItemBase> current = baseItemSelectedHandler;
            ObjectEventHandler<CatalogItemBase> previous;
            do
            {
                previous = current;
                ObjectEventHandler<CatalogItemBase> combined = (ObjectEventHandler<CatalogItemBase>)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref baseItemSelectedHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        public void RemoveBaseItemSelectedHandler(ObjectEventHandler<CatalogItemBase> handler)
        {
            ObjectEventHandler<CatalogItemBase> current = baseItemSelectedHandler;
            ObjectEventHandler<CatalogItemBase> previous;
            do
            {
                previous = current;
                ObjectEventHandler<CatalogItemBase> combined = (ObjectEventHandler<CatalogItemBase>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref baseItemSelectedHandler, combined, previous);
            }
            while ((object)current != (object)previous);
        }

        public event ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> ItemPlaced
        {
            add
            {
                ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> current = itemPlacedHandler;
                ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> combined = (ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemPlacedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> current = itemPlacedHandler;
                ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>> combined = (ObjectEventHandler<Tuple<CatalogItemBase, CatalogDirectory>>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemPlacedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event ObjectEventHandler<CatalogItemBase> ItemRemoved
        {
            add
            {
                ObjectEventHandler<CatalogItemBase> current = itemRemovedHandler;
                ObjectEventHandler<CatalogItemBase> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItemBase> combined = (ObjectEventHandler<CatalogItemBase>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref itemRemovedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                ObjectEventHandler<CatalogItemBase> current = itemRemovedHandler;
                ObjectEventHandler<CatalogItemBase> previous;
                do
                {
                    previous = current;
                    ObjectEventHandler<CatalogItemBase> combined = (ObjectEventHandler<CatalogItemBase>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref itemRemovedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        protected void OnLoaded(EventArgs e)
        {
            loadedHandler?.Invoke(this, e);
        }

        protected void OnItemActivated(ObjectEventArgs<CatalogItem> e)
        {
            itemActivatedHandler?.Invoke(this, e);
        }

        protected void OnItemCopied(ObjectEventArgs<CatalogItem> e)
        {
            itemCopiedHandler?.Invoke(this, e);
        }

        protected void OnItemDeleteRequested(ObjectEventArgs<CatalogItem> e)
        {
            itemDeleteRequestedHandler?.Invoke(this, e);
        }

        protected void OnItemMoveRequested(ObjectEventArgs<CatalogItem> e)
        {
            itemMoveRequestedHandler?.Invoke(this, e);
        }

        protected void OnItemRenameRequested(ObjectEventArgs<CatalogItem> e)
        {
            itemRenameRequestedHandler?.Invoke(this, e);
        }

        protected void OnItemUploadRequested(ObjectEventArgs<CatalogItem> e)
        {
            itemUploadRequestedHandler?.Invoke(this, e);
        }

        protected void OnDirectoryOpened(ObjectEventArgs<CatalogDirectory> e)
        {
            directoryOpenedHandler?.Invoke(this, e);
        }

        protected void OnDirectoryOpened(CatalogDirectory directory)
        {
            OnDirectoryOpened(new ObjectEventArgs<CatalogDirectory>(directory));
        }

        protected void OnBaseItemSelected(ObjectEventArgs<CatalogItemBase> e)
        {
            baseItemSelectedHandler?.Invoke(this, e);
        }

        protected void OnBaseItemSelected(CatalogItemBase item)
        {
            OnBaseItemSelected(new ObjectEventArgs<CatalogItemBase>(item));
        }

        protected void OnItemPlaced(ObjectEventArgs<Tuple<CatalogItemBase, CatalogDirectory>> e)
        {
            itemPlacedHandler?.Invoke(this, e);
        }

        protected void OnItemPlaced(CatalogItemBase item, CatalogDirectory directory)
        {
            OnItemPlaced(new ObjectEventArgs<Tuple<CatalogItemBase, CatalogDirectory>>(new Tuple<CatalogItemBase, CatalogDirectory>(item, directory)));
        }

        protected void OnItemRemoved(ObjectEventArgs<CatalogItemBase> e)
        {
            itemRemovedHandler?.Invoke(this, e);
        }

        protected void OnItemRemoved(CatalogItemBase item)
        {
            OnItemRemoved(new ObjectEventArgs<CatalogItemBase>(item));
        }

        [DebuggerNonUserCode]
        [GeneratedCode ("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548658344), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode ("PresentationBuildTasks", "10.0.14.0")]
        internal Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable (EditorBrowsableState.Never)]
        [GeneratedCode ("PresentationBuildTasks", "10.0.14.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    {
                        resultsList = (MessageLabel)target;
                    }
                    break;
                case 2:
                    {
                        emptyPanel = (ScrollHost)target;
                    }
                    break;
                case 3:
                    {
                        directoryTree = (CatalogDirectoryView)target;
                    }
                    break;
                case 4:
                    {
                        itemList = (CatalogItemsPanel)target;
                    }
                    break;
                case 5:
                    {
                        searchBar = (LoadingIndicator)target;
                    }
                    break;
                case 6:
                    {
                        placeholderGrid = (System.Windows.Controls.Grid)target;
                    }
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
