/*
 * Lists the files of the workspace's current folder through the view model and gives each entry a
 * context menu to open, run, explore, import, or add or remove it as a favorite. The constructor
 * gives the view model the menu and a file filter. On load, the list is filled when nothing is
 * selected, and handlers are added so that workspace folder or favorites changes reload it. Unload
 * removes those handlers. Every menu action works on the path that the view model resolves from
 * the menu's placement target.
 */
namespace App.Views
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  using Morph.CSContracts.Util;

  /// <summary>
  /// Interaction logic for FileContextMenu.xaml
  /// </summary>
  internal sealed partial class FileContextMenu : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the FileContextMenu class.
    /// </summary>
    public FileContextMenu()
    {
      this.InitializeComponent();
    
      // The menu is a resource of this control, so it can only be found after InitializeComponent
      // has loaded the XAML.
      this.ViewModel.ContextMenu = this.GetContextMenu();
      // The filter argument is a looked-up string, passed through as it stands.
      this.ViewModel.SetFileFilter(StringLookup.Get(1634055224));
    }

    /// <summary>
    /// Refreshes the list of files.
    /// </summary>
    public void RefreshFileList()
    {
      this.ViewModel.Refresh(AppServices.GetWorkspace().GetCurrentFolder());
    }

    public ListItem GetSelectedItem()
    {
      return this.ViewModel.GetSelectedItem();
    }

    public void SetSelectedItem(ListItem item)
    {
      this.ViewModel.SetSelectedItem(item);
    }

    public bool HasActiveSelection()
    {
      return this.ViewModel.HasSelection();
    }

    #region EVENT HANDLER
    private void OnControlLoaded(object sender, RoutedEventArgs e)
    {
      // In the designer, no list is loaded and no service handlers are added.
      if (WpfUtil.IsDesignMode())
      {
        return;
      }

      // The list is loaded only when no selection exists; otherwise the current list is kept until a
      // workspace or favorites change.
      if (!this.HasActiveSelection())
      {
        this.RefreshFileList();
      }

      // Each handler added here is removed in OnControlUnloaded. Without that, the services would
      // keep calling RefreshFileList on a control that is no longer shown.
      AppServices.GetWorkspace().AddFolderChangedHandler(this.OnWorkspaceChanged);
      AppServices.GetFavorites().AddChangedHandler(this.OnFavoritesChanged);
    }

    private void OnControlUnloaded(object sender, RoutedEventArgs e)
    {
      if (WpfUtil.IsDesignMode())
      {
        return;
      }

      AppServices.GetWorkspace().RemoveFolderChangedHandler(this.OnWorkspaceChanged);
      AppServices.GetFavorites().RemoveChangedHandler(this.OnFavoritesChanged);
    }

    private void OnWorkspaceChanged(object sender, EventArgs e)
    {
      this.RefreshFileList();
    }

    private void OnFavoritesChanged(object sender, EventArgs e)
    {
      this.RefreshFileList();
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
      // The menu's DataContext must be a FileEntry; any other type fails this cast.
      FileEntry entry = (FileEntry)((ContextMenu)sender).DataContext;
      MenuItem addFavoriteItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.GetContextMenu(), StringLookup.Get(1634055206));
      MenuItem removeFavoriteItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.GetContextMenu(), StringLookup.Get(1634055182));

      // Only one of the two items is shown: Add when the path is not yet a favorite, Remove when
      // it already is.
      bool isFavorite = AppServices.GetFavorites().Contains(entry.FullPath);
      WpfUtil.SetVisibility(!isFavorite, addFavoriteItem);
      WpfUtil.SetVisibility(isFavorite, removeFavoriteItem);
    }

    private void OnOpenClick(object sender, RoutedEventArgs e)
    {
      this.ViewModel.OpenItem(this.GetPlacementTargetPath());
    }

    private void OnRunClick(object sender, RoutedEventArgs e)
    {
      AppServices.OpenProject(this.GetPlacementTargetPath(), null);
    }

    private void OnExploreClick(object sender, RoutedEventArgs e)
    {
      // Errors from opening the file location are shown to the user through ShowError instead of
      // leaving the click handler.
      try
      {
        FileSystemUtil.ExploreFile(this.GetPlacementTargetPath());
      }
      catch (Exception ex)
      {
        AppServices.ShowError(ex, null);
      }
    }

    private void OnAddFavoriteClick(object sender, RoutedEventArgs e)
    {
      AppServices.GetFavorites().Add(this.GetPlacementTargetPath());
    }

    private void OnRemoveFavoriteClick(object sender, RoutedEventArgs e)
    {
      AppServices.GetFavorites().Remove(this.GetPlacementTargetPath());
    }

    private void OnImportClick(object sender, RoutedEventArgs e)
    {
      AppServices.GetWorkspace().ImportFile(this.GetPlacementTargetPath());
    }
    #endregion

    #region UTILITY METHODS
    private ContextMenu GetContextMenu()
    {
      return (ContextMenu)this.FindResource(StringLookup.Get(1634130250));
    }

    private string GetPlacementTargetPath()
    {
      // PlacementTarget is the element the open menu is attached to, so actions use that entry's
      // path, which may differ from the selected item.
      return this.ViewModel.GetFilePath(this.GetContextMenu().PlacementTarget);
    }
    #endregion
  }
}
