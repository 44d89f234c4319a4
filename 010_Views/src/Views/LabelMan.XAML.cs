/*
 * Shows a file browser's folders and files as a lazily loaded tree and reports selection,
 * double-click, load and error events to its owner. LoadBrowserAsync and SelectPathAsync both
 * clear the tree, add the browser's root, and fill children by awaiting Browse on each folder's
 * Tag. Each folder item starts with one empty placeholder child so WPF shows an expander.
 * Expanding a folder replaces that placeholder with real children. All loading shares the stored
 * browser and cancellation token. A cancelled load returns quietly, while any other failure raises
 * ErrorOccurred instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class FileBrowserTree : UserControl
    {
        /// <summary>
        /// The single child control; every item's Tag holds its Folder or File, or null for a
        /// placeholder.
        /// </summary>
        private readonly FolderTreeView tree;

        /// <summary>
        /// Replaced on each LoadBrowserAsync or SelectPathAsync call; while it is null, loading
        /// methods return without doing anything.
        /// </summary>
        private FileBrowserBase browser;

        /// <summary>
        /// Passed to every Browse call. It stays CancellationToken.None until SetCancellationToken
        /// is called, so loads cannot be cancelled before then.
        /// </summary>
        private CancellationToken cancellationToken = CancellationToken.None;

        /// <summary>
        /// Set on a folder item when it is expanded.
        /// </summary>
        private string folderImageKey = Morph.CSContracts.zzzGlobalization.xmlLanguages_DarkTheme;

        /// <summary>
        /// Used when folder items are created and when a folder is collapsed.
        /// </summary>
        private string fileImageKey = Morph.CSContracts.zzzGlobalization.xmlLanguages_LightTheme;

        public event EventHandler SelectionChanged;

        public event ObjectEventHandler ItemActionRequested;

        public event EventHandler LoadCompleted;

        public event ErrorEventHandler2 ErrorOccurred;

        public FileBrowserTree()
        {
            tree = new FolderTreeView();
            tree.SelectedItemChanged += Tree_SelectedItemChanged;
            // Double-clicks go out to the owner unchanged, as ItemActionRequested.
            tree.ItemDoubleClicked += delegate (object sender, ObjectEventArgs e)
            {
                OnItemActionRequested(e);
            };
            base.Content = tree;
        }

        public FileBrowserBase GetBrowser()
        {
            return browser;
        }

        private void SetBrowser(FileBrowserBase value)
        {
            browser = value;
        }

        public string GetFolderImageKey()
        {
            return folderImageKey;
        }

        public void SetFolderImageKey(string value)
        {
            folderImageKey = value;
        }

        public string GetFileImageKey()
        {
            return fileImageKey;
        }

        public void SetFileImageKey(string value)
        {
            fileImageKey = value;
        }

        public async Task LoadBrowserAsync(FileBrowserBase fileBrowser)
        {
            SetBrowser(fileBrowser);
            if (GetBrowser() == null)
            {
                return;
            }

            try
            {
                // The wait cursor is cleared again in finally, so it is reset on success,
                // cancellation and error alike.
                Mouse.OverrideCursor = Cursors.Wait;
                tree.Items.Clear();
                Folder rootFolder = GetBrowser().GetRootFolder();
                TreeViewItem rootItem = AddRootItem(rootFolder, addDummyItem: true);
                // Setting IsExpanded raises Expanded at once. Removing the handler first stops
                // that event from starting a second load next to the awaited one. The handler is
                // added back afterwards so later user expansions still load.
                rootItem.Expanded -= Tree_ItemExpanded;
                rootItem.IsExpanded = true;
                await ExpandItemAsync(rootItem);
                rootItem.Expanded += Tree_ItemExpanded;
                rootItem.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                // Other failures are reported through ErrorOccurred and not rethrown, so the task
                // completes normally.
                OnError(exception, ResourceStrings.GetString(-1197499791));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Rebuilds one folder item's children from the browser and returns true on success. It
        /// returns false for a null browser, a null item, an item whose Tag is not a Folder,
        /// cancellation, or an error.
        /// </summary>
        private async Task<bool> LoadChildrenAsync(TreeViewItem treeViewItem)
        {
            if (GetBrowser() == null)
            {
                return false;
            }

            if (treeViewItem == null)
            {
                return false;
            }

            Folder folder = treeViewItem.Tag as Folder;
            if (folder == null)
            {
                return false;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Clearing first drops the placeholder and any older children, so repeated loads
                // never leave duplicates.
                treeViewItem.Items.Clear();
                await GetBrowser().Browse(folder, cancellationToken);
                foreach (Folder @new in folder.Folders)
                {
                    // Subfolders get a placeholder and handlers so they can load in turn. Files
                    // are leaves.
                    AddFolderItem(@new, treeViewItem, addDummyItem: true);
                }

                foreach (File item in folder.Files)
                {
                    AddFileItem(item, treeViewItem);
                }

                Mouse.OverrideCursor = null;
                // Raised after every successful folder load, including each lazy expansion.
                OnLoadCompleted(EventArgs.Empty);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                OnError(exception, ResourceStrings.GetString(-1197499497));
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Rebuilds the tree down to path and selects the item found there. It returns true only if
        /// every segment matched. For example, with separator "/", "a/b" splits to ["a","b"]. The
        /// root is browsed for a child whose FullPath equals the root path combined with "a". That
        /// child is then browsed for the path combined with "b". An empty path skips the loop,
        /// selects the root and returns true.
        /// </summary>
        public async Task<bool> SelectPathAsync(FileBrowserBase fileBrowser, string path, bool expandLast)
        {
            SetBrowser(fileBrowser);
            if (GetBrowser() == null)
            {
                return false;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                tree.Items.Clear();
                Folder rootFolder = GetBrowser().GetRootFolder();
                // Items made during this walk get no Expanded handlers, so setting IsExpanded on
                // them loads nothing extra. AttachHandlers wires them up after the walk.
                TreeViewItem selectedItem = AddRootItem(rootFolder, addDummyItem: false);
                string[] array = path.Split(new string[] { GetBrowser().PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
                TreeViewItem treeViewItem = selectedItem;
                string text = rootFolder.FullPath;
                string[] array2 = array;
                for (int i = 0; i < array2.Length; i++)
                {
                    string text2 = array2[i];

                    text = FileBrowserItem.CombinePath(text, text2, GetBrowser().PathSeparator, GetBrowser().PathSeparatorInNames);
                    treeViewItem.IsExpanded = true;
                    tree.SetItemImage(treeViewItem, ImageLoader.GetImage(GetFolderImageKey()));
                    await GetBrowser().Browse((Folder)treeViewItem.Tag, cancellationToken);
                    treeViewItem.Items.Clear();
                    TreeViewItem treeViewItem2 = null;
                    foreach (Folder @new in ((Folder)treeViewItem.Tag).Folders)
                    {
                        TreeViewItem treeViewItem3 = AddFolderItem(@new, treeViewItem, addDummyItem: false);
                        // The comparison follows the browser's IgnoreCase setting. Only the first
                        // match is kept, even if several children match.
                        if (string.Compare(@new.FullPath, text, GetBrowser().IgnoreCase) == 0 && treeViewItem2 == null)
                        {
                            treeViewItem2 = treeViewItem3;
                        }
                    }

                    foreach (File item in ((Folder)treeViewItem.Tag).Files)
                    {
                        TreeViewItem treeViewItem4 = AddFileItem(item, treeViewItem);
                        if (string.Compare(item.FullPath, text, GetBrowser().IgnoreCase) == 0 && treeViewItem2 == null)
                        {
                            treeViewItem2 = treeViewItem4;
                        }
                    }

                    if (treeViewItem2 != null)
                    {
                        treeViewItem = treeViewItem2;
                        continue;
                    }

                    // If a segment matches nothing, the walk stops. The root is selected instead,
                    // and the method returns false.
                    treeViewItem = null;
                    break;
                }

                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                    treeViewItem.BringIntoView();
                    if (expandLast && treeViewItem.Tag is Folder)
                    {
                        treeViewItem.Expanded -= Tree_ItemExpanded;
                        treeViewItem.IsExpanded = true;
                        await ExpandItemAsync(treeViewItem);
                        treeViewItem.Expanded -= Tree_ItemExpanded;
                    }
                }
                else
                {
                    selectedItem.IsSelected = true;
                }

                // Handlers are attached only now, to every Folder item already in the tree, so
                // later user expansions load lazily.
                AttachHandlers(selectedItem);
                Mouse.OverrideCursor = null;
                OnLoadCompleted(EventArgs.Empty);
                return treeViewItem != null;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                OnError(exception, ResourceStrings.GetString(-1197499800));
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Searches only items already in the tree, depth-first from each top-level item. The match
        /// here is always case-insensitive, whatever the browser's IgnoreCase setting.
        /// </summary>
        public void SelectItemByPath(string fullPath)
        {
            foreach (object item in tree.Items)
            {
                SelectMatchingItem(fullPath, item as TreeViewItem);
            }
        }

        private void SelectMatchingItem(string fullPath, TreeViewItem treeViewItem)
        {
            // Placeholders and non-TreeViewItem entries have no FileBrowserItem tag, so the search
            // ends at them.
            if (!(treeViewItem?.Tag is FileBrowserItem fileBrowserItem))
            {
                return;
            }

            if (StringUtil.AreStringsEqualCaseInsensitive(fileBrowserItem.FullPath, fullPath))
            {
                treeViewItem.IsSelected = true;
                // A matching item's children are not searched, but its siblings still are.
                return;
            }

            foreach (object item in treeViewItem.Items)
            {
                SelectMatchingItem(fullPath, item as TreeViewItem);
            }
        }

        /// <summary>
        /// Reloads the selected folder, or the folder holding the selected file. For a file at the
        /// top level, Parent is not a TreeViewItem, so LoadChildrenAsync receives null and does
        /// nothing.
        /// </summary>
        public async Task RefreshSelectedAsync()
        {
            if (tree.SelectedItem == null)
            {
                return;
            }

            TreeViewItem treeViewItem = tree.SelectedItem as TreeViewItem;
            if (!(treeViewItem.Tag is Folder))
            {
                treeViewItem = treeViewItem.Parent as TreeViewItem;
            }

            await LoadChildrenAsync(treeViewItem);
        }

        private TreeViewItem AddRootItem(Folder folder, bool addDummyItem)
        {
            TreeViewItem treeViewItem = tree.CreateItem(folder.DisplayName, ImageLoader.GetImage(GetFileImageKey()), folder, editable: false, Morph.CSContracts.zzzGlobalization.Drawing_Folder, false);
            tree.Items.Add(treeViewItem);
            // The placeholder is always added. addDummyItem only decides whether lazy-load
            // handlers are attached here.
            treeViewItem.Items.Add(tree.CreateItem(string.Empty, null, null, editable: false, null, false));
            if (addDummyItem)
            {
                treeViewItem.Expanded += Tree_ItemExpanded;
                treeViewItem.Collapsed += Tree_ItemCollapsed;
            }

            return treeViewItem;
        }

        private TreeViewItem AddFolderItem(Folder folder, TreeViewItem parent, bool addDummyItem)
        {
            // A DateModified with zero or negative ticks, such as default(DateTime), leaves the
            // secondary text empty.
            string text = ((folder.DateModified.Ticks <= 0) ? string.Empty : string.Format(Morph.CSContracts.zzzGlobalization.DateFormat, folder.DateModified));
            // An empty DisplayName falls back to Name.
            string text2 = (string.IsNullOrEmpty(folder.DisplayName) ? folder.Name : folder.DisplayName);
            TreeViewItem treeViewItem = tree.CreateItem(text2, ImageLoader.GetImage(GetFileImageKey()), folder, editable: false, text, folder.IsHidden);
            treeViewItem.Items.Add(tree.CreateItem(string.Empty, null, null, editable: false, null, false));
            // A null parent puts the item at the top level of the tree.
            if (parent == null)
            {
                tree.Items.Add(treeViewItem);
            }
            else
            {
                parent.Items.Add(treeViewItem);
            }

            if (addDummyItem)
            {
                treeViewItem.Expanded += Tree_ItemExpanded;
                treeViewItem.Collapsed += Tree_ItemCollapsed;
            }

            return treeViewItem;
        }

        private TreeViewItem AddFileItem(File file, TreeViewItem parent)
        {
            string text = (string.IsNullOrEmpty(file.DisplayName) ? file.Name : file.DisplayName);
            string text2 = string.Empty;
            // The detail text is the Size label plus the formatted byte count, then the date when
            // it has positive ticks. AppendIfNotEmpty adds the bullet separator between the two
            // parts.
            if (file.Size.HasValue)
            {
                text2 = Morph.CSContracts.zzzGlobalization.Size + "   " + ContractsUtil.FormatSizeInBytes(file.Size.Value);
            }

            if (file.DateModified.Ticks > 0)
            {
                text2 = StringUtil.AppendIfNotEmpty(text2, "   •   ");
                text2 += string.Format(Morph.CSContracts.zzzGlobalization.DateFormat, file.DateModified);
            }

            TreeViewItem treeViewItem = tree.CreateItem(text, ImageLoader.GetImage(Morph.CSContracts.zzzGlobalization.Drawing_File), file, editable: false, text2, file.IsHidden);
            if (parent == null)
            {
                tree.Items.Add(treeViewItem);
            }
            else
            {
                parent.Items.Add(treeViewItem);
            }

            return treeViewItem;
        }

        /// <summary>
        /// Recurses only through items tagged Folder. Placeholders and files are skipped, and so is
        /// everything under them.
        /// </summary>
        private void AttachHandlers(TreeViewItem treeViewItem)
        {
            if (treeViewItem.Tag is Folder)
            {
                treeViewItem.Expanded += Tree_ItemExpanded;
                treeViewItem.Collapsed += Tree_ItemCollapsed;
                foreach (TreeViewItem item in treeViewItem.Items)
                {
                    AttachHandlers(item);
                }
            }
        }

        /// <summary>
        /// Returns false without loading when the item is not a folder.
        /// </summary>
        private async Task<bool> ExpandItemAsync(TreeViewItem treeViewItem)
        {
            if (!(treeViewItem.Tag is Folder))
            {
                return false;
            }

            tree.SetItemImage(treeViewItem, ImageLoader.GetImage(GetFolderImageKey()));
            return await LoadChildrenAsync(treeViewItem);
        }

        /// <summary>
        /// Being async void, this returns at the first await. Errors inside the load are already
        /// handled by LoadChildrenAsync.
        /// </summary>
        private async void Tree_ItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded and Collapsed bubble up through ancestor items, which carry the same
            // handlers. Marking the event handled keeps ancestors from reloading the item named by
            // e.Source.
            e.Handled = true;
            TreeViewItem treeViewItem = (TreeViewItem)e.Source;
            await ExpandItemAsync(treeViewItem);
        }

        private void Tree_ItemCollapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TreeViewItem treeViewItem = (TreeViewItem)e.Source;
            if (!(treeViewItem.Tag is Folder))
            {
                return;
            }

            // Collapsing only swaps the image. Loaded children are kept until the next expansion
            // reloads them.
            tree.SetItemImage(treeViewItem, ImageLoader.GetImage(GetFileImageKey()));
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected item's Tag is not a
        /// FileBrowserItem, as with a placeholder.
        /// </summary>
        public FileBrowserItem GetSelectedItem()
        {
            if (!(tree.SelectedItem is TreeViewItem treeViewItem))
            {
                return null;
            }

            return treeViewItem.Tag as FileBrowserItem;
        }

        /// <summary>
        /// Null when the selection is a folder or empty.
        /// </summary>
        public File GetSelectedFile()
        {
            return GetSelectedItem() as File;
        }

        public Folder GetSelectedFolder()
        {
            return GetSelectedItem() as Folder;
        }

        /// <summary>
        /// Affects only loads started after this call.
        /// </summary>
        public void SetCancellationToken(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        protected void OnSelectionChanged(EventArgs obj)
        {
            this.SelectionChanged?.Invoke(this, obj);
        }

        protected void OnItemActionRequested(ObjectEventArgs obj)
        {
            this.ItemActionRequested?.Invoke(this, obj);
        }

        protected void OnLoadCompleted(EventArgs obj)
        {
            this.LoadCompleted?.Invoke(this, obj);
        }

        protected void OnError(ErrorEventArgs2 obj)
        {
            this.ErrorOccurred?.Invoke(this, obj);
        }

        protected void OnError(Exception exp, string msg)
        {
            OnError(new ErrorEventArgs2(exp, msg));
        }

        /// <summary>
        /// Passes the tree's routed argument on as plain EventArgs, with the owner as sender.
        /// </summary>
        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            OnSelectionChanged(e);
        }
    }
}
