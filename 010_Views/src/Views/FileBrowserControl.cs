/*
 * Shows a lazily loaded file tree for a FileBrowserBase: each folder gets a placeholder child so
 * it shows an expander, and its contents are fetched through Browse only when it is expanded.
 * AttachBrowserAsync rebuilds the tree from the root and loads one level. SelectPathAsync walks a
 * separator-delimited path segment by segment, browsing each folder on the way and stopping at the
 * first segment with no match. Each load shows the wait cursor, reports failures through
 * OperationException and success through BrowseCompleted, and uses the token last set by
 * SetCancellationToken.
 */
namespace Views;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;

/// <summary>
/// Each tree item's Tag holds its Folder or File, and every method finds the model object through
/// that Tag rather than through a separate map.
/// </summary>
internal sealed class FileBrowserControl : UserControl
{
    public FileBrowserControl()
    {
        treeView = new ItemTreeView();
        treeView.SelectedItemChanged += OnSelectedItemChanged;
        // A double-click is forwarded unchanged as ItemDoubleClick.
        treeView.ItemDoubleClicked += (_, e) => RaiseObjectInvoked(e);
        Content = treeView;
    }

    public FileBrowserBase GetBrowser()
    {
        return browser;
    }

    private void SetBrowser(FileBrowserBase value)
    {
        browser = value;
    }

    public string GetFolderIconKey()
    {
        return folderIconKey;
    }

    public void SetFolderIconKey(string value)
    {
        folderIconKey = value;
    }

    public string GetFileIconKey()
    {
        return fileIconKey;
    }

    public void SetFileIconKey(string value)
    {
        fileIconKey = value;
    }

