/*
 * A WPF control that lists catalog directories and turns clicks and context-menu commands into
 * events for its host. Clicking a folder label raises DirectoryOpened. The rename,
 * view-dependencies and delete menu items are registered with a ShortcutManager when the control
 * loads. Each triggered command is routed by its name. Setup_Controls must run in the constructor
 * before Attach_Events runs on Loaded, because registration uses the menu items it finds. Opening
 * the context menu stores the row item that every command handler then acts on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security;
using Morph;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Catalog;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Interaction logic for CatalogDirectoryView.xaml
  /// </summary>
  internal sealed partial class CatalogDirectoryView : UserControl
  {
    /// <summary>
    /// Holds the directory item under the context menu, set when the menu opens. Each command
    /// handler does nothing while it is null.
    /// </summary>
    private CatalogDirectoryItem SelectedItem_NavitreeData;
    private ContextMenu _contextMenu;
    private MenuItem _renameMenuItem;
    private MenuItem _viewDependenciesMenuItem;
    private MenuItem _deleteMenuItem;

    /// <summary>
    /// Attach_Events resets and refills this on every load, and OnUnloaded calls Clear3 on it.
    /// </summary>
    public ShortcutManager Presenter = new ShortcutManager();

    #region Constructor

    public CatalogDirectoryView()
    {
      // InitializeComponent has to come first, because Setup_Controls looks up the context menu
      // resource declared in the XAML.
      InitializeComponent();
      Setup_Controls();
    }

    #endregion

    #region Event Handlers

    private void OnLoaded(object sender, EventArgs e)
    {
      // Loaded can fire more than once, so Attach_Events starts with Presenter.Reset before it
      // registers the commands again.
      Attach_Events();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Presenter.Clear3();
    }

    /// <summary>
    /// Open the folder bound to the clicked label.
    /// </summary>
    private void OnOpenLabelClick(object sender, RoutedEventArgs e)
    {
      // The label's Tag must hold a CatalogDirectoryItem; the casts throw if the sender or its Tag
      // is of another type.
      IconLabel label = (IconLabel)sender;
      CatalogDirectoryItem catalogDirectoryNavitreeData = (CatalogDirectoryItem)label.Tag;
      OnDirectoryOpened(catalogDirectoryNavitreeData.GetDirectory());
    }

    /// <summary>
    /// The "as" cast returns null when ItemsSource is not a List&lt;CatalogDirectoryItem&gt;.
    /// </summary>
    public List<CatalogDirectoryItem> GetItems() { return DirectoryList.ItemsSource as List<CatalogDirectoryItem>; }
    public void SetItems(List<CatalogDirectoryItem> items) { DirectoryList.ItemsSource = items; }

    #endregion

    #region Private Methods

    private void Attach_Events()
    {
      Presenter.Reset();

      // Rename
      Presenter.Register(ResourceStrings.ResolveString(548663532), _renameMenuItem, null);

      // View Dependencies
      Presenter.Register(ResourceStrings.ResolveString(548658757), _viewDependenciesMenuItem, null);

      // Delete
      Presenter.Register(ResourceStrings.ResolveString(548658810), _deleteMenuItem, null);

      Presenter.SetHostElement(this);
      Presenter.AddDiagramRequestedHandler(new CanExecuteHandler(PART_KeyboardShortcuts_PreviewCanExecute));

      // Command triggered
      Presenter.AddTriggeredHandler(new CommandExecutedHandler((sender, args) =>
      {
        // A command name that matches none of the three keys is ignored.
        var ekey = args.GetName();
        if (ekey == ResourceStrings.ResolveString(548663532))
        {
          RenameSelectedDirectory();
        }
        else if (ekey == ResourceStrings.ResolveString(548658757))
        {
          OnMenuItemViewDependenciesClick();
        }
        else if (ekey == ResourceStrings.ResolveString(548658810))
        {
          OnMenuItemDeleteClick();
        }

      }));

      // Queries every registered command once registration is complete.
      RefreshCommands();
    }

    public void RefreshCommands()
    {
      Presenter.RequestAll();
    }

    private void PART_KeyboardShortcuts_PreviewCanExecute(object sender, StatusEventArgs e)
    {
      // Marks every status request handled, whichever command asked.
      e.SetIsHandled(true);
    }

    private void Setup_Controls()
    {
      _contextMenu = (ContextMenu)this.FindResource("PART_ContextMenu");
      // FindLogicalNode searches the menu's logical tree by element name and gives null when no
      // node has that name.
      _renameMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, "PART_OpenFolderMenuItem");
      _viewDependenciesMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, "PART_ViewDependenciesMenu");
      _deleteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(_contextMenu, "PART_DelteMenu");
    }

    private void PART_ContextMenu_Opened(object sender, RoutedEventArgs e)
    {
      ContextMenu contextMenu = (ContextMenu)sender;
      // The menu's DataContext is taken as the item it was opened on. Commands are then re-queried
      // for that item.
      SelectedItem_NavitreeData = (CatalogDirectoryItem)contextMenu.DataContext;
      RefreshCommands();
    }

    private async void RenameSelectedDirectory()
    {
      if (SelectedItem_NavitreeData != null)
      {
        if (await RenameDirectory(SelectedItem_NavitreeData.GetDirectory()))
        {
          // The list is refreshed only when the rename reports success, so the displayed name
          // picks up the new title.
          WpfUtil.RefreshItemsControl(DirectoryList);
        }
      }
    }

    private void OnMenuItemViewDependenciesClick()
    {
      if (SelectedItem_NavitreeData != null)
      {
        OnDirectoryActivated(SelectedItem_NavitreeData.GetDirectory());
      }
    }

    private void OnMenuItemDeleteClick()
    {
      // Confirmation shows the item's name in double quotes. Only a Yes answer raises
      // DirectoryRemoveRequested, and the actual removal is left to that event's handlers.
      if (SelectedItem_NavitreeData != null && MessageDialogs.ConfirmYesNo(string.Format(CSExternalizedText.Get("npGZudcKjeQd4eWu_CbG5gu62NBgL4xqLGfXKknKaDg35BEs2ZgGvJVhPMSZEcL01"), StringUtil.InDoubleQuotes(SelectedItem_NavitreeData.Name)), this))
      {
        OnDirectoryRemoveRequested(SelectedItem_NavitreeData.GetDirectory());
      }
    }

    private async System.Threading.Tasks.Task<bool> RenameDirectory(CatalogDirectory folderToRename)
    {
      // Stays false when the input dialog is cancelled, so no rename is attempted and the caller
      // skips the refresh.
      bool bRes = false;
      string title = folderToRename.Name;
      // The title is passed by ref: the dialog opens with the current name and writes back the
      // entered text.
      if (InputDialog.ShowDialog(ref title, CSExternalizedText.Get("JNr73K7x"), 100, true, false,
        null, CSExternalizedText.Get("WuVNvH7p"), Window.GetWindow(this)))
      {
        // Both dialogs are parented to the window that contains this control.
        bRes = await CatalogOperations.RenameDirectoryAsync(folderToRename, title, Window.GetWindow(this));
      }
      return bRes;
    }

    #endregion

    #region Event Source

    /// <summary>
    /// Each of these events carries the chosen CatalogDirectory wrapped in ObjectEventArgs.
    /// </summary>
    public event ObjectEventHandler<CatalogDirectory> DirectoryOpened;
    public event ObjectEventHandler<CatalogDirectory> DirectoryActivated;
    public event ObjectEventHandler<CatalogDirectory> DirectoryRemoveRequested;

    protected void OnDirectoryOpened(ObjectEventArgs<CatalogDirectory> objEventArgs)
    {
      // With no subscribers, raising the event is skipped.
      if (null != DirectoryOpened) { DirectoryOpened(this, objEventArgs); }
    }

    protected void OnDirectoryOpened(CatalogDirectory projectCatalog)
    {
      // Wraps the directory in ObjectEventArgs so callers can pass a bare CatalogDirectory.
      OnDirectoryOpened(new ObjectEventArgs<CatalogDirectory>(projectCatalog));
    }

    protected void OnDirectoryActivated(ObjectEventArgs<CatalogDirectory> eventObjectArgs)
    {
      if (null != DirectoryActivated) { DirectoryActivated(this, eventObjectArgs); }
    }

    protected void OnDirectoryActivated(CatalogDirectory projectCatalog)
    {
      OnDirectoryActivated(new ObjectEventArgs<CatalogDirectory>(projectCatalog));
    }

    protected void OnDirectoryRemoveRequested(ObjectEventArgs<CatalogDirectory> eventObjectArgs)
    {
      if (null != DirectoryRemoveRequested) { DirectoryRemoveRequested(this, eventObjectArgs); }
    }

    protected void OnDirectoryRemoveRequested(CatalogDirectory projectCatalog)
    {
      OnDirectoryRemoveRequested(new ObjectEventArgs<CatalogDirectory>(projectCatalog));
    }

    #endregion
  }
}
