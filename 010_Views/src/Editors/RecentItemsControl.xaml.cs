/*
 * Lists recent items found as subfolders of a delivery folder under the application data folder
 * and lets the user open them. Each subfolder name N becomes the path of N plus the CSV extension
 * inside that subfolder. Opening an item swaps that for N plus the PDF extension in the same
 * subfolder before launching it. Clicks and context-menu commands resolve the item from the
 * clicked element through ItemList and either move it to the top of the list or open it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using Morph.CSContracts.Util;

namespace Editors
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    internal sealed partial class RecentItemsControl : UserControl
    {
        public RecentItemsControl()
        {
            InitializeComponent();

            // The menu handlers look up the same menu resource again to find which element it was
            // opened on.
            ItemList.ItemContextMenu = GetContextMenu();
            ItemList.DragCase = StringTable.RecentItemsDragCase;
            ItemList.ItemTemplate =  ((DataTemplate)this.FindResource("ItemTemplateKey")); 
        }

        public void RefreshRecentItems()
        {
            ItemList.ItemsSource = GetRecentItemPaths();
        }
        
        private void ItemInMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemList.MoveItemInFirstPositionInList(ItemList.GetItemAsSender(sender));
            // Marked handled so the mouse-down does not route further once the item has been moved
            // to the front.
            e.Handled = true;
        }

        private void ItemInButtonClick(object sender, RoutedEventArgs e)
        {
            ItemList.MoveItemInFirstPositionInList(ItemList.GetItemAsSender(sender));
        }

        private void OpenPdfFileImage(object sender, MouseButtonEventArgs e)
        {
            OpenItem(ItemList.GetItemAsSender(sender));
        }

		public RecentItem GetSelectedItem()
        {
            return ItemList.ItemDescription;
        }

        public void SetSelectedItem(RecentItem value)
        {
            ItemList.ItemDescription = value;
        }

        public bool HasSelectedItem()
        {
            return ItemList.MultipleStatus;
        }

        private List<string> GetRecentItemPaths()
        {
            var items = new List<string>();
            // A missing root folder gives an empty list, and any exception while enumerating
            // discards partial results and also gives an empty list.
            try
            {
                if (Directory.Exists(GetRootFolder()))
                {
                    var root = new DirectoryInfo(GetRootFolder());
                    foreach (var folder in root.GetDirectories())
                    {
                        items.Add(GetItemFilePath(folder.Name));
                    }
                }
            }
            catch
            {
                items = new List<string>();
            }
            return items;
        }

        public void OpenItem(string fileName)
        {
            try
            {
                FileSystemUtil.Launch(AddExtensionPdf(fileName), null);
            }
            catch (Exception e)
            {
                // Launch failures are passed to the shared exception handler instead of escaping
                // the click handler.
                CommandContext.HandleException(e, null);
            }
        }

        private string GetItemFilePath(string name)
        {
            return Path.Combine(GetRootFolder(), name, name + StringTable.FileExtensionCsv);
        }

        /// <summary>
        /// Takes the folder name from the file's directory, not from the file name: for
        /// root/Alpha/Alpha plus the CSV extension, the directory is root/Alpha, the name is Alpha,
        /// and the result is root/Alpha/Alpha plus the PDF extension.
        /// </summary>
        private string AddExtensionPdf(string fileName)
        {
            var directory = Path.GetDirectoryName(fileName);
            var name = Path.GetFileName(directory);
            return Path.Combine(
                directory,
                name + StringTable.FileExtensionPdf
                );
        }

        public string GetRootFolder()
        {
            return Path.Combine(
               CommandContext.GetAppDataFolder(),
               StringTable.PathToDeliveryAgent);
        }

        private ContextMenu GetContextMenu()
        {
            return (ContextMenu) this.FindResource(StringTable.ResourcePdfFileExplorerMenuKey);
        }
        
        #region Event Attending

        private void lblSendMail_Click(object sender, RoutedEventArgs e)
        {
            ItemList.MoveItemInFirstPositionInList(ItemList.GetItemAsSender(GetContextMenu().PlacementTarget));
        }

        private void lblOpenWith_Click(object sender, RoutedEventArgs e)
        {
            OpenItem(ItemList.GetItemAsSender(GetContextMenu().PlacementTarget));
        }

        #endregion
    }
}
