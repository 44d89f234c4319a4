/*
 * Shows the recent-files list through its view model and handles the item context menu. Items load
 * on the first Loaded event and reload whenever the recent-files list reports a change; the
 * subscription is added on Loaded and removed on Unloaded. Each menu action finds the file path
 * from the element the context menu was opened on.
 */
namespace Views
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;

    /// <summary>
    /// Interaction logic for RecentFilesControl.xaml
    /// </summary>
    internal sealed partial class RecentFilesControl : System.Windows.Controls.UserControl
    {
        public RecentFilesControl()
        {
            this.InitializeComponent();

            // The view model gets the item context menu from this control's resources.
            this.viewModel.ItemContextMenu = this.GetItemContextMenu();
            this.viewModel.SetEmptyMessage(ResourceStrings.Lookup(1419710500));
        }

        public void LoadItems()
        {
            this.viewModel.LoadFiles(AppServices.gps().ccj());
        }

        /// <summary>
        /// The selection exposed to callers is the view model's view mode.
        /// </summary>
        public ViewMode GetSelection()
        {
            return this.viewModel.GetViewMode();
        }

        public void SetSelection(ViewMode mode)
        {
            this.viewModel.SetViewMode(mode);
        }

        public bool HasSelection()
        {
            // True once the view model has loaded its items, which OnControlLoaded uses to avoid
            // loading twice.
            return this.viewModel.IsLoaded();
        }

        /// <summary>
        /// In the designer the control stays inert. Items load now if the panel has none loaded
        /// yet, and later list changes reload through the subscription.
        /// </summary>
        private void OnControlLoaded(object sender, System.EventArgs e)
        {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                return;
            }

            if (!this.HasSelection())
            {
                this.LoadItems();
            }
            
            // Subscribing on every Loaded is balanced by the unsubscribe in OnControlUnloaded, so
            // repeated load and unload cycles do not pile up handlers.
            AppServices.gps().ccr(this.OnRecentFilesChanged);
        }

        private void OnControlUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                return;
            }

            AppServices.gps().ccs(this.OnRecentFilesChanged);
        }

        private void OnRecentFilesChanged(object sender, System.EventArgs e)
        {
            this.LoadItems();
        }

        private System.Windows.Controls.ContextMenu GetItemContextMenu()
        {
            // FindResource throws when the key is not found in the resource lookup.
            return (System.Windows.Controls.ContextMenu)base.FindResource((object)ResourceStrings.Lookup(1419679960));
        }

        private void OnOpenFileClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // PlacementTarget is the item element the menu was opened on; the view model turns it
            // into a file path.
            this.viewModel.OpenFile(this.viewModel.GetPathFromSender(this.GetItemContextMenu().PlacementTarget));
        }

        private void OnOpenProjectClick(object sender, System.Windows.RoutedEventArgs e)
        {
            AppServices.gqj(this.viewModel.GetPathFromSender(this.GetItemContextMenu().PlacementTarget), null);
        }

        private void OnExploreClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Morph.CSContracts.Util.FileSystemUtil.ExploreFile(this.viewModel.GetPathFromSender(this.GetItemContextMenu().PlacementTarget));
            }
            catch (Exception ex)
            {
                // Errors from opening the file location are reported instead of propagated.
                AppServices.gqw(ex, null);
            }
        }

        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs e)
        {
            AppServices.gps().ccm(this.viewModel.GetPathFromSender(this.GetItemContextMenu().PlacementTarget));
        }
    }
}
