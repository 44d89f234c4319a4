/*
 * Lists the projects found as subfolders of a projects folder inside the application data folder,
 * with each entry being the expected project file path inside that subfolder. The list control's
 * context menu, caption and item template come from resources. Clicking an item's button or image
 * activates it, and a mouse-down on the image launches it. The context menu does the same through
 * its PlacementTarget. Launching maps a project file path to a sibling file named after its
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace App.Views
{
  internal sealed partial class ProjectListView : UserControl
  {
    /// <summary>
    /// Keys are resolved once, when the type is first used.
    /// </summary>
    public static readonly string ContextMenuKey = StringResources.Get(1620323604);
    public static readonly string ItemTemplateKey = StringResources.Get(1620489932);

    public ProjectListView()
    {
      InitializeComponent();
      explorerView.ItemContextMenu = GetContextMenu();
      explorerView.SetCaption(StringResources.Get(1620489513));
      explorerView.SetItemTemplate((DataTemplate)FindResource(ItemTemplateKey));
    }

    public void Refresh()
    {
      explorerView.SetItems(GetProjectFiles());
    }

    private void ItemButtonClick(object sender, RoutedEventArgs e)
    {
      explorerView.Activate(explorerView.GetItemPath(sender));
    }

    private void ItemImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      explorerView.Activate(explorerView.GetItemPath(sender));
      // Marking the event handled stops it from routing further to ancestor elements.
      e.Handled = true;
    }

    private void ItemImageMouseDown(object sender, MouseButtonEventArgs e)
    {
      Launch(explorerView.GetItemPath(sender));
    }

    public ChartItem GetSelected()
    {
      return explorerView.GetSelectedItem();
    }

    public void SetSelected(ChartItem item)
    {
      explorerView.SetSelectedItem(item);
    }

    public bool HasSelection()
    {
      return explorerView.HasSelectedItem();
    }

    /// <summary>
    /// A missing root or any exception while enumerating gives an empty list. The file paths are
    /// built from folder names without checking that the files exist.
    /// </summary>
    private List<string> GetProjectFiles()
    {
      List<string> files = new List<string>();
      try
      {
        if (Directory.Exists(GetProjectsRoot()))
        {
          DirectoryInfo root = new DirectoryInfo(GetProjectsRoot());
          foreach (DirectoryInfo folder in root.GetDirectories())
          {
            // Example: a folder named Alpha under the root yields root/Alpha/Alpha plus the
            // project file suffix.
            files.Add(GetProjectFile(folder.Name));
          }
        }
      }
      catch
      {
        files = new List<string>();
      }
      return files;
    }

    /// <summary>
    /// Failures are reported through the application context instead of being thrown to the caller.
    /// </summary>
    public void Launch(string path)
    {
      try
      {
        FileSystemUtil.Launch(GetLaunchFile(path), (string)null);
      }
      catch (Exception ex)
      {
        AppContext2.ReportError(ex, null);
      }
    }

    private string GetProjectFile(string name)
    {
      return Path.Combine(GetProjectsRoot(), name, name + StringResources.Get(1620324728));
    }

    /// <summary>
    /// Example: root/Alpha/Alpha.ext gives folder root/Alpha and name Alpha, so the result is
    /// root/Alpha/Alpha plus the launch suffix.
    /// </summary>
    private string GetLaunchFile(string path)
    {
      string folder = Path.GetDirectoryName(path);
      string name = Path.GetFileName(folder);
      return Path.Combine(folder, name + StringResources.Get(1620489980));
    }

    public string GetProjectsRoot()
    {
      return Path.Combine(AppContext2.GetDataFolder(), StringResources.Get(1620489887));
    }

    private ContextMenu GetContextMenu()
    {
      return (ContextMenu)FindResource(ContextMenuKey);
    }

    /// <summary>
    /// One shared menu instance comes from resources; its PlacementTarget is the item element it
    /// was opened on.
    /// </summary>
    private void SelectMenuItemClick(object sender, RoutedEventArgs e)
    {
      explorerView.Activate(explorerView.GetItemPath(GetContextMenu().PlacementTarget));
    }

    private void LaunchMenuItemClick(object sender, RoutedEventArgs e)
    {
      Launch(explorerView.GetItemPath(GetContextMenu().PlacementTarget));
    }
  }
}
