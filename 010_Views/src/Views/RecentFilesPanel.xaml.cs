using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for RecentFilesPanel.xaml
    /// </summary>
    internal sealed partial class RecentFilesPanel : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the RecentFilesPanel class.
        /// </summary>
        public RecentFilesPanel()
        {
            InitializeComponent();
            RecentList.ItemContextMenu = GetItemContextMenu();
            RecentList.SetEmptyMessage(ResourceStrings.Lookup(1419714445));
            RecentList.SetItemTemplate((DataTemplate)FindResource("RecentItemTemplate"));
        }

        /// <summary>
        /// Reloads the list of recent items
        /// </summary>
        public void RefreshRecentItems()
        {
            RecentList.LoadFiles(GetRecentFiles());
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            RecentList.OpenFile(RecentList.GetPathFromSender(sender));
        }

        private void FileImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RecentList.OpenFile(RecentList.GetPathFromSender(sender));
            // Marking the event handled stops it from bubbling further after the file has been
            // opened.
            e.Handled = true;
        }

        private void ItemImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenItem(RecentList.GetPathFromSender(sender));
        }

        /// <summary>
        /// Gets the view mode of the list
        /// </summary>
        public ViewMode GetSelectedItem()
        {
            return RecentList.GetViewMode();
        }

        /// <summary>
        /// Sets the view mode of the list
        /// </summary>
        public void SetSelectedItem(ViewMode viewMode)
        {
            RecentList.SetViewMode(viewMode);
        }

        /// <summary>
        /// Gets whether the list has been loaded
        /// </summary>
        public bool HasSelection()
        {
            return RecentList.IsLoaded();
        }

        private List<string> GetRecentFiles()
        {
            var files = new List<string>();
            try
            {
                // A missing root folder yields an empty list rather than an error.
                if (Directory.Exists(GetRecentRootPath()))
                {
                    var rootDirectory = new DirectoryInfo(GetRecentRootPath());
                    // Each subfolder of the root counts as one recent item; the file path is built
                    // from the folder name without checking that the file exists.
                    foreach (var directory in rootDirectory.GetDirectories())
                    {
                        files.Add(GetItemFilePath(directory.Name));
                    }
                }
            }
            catch
            {
                // Any failure while listing discards partial results, so the panel shows either
                // the full list or nothing.
                files = new List<string>();
            }
            return files;
        }

        /// <summary>
        /// Launches the file that accompanies the given item
        /// </summary>
        public void OpenItem(string path)
        {
            try
            {
                FileSystemUtil.Launch(GetCompanionFilePath(path), null);
            }
            catch (Exception ex)
            {
                // Launch failures are reported through the application handler instead of
                // propagating to the UI event.
                AppServices.HandleException(ex, null);
            }
        }

        private string GetItemFilePath(string name)
        {
            return Path.Combine(GetRecentRootPath(), name, name + ResourceStrings.Lookup(1419727039));
        }

        private string GetCompanionFilePath(string path)
        {
            string directory = Path.GetDirectoryName(path);
            // The item folder's whole name is taken as the base name, dots included, before the
            // companion suffix is added.
            string name = Path.GetFileName(directory);
            return Path.Combine(directory, name + ResourceStrings.Lookup(1419710530));
        }

        /// <summary>
        /// Gets the folder holding the recent items
        /// </summary>
        public string GetRecentRootPath()
        {
            return Path.Combine(AppServices.GetDataFolder(), ResourceStrings.Lookup(1419710563));
        }

        private ContextMenu GetItemContextMenu()
        {
            return (ContextMenu)FindResource("ItemContextMenu");
        }

        private void OpenFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The context menu is a shared resource, so the clicked item is found through
            // PlacementTarget, the element it was opened on.
            RecentList.OpenFile(RecentList.GetPathFromSender(GetItemContextMenu().PlacementTarget));
        }

        private void OpenItemMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenItem(RecentList.GetPathFromSender(GetItemContextMenu().PlacementTarget));
        }
    }
}