    /// <summary>
    /// Replaces the browser and, when it is not null, clears the tree and rebuilds it from the root
    /// folder; a null browser leaves the existing items in place. Cancellation is swallowed
    /// silently, and other failures are reported with a resolved message.
    /// </summary>
    public async Task AttachBrowserAsync(FileBrowserBase newBrowser)
    {
        SetBrowser(newBrowser);

        if (GetBrowser() == null)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            treeView.Items.Clear();
            var rootFolder = GetBrowser().GetRootFolder();
            // Handlers are attached to the root here, so later expansions of the root by the user
            // load its content again.
            var rootItem = AddRootFolderItem(rootFolder, true);

            // To make the tree expand only one level, we unregister the event handler,
            // set the IsExpanded property to true, load the content, then
            // restore the event handler.
            rootItem.Expanded -= OnItemExpanded;
            rootItem.IsExpanded = true;
            await ExpandFolderAsync(rootItem);
            rootItem.Expanded += OnItemExpanded;

            rootItem.IsSelected = true;
            Mouse.OverrideCursor = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            // The message comes from a resource identifier; the exception is not rethrown, so
            // callers learn of failures only through OperationException.
            RaiseErrorRaised(ex, ResourceStrings.ResolveString(548513322));
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Fills a folder item from the browser and returns true only when that finished; it returns
    /// false for a null browser or item, a Tag that is not a Folder, cancellation or an error.
    /// Subfolders are added before files, and each subfolder gets handlers so it can load on
    /// demand.
    /// </summary>
    private async Task<bool> LoadChildrenAsync(TreeViewItem item)
    {
        if (GetBrowser() == null || item == null)
        {
            return false;
        }

        if (item.Tag is not Folder folder)
        {
            return false;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Clearing before Browse removes the placeholder and any earlier children, so a reload
            // never duplicates items.
            item.Items.Clear();
            await GetBrowser().Browse(folder, cancellationToken);

            foreach (var childFolder in folder.Folders)
            {
                AddFolderItem(childFolder, item, true);
            }

            foreach (var file in folder.Files)
            {
                AddFileItem(file, item);
            }

            Mouse.OverrideCursor = null;
            RaiseBrowseCompleted(EventArgs.Empty);
            return true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            RaiseErrorRaised(ex, ResourceStrings.ResolveString(548513288));
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when every segment matched an item; if a segment is missing it still
    /// returns false, but only after selecting the root. For example, with separator '/', the path
    /// "a//b" splits into "a" and "b" because empty entries are dropped, and currentPath becomes
    /// the root path combined with "a", then with "b".
    /// </summary>
    public async Task<bool> SelectPathAsync(FileBrowserBase newBrowser, string path, bool expandTarget)
    {
        SetBrowser(newBrowser);

        if (GetBrowser() == null)
        {
            return false;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            treeView.Items.Clear();
            var rootFolder = GetBrowser().GetRootFolder();
            // Handlers are not attached while the path is walked, so setting IsExpanded below does
            // not start a second load; RegisterHandlers attaches them to the whole built tree
            // afterwards.
            var rootItem = AddRootFolderItem(rootFolder, false);

            // A simple filter at the end would not work because we want to load only
            // the required data by expanding the selected tree view items.
            var segments = path.Split(GetBrowser().PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            var currentItem = rootItem;
            var currentPath = rootFolder.FullPath;

            for (var i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                currentPath = FileBrowserItem.CombinePath(currentPath, segment, GetBrowser().PathSeparator, GetBrowser().PathSeparatorInNames);

                // Each folder on the path is shown expanded, with the expanded-folder image,
                // before its children are loaded.
                currentItem.IsExpanded = true;

                ItemTreeView.SetItemImage(currentItem, ResourceLoader.GetImage(GetFolderIconKey()));
                var currentFolder = (Folder)currentItem.Tag;

                await GetBrowser().Browse(currentFolder, cancellationToken);
                // Clearing after Browse drops the placeholder that was added with the item.
                currentItem.Items.Clear();

                TreeViewItem matchingItem = null;

                foreach (var childFolder in currentFolder.Folders)
                {
                    var childItem = AddFolderItem(childFolder, currentItem, false);
                    // The first match wins when several entries compare equal, for example under
                    // case-insensitive comparison, and folders are checked before files.
                    if (string.Compare(childFolder.FullPath, currentPath, GetBrowser().IgnoreCase) == 0 && matchingItem == null)
                    {
                        matchingItem = childItem;
                    }
                }

                foreach (var file in currentFolder.Files)
                {
                    var fileItem = AddFileItem(file, currentItem);
                    if (string.Compare(file.FullPath, currentPath, GetBrowser().IgnoreCase) == 0 && matchingItem == null)
                    {
                        matchingItem = fileItem;
                    }
                }

                if (matchingItem != null)
                {
                    currentItem = matchingItem;
                }
                else
                {
                    // A missing segment ends the walk; the folders already expanded keep their
                    // loaded children.
                    currentItem = null;
                    break;
                }
            }

            if (currentItem != null)
            {
                currentItem.IsSelected = true;
                currentItem.BringIntoView();

                // Only a folder target is expanded; a file target is just selected and scrolled
                // into view.
                if (expandTarget && currentItem.Tag is Folder)
                {
                    currentItem.Expanded -= OnItemExpanded;
                    currentItem.IsExpanded = true;
                    await ExpandFolderAsync(currentItem);
                    currentItem.Expanded -= OnItemExpanded;
                }
            }
            else
            {
                // We were not able to find the required file in the target folder, select the folder so that
                // the user knows that they have to look for themselves.
                rootItem.IsSelected = true;
            }

            // The recursion follows folder items only; placeholders and file items end it because
            // their Tag is not a Folder.
            RegisterHandlers(rootItem);

            Mouse.OverrideCursor = null;
            RaiseBrowseCompleted(EventArgs.Empty);
            return currentItem != null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            RaiseErrorRaised(ex, ResourceStrings.ResolveString(548513233));
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        return false;
    }

    /// <summary>
    /// Searches each top-level item depth first, comparing full paths without regard to case.
    /// Unlike SelectPathAsync, it looks only through items that are already loaded and loads
    /// nothing.
    /// </summary>
    public void SelectItemByPath(string value)
    {
        foreach (var item in treeView.Items)
        {
            SelectMatchingItem(value, item as TreeViewItem);
        }
    }

    private void SelectMatchingItem(string value, TreeViewItem item)
    {
        // Placeholder items carry a null Tag, so they end the search on that branch; a matching
        // item's own children are not searched.
        var browserItem = (item as FrameworkElement)?.Tag as FileBrowserItem;

        if (browserItem == null)
        {
            return;
        }

        if (StringUtil.AreStringsEqualCaseInsensitive(browserItem.FullPath, value))
        {
            item.IsSelected = true;
        }
        else
        {
            foreach (var child in item.Items)
            {
                SelectMatchingItem(value, child as TreeViewItem);
            }
        }
    }

    /// <summary>
    /// Reloads the selected folder, or for a selected file the item of its parent; nothing happens
    /// when no item is selected.
    /// </summary>
    public async Task ReloadSelectedAsync()
    {
        if (treeView.SelectedItem == null)
        {
            return;
        }

        var selected = treeView.SelectedItem as TreeViewItem;
        if (selected.Tag is not Folder)
        {
            selected = selected.Parent as TreeViewItem;
        }

        await LoadChildrenAsync(selected);
    }

    /// <summary>
    /// The placeholder child makes the expander show before any content is loaded; handlers are
    /// attached only when registerHandlers is true.
    /// </summary>
    private TreeViewItem AddRootFolderItem(Folder folder, bool registerHandlers)
    {
        var item = treeView.CreateImageItem(folder.DisplayName, ResourceLoader.GetImage(GetFileIconKey()), folder, false, ResourceStrings.ResolveString(548495653), false);
        treeView.Items.Add(item);

        item.Items.Add(treeView.CreateImageItem(string.Empty, null, null, false, null, false));

        if (registerHandlers)
        {
            item.Expanded += OnItemExpanded;
            item.Collapsed += OnItemCollapsed;
        }

        return item;
    }

    private TreeViewItem AddFolderItem(Folder folder, TreeViewItem parent, bool registerHandlers)
    {
        // A modified date with zero ticks counts as unknown and leaves the details empty.
        var details = folder.DateModified.Ticks > 0 ? $"{ResourceStrings.ResolveString(548513276)}{folder.DateModified}" : string.Empty;

        // An empty DisplayName falls back to Name.
        var header = string.IsNullOrEmpty(folder.DisplayName) ? folder.Name : folder.DisplayName;
        var item = treeView.CreateImageItem(header, ResourceLoader.GetImage(GetFileIconKey()), folder, false, details, folder.IsHidden);

        item.Items.Add(treeView.CreateImageItem(string.Empty, null, null, false, null, false));

        if (parent == null)
        {
            treeView.Items.Add(item);
        }
        else
        {
            parent.Items.Add(item);
        }

        if (registerHandlers)
        {
            item.Expanded += OnItemExpanded;
            item.Collapsed += OnItemCollapsed;
        }

        return item;
    }

    /// <summary>
    /// Details are built from the size and the date when each is known. When both are present, the
    /// date text is joined after the size text through StringUtil.AppendIfNotEmpty.
    /// </summary>
    private TreeViewItem AddFileItem(Morph.CSContracts.FileBrowser.File file, TreeViewItem parent)
    {
        var header = string.IsNullOrEmpty(file.DisplayName) ? file.Name : file.DisplayName;
        var details = string.Empty;
        if (file.Size != null)
        {
            details = ResourceStrings.ResolveString(548513259) + ContractsUtil.FormatSizeInBytes(file.Size.Value);
        }

        if (file.DateModified.Ticks > 0)
        {
            details = StringUtil.AppendIfNotEmpty(details, ResourceStrings.ResolveString(548604065)) + $"{ResourceStrings.ResolveString(548513276)}{file.DateModified}";
        }

        // Files use a fixed image resource rather than the configurable keys, and get no
        // placeholder child, so they show no expander.
        var item = treeView.CreateImageItem(header, ResourceLoader.GetImage(ResourceStrings.ResolveString(548657087)), file, false, details, file.IsHidden);

        if (parent == null)
        {
            treeView.Items.Add(item);
        }
        else
        {
            parent.Items.Add(item);
        }

        return item;
    }

    private void RegisterHandlers(TreeViewItem item)
    {
        if (item.Tag is not Folder)
        {
            return;
        }

        item.Expanded += OnItemExpanded;
        item.Collapsed += OnItemCollapsed;

        foreach (TreeViewItem child in item.Items)
        {
            RegisterHandlers(child);
        }
    }

    /// <summary>
    /// Switches a folder item to the expanded-folder image and loads its children; for a file or
    /// placeholder item it returns false and changes nothing.
    /// </summary>
    private async Task<bool> ExpandFolderAsync(TreeViewItem item)
    {
        if (item.Tag is Folder)
        {
            // This will update the folder icon.
            ItemTreeView.SetItemImage(item, ResourceLoader.GetImage(GetFolderIconKey()));

            return await LoadChildrenAsync(item);
        }

        return false;
    }

    /// <summary>
    /// Because this is async void, errors must not escape; LoadChildrenAsync catches them and
    /// reports them through OperationException.
    /// </summary>
    private async void OnItemExpanded(object sender, RoutedEventArgs e)
    {
        // Marking the routed event handled keeps it from bubbling to ancestor items, which carry
        // the same handler and would otherwise reload themselves.
        e.Handled = true;

        var item = (TreeViewItem)e.Source;
        await ExpandFolderAsync(item);
    }

    /// <summary>
    /// Only the image is reset on collapse; the loaded children stay and are replaced on the next
    /// expand.
    /// </summary>
    private void OnItemCollapsed(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        var item = (TreeViewItem)e.Source;

        if (item.Tag is not Folder)
        {
            return;
        }

        // This will update the folder icon.
        ItemTreeView.SetItemImage(item, ResourceLoader.GetImage(GetFileIconKey()));
    }

    /// <summary>
    /// Returns null when nothing is selected or the selected item carries no FileBrowserItem, such
    /// as a placeholder.
    /// </summary>
    public FileBrowserItem GetSelectedItem()
    {
        var selected = treeView.SelectedItem as TreeViewItem;
        if (selected == null)
        {
            return null;
        }

        return selected.Tag as FileBrowserItem;
    }

    public Morph.CSContracts.FileBrowser.File GetSelectedFile()
    {
        return GetSelectedItem() as Morph.CSContracts.FileBrowser.File;
    }

    public Folder GetSelectedFolder()
    {
        return GetSelectedItem() as Folder;
    }

    /// <summary>
    /// The token is read at each Browse call, so a new token applies to loads that begin after this
    /// call.
    /// </summary>
    public void SetCancellationToken(CancellationToken token)
    {
        cancellationToken = token;
    }

    public event EventHandler SelectionChanged;
    public event ObjectEventHandler ItemDoubleClick;
    public event EventHandler BrowseCompleted;
    public event ErrorEventHandler OperationException;

private readonly ItemTreeView treeView;
private FileBrowserBase browser;
/// <summary>
/// None means loads cannot be cancelled until SetCancellationToken supplies a token.
/// </summary>
private CancellationToken cancellationToken = CancellationToken.None;
private string folderIconKey = ResourceStrings.ResolveString(548614978);
private string fileIconKey = ResourceStrings.ResolveString(548550249);

/// <summary>
/// Copying the delegate to a local before the null check keeps a handler removed between check and
/// call from causing a null invocation.
/// </summary>
protected void RaiseSelectionChanged(EventArgs args)
{
    var h = SelectionChanged;
    if (h != null)
    {
        h(this, args);
    }
}

protected void RaiseObjectInvoked(ObjectEventArgs args)
{
    var h = ItemDoubleClick;
    if (h != null)
    {
        h(this, args);
    }
}

protected void RaiseBrowseCompleted(EventArgs args)
{
    var h = BrowseCompleted;
    if (h != null)
    {
        h(this, args);
    }
}

protected void RaiseErrorRaised(ExceptionEventArgs2 args)
{
    var h = OperationException;
    if (h != null)
    {
        h(this, args);
    }
}

/// <summary>
/// Wraps the exception together with its message, so OperationException subscribers receive both.
/// </summary>
protected void RaiseErrorRaised(Exception exception, string message)
{
    RaiseErrorRaised(new ExceptionEventArgs2(exception, message));
}

/// <summary>
/// The routed arguments are passed on unchanged, so subscribers that cast them can read the old and
/// new selected items.
/// </summary>
private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
{
    RaiseSelectionChanged(args);
}
}
