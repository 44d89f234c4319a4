/*
 * Shows a file browser's folders and files as a lazily loaded tree inside a WPF user control. A
 * FileBrowserBase is supplied through SetBrowserAsync or SelectPathAsync, and the tree is then
 * rebuilt from its root folder. Each folder's children are fetched with Browse only when that
 * folder is expanded, and a placeholder child keeps unloaded folders expandable. SelectPathAsync
 * instead walks a path one segment at a time, browsing each level without expand handlers and
 * attaching them afterwards. Selection changes, the tree's drop event and load errors are
 * forwarded to the control's own events, and the token from SetCancellationToken is passed to
 * every Browse call.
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

namespace App.Views
{
    internal sealed class FileBrowserControl : UserControl
    {
        private readonly dje_z9C668W3JWMKAUQ63EAYZKH7SP4FQ_ejd Tree;
        private FileBrowserBase browser;
        /// <summary>
        /// Starts as CancellationToken.None, so Browse cannot be cancelled until
        /// SetCancellationToken supplies a token; the token is read at each Browse call, not
        /// captured when the tree is built.
        /// </summary>
        private CancellationToken current_ct = CancellationToken.None;

        /// <summary>Constructor.</summary>
        public FileBrowserControl()
        {
            Tree = new dje_z9C668W3JWMKAUQ63EAYZKH7SP4FQ_ejd();
            Tree.SelectedItemChanged += delegate(object sender, RoutedPropertyChangedEventArgs<object> e)
                                            {
                                                OnSelectedItemChanged(e);
                                            };
            // Forwarded unchanged to ObjectChanged through OnDrop and RaiseOnDrop.
            Tree.dje_zTSB2LCU3UKHZEBZ_ejd += OnDrop;
            Content = Tree;
        }

        public FileBrowserBase GetBrowser()
        {
            return browser;
        }

        private void SetBrowser(FileBrowserBase fileBrowser)
        {
            browser = fileBrowser;
        }

        /// <summary>Set the file system.</summary>
        public async Task SetBrowserAsync(FileBrowserBase fileBrowser)
        {
            // The browser is stored before the null check, so passing null clears it but leaves
            // the existing tree items in place.
            SetBrowser(fileBrowser);
            if (GetBrowser() == null)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Tree.Items.Clear();
                Folder rootFolder = GetBrowser().GetRootFolder();
                var root = CreateFolderItem(rootFolder, true);
                // Setting IsExpanded raises the routed Expanded event; detaching OnItemExpanded
                // first keeps that event from starting a second load alongside the awaited
                // ExpandItemAsync, and the handler is re-attached afterwards for later expansions.
                root.Expanded -= OnItemExpanded;
                root.IsExpanded = true;
                await ExpandItemAsync(root);
                root.Expanded += OnItemExpanded;

                root.IsSelected = true;
                Mouse.OverrideCursor = null;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                RaiseErrorOccurred(ex, "FileBrowser: Error at set folder: ");
            }
            finally
            {
                // Resetting the cursor here also covers the cancelled case, whose catch block does
                // nothing.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>Load a path; return false if it don't be found.</summary>
        public async Task<bool> SelectPathAsync(FileBrowserBase fileBrowser, string path)
        {
            SetBrowser(fileBrowser);
            if (GetBrowser() == null)
            {
                return false;
            }
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Tree.Items.Clear();
                Folder rootFolder = GetBrowser().GetRootFolder();
                TreeViewItem root = CreateFolderItem(rootFolder, false);
                // RemoveEmptyEntries drops leading, trailing and doubled separators, so with
                // separator '/' both "a/b" and "/a//b/" give ["a", "b"]; an empty path gives no
                // segments, the loop is skipped, and the root is selected and reported as found.
                string[] namesInSequence = path.Split(new [] { GetBrowser().PathSeparator }, StringSplitOptions.RemoveEmptyEntries);

                TreeViewItem? current = root;
                string currentPath = rootFolder.FullPath;
                for (int i = 0; i < namesInSequence.Length; i++)
                {
                    string name = namesInSequence[i];
                    // Builds the full path expected at this depth, e.g. root "C:" then "C:/a" then
                    // "C:/a/b", which is matched against the FullPath of each loaded child.
                    currentPath = FileBrowserItem.CombinePath(currentPath, name, GetBrowser().PathSeparator);
                    // Items created during this walk have no Expanded handler yet, so this
                    // expansion does not trigger OnItemExpanded; loading happens explicitly below.
                    current.IsExpanded = true;
                    Tree.pwr(current, AppServices.fqz(StringLookup.ehv(1634188232)));
                    var folder = (Folder) current!.Tag;

                    await GetBrowser().Browse(folder, current_ct);

                    current!.Items.Clear();
                    TreeViewItem? toSelectInternal = null; 
                    // Every child is added to the tree, not only the match, so the expanded levels
                    // show their complete contents; when several children match, the last one
                    // wins.
                    foreach (var f in folder.Folders)
                    {
                        var item = CreateFolderItem(f, current, false);
                        if (String.Compare(f.FullPath, currentPath, GetBrowser().IgnoreCase) == 0)
                        {
                            toSelectInternal = item;
                        }
                    }
                    foreach (var f in folder.Files)
                    {
                        var item = CreateFileItem(f, current);
                        if (String.Compare(f.FullPath, currentPath, GetBrowser().IgnoreCase) == 0)
                        {
                            toSelectInternal = item;
                        }
                    }

                    // If no child matches the segment the walk stops, and below the root is
                    // selected and false is returned.
                    if (toSelectInternal != null)
                        current = toSelectInternal;
                    else
                    {
                        current = null;
                        break;
                    }
                }

                if (current != null)
                {
                    current.IsSelected = true;
                    current.BringIntoView();
                }
                else
                {
                    root.IsSelected = true;
                }

                // Handlers are attached only after the walk, recursively over every loaded folder
                // item, so later user expansions load lazily like the rest of the tree.
                AttachHandlers(root);

                Mouse.OverrideCursor = null;

                return current != null;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                RaiseErrorOccurred(ex, "FileBrowser: Error at set folder: ");
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>Select the TreeViewItem whose path matches the given path.</summary>
        public void SelectPath(string path)
        {
            // Searches only items already in the tree and never calls Browse, so a path inside a
            // folder that was never expanded is not found.
            foreach (var item in Tree.Items)
            {
                SelectPath(path, item as TreeViewItem);
            }
        }

        private void SelectPath(string path, TreeViewItem? item)
        {
            if (item == null)
                return;
            var itemTag = item.Tag as FileBrowserItem;
            if (itemTag == null)
                return;

            // Always compares case-insensitively, regardless of the browser's IgnoreCase setting
            // used in SelectPathAsync.
            if (StringUtil.AreStringsEqualCaseInsensitive(itemTag.FullPath, path))
            {
                item.IsSelected = true;
                return;
            }

            foreach (var subitem in item.Items)
            {
                SelectPath(path, subitem as TreeViewItem);
            }
        }

        public async Task RefreshSelectionAsync()
        {
            if (Tree.SelectedItem != null)
            {
                var item = Tree.SelectedItem as TreeViewItem;
                // When a file is selected, its parent folder item is reloaded instead; a top-level
                // item's Parent is not a TreeViewItem, so item becomes null and LoadChildrenAsync
                // returns without doing anything.
                if (item?.Tag is Folder == false)
                {
                    item = item?.Parent as TreeViewItem;
                }
                await LoadChildrenAsync(item);
            }
        }

        private TreeViewItem CreateFolderItem(Folder folder, bool addHandlers)
        {
            // This overload is used only for the root: it is added directly to the tree and uses
            // DisplayName as its title without a fallback.
            TreeViewItem item = Tree.pwm(folder.DisplayName, AppServices.fqz("Folder"), folder, false, StringLookup.ehv(1634086297), null);
            Tree.Items.Add(item);
            // The placeholder child, built with no Folder or File, makes the item expandable
            // before its contents are loaded; LoadChildrenAsync clears it, and AttachHandlers and
            // SelectPath skip it.
            item.Items.Add(Tree.pwm(string.Empty, null, null, false, null, null));

            if (addHandlers)
            {
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
            }
            return item;
        }

        private TreeViewItem CreateFolderItem(Folder folder, TreeViewItem? parent, bool addHandlers)
        {
            // A default DateModified has zero ticks, so folders without a known date get no
            // tooltip.
            string tip = folder.DateModified.Ticks > 0 ? 
                                           string.Format("Modified at {0}", folder.DateModified)  
                                           : string.Empty; 
            // Falls back to Name when DisplayName is null or empty.
            string title = string.IsNullOrEmpty(folder.DisplayName) ? folder.Name : folder.DisplayName;
            TreeViewItem item = Tree.pwm(title, AppServices.fqz("Folder"), folder, false, tip, null); 
            item.Items.Add(Tree.pwm(string.Empty, null, null, false, null, null));

            if (parent == null)
                Tree.Items.Add(item);
            else
                parent.Items.Add(item);
            if (addHandlers)
            {
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
            }
            return item;
        }

        private TreeViewItem? CreateFileItem(File file, TreeViewItem parent)
        {
            var title = string.IsNullOrEmpty(file.DisplayName) ? file.Name : file.DisplayName;
            string tip = string.Empty; 
            if (file.Size.HasValue)
            {
                tip = "Size: " + ContractsUtil.FormatSizeInBytes(file.Size.Value);
            }
            // With both size and date known, the tooltip holds two lines, with the size first and
            // the date after a line break.
            if (file.DateModified.Ticks > 0)
            {
                tip = StringUtil.AppendIfNotEmpty(tip, Environment.NewLine);
                tip += string.Format("Modified at {0}", file.DateModified); 
            }
            var item = Tree.pwm(title, AppServices.fqz("File"), file, false, tip, null); 

            if (parent == null)
                Tree.Items.Add(item);
            else
                parent.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Recurses only through items tagged as folders, so file items and placeholders get no
        /// handlers.
        /// </summary>
        private void AttachHandlers(TreeViewItem item)
        {
            if (item.Tag is Folder)
            { 
                item.Expanded += OnItemExpanded;
                item.Collapsed += OnItemCollapsed;
                foreach (TreeViewItem item_ in item.Items)
                {
                    AttachHandlers(item_); 
                }
            }
        }

        private async Task ExpandItemAsync(TreeViewItem item)
        {
            if ((item.Tag is Folder) == false)
                return;

            Tree.pwr(item, AppServices.fqz(StringLookup.ehv(1634188232)));
            await LoadChildrenAsync(item);
        }

        private async Task LoadChildrenAsync(TreeViewItem? item)
        {
            var fb = GetBrowser();
            if (fb == null || item == null)
                return;
            if ((item.Tag is Folder) == false)
                return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Clearing first removes the placeholder and any earlier children, so a refresh
                // rebuilds the level instead of appending duplicates.
                item.Items.Clear();
                var folder = (Folder)item.Tag;
                // Browse is awaited before folder.Folders and folder.Files are read; the new child
                // folders get handlers, so deeper levels load only when the user expands them.
                await fb.Browse(folder, current_ct); 
                foreach (var f in folder.Folders)
                {
                    CreateFolderItem(f, item, true);
                }
                foreach (var f in folder.Files)
                {
                    CreateFileItem(f, item);
                }

                Mouse.OverrideCursor = null;
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Load failures are reported through ErrorOccurred instead of being rethrown to
                // the caller.
                RaiseErrorOccurred(ex, "FileBrowser: Error at populate folder: ");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private async void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded is a routed event that bubbles up through ancestor TreeViewItems that carry
            // the same handler; marking it handled stops them from reloading too, and e.Source
            // identifies the item that actually expanded.
            e.Handled = true;
            var item = (TreeViewItem)e.Source;
            await ExpandItemAsync(item);
        }
        
        private void OnItemCollapsed(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var item = (TreeViewItem)e.Source;
            if ((item.Tag is Folder) == false)
                return;

            // Collapsing only resets the item's display to the folder form; the loaded children
            // stay in place until the next expansion reloads them.
            Tree.pwr(item, AppServices.fqz("Folder")); 
        }

        /// <summary>Return the FileBrowserItem or null if not exists.</summary>
        public FileBrowserItem? GetSelectedItem()
        {
            var item = Tree.SelectedItem as TreeViewItem;
            return item?.Tag as FileBrowserItem;
        }

        /// <summary>Return the File or null if selection is not a file.</summary>
        public File? GetSelectedFile()
        {
            return GetSelectedItem() as File;
        }

        /// <summary>Return the Folder or null if selection is not a folder.</summary>
        public Folder? GetSelectedFolder()
        {
            return GetSelectedItem() as Folder;
        }

        /// <summary>Occurs when the selection is changed.</summary>
        public event EventHandler? Changed;

        /// <summary>
        /// Raised from the tree's drop event with the tree's own ObjectEventArgs.
        /// </summary>
        public event ObjectEventHandler? ObjectChanged;

        /// <summary>Occurs when an error occurs (async).</summary>
        public event ErrorHandler? ErrorOccurred;
        
        protected void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        protected void RaiseOnDrop(ObjectEventArgs e)
        {
            ObjectChanged?.Invoke(this, e);
        }

        protected void RaiseErrorOccurred(ErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(this, e);
        }

        protected void RaiseErrorOccurred(Exception? ex, string? info)
        {
            RaiseErrorOccurred(new ErrorEventArgs(ex, info));
        }

        /// <summary>
        /// Affects only Browse calls made after this point; a load already running keeps the token
        /// it was given.
        /// </summary>
        public void SetCancellationToken(CancellationToken ct)
        {
            this.current_ct = ct;
        }

        private void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<Object> e)
        {
            // Passes the routed selection arguments on as plain EventArgs, so handlers must read
            // the new selection through GetSelectedItem.
            OnChanged(e);
        }

        private void OnDrop(object sender, ObjectEventArgs e)
        {
            RaiseOnDrop(e);
        }

    }
}
