/*
 * Shows the contents of a file location in a sortable, filterable, read-only grid and lets the
 * user move through it. Navigation methods change the shared location in place, push the previous
 * place onto a history stack that GoBackAsync pops, and raise LocationChanged. None of them lists
 * anything, so callers navigate first and then call ListAsync. ListAsync asks the location for its
 * folders and files, turns them into FileListItem rows, and carries the selection across the
 * reload by saving (Id, IsFolder) pairs before and matching them after. Row callbacks set in the
 * constructor choose the click behaviour, context menu and cell width for each row, and several
 * events report navigation, listing progress, copies and pastes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.FileManager;

namespace Views
{
    // Native Partition-capable FileBrowserView.
    internal sealed class FileBrowserView : GridHost
    {
        /// <summary>
        /// Current place being browsed. Navigation methods change it in place, and ListAsync lists
        /// whatever it points to.
        /// </summary>
        private       ILocation               location;
        /// <summary>
        /// History of earlier places, newest on top. NavigateTo and GoUpAsync push only a path, the
        /// partition changers push a partition and a path, and GoBackAsync pops one entry per call.
        /// </summary>
        private       Stack<PartitionLocation> navigationStack = new Stack<PartitionLocation>();
        private       ContextMenu                 fileContextMenu;
        private       ContextMenu                 folderContextMenu;
        /// <summary>
        /// Token source of the newest ListAsync call. A new call cancels the previous listing
        /// through it, and a cancelled listing compares its own source with this field to learn
        /// whether it is still the newest.
        /// </summary>
        private       CancellationTokenSource     listingCancellation;
        private       bool                        isBusy;
        /// <summary>
        /// Selection snapshot keyed by (Id, IsFolder), so a file and a folder that share an Id are
        /// told apart. Tuple compares by value, so lookups with freshly built tuples still match.
        /// </summary>
        private       HashSet<Tuple<string, bool>> savedSelection;
        /// <summary>
        /// Delegates behind the view's events. They are combined and removed through the
        /// compare-exchange loops below.
        /// </summary>
        private       EventHandler                locationChanged;
        private       EventHandler                refreshed;
        private       EventHandler                listingStarted;
        private       EventHandler                listingCompleted;
        private       ErrorOccurredHandler listingFailed;
        private       ObjectEventHandler<DataObject> dragData;
        private       EventHandler                selectionChanged;
        private       EventHandler                goingUp;

        /// <summary>Creates an instance of the <see cref="FileBrowserView" /> class.</summary>
        public FileBrowserView()
            {
            this.SetEditable(true);
            this.AllowSorting = true;
            this.AllowFiltering = true;
            // The search query, search text, column texts and hidden column name are all looked up
            // from resources by numeric ID.
            this.SetSearchQuery(ResourceStrings.ResolveString(548518136));
            this.SearchText = ResourceStrings.ResolveString(548613903);
            this.IsReadOnly = true;
            // Keeps the first column in place while the other columns scroll.
            this.FrozenColumnCount = 1;
            this.AddColumn(ResourceStrings.ResolveString(548613903), ResourceStrings.ResolveString(548518136),
                           ResourceStrings.ResolveString(548613903), 300, TextAlignment.Left);
            this.AddColumn(ResourceStrings.ResolveString(548611484), ResourceStrings.ResolveString(548576600), 150);
            this.AddColumn(ResourceStrings.ResolveString(548576584), ResourceStrings.ResolveString(548576584),
                           ResourceStrings.ResolveString(548576637), 150, TextAlignment.Right);
            this.AddColumn(ResourceStrings.ResolveString(548576623), ResourceStrings.ResolveString(548576521),
                           ResourceStrings.ResolveString(548576539), 150, TextAlignment.Left);
            this.SetHiddenColumns(new[] {ResourceStrings.ResolveString(548656417)});
            // Rows are FileListItem objects, which matches the List<FileListItem> cast in
            // GetItems.
            this.SetItemType(typeof(FileListItem));

            // Clicking a folder row navigates into it, and clicking a file row does nothing here.
            // The index is checked against 0 to Count-1 before indexing, so an empty list or a
            // stale index returns quietly.
            this.SetRowClickHandler(b =>
            {
                if (CollectionUtil.IsListNullOrEmpty(this.GetItems()))
                    return;

                if (!NumberUtil.IsBetween(b, 0, this.GetItems().Count - 1, true, true))
                    return;

                FileListItem item = this.GetItems()[b];

                if (item.IsFolder)
                    this.NavigateTo(item.Path);
                
            });

            // Only file rows are reported as enabled. Folder rows, invalid indices and an empty
            // list give false.
            this.SetRowEnabledRule(this.IsFileRow);

            this.SetEmptyAction(this.OnEmptyAction);
            this.SetCopyHandler(this.OnCopy);
            this.SetPasteAction(this.OnPasteAction);
            this.SetRowContextMenuProvider(this.GetRowContextMenu);
            this.SetCellWidthProvider(this.GetCellWidth);
            // SaveSelection on refresh and RestoreSelection on load form a pair that keeps the
            // selection across a reload of the rows. ListAsync calls the same pair directly.
            this.SetRefreshAction(this.SaveSelection);
            this.SetLoadedAction(this.RestoreSelection);
            }

        public ILocation Location
            {
            get { return this.location; }

            set { this.location = value; }
            }
        
        public Stack<PartitionLocation> GetNavigationStack() => this.navigationStack;
        private void SetNavigationStack(Stack<PartitionLocation> b) => this.navigationStack = b;

        public ContextMenu GetFileContextMenu()        => this.fileContextMenu;
        public void     SetFileContextMenu(ContextMenu b) => this.fileContextMenu = b;

        public ContextMenu GetFolderContextMenu()        => this.folderContextMenu;
        public void     SetFolderContextMenu(ContextMenu b) => this.folderContextMenu = b;

        /// <summary>
        /// Returns false when there is no location or its path is null or empty.
        /// </summary>
        public bool CanGoUp() => this.Location != null && !string.IsNullOrEmpty(this.Location.Path);

        /// <summary>
        /// Records the current path, without its partition, so GoBackAsync can return to it.
        /// GoingUp is raised before the location moves, and LocationChanged is raised after GoUp
        /// finishes. No listing is started here.
        /// </summary>
        public async Task GoUpAsync()
            {
            if (!this.CanGoUp())
                return;

            this.GetNavigationStack().Push(new PartitionLocation(this.Location.Path));
            this.RaiseGoingUp(EventArgs.Empty);

            await this.Location.GoUp(CancellationToken.None);
            this.RaiseLocationChanged(EventArgs.Empty);
            }

        /// <summary>
        /// Moves to path b within the current partition. It focuses the grid, pushes the old path
        /// for GoBackAsync, sets the new path synchronously and raises LocationChanged, without
        /// listing.
        /// </summary>
        public void NavigateTo(string b)
            {
            this.FocusGrid();

            this.GetNavigationStack().Push(new PartitionLocation(this.Location.Path));
            this.Location.Path = b;

            this.RaiseLocationChanged(EventArgs.Empty);
            }

        /// <summary>
        /// Switches to partition b, and a null b is ignored. The old partition and path are pushed
        /// only when a partition was already set, so the first choice leaves no back entry.
        /// Example: from partition P at path "docs", switching to Q pushes (P, "docs"), and
        /// GoBackAsync later returns there.
        /// </summary>
        public async Task ChangePartitionAsync(Partition b)
            {
            if (b != null)
                {
                if (this.Location.Partition != null)
                    this.GetNavigationStack().Push(new PartitionLocation(this.Location.Partition, this.Location.Path));

                await this.Location.ChangePartition(b, CancellationToken.None);

                this.RaiseLocationChanged(EventArgs.Empty);
                }
            }
        
        /// <summary>
        /// Works like ChangePartitionAsync, but also passes path d to the location in the same
        /// call.
        /// </summary>
        public async Task ChangePartitionAndPathAsync(Partition b, string d)
            {
            if (b != null)
                {
                if (this.Location.Partition != null)
                    this.GetNavigationStack().Push(new PartitionLocation(this.Location.Partition, this.Location.Path));

                await this.Location.ChangePartitionAndPath(b, d, CancellationToken.None);

                this.RaiseLocationChanged(EventArgs.Empty);
                }
            }

        public bool CanGoBack() => !CollectionUtil.IsEnumerableNullOrEmpty(this.GetNavigationStack());

        /// <summary>
        /// Pops the newest history entry and restores it. Going back pushes nothing, so the history
        /// shrinks by one. Entries with a partition go through ChangePartitionAndPath, and
        /// path-only entries just set the path in the current partition. Returns the entry's
        /// partition, or null when the history was empty or the entry had no partition.
        /// </summary>
        public async Task<Partition> GoBackAsync()
            {
            if (!this.CanGoBack())
                return null;

            PartitionLocation entry = this.GetNavigationStack().Pop();

            // A null entry has already been popped, so it is consumed without any navigation.
            if (entry == null)
                return null;

            if (entry.GetPartition() != null)
                {
                await this.Location.ChangePartitionAndPath
                                  (entry.GetPartition(), entry.GetPath(), CancellationToken.None);
                }
            else
                this.Location.Path = entry.GetPath();

            this.RaiseLocationChanged(EventArgs.Empty);

            return entry.GetPartition();
            }

        /// <summary>
        /// Returns false for an empty list or an out-of-range index, so the rule never indexes past
        /// the list.
        /// </summary>
        private bool IsFileRow(int b)
            {
            if (CollectionUtil.IsListNullOrEmpty(this.GetItems()))
                return false;

            if (!NumberUtil.IsBetween(b, 0, this.GetItems().Count - 1, true, true))
                return false;

            return !this.GetItems()[b].IsFolder;
            }

        /// <summary>
        /// The grid's empty action is reported to subscribers as Refreshed.
        /// </summary>
        private void OnEmptyAction()
            {
            this.RaiseRefreshed(EventArgs.Empty);
            }

        /// <summary>
        /// Adds the selected paths as a FileDrop list only for local locations; for other locations
        /// b keeps whatever the grid put into it. DragData is raised in both cases, and handlers
        /// receive this same DataObject.
        /// </summary>
        private void OnCopy(DataObject b)
            {
            if (this.Location.LocationType == LocationType.Local)
                b.SetData(DataFormats.FileDrop, this.GetSelectedPaths().ToArray());

            this.RaiseDragData(new ObjectEventArgs<DataObject>(b));
            }

        /// <summary>
        /// A paste only raises SelectionChanged; the view changes no items itself.
        /// </summary>
        private void OnPasteAction()
            {
            this.RaiseSelectionChanged(EventArgs.Empty);
            }

        /// <summary>
        /// File rows get the file menu and folder rows get the folder menu. An empty list or an
        /// invalid index returns null.
        /// </summary>
        private ContextMenu GetRowContextMenu(int b)
            {
            if (CollectionUtil.IsListNullOrEmpty(this.GetItems()))
                return null;

            if (!NumberUtil.IsBetween(b, 0, this.GetItems().Count - 1, true, true))
                return null;

            return !this.GetItems()[b].IsFolder ? this.GetFileContextMenu() : this.GetFolderContextMenu();
            }

        /// <summary>
        /// Hidden items get 0.3. Everything else, including invalid indices and an empty list, gets
        /// 1.0.
        /// </summary>
        private double GetCellWidth(int b)
            {
            if (CollectionUtil.IsListNullOrEmpty(this.GetItems()))
                return 1.0;

            if (!NumberUtil.IsBetween(b, 0, this.GetItems().Count - 1, true, true))
                return 1.0;

            return this.GetItems()[b].IsHidden ? 0.3 : 1.0;
            }

        /// <summary>
        /// The as cast yields null if the items source is null or of another type.
        /// </summary>
        public List<FileListItem> GetItems() => this.GetItemsSource() as List<FileListItem>;
        public void SetItems(List<FileListItem> b) => this.SetItemsSource(b);

        /// <summary>
        /// True only when exactly one item is selected and it is a folder. The emptiness check runs
        /// first, so Count and First are never used on an empty selection.
        /// </summary>
        public bool IsSingleFolderSelected() => !CollectionUtil.IsEnumerableNullOrEmpty(this.GetSelectedItems()) && this.GetSelectedItems().Count              == 1         &&
                                           ((FileListItem) this.GetSelectedItems().First())
                                           .IsFolder;

        /// <summary>
        /// Mirror of IsSingleFolderSelected: true only when exactly one item is selected and it is
        /// a file.
        /// </summary>
        public bool IsSingleFileSelected() => !CollectionUtil.IsEnumerableNullOrEmpty(this.GetSelectedItems())         &&
                             this.GetSelectedItems().Count == 1                                         &&
                             !((FileListItem) this.GetSelectedItems().First()).IsFolder;

        /// <summary>
        /// An empty selection gives false, so true means at least one item is selected and every
        /// selected item is a file.
        /// </summary>
        public bool HasNoFolderSelected()
            {
            if (CollectionUtil.IsEnumerableNullOrEmpty(this.GetSelectedItems()))
                return false;

            return !this.GetSelectedItems().Any(selected => ((FileListItem) selected).IsFolder);
            }

        /// <summary>
        /// With zero rows the result is 0 and the selection is not read. Otherwise the selected
        /// items are cast to FileListItem and the folders counted.
        /// </summary>
        public int CountSelectedFolders()
            {
            if (this.GetRowCount() <= 0)
                return 0;

            return this.GetSelectedItems().Cast<FileListItem>().Count(p =>
                                          p.IsFolder);
            }

        public int CountSelectedFiles()
            {
            if (this.GetRowCount() <= 0)
                return 0;

            return this.GetSelectedItems().Cast<FileListItem>().Count(p =>
                                          !p.IsFolder);
            }

        public FileListItem GetSingleSelectedFolder()
            {
            if (!this.IsSingleFolderSelected())
                return null;

            return (FileListItem) this.GetSelectedItems().First();
            }

        public FileListItem GetSingleSelectedFile()
            {
            if (!this.IsSingleFileSelected())
                return null;

            return (FileListItem) this.GetSelectedItems().First();
            }

        /// <summary>
        /// Returns the single selected item, file or folder. A selection of zero or several items
        /// gives null.
        /// </summary>
        public FileListItem GetSingleSelectedItem()
            {
            if (!this.IsSingleFileSelected() && !this.IsSingleFolderSelected())
                return null;

            return (FileListItem) this.GetSelectedItems().First();
            }

        public bool GetIsBusy() => this.isBusy;
        private void SetIsBusy(bool b) => this.isBusy = b;

        /// <summary>Called when the BrowserView is requested to list the contents of its current path.</summary>
        public async Task<bool> ListAsync()
            {
            // The source is created before the old listing is cancelled, so this call can later
            // compare it with the field to learn whether it is still the newest listing.
            var cancellation = new CancellationTokenSource();
            try
                {
                // Cancels any listing still running. If that listing's List call honours its
                // token, the call ends in the OperationCanceledException branch.
                this.CancelListing();
                this.SetIsBusy(true);
                this.RaiseListingStarted(EventArgs.Empty);

                // The selection is captured before the rows are replaced, because SetItems below
                // swaps the list that the selection refers to.
                this.SaveSelection();

                List<FileListItem> items = new List<FileListItem>();

                this.listingCancellation = cancellation;

                // This call's token is passed on, so cancellation by a newer ListAsync surfaces
                // here as OperationCanceledException.
                ListCloudFilesResult result =
                    await this.Location.List(this.listingCancellation.Token);

                // Folders are added before files, and each group keeps the order in which the
                // location returned it.
                foreach (CloudFolderInfo folder in result.Folders)
                    {
                    FileListItem item = FileListItem.FromFolder(folder);

                    items.Add(item);
                    }

                foreach (CloudFileInfo file in result.Files)
                    {
                    FileListItem item = FileListItem.FromFile(file);

                    items.Add(item);
                    }

                this.SetItems(items);

                // Reselects the rows whose (Id, IsFolder) pair was saved. Items that are missing
                // from the new listing drop out of the selection.
                this.RestoreSelection();

                // If something was reselected, the grid's selection is reset; otherwise only the
                // layout is invalidated.
                if (this.grid.GetSelectedItem() != null)
                    this.ResetSelection();
                else
                    this.InvalidateLayout();

                // Busy is cleared and ListingCompleted is raised only after the rows and selection
                // are in place, so subscribers see the final state.
                this.SetIsBusy(false);
                this.RaiseListingCompleted(EventArgs.Empty);

                return true;
                }
            catch (OperationCanceledException)
                {
                // Only the most recent listing resets the busy state; a newer listing has replaced
                // the token source and stays in charge of it.
                if (this.listingCancellation == cancellation)
                    {
                    this.SetIsBusy(false);
                    this.RaiseListingCompleted(EventArgs.Empty);
                    }

                return false;
                }
            catch (Exception ex)
                {
                // Any other failure empties both the selection and the rows, clears busy and
                // raises ListingFailed with the exception. ListingCompleted is not raised on this
                // path, and the result is false.
                this.GetSelectedItems().Clear();
                this.SetItems(new List<FileListItem>());

                this.SetIsBusy(false);
                this.RaiseListingFailed(new ExceptionEventArgs(ex));

                return false;
                }
            }

        public void CancelListing()
            {
            // Does nothing when no listing has started yet. The source is neither replaced nor
            // disposed here, so the running ListAsync still treats it as its own.
            this.listingCancellation?.Cancel();
            }

        private void SaveSelection()
            {
            // Replaces any earlier snapshot, so an empty selection produces an empty set instead
            // of keeping old entries.
            this.savedSelection = new HashSet<Tuple<string, bool>>();

            foreach (FileListItem item in this.GetSelectedItems().Cast<FileListItem>())
                {
                this.savedSelection.Add(new Tuple<string, bool>(item.Id, item.IsFolder));
                }
            }

        public void RestoreSelection()
            {
            // Clears the selection, then selects each row whose (Id, IsFolder) pair is in the
            // snapshot. Example: the snapshot {("a", true)} selects a folder with Id "a" but not a
            // file with Id "a". With no snapshot yet, the selection simply stays empty.
            this.GetSelectedItems().Clear();

            if (this.savedSelection != null)
                {
                for (int i = 0; i <= this.GetItems().Count - 1; i++)
                    {
                    if (this.savedSelection.Contains(new Tuple<string, bool>(this.GetItems()[i].Id, this.GetItems()[i].IsFolder)))
                        this.GetSelectedItems().Add(this.GetItems()[i]);
                    }
                }
            }

        /// <summary>
        /// Folders are skipped, and each name includes its extension.
        /// </summary>
        public List<string> GetSelectedFileNames()
            {
            List<string> files = new List<string>();

            foreach (FileListItem item in this.GetSelectedItems().Cast<FileListItem>())
                {
                if (!item.IsFolder)
                    files.Add(item.NameWithExtension);
                }

            return files;
            }

        /// <summary>
        /// Works like GetSelectedFileNames, but returns each selected file's Path.
        /// </summary>
        public List<string> GetSelectedFilePaths()
            {
            List<string> files = new List<string>();

            foreach (FileListItem item in this.GetSelectedItems().Cast<FileListItem>())
                {
                if (!item.IsFolder)
                    files.Add(item.Path);
                }

            return files;
            }

        /// <summary>
        /// Gives the folder's Name only when exactly one folder is selected, otherwise an empty
        /// string.
        /// </summary>
        public string GetSelectedItemName() => this.IsSingleFolderSelected() ? this.GetSingleSelectedFolder().Name : string.Empty;

        /// <summary>
        /// Paths of all selected items, folders included, in selection order. OnCopy puts these
        /// into the FileDrop list.
        /// </summary>
        public List<string> GetSelectedPaths()
            {
            List<string> files = new List<string>();

            foreach (FileListItem item in this.GetSelectedItems().Cast<FileListItem>())
                {
                files.Add(item.Path);
                }

            return files;
            }

        /// <summary>
        /// Clears the selection and selects the item whose NameWithExtension equals b, ignoring
        /// case; with no match nothing stays selected. SingleOrDefault throws
        /// InvalidOperationException if two items match, for example names that differ only in
        /// case. A null or empty item list leaves the selection untouched.
        /// </summary>
        public void SelectItemByName(string b)
            {
            if (!CollectionUtil.IsListNullOrEmpty(this.GetItems()))
                {
                this.GetSelectedItems().Clear();

                FileListItem item = this.GetItems().SingleOrDefault(p => StringUtil.AreStringsEqualCaseInsensitive(
                                                                     p.NameWithExtension, b));

                if (item != null)
                    this.SelectItem(item);
                }
            }

        public void AddLocationChangedHandler(EventHandler b)
            {
            // Adds b without a lock. It reads the current delegate, builds the combined one, and
            // stores it only if the field still holds what was read; if another thread changed the
            // field meanwhile, the loop retries with the newer value. The other add and remove
            // methods and the event accessors below use the same loop.
            EventHandler r, r0 = this.locationChanged;
            do
                {
                r = r0;

                EventHandler r1 = (EventHandler) Delegate.Combine(r, b);
                r0 = Interlocked.CompareExchange(ref this.locationChanged, r1, r);
                }
            while (r0 != r);
            }

        public void RemoveLocationChangedHandler(EventHandler b)
            {
            EventHandler r, r0 = this.locationChanged;
            do
                {
                r = r0;

                // Delegate.Remove takes out the last matching occurrence of b. Removing a handler
                // that is not present leaves the list unchanged.
                EventHandler r1 = (EventHandler) Delegate.Remove(r, b);
                r0 = Interlocked.CompareExchange(ref this.locationChanged, r1, r);
                }
            while (r0 != r);
            }

        public void AddRefreshedHandler(EventHandler b)
            {
            EventHandler r, r0 = this.refreshed;
            do
                {
                r = r0;

                EventHandler r1 = (EventHandler) Delegate.Combine(r, b);
                r0 = Interlocked.CompareExchange(ref this.refreshed, r1, r);
                }
            while (r0 != r);
            }

        public void RemoveRefreshedHandler(EventHandler b)
            {
            EventHandler r, r0 = this.refreshed;
            do
                {
                r = r0;

                EventHandler r1 = (EventHandler) Delegate.Remove(r, b);
                r0 = Interlocked.CompareExchange(ref this.refreshed, r1, r);
                }
            while (r0 != r);
            }

        /// <summary>
        /// Raised by ListAsync before the location is asked for its contents.
        /// </summary>
        public event EventHandler ListingStarted
            {
            add
                {
                EventHandler r, r0 = this.listingStarted;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Combine(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingStarted, r1, r);
                    }
                while (r0 != r);
                }
            remove
                {
                EventHandler r, r0 = this.listingStarted;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Remove(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingStarted, r1, r);
                    }
                while (r0 != r);
                }
            }

        /// <summary>
        /// Raised after a successful listing, or after a cancelled listing that is still the
        /// newest. It is not raised when a listing fails.
        /// </summary>
        public event EventHandler ListingCompleted
            {
            add
                {
                EventHandler r, r0 = this.listingCompleted;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Combine(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingCompleted, r1, r);
                    }
                while (r0 != r);
                }
            remove
                {
                EventHandler r, r0 = this.listingCompleted;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Remove(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingCompleted, r1, r);
                    }
                while (r0 != r);
                }
            }

        /// <summary>
        /// Raised with the exception when a listing fails for any reason other than cancellation.
        /// </summary>
        public event ErrorOccurredHandler ListingFailed
            {
            add
                {
                ErrorOccurredHandler r, r0 = this.listingFailed;
                do
                    {
                    r = r0;

                    ErrorOccurredHandler r1 = (ErrorOccurredHandler) Delegate.Combine(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingFailed, r1, r);
                    }
                while (r0 != r);
                }
            remove
                {
                ErrorOccurredHandler r, r0 = this.listingFailed;
                do
                    {
                    r = r0;

                    ErrorOccurredHandler r1 = (ErrorOccurredHandler) Delegate.Remove(r, value);
                    r0              = Interlocked.CompareExchange(ref this.listingFailed, r1, r);
                    }
                while (r0 != r);
                }
            }

        /// <summary>
        /// Handlers receive the DataObject prepared by OnCopy.
        /// </summary>
        public void AddDragDataHandler(ObjectEventHandler<DataObject> b)
            {
            ObjectEventHandler<DataObject> r, r0 = this.dragData;
            do
                {
                r = r0;

                ObjectEventHandler<DataObject> r1 = (ObjectEventHandler<DataObject>) Delegate.Combine(r, b);
                r0 = Interlocked.CompareExchange(ref this.dragData, r1, r);
                }
            while (r0 != r);
            }

        public void RemoveDragDataHandler(ObjectEventHandler<DataObject> b)
            {
            ObjectEventHandler<DataObject> r, r0 = this.dragData;
            do
                {
                r = r0;

                ObjectEventHandler<DataObject> r1 = (ObjectEventHandler<DataObject>) Delegate.Remove(r, b);
                r0 = Interlocked.CompareExchange(ref this.dragData, r1, r);
                }
            while (r0 != r);
            }

        public void AddSelectionChangedHandler(EventHandler b)
            {
            EventHandler r, r0 = this.selectionChanged;
            do
                {
                r = r0;

                EventHandler r1 = (EventHandler) Delegate.Combine(r, b);
                r0 = Interlocked.CompareExchange(ref this.selectionChanged, r1, r);
                }
            while (r0 != r);
            }

        public void RemoveSelectionChangedHandler(EventHandler b)
            {
            EventHandler r, r0 = this.selectionChanged;
            do
                {
                r = r0;

                EventHandler r1 = (EventHandler) Delegate.Remove(r, b);
                r0 = Interlocked.CompareExchange(ref this.selectionChanged, r1, r);
                }
            while (r0 != r);
            }

        /// <summary>
        /// Raised by GoUpAsync after the current path is pushed, but before the location moves up.
        /// </summary>
        public event EventHandler GoingUp
            {
            add
                {
                EventHandler r, r0 = this.goingUp;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Combine(r, value);
                    r0              = Interlocked.CompareExchange(ref this.goingUp, r1, r);
                    }
                while (r0 != r);
                }
            remove
                {
                EventHandler r, r0 = this.goingUp;
                do
                    {
                    r = r0;

                    EventHandler r1 = (EventHandler) Delegate.Remove(r, value);
                    r0              = Interlocked.CompareExchange(ref this.goingUp, r1, r);
                    }
                while (r0 != r);
                }
            }

        /// <summary>
        /// Each Raise method reads its delegate field only once through ?., so a handler removed on
        /// another thread between the check and the call cannot lead to a call on null. With no
        /// handlers, nothing happens.
        /// </summary>
        protected void RaiseLocationChanged(EventArgs b) => this.locationChanged?.Invoke(this, b);
        protected void RaiseRefreshed(EventArgs b) => this.refreshed?.Invoke(this, b);
        protected void RaiseListingStarted(EventArgs b) => this.listingStarted?.Invoke(this, b);
        protected void RaiseListingCompleted(EventArgs b) => this.listingCompleted?.Invoke(this, b);
        protected void RaiseListingFailed(ExceptionEventArgs b)       => this.listingFailed?.Invoke(this, b);

        protected void RaiseDragData(ObjectEventArgs<DataObject> b) => this.dragData?.Invoke(this, b);
        protected void RaiseSelectionChanged(EventArgs b) => this.selectionChanged?.Invoke(this, b);
        protected void RaiseGoingUp(EventArgs b) => this.goingUp?.Invoke(this, b);
        }
}
