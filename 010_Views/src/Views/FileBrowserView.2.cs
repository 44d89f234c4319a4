using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.CSContracts.FileBrowser;
namespace Views {
  /// <summary>
  /// Tree view that shows system directories and general file metadata.
  /// </summary>
  internal sealed class FileBrowserView : UserControl {
    private SelectableTreeView treeView;
    /// <summary>
    /// File browser that the tree view uses to access files on a system.
    /// </summary>
    private FileBrowserBase fileBrowser;
    /// <summary>
    /// Creates a directory tree view.
    /// </summary>
    public FileBrowserView() {
      treeView = new SelectableTreeView();
      treeView.SelectedItemChanged += OnTreeViewSelectedItemChanged;
      Content = treeView;
    }
    /// <summary>
    /// Loads a list of files from a directory.
    /// </summary>
    /// <param name="aFileBrowser">File browser that provides the tree view with directories to visit.</param>
    public void SetBrowser(FileBrowserBase aFileBrowser) {
      fileBrowser = aFileBrowser;
      // A null browser is stored, which makes later expansions no-ops, but the existing items are
      // left on screen.
      if(fileBrowser == null) {
        return;
      }
      try {
        // The wait cursor is reset in both the success and error paths. An exception is reported
        // through ErrorRaised and not rethrown.
        Mouse.OverrideCursor = Cursors.Wait;
        treeView.Items.Clear();
        Folder rootFolder = fileBrowser.GetRootFolder();
        TreeViewItem treeViewItem = CreateRootItem(rootFolder, true);
        // Expanding the root raises Expanded, which loads its first level through OnItemExpanded.
        treeViewItem.IsExpanded = true;
        treeViewItem.IsSelected = true;
        Mouse.OverrideCursor = null;
      }
      catch(Exception exc) {
        Mouse.OverrideCursor = null;
        ReportError(exc, "Directory tree view failed to create the root directory list");
      }
    }
    /// <summary>
    /// Updates the visibility of a tree view item to show newly added directories or files.
    /// </summary>
    /// <param name="userInterfaceItem">Item that is updated.</param>
    private async Task ExpandItemAsync(TreeViewItem userInterfaceItem) {
      if(userInterfaceItem == null || !(userInterfaceItem.Tag is Folder) || fileBrowser == null) {
        return;
      }
      try {
        Mouse.OverrideCursor = Cursors.Wait;
        // Clearing first drops the placeholder and any earlier contents, so expanding again
        // reloads instead of duplicating.
        userInterfaceItem.Items.Clear();
        Folder directory = (Folder) userInterfaceItem.Tag;
        // Browse fills the folder's Folders and Files collections, which are read right after the
        // await.
        await fileBrowser.Browse(directory);
        foreach(Folder subDirectory in directory.Folders) {
          CreateFolderItem(subDirectory, userInterfaceItem, true);
        }
        foreach(Morph.CSContracts.FileBrowser.File file in directory.Files) {
          CreateFileItem(file, userInterfaceItem);
        }
        Mouse.OverrideCursor = null;
      }
      catch(Exception exc) {
        Mouse.OverrideCursor = null;
        ReportError(exc, "Directory tree view failed to create subitems");
      }
    }
    /// <summary>
    /// Populates and expands an item so that its directory or file is visible to the user.
    /// </summary>
    /// <param name="aFileBrowser">File browser that provides the tree view with directories to visit.</param>
    /// <param name="aPath">File or directory that should be visible to the user.</param>
    /// <returns>True if every part of the path was found.</returns>
    public async Task<bool> LoadPathAsync(FileBrowserBase aFileBrowser, string aPath) {
      // This replaces the current browser and rebuilds the tree from the root on every call.
      fileBrowser = aFileBrowser;
      if(fileBrowser == null) {
        return false;
      }
      try {
        Mouse.OverrideCursor = Cursors.Wait;
        treeView.Items.Clear();
        Folder rootFolder = fileBrowser.GetRootFolder();
        // The root is built without handlers so that setting IsExpanded while walking the path
        // does not also fire OnItemExpanded, which would clear and reload the same items. Handlers
        // are attached in one pass after the walk.
        TreeViewItem rootItem = CreateRootItem(rootFolder, false);
        // Empty entries are dropped, so a leading, trailing or doubled separator does not produce
        // a blank folder name. An empty path leaves the loop unrun and selects the root.
        string[] path = aPath.Split(new string[] { FileBrowserItem.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        TreeViewItem expandedItem = rootItem;
        string visitedPath = string.Empty;
        foreach(string folderName in path) {
          visitedPath = FileBrowserItem.CombinePath(visitedPath, folderName);
          expandedItem.IsExpanded = true;
          treeView.SetItemImage(expandedItem, AppContext.amq(StringTable.fsk(-891043536)));
          Folder folder = (Folder) expandedItem.Tag;
          await fileBrowser.Browse(folder);
          // The placeholder child and any earlier items are removed before the browsed contents
          // are added, so each level holds only real entries.
          expandedItem.Items.Clear();
          TreeViewItem nextItem = null;
          foreach(Folder subDirectory in folder.Folders) {
            TreeViewItem item = CreateFolderItem(subDirectory, expandedItem, false);
            // Matching is by full path, case-insensitive, against the prefix built so far. For a
            // path with parts a and b, level one looks for "a" and level two for the combination
            // of "a" and "b".
            if(StringUtil.AreStringsEqualCaseInsensitive(subDirectory.FullPath, visitedPath)) {
              nextItem = item;
            }
          }
          foreach(Morph.CSContracts.FileBrowser.File file in folder.Files) {
            TreeViewItem item = CreateFileItem(file, expandedItem);
            // A file can match only as the last part of the path. On any later part, Tag is not a
            // Folder and the cast fails into the catch block.
            if(StringUtil.AreStringsEqualCaseInsensitive(file.FullPath, visitedPath)) {
              nextItem = item;
            }
          }
          // A missing part ends the walk. The result is false and the root is selected instead.
          if(nextItem == null) {
            expandedItem = null;
            break;
          }
          expandedItem = nextItem;
        }
        if(expandedItem != null) {
          expandedItem.IsSelected = true;
        }
        else {
          rootItem.IsSelected = true;
        }
        // Handlers go on the root and, recursively, on every folder item created during the walk.
        // This runs even when the path was not found, so the partly opened tree still loads on
        // expand.
        AttachHandlers(rootItem);
        Mouse.OverrideCursor = null;
        return expandedItem != null;
      }
      catch(Exception exc) {
        Mouse.OverrideCursor = null;
        ReportError(exc, "Directory tree view failed to load subitems for grid export");
      }
      return false;
    }
    /// <summary>
    /// Reloads the directories and files of the selected item.
    /// </summary>
    public async Task SelectCurrentAsync() {
      // With nothing selected there is nothing to reload.
      if(treeView.SelectedItem == null) {
        return;
      }
      // The item is reloaded in place, so its children are rebuilt from a fresh Browse.
      await ExpandItemAsync(treeView.SelectedItem as TreeViewItem);
    }
    /// <summary>
    /// Creates the tree view item of the root folder.
    /// </summary>
    /// <param name="aFolder">Root folder.</param>
    /// <param name="aAttachHandlers">True if the item reacts to being expanded and collapsed.</param>
    /// <returns>Created item.</returns>
    private TreeViewItem CreateRootItem(Folder aFolder, bool aAttachHandlers) {
      TreeViewItem item = treeView.CreateItem(aFolder.DisplayName, AppContext.amq(StringTable.fsk(-891043337)), aFolder, false, StringTable.fsk(-891043390));
      treeView.Items.Add(item);
      // An empty placeholder child makes the item show an expander before its folder has been
      // browsed. It is replaced when the item expands.
      item.Items.Add(treeView.CreateItem(string.Empty, null, null, false, null));
      if(aAttachHandlers) {
        item.Expanded += OnItemExpanded;
        item.Collapsed += OnItemCollapsed;
      }
      return item;
    }
    /// <summary>
    /// Creates the tree view item of a folder.
    /// </summary>
    /// <param name="aFolder">Folder that the item shows.</param>
    /// <param name="aParent">Parent item, or null to add the item to the tree itself.</param>
    /// <param name="aAttachHandlers">True if the item reacts to being expanded and collapsed.</param>
    /// <returns>Created item.</returns>
    private TreeViewItem CreateFolderItem(Folder aFolder, TreeViewItem aParent, bool aAttachHandlers) {
      string toolTip = string.Format(StringTable.fsk(-891043412), aFolder.DateModified);
      TreeViewItem item = treeView.CreateItem(aFolder.Name, AppContext.amq(StringTable.fsk(-891043337)), aFolder, false, toolTip);
      // Same placeholder as the root, so unbrowsed subfolders can still be expanded.
      item.Items.Add(treeView.CreateItem(string.Empty, null, null, false, null));
      if(aParent == null) {
        treeView.Items.Add(item);
      }
      else {
        aParent.Items.Add(item);
      }
      if(aAttachHandlers) {
        item.Expanded += OnItemExpanded;
        item.Collapsed += OnItemCollapsed;
      }
      return item;
    }
    /// <summary>
    /// Creates the tree view item of a file.
    /// </summary>
    /// <param name="aFile">File that the item shows.</param>
    /// <param name="aParent">Parent item, or null to add the item to the tree itself.</param>
    /// <returns>Created item.</returns>
    private TreeViewItem CreateFileItem(Morph.CSContracts.FileBrowser.File aFile, TreeViewItem aParent) {
      string toolTip = string.Format(StringTable.fsk(-891043400), ContractsUtil.FormatSizeInBytes(aFile.Size), aFile.DateModified);
      TreeViewItem item = treeView.CreateItem(aFile.Name, AppContext.amq(StringTable.fsk(-891087033)), aFile, false, toolTip);
      if(aParent == null) {
        treeView.Items.Add(item);
      }
      else {
        aParent.Items.Add(item);
      }
      return item;
    }
    /// <summary>
    /// Loads subdirectory and file data into a tree view item.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    private async void OnItemExpanded(object aSender, RoutedEventArgs e) {
      // Expanded and Collapsed bubble up to parent items. Marking the event handled stops ancestor
      // folders from reloading or swapping their images.
      e.Handled = true;
      // e.Source is the item that actually expanded, not the sender, which may be an ancestor.
      TreeViewItem userInterfaceItem = (TreeViewItem) e.Source;
      // File items never get handlers, but the check keeps the root and nested cases uniform.
      if (!(userInterfaceItem.Tag is Folder)) {
        return;
      }
      treeView.SetItemImage(userInterfaceItem, AppContext.amq(StringTable.fsk(-891043536)));
      await ExpandItemAsync(userInterfaceItem);
    }
    /// <summary>
    /// Sets the image of a collapsed directory item back to the unexpanded one.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    private void OnItemCollapsed(object aSender, RoutedEventArgs e) {
      e.Handled = true;
      TreeViewItem userInterfaceItem = (TreeViewItem) e.Source;
      if (!(userInterfaceItem.Tag is Folder)) {
        return;
      }
      treeView.SetItemImage(userInterfaceItem, AppContext.amq(StringTable.fsk(-891043337)));
    }
    /// <summary>
    /// Attaches event handlers to show and hide sub-items in a folder tree view item.
    /// </summary>
    /// <param name="userInterfaceItem">Item that displays a folder.</param>
    private void AttachHandlers(TreeViewItem userInterfaceItem) {
      // Only folder items carry handlers, and recursion stops at files.
      if(userInterfaceItem.Tag is Folder) {
        userInterfaceItem.Expanded += OnItemExpanded;
        userInterfaceItem.Collapsed += OnItemCollapsed;
        // The children are the real items created during the walk, not placeholders. Unbrowsed
        // folders still hold a placeholder whose Tag is null, so the recursion stops there.
        foreach(TreeViewItem subItem in userInterfaceItem.Items) {
          AttachHandlers(subItem);
        }
      }
    }
    /// <summary>
    /// Gets the tree view item that the user has selected.
    /// </summary>
    /// <returns>Selected user interface item.</returns>
    public FileBrowserItem GetSelectedItem() {
      TreeViewItem userInterfaceItem = treeView.SelectedItem as TreeViewItem;
      if(userInterfaceItem != null) {
        // Returns null when nothing is selected or the item's Tag is not a FileBrowserItem, for
        // example a placeholder.
        return userInterfaceItem.Tag as FileBrowserItem;
      }
      return null;
    }
    /// <summary>
    /// Gets the file that the user has selected.
    /// </summary>
    /// <returns>Selected file (if any).</returns>
    public Morph.CSContracts.FileBrowser.File GetSelectedFile() {
      return GetSelectedItem() as Morph.CSContracts.FileBrowser.File;
    }
    /// <summary>
    /// Gets the folder that the user has selected.
    /// </summary>
    /// <returns>Selected folder (if any).</returns>
    public Morph.CSContracts.FileBrowser.Folder GetSelectedFolder() {
      return GetSelectedItem() as Morph.CSContracts.FileBrowser.Folder;
    }
    /// <summary>
    /// Event that can notify components of the selected item.
    /// </summary>
    public event EventHandler SelectionChanged;
    /// <summary>
    /// Event that components can use to report exceptions.
    /// </summary>
    public event ErrorEventHandler ErrorRaised;
    /// <summary>
    /// Notifies components when an item is selected.
    /// </summary>
    /// <param name="aE">Event arguments that provide additional information.</param>
    protected void OnSelectionChanged(EventArgs aE) {
      // Raised for every selection change, including those the code itself makes when it sets
      // IsSelected.
      if(SelectionChanged != null) {
        SelectionChanged(this, aE);
      }
    }
    /// <summary>
    /// Notifies components of an exception that occurred while running the application.
    /// </summary>
    /// <param name="aE">Event arguments.</param>
    protected void OnError(ErrorEventArgs aE) {
      if(ErrorRaised != null) {
        ErrorRaised(this, aE);
      }
    }
    /// <summary>
    /// Notifies components of an exception that occurred while running the application.
    /// </summary>
    /// <param name="aException">Exception.</param>
    /// <param name="aMessage">Message that describes the exception.</param>
    protected void ReportError(Exception aException, string aMessage) {
      OnError(new ErrorEventArgs(aException, aMessage));
    }
    /// <summary>
    /// Invokes the item selected event when an item in the tree selected.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    private void OnTreeViewSelectedItemChanged(object aSender, RoutedPropertyChangedEventArgs<object> e) {
      OnSelectionChanged(e);
    }
  }  // FileBrowserView
}  // Views
