/*
 * Shows a browser's folder hierarchy in a tree and loads each folder's contents only when that
 * folder is opened. Each folder node starts with one empty placeholder child so it can be
 * expanded. Opening it clears its children, calls Browse on the Folder held in the node's Tag, and
 * adds subfolder and file nodes. LoadRootAsync and SelectPathAsync both rebuild the whole tree.
 * SelectPathAsync walks a path with expand handlers left off, then attaches them at the end.
 * Exceptions caught during loading go to the Error event, and the wait cursor is cleared on
 * success and on failure.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class FolderTreePanel : UserControl
    {
        private ConnectorTreeView _treeView;
        /// <summary>
        /// Set by LoadRootAsync and SelectPathAsync; every load reads through it, and when it is
        /// null LoadChildrenAsync does nothing.
        /// </summary>
        private FileBrowserBase _browser;

        public event EventHandler SelectionChanged;

        public event ObjectEventHandler ObjectActivated;

        public event ErrorEventHandler2 Error;

        public FolderTreePanel()
        {
            _treeView = new ConnectorTreeView();
            // Tree selection and activation events are raised again with this panel as the sender.
            _treeView.SelectedItemChanged += (sender, args) => OnSelectionChanged(args);
            _treeView.ItemActivated += (sender, args) => OnObjectActivated(args);
            Content = _treeView;
        }

        public FileBrowserBase GetBrowser()
        {
            return _browser;
        }

        private void SetBrowser(FileBrowserBase browser)
        {
            _browser = browser;
        }

        public async Task LoadRootAsync(FileBrowserBase browser)
        {
            // The browser is stored even when null; in that case the method returns before
            // clearing the tree, so the old nodes stay visible.
            SetBrowser(browser);
            if (GetBrowser() == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _treeView.Items.Clear();
                Folder root = GetBrowser().GetRootFolder();
                TreeViewItem rootItem = AddRootFolder(root, true);
                // The handler is removed first so that setting IsExpanded does not start a second,
                // concurrent load through OnItemExpanded alongside the awaited one below.
                rootItem.Expanded -= OnItemExpanded;
                rootItem.IsExpanded = true;
                await ExpandItemAsync(rootItem);
                // The handler is added back, so collapsing and reopening the root reloads it.
                rootItem.Expanded += OnItemExpanded;
                rootItem.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ReportError(ex, StringTable.Lookup(1419730202));
            }
        }

        /// <summary>
        /// Replaces an item's children with freshly browsed contents. File nodes and placeholders
        /// have no Folder Tag, so they are ignored. The new subfolders get expand and collapse
        /// handlers.
        /// </summary>
        private async Task LoadChildrenAsync(TreeViewItem item)
        {
            if (GetBrowser() == null || item == null || !(item.Tag is Folder))
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Clearing removes the placeholder; if Browse then throws, the item is left with
                // no children.
                item.Items.Clear();
                Folder folder = (Folder)item.Tag;
                // Folders and Files are read only after Browse completes, so they reflect the
                // fetched contents.
                await GetBrowser().Browse(folder);
                foreach (Folder subFolder in folder.Folders)
                {
                    AddFolder(subFolder, item, true);
                }

                foreach (File file in folder.Files)
                {
                    AddFile(file, item);
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ReportError(ex, StringTable.Lookup(1419730296));
            }
        }

        /// <summary>
        /// Rebuilds the tree along one path and returns true only if every part matched. Example
        /// with separator "/" and path "a//b/": parts are ["a","b"]. The method expands the root,
        /// matches the child whose FullPath equals root+"a", then matches root+"a"+"b" within that
        /// child. An empty path yields no parts, so the root is selected and true is returned.
        /// </summary>
        public async Task<bool> SelectPathAsync(FileBrowserBase browser, string path)
        {
            SetBrowser(browser);
            if (GetBrowser() == null)
            {
                return false;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _treeView.Items.Clear();
                Folder root = GetBrowser().GetRootFolder();
                // Nodes are created without handlers so that the IsExpanded assignments in the
                // loop do not trigger loads of their own.
                TreeViewItem rootItem = AddRootFolder(root, false);
                string[] parts = path.Split(new string[] { GetBrowser().PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
                TreeViewItem current = rootItem;
                string currentPath = root.FullPath;
                foreach (string part in parts)
                {
                    currentPath = FileBrowserItem.CombinePath(currentPath, part, GetBrowser().PathSeparator);
                    current.IsExpanded = true;
                    // The expanded icon is set by hand because OnItemExpanded is not attached yet.
                    _treeView.SetItemIcon(current, AppServices.GetImage(StringTable.Lookup(1419665111)));
                    Folder folder = (Folder)current.Tag;
                    await GetBrowser().Browse(folder);
                    current.Items.Clear();
                    TreeViewItem match = null;
                    foreach (Folder subFolder in folder.Folders)
                    {
                        TreeViewItem folderItem = AddFolder(subFolder, current, false);
                        // Comparison uses the browser's case rule. Files are checked after
                        // folders, so if both match, the file node is kept.
                        if (string.Compare(subFolder.FullPath, currentPath, GetBrowser().IgnoreCase) == 0)
                        {
                            match = folderItem;
                        }
                    }

                    foreach (File file in folder.Files)
                    {
                        TreeViewItem fileItem = AddFile(file, current);
                        if (string.Compare(file.FullPath, currentPath, GetBrowser().IgnoreCase) == 0)
                        {
                            match = fileItem;
                        }
                    }

                    // With no match the walk stops; nodes loaded so far stay in the tree, the root
                    // gets selected and false is returned.
                    if (match == null)
                    {
                        current = null;
                        break;
                    }

                    current = match;
                }

                if (current != null)
                {
                    current.IsSelected = true;
                    current.BringIntoView();
                }
                else
                {
                    rootItem.IsSelected = true;
                }

                // Attaching handlers only now means later user expansions reload normally while
                // the walk itself caused no reloads.
                AttachFolderHandlers(rootItem);
                Mouse.OverrideCursor = null;
                return current != null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // After a failure, handlers are still attached to whatever part of the tree was
                // built, so it stays expandable.
                foreach (TreeViewItem treeItem in _treeView.Items)
                {
                    AttachFolderHandlers(treeItem);
                }

                ReportError(ex, StringTable.Lookup(1419730225));
                return false;
            }
        }

        /// <summary>
        /// Searches only nodes already loaded and loads nothing; matching ignores case regardless
        /// of the browser's IgnoreCase.
        /// </summary>
        public void SelectItemByPath(string path)
        {
            foreach (object item in _treeView.Items)
            {
                SelectItemByPath(path, item as TreeViewItem);
            }
        }

        private void SelectItemByPath(string path, TreeViewItem item)
        {
            if (item == null)
            {
                return;
            }

            FileBrowserItem browserItem = item.Tag as FileBrowserItem;
            // Placeholders have a null Tag, so the search stops there.
            if (browserItem == null)
            {
                return;
            }

            if (StringUtil.AreStringsEqualCaseInsensitive(browserItem.FullPath, path))
            {
                item.IsSelected = true;
                return;
            }

            // Children are searched only when this node did not match; sibling branches are still
            // searched either way.
            foreach (object child in item.Items)
            {
                SelectItemByPath(path, child as TreeViewItem);
            }
        }

        /// <summary>
        /// Reloads the selected folder, or the parent of a selected file, so the refreshed level
        /// contains the selection.
        /// </summary>
        public async Task RefreshSelectionAsync()
        {
            if (_treeView.SelectedItem == null)
            {
                return;
            }

            TreeViewItem item = _treeView.SelectedItem as TreeViewItem;
            if (!(item.Tag is Folder))
            {
                // If the parent is not a TreeViewItem, item becomes null and LoadChildrenAsync
                // returns without loading.
                item = item.Parent as TreeViewItem;
            }

            await LoadChildrenAsync(item);
        }

        private TreeViewItem AddRootFolder(Folder folder, bool attachHandlers)
        {
            // The root always shows DisplayName and a fixed details text, unlike other folders,
            // which fall back to Name.
            TreeViewItem item = _treeView.CreateTreeItem(folder.DisplayName, AppServices.GetImage(StringTable.Lookup(1419730372)), folder, false, StringTable.Lookup(1419730393));
            _treeView.Items.Add(item);
            // Placeholder child with null Tag and empty text; it gives the node an expander and is
            // cleared when real children load.
            item.Items.Add(_treeView.CreateTreeItem(string.Empty, null, null, false, null));
            if (attachHandlers)
            {
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
            }

            return item;
        }

        private TreeViewItem AddFolder(Folder folder, TreeViewItem parent, bool attachHandlers)
        {
            // Zero ticks means DateModified was never set, so no date is shown.
            string details = folder.DateModified.Ticks > 0L ? string.Format(StringTable.Lookup(1419730415), folder.DateModified) : string.Empty;
            string name = string.IsNullOrEmpty(folder.DisplayName) ? folder.Name : folder.DisplayName;
            TreeViewItem item = _treeView.CreateTreeItem(name, AppServices.GetImage(StringTable.Lookup(1419730372)), folder, false, details);
            item.Items.Add(_treeView.CreateTreeItem(string.Empty, null, null, false, null));
            if (parent == null)
            {
                _treeView.Items.Add(item);
            }
            else
            {
                parent.Items.Add(item);
            }

            if (attachHandlers)
            {
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
            }

            return item;
        }

        /// <summary>
        /// Adds no placeholder, so file nodes never show an expander.
        /// </summary>
        private TreeViewItem AddFile(File file, TreeViewItem parent)
        {
            string name = string.IsNullOrEmpty(file.DisplayName) ? file.Name : file.DisplayName;
            string details = string.Empty;
            if (file.Size.HasValue)
            {
                // Size text comes first; the date text below is added after it.
                details = StringTable.Lookup(1419730307) + ContractsUtil.FormatSizeInBytes(file.Size.Value);
            }

            if (file.DateModified.Ticks > 0L)
            {
                details = StringUtil.AppendIfNotEmpty(details, StringTable.Lookup(1419672697));
                details += string.Format(StringTable.Lookup(1419730415), file.DateModified);
            }

            TreeViewItem item = _treeView.CreateTreeItem(name, AppServices.GetImage(StringTable.Lookup(1419730318)), file, false, details);
            if (parent == null)
            {
                _treeView.Items.Add(item);
            }
            else
            {
                parent.Items.Add(item);
            }

            return item;
        }

        /// <summary>
        /// Recurses only through Folder nodes, so file nodes and placeholders get no handlers.
        /// </summary>
        private void AttachFolderHandlers(TreeViewItem item)
        {
            if (item.Tag is Folder)
            {
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
                foreach (TreeViewItem child in item.Items)
                {
                    AttachFolderHandlers(child);
                }
            }
        }

        /// <summary>
        /// Switches to the opened-folder icon before loading; the icon stays even if loading fails.
        /// </summary>
        private async Task ExpandItemAsync(TreeViewItem item)
        {
            if (!(item.Tag is Folder))
            {
                return;
            }

            _treeView.SetItemIcon(item, AppServices.GetImage(StringTable.Lookup(1419665111)));
            await LoadChildrenAsync(item);
        }

        /// <summary>
        /// Expanded is a routed event that bubbles. Marking it handled stops ancestor nodes'
        /// handlers from reloading the same item. The method is async void because it is an event
        /// handler; load errors are caught inside LoadChildrenAsync.
        /// </summary>
        private async void OnItemExpanded(object sender, RoutedEventArgs args)
        {
            args.Handled = true;
            TreeViewItem item = (TreeViewItem)args.Source;
            await ExpandItemAsync(item);
        }

        /// <summary>
        /// Collapsing only restores the closed icon; children stay until the next expand reloads
        /// them.
        /// </summary>
        private void OnItemCollapsed(object sender, RoutedEventArgs args)
        {
            args.Handled = true;
            TreeViewItem item = (TreeViewItem)args.Source;
            if (!(item.Tag is Folder))
            {
                return;
            }

            _treeView.SetItemIcon(item, AppServices.GetImage(StringTable.Lookup(1419730372)));
        }

        public FileBrowserItem GetSelectedItem()
        {
            // Yields null when nothing is selected, and a placeholder's null Tag also gives null.
            TreeViewItem item = _treeView.SelectedItem as TreeViewItem;
            if (item != null)
            {
                return item.Tag as FileBrowserItem;
            }

            return null;
        }

        public File GetSelectedFile()
        {
            return GetSelectedItem() as File;
        }

        public Folder GetSelectedFolder()
        {
            return GetSelectedItem() as Folder;
        }

        private void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void OnObjectActivated(ObjectEventArgs e)
        {
            ObjectActivated?.Invoke(this, e);
        }

        private void OnError(ErrorEventArgs2 e)
        {
            Error?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the exception and a looked-up message into the Error event rather than rethrowing.
        /// </summary>
        private void ReportError(Exception ex, string message)
        {
            OnError(new ErrorEventArgs2(ex, message));
        }
    }
}
