using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for ItemContextMenuView.xaml
    /// </summary>
    internal sealed partial class ItemContextMenuView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public ItemContextMenuView()
        {
            this.InitializeComponent();
            this.treeView.ItemContextMenu = this.GetContextMenu();
            this.treeView.SetEmptyMessage("No working folder selected");
        }
        public void RefreshItems()
        {
            this.treeView.LoadFiles(AppServices.GetWorkFolder().GetFiles());
        }
        public TreeSelection GetSelection()
        {
            return this.treeView.GetViewMode();
        }
        public void SetSelection(TreeSelection selection)
        {
            this.treeView.SetViewMode(selection);
        }
        public bool IsRefreshPending()
        {
            return this.treeView.IsLoaded();
        }
        private void HandleLoaded(object sender, System.EventArgs args)
        {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                return;
            }
            if (!this.IsRefreshPending())
            {
                this.RefreshItems();
            }
            AppServices.GetWorkFolder().AddChangedHandler(new System.EventHandler(this.HandleFilesChanged));
            AppServices.GetFileClipboard().AddChangedHandler(new System.EventHandler(this.HandleClipboardChanged));
        }
        private void HandleFilesChanged(object sender, System.EventArgs args)
        {
            this.RefreshItems();
        }
        private void HandleClipboardChanged(object sender, System.EventArgs args)
        {
            this.RefreshItems();
        }
        private System.Windows.Controls.ContextMenu GetContextMenu()
        {
            return (System.Windows.Controls.ContextMenu)this.FindResource("Folders_ContextMenu");
        }
        private void HandleContextMenuOpened(object sender, System.Windows.RoutedEventArgs args)
        {
            FileItem fileItem = (FileItem)((System.Windows.Controls.ContextMenu)sender).DataContext;
            System.Windows.Controls.MenuItem menuItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(this.GetContextMenu(), "Paste_MenuItem");
            System.Windows.Controls.MenuItem menuItem2 = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(this.GetContextMenu(), "Cancel_CutCopy_MenuItem");
            bool flag = AppServices.GetFileClipboard().HasPendingTransfer(fileItem.FullPath);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!flag, new System.Windows.UIElement[]
            {
                menuItem
            });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(flag, new System.Windows.UIElement[]
            {
                menuItem2
            });
        }
        private void HandleOpenClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.treeView.OpenFile(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget));
        }
        private void HandleOpenInWindowClick(object sender, System.Windows.RoutedEventArgs args)
        {
            AppServices.OpenProjectWindow(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget), null);
        }
        private void HandleExploreClick(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                Morph.CSContracts.Util.FileSystemUtil.ExploreFile(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget));
            }
            catch (System.Exception ex)
            {
                AppServices.ShowError(ex, null);
            }
        }
        private void HandleCutClick(object sender, System.Windows.RoutedEventArgs args)
        {
            AppServices.GetFileClipboard().CutFile(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget));
        }
        private void HandleRemoveClick(object sender, System.Windows.RoutedEventArgs args)
        {
            AppServices.GetWorkFolder().RemoveFile(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget));
        }

        private bool contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Client;component/flow/main/ItemContextMenuView.xaml"
                , System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ItemContextMenuView)(target)).Loaded += new System.Windows.RoutedEventHandler(this.HandleLoaded);
                    ((ItemContextMenuView)(target)).Unloaded += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                    {
                        if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
                        {
                            return;
                        }
                        AppServices.GetWorkFolder().RemoveChangedHandler(new System.EventHandler(this.HandleFilesChanged));
                        AppServices.GetFileClipboard().RemoveChangedHandler(new System.EventHandler(this.HandleClipboardChanged));
                    }
                    );
                    return;
                case 2:
                    ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.HandleContextMenuOpened);
                    return;
                case 3:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.HandleOpenClick);
                    return;
                case 4:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.HandleOpenInWindowClick);
                    return;
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.HandleExploreClick);
                    return;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs args) =>
                    {
                        AppServices.GetFileClipboard().CopyFile(this.treeView.GetPathFromSender(this.GetContextMenu().PlacementTarget));
                    }
                    );
                    return;
                case 7:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.HandleCutClick);
                    return;
                case 8:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.HandleRemoveClick);
                    return;
                case 9:
                    this.treeView = ((RecentFilesPanel2)(target));
                    return;
            }
            this.contentLoaded = true;
        }

        internal RecentFilesPanel2 treeView;
    }
}
