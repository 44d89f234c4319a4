/*
 * Start page that opens projects from buttons, a server file dialog or a single file or folder
 * dragged from the shell. It also switches between content panels and between the recent,
 * favorites and examples lists. The constructor adds two view-mode toggles and restores the saved
 * view modes, and InitializeAsync then picks the initial panels and loads the news feed and
 * indexer. One ViewModeSelector is shared by the three lists, so its index is re-synced on list
 * switches and all three modes are saved after each change. The help window and the drag overlay
 * are each kept as at most one instance in a field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using System.Windows.Documents;

namespace Views {
internal sealed partial class StartPage: UserControl {

  private HelpWindowLauncher helpWindow;
  private DragAdorner overlay;

  public StartPage() {
    InitializeComponent();

    // The toggle order matters because OnViewModeChanged casts the selector index straight to
    // ViewMode.
    ViewModeSelector.AddImageToggle(ResourceStrings.Lookup(1419711698), AppServices.gqx(ResourceStrings.Lookup(1419711716)), null, AppServices.gqx(ResourceStrings.Lookup(1419711733)), null, null, false, Orientation.Horizontal, null);
    ViewModeSelector.AddImageToggle(ResourceStrings.Lookup(1419711631), AppServices.gqx(ResourceStrings.Lookup(1419711647)), null, AppServices.gqx(ResourceStrings.Lookup(1419711656)), null, null, false, Orientation.Horizontal, null);
    LoadViewModes();
    UpdateNewsIcon(false);

    // The task-info subscription is skipped in the designer and made only at runtime.
    if (!WpfUtil.IsDesignMode()) {
      AppServices.gpw().cfq(OnTaskInfoChanged);
    }
  }

  public async void InitializeAsync() {
    UpdateOfflineVisibility();
    ContentSelector.SetSelectedIndex(0);
    // The recent list (0) is shown when dtr() is true, otherwise the examples list (2).
    ListSelector.SetSelectedIndex(AppServices.gpk().dtr() ? 0 : 2);
    RefreshNewsFeed();
    await Indexer.InitializeAsync();
  }

  public void RefreshNewsFeed() {
    News.RefreshStatus();
  }

  private void OnTaskInfoChanged(object sender, EventArgs e) {
    UpdateOfflineVisibility();
  }

  private void OnNewProjectClick(object sender, RoutedEventArgs e) {
    AppServices.gpu().roo();
    AppServices.gpu().rqe(true);
  }

  private void OnOpenProjectClick(object sender, RoutedEventArgs e) {
    // rqe(true) runs only when rop() reports success, so a cancelled open leaves the page as it
    // is.
    if (AppServices.gpu().rop()) {
      AppServices.gpu().rqe(true);
    }
  }

  private void OnOpenServerFileClick(object sender, RoutedEventArgs e) {
    var path = FileDownloadDialog.SelectServerFile();
    // A null or empty path means no file was chosen, and nothing happens.
    if (!string.IsNullOrEmpty(path)) {
      if (AppServices.gpu().ros(path, true)) {
        AppServices.gpu().rqe(true);
      }
    }
  }

  private void UpdateOfflineVisibility() {
    // The offline image and panel are visible only while cfo() reports PanelState.HomeSelected.
    WpfUtil.SetVisibility(AppServices.gpw().cfo() == PanelState.HomeSelected, OfflineImage, OfflinePanel);
  }

  public void MarkNewsVisited(NewsItem e) {
    NewsDisplay.Populate(e, AppServices.gpc().VisitedNews);
  }

  private void OnHomeClick(object sender, RoutedEventArgs e) {
    AppServices.gpu().roy();
  }

  private void OnContentSelectionChanged(object sender, EventArgs e) {
    WpfUtil.SetVisibility(ContentSelector.GetSelectedIndex() == 0, EmptyState);
    WpfUtil.SetVisibility(ContentSelector.GetSelectedIndex() == 1, Preview);
    // Preview actions are set lazily the first time the preview is shown and not yet populated.
    if (ContentSelector.GetSelectedIndex() == 1 && !Preview.IsPopulated()) {
      Preview.SetActions(ActionImages.gwa());
    }
  }

  public void ShowWizard() {
    // Keeps a single help window: a second call only activates it, and OnHelpWindowClosed clears
    // the field so a later call builds a new one.
    if (helpWindow == null) {
      helpWindow = HelpWindowLauncher.qeo(ResourceStrings.Lookup(1419711810), ResourceStrings.Lookup(1419711829), 12, 730.0, 485.0, new List<Tuple<int, string, string>>() {Tuple.Create(1, ResourceStrings.Lookup(1419711841), ResourceStrings.Lookup(1419711746)), Tuple.Create(2, ResourceStrings.Lookup(1419711796), ResourceStrings.Lookup(1419711965)), Tuple.Create(3, ResourceStrings.Lookup(1419711884), ResourceStrings.Lookup(1419711935)), Tuple.Create(4, ResourceStrings.Lookup(1419712114), ResourceStrings.Lookup(1419712031)), Tuple.Create(5, ResourceStrings.Lookup(1419712211), ResourceStrings.Lookup(1419712252)), Tuple.Create(7, ResourceStrings.Lookup(1419712189), ResourceStrings.Lookup(1419712352)), Tuple.Create(8, ResourceStrings.Lookup(1419712277), ResourceStrings.Lookup(1419712449)), Tuple.Create(9, ResourceStrings.Lookup(1419712502), ResourceStrings.Lookup(1419712422)), Tuple.Create(10, ResourceStrings.Lookup(1419708511), ResourceStrings.Lookup(1419708423)), Tuple.Create(11, ResourceStrings.Lookup(1419708473), ResourceStrings.Lookup(1419708645)), Tuple.Create(12, ResourceStrings.Lookup(1419708571), ResourceStrings.Lookup(1419723111))}, AppServices.gpu());
      helpWindow.Closed += OnHelpWindowClosed;
    } else {
      helpWindow.Activate();
    }
  }

  /// <summary>
  /// Only the list matching the index is visible. A list is loaded on first show, and the selector
  /// is set to that list's own view mode.
  /// </summary>
  private void OnListSelectionChanged(object sender, EventArgs e) {
    WpfUtil.SetVisibility(ListSelector.GetSelectedIndex() == 0, RecentProjects);
    WpfUtil.SetVisibility(ListSelector.GetSelectedIndex() == 1, Favorites);
    WpfUtil.SetVisibility(ListSelector.GetSelectedIndex() == 2, Examples);
    if (ListSelector.GetSelectedIndex() == 0) {
      if (!RecentProjects.IsRefreshPending()) {
        RecentProjects.RefreshItems();
      }
      ViewModeSelector.SetSelectedIndex((int)GetRecentViewMode());
    } else if (ListSelector.GetSelectedIndex() == 1) {
      if (!Favorites.HasSelection()) {
        Favorites.LoadItems();
      }
      ViewModeSelector.SetSelectedIndex((int)GetFavoritesViewMode());
    } else if (ListSelector.GetSelectedIndex() == 2) {
      if (!Examples.HasSelection()) {
        Examples.RefreshRecentItems();
      }
      ViewModeSelector.SetSelectedIndex((int)GetExamplesViewMode());
    }
  }

  private void OnViewModeChanged(object sender, EventArgs e) {
    // The selector index maps directly onto ViewMode, for example index 1 becomes (ViewMode)1.
    var mode = (ViewMode)ViewModeSelector.GetSelectedIndex();
    if (ListSelector.GetSelectedIndex() == 0) {
      RecentProjects.SetSelection(mode);
    } else if (ListSelector.GetSelectedIndex() == 1) {
      Favorites.SetSelection(mode);
    } else if (ListSelector.GetSelectedIndex() == 2) {
      Examples.SetSelectedItem(mode);
    }
    // All three modes are written back, not just the one that changed.
    SaveViewModes();
  }

  public ViewMode GetRecentViewMode() {
    return RecentProjects.GetSelection();
  }

  public void SetRecentViewMode(ViewMode e) {
    RecentProjects.SetSelection(e);
  }

  public ViewMode GetFavoritesViewMode() {
    return Favorites.GetSelection();
  }

  public void SetFavoritesViewMode(ViewMode e) {
    Favorites.SetSelection(e);
  }

  public ViewMode GetExamplesViewMode() {
    return Examples.GetSelectedItem();
  }

  public void SetExamplesViewMode(ViewMode e) {
    Examples.SetSelectedItem(e);
  }

  private void OnHelpClick(object sender, RoutedEventArgs e) {
    ShowWizard();
  }

  private void OnFirstLinkClick(object sender, RoutedEventArgs e) {
    AppServices.grz();
  }
  
  private void OnSecondLinkClick(object sender, RoutedEventArgs e) {
    AppServices.grr();
  }
  
  private void OnThirdLinkClick(object sender, RoutedEventArgs e) {
    AppServices.gsa();
  }

  private void OnFourthLinkClick(object sender, RoutedEventArgs e) {
    AppServices.gsb();
  }

  private void OnFifthLinkClick(object sender, RoutedEventArgs e) {
    dje_qDK3K3JDYPRXTY2RXWMJ4Z9L6SW9E7MQR5L9F3DPJ9C7MD5SS8JXS6PRQPYQVFNQZLQGPNRUS38TJZ_ejd.nco();
  }


  private void UpdateNewsIcon(bool hovered) {
    if (hovered) {
      // The hover image is the same whether or not news is enabled; otherwise EnableNews chooses
      // between two images.
      NewsIcon.Source = ImageLoader.ezt(ResourceStrings.Lookup(1419708599));
    } else {
      NewsIcon.Source = AppServices.gpc().EnableNews ? ImageLoader.ezt(ResourceStrings.Lookup(1419708763)) : ImageLoader.ezt(ResourceStrings.Lookup(1419708740));
    }
  }

  private void OpenNewsSettings() {
    // The icon is refreshed only when the dialog returns true.
    if (NewsSettingsDialog.ShowNewsSettings()) {
      UpdateNewsIcon(false);
    }
  }

  private void OnNewsIconClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
    OpenNewsSettings();
  }

  private void OnNewsIconMouseEnter(object sender, MouseEventArgs e) {
    UpdateNewsIcon(true);
  }

  private void OnNewsIconMouseLeave(object sender, MouseEventArgs e) {
    UpdateNewsIcon(false);
  }

  private void OnNewsIconKeyDown(object sender, KeyEventArgs e) {
    // Return opens the same settings dialog as a click, for keyboard use.
    if (e.Key == Key.Return) {
      OpenNewsSettings();
    }
  }

  public void ShowDropPreview(ImageSource e, string text) {
    // No second overlay is added while one exists, and none is created when there is neither an
    // image nor text.
    if (overlay == null) {
      if (e != null || !string.IsNullOrEmpty(text)) {
        var layer = AdornerLayer.GetAdornerLayer(this);
        overlay = new DragAdorner(this, e, text, true);
        overlay.emy(0.9);
        layer.Add(overlay);
      }
    }
  }

  public void HideDropPreview() {
    if (overlay != null) {
      var layer = AdornerLayer.GetAdornerLayer(this);
      layer.Remove(overlay);
      // Clearing the field lets the next ShowDropPreview create a fresh overlay.
      overlay = null;
    }
  }
  
  protected override void OnDragEnter(DragEventArgs e) {
    if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
      var passedFilesOrFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
      // Drops of several items get no preview and leave the event unhandled.
      if (passedFilesOrFolders.Length == 1) {
        // Only one file/folder can be passed.
        // Show a drag indicator for the dragged file.
        string name;
        ImageSource icon;
        // ewz fills both the display name and the icon through its out parameters.
        DropFileHelper.ewz(passedFilesOrFolders[0], out name, out icon);
        ShowDropPreview(icon, name);
        e.Handled = true;
      }
    }
  }

  protected override void OnDragLeave(DragEventArgs e) {
    // End the drag indicator.
    HideDropPreview();
    e.Handled = true;
  }

    protected override void OnDragOver(DragEventArgs e) {
    // The effect starts as None, so the drop is refused unless every check below passes.
    e.Effects = DragDropEffects.None;
    if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
      var passedFilesOrFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
      if (passedFilesOrFolders.Length == 1) {
        // Shortcuts are resolved first, so a link to a folder or an accepted file is treated like
        // its target.
        var newProjectPath = ShortcutHelper.ResolveShortcut(passedFilesOrFolders[0]);
        if (FileSystemUtil.IsDirectoryPath(newProjectPath) || DropFileHelper.exa(newProjectPath)) {
          var canMove = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
          var canCopy = (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;
          // Move wins when both Move and Copy are allowed.
          if (canMove) {
            e.Effects = DragDropEffects.Move;
          } else if (canCopy) {
            e.Effects = DragDropEffects.Copy;
          }
        }
      }
    }
    // The event is marked handled whether or not the drop is accepted.
    e.Handled = true;
  }

    protected override void OnDrop(DragEventArgs e) {
    // End the drag indicator.
    HideDropPreview();

    if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
      var passedFilesOrFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
      if (passedFilesOrFolders.Length == 1) {
        // rqe(true) runs before the dropped path is opened with roj.
        AppServices.gpu().rqe(true);

        // Only one file/folder can be passed.
        var newProjectPath = ShortcutHelper.ResolveShortcut(passedFilesOrFolders[0]);
        AppServices.gpu().roj(newProjectPath, null);
      }
    }
    e.Handled = true;
  }

  private void LoadViewModes() {
    // Restores each list's view mode from the settings in gpc(), matching what SaveViewModes
    // writes.
    SetRecentViewMode(AppServices.gpc().RecentProjectsViewMode);
    SetFavoritesViewMode(AppServices.gpc().FavoritesViewMode);
    SetExamplesViewMode(AppServices.gpc().ExamplesViewMode);
  }
  
  private void SaveViewModes() {
    AppServices.gpc().RecentProjectsViewMode = GetRecentViewMode();
    AppServices.gpc().FavoritesViewMode = GetFavoritesViewMode();
    AppServices.gpc().ExamplesViewMode = GetExamplesViewMode();
  }

  private void OnHelpWindowClosed(object sender, EventArgs e) {
    // Releases the reference so ShowWizard opens a new window next time.
    helpWindow = null;
  }
}
}
