/*
 * Shows the state of the server link in a WPF panel and lets the user reconnect, reconfigure the
 * link or switch spaces. The panel subscribes to connection-state and selected-space notifications
 * from ServerLinkManager, and every route ends in ShowServerLink. That method reads the manager's
 * current state and sets visibility, styling and the space list to match it. When the space combo
 * box is changed, handlers are detached for a short time, so that the panel's own writes do not
 * start another refresh. Owners should call UnsubscribeFromServerLinkManagerEvents when the panel
 * is no longer used.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Task = System.Threading.Tasks.Task;

#endregion

namespace Morph.ServerLink
{
    /// <summary>
    /// Interaction logic for ServerLinkPanel.xaml
    /// </summary>
    internal partial class ServerLinkPanel
    {
        #region setup

        public ServerLinkPanel()
        {
            InitializeComponent();

            // Subscribing here means any later state or space change made elsewhere in the
            // application redraws the panel through ShowServerLink.
            ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
            ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);

            // The first render is queued at ApplicationIdle rather than run inline, so it happens
            // after the pending layout and loading work on this dispatcher.
            Dispatcher.BeginInvoke(
                ShowServerLink,
                System.Windows.Threading.DispatcherPriority.ApplicationIdle
            );
        }

        /// <summary>
        /// Undoes both subscriptions from the constructor, so the manager stops calling back into
        /// this panel.
        /// </summary>
        public void UnsubscribeFromServerLinkManagerEvents()
        {
            ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
            ServerLinkManager.RemoveSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
        }

        /// <summary>
        /// May be called when server link is configured by the application.
        /// </summary>

        private void serverLinkManager_StatusChanged(object sender, EventArgs e)
        {
            ShowServerLink();
        }

        /// <summary>
        /// May be called when server link space is changed by the application.
        /// </summary>

        private void serverLinkManager_SelectedSpaceNameChanged(object sender, EventArgs e)
        {
            ShowServerLink();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Reconnects to the server asynchronously.
        /// </summary>

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // There is no explicit refresh after the reconnect, because the resulting
            // connection-state change reaches ShowServerLink through
            // serverLinkManager_StatusChanged.
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
        }

        /// <summary>
        /// Opens the server link config dialog.
        /// </summary>

        private async void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            await ConfigureServerLink(true, Window.GetWindow(this));
        }

        /// <summary>
        /// Opens the server link config dialog.
        /// </summary>

        private async void lnkConfigure_Click(object sender, RoutedEventArgs e)
        {
            // ConfigureServerLink returns true only when the dialog was confirmed, and by then the
            // reconnect has already been awaited.
            if (await ConfigureServerLink(true, Window.GetWindow(this)))
            {
                // The focus is queued on the dispatcher so that it runs after work already waiting
                // there; it is skipped when the combo box is not visible, for example when the
                // link is not connected.
                await Dispatcher.BeginInvoke(() =>
                {
                    if (cboSpace.IsVisible)
                    {
                        cboSpace.Focus();
                    }
                });
            }
        }

        /// <summary>
        /// Called when the user has selected a different space.
        /// Sets the selected space and reconnects to the server.
        /// </summary>

        private async void cboSpace_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Without this detach, writing the space name could raise SelectedSpaceChanged and
            // refresh the panel while the combo box is still handling its own selection change.
            ServerLinkManager.RemoveSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged); // prevent recursion
            ServerLinkManager.SetSelectedSpaceName(cboSpace.SelectedValue as string);
            ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
            // The reconnect comes after the handler is re-attached, and the panel is then redrawn
            // once with the new state.
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
            ShowServerLink();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Shows the server link in its current status. Assumes UI thread.
        /// </summary>

        private void ShowServerLink()
        {
            // True only when connected and HasAccessToSpace reports no access for the selected
            // space; this drives the label text, the no-access image and the border style below.
            var canDownload =
                ServerLinkManager.GetConnectionState() == ConnectionState.Connected &&
                !ServerLinkManager.HasAccessToSpace(ServerLinkManager.GetSelectedSpaceName());

            // The label, the no-access image and the border style all follow the single
            // canDownload flag.
            lblServerSpace.Text = canDownload ?
                Localizer.Localize(DataDictionaryConstants.ContinueWithoutWarehouse) :
                Localizer.Localize(DataDictionaryConstants.RequestingAccessFromWarehouse);
            WpfUtil.SetVisibility(canDownload, new UIElement[] { imgNoAccess });

            if (canDownload)
            {
                StatusBorder.BorderThickness = new Thickness(1);
                // ReSharper disable once Localizable.Localizable
                StatusBorder.BorderBrush = (System.Windows.Media.Brush)FindResource("MorphBaseLight");
                // ReSharper disable once Localizable.Localizable
                StatusBorder.Background = (System.Windows.Media.Brush)FindResource("MorphTile");
            }
            else
            {
                StatusBorder.BorderThickness = new Thickness(0);
                StatusBorder.Background = System.Windows.Media.Brushes.Transparent;
            }

            // Each state shows its own set of elements and hides the rest: Unknown hides them all,
            // NotConfigured shows only the configure link, Connecting shows the linking text and a
            // refresh button with its icon active, Connected shows the connected grid, and Failed
            // shows the failure panel and refresh button.
            switch (ServerLinkManager.GetConnectionState())
            {
                case ConnectionState.Unknown:
                    WpfUtil.SetVisibility(false, new UIElement[] { lnkConfigure, grdConnected, pnlFailed, tbLinking, btnRefresh });
                    break;

                case ConnectionState.NotConfigured:
                    WpfUtil.SetVisibility(true, new UIElement[] { lnkConfigure });
                    WpfUtil.SetVisibility(false, new UIElement[] { grdConnected, pnlFailed, tbLinking, btnRefresh });
                    break;

                case ConnectionState.Connecting:
                    WpfUtil.SetVisibility(false, new UIElement[] { lnkConfigure, grdConnected, pnlFailed });
                    WpfUtil.SetVisibility(true, new UIElement[] { tbLinking, btnRefresh });
                    btnRefresh.ActivateIcon();
                    break;

                case ConnectionState.Connected:
                    WpfUtil.SetVisibility(false, new UIElement[] { lnkConfigure, pnlFailed, tbLinking, btnRefresh });
                    WpfUtil.SetVisibility(true, new UIElement[] { grdConnected });
                    btnRefresh.DeactivateIcon();

                    // The handler is detached while the list and index are set from code, so those
                    // programmatic changes do not run cboSpace_SelectionChanged and start a
                    // reconnect.
                    cboSpace.SelectionChanged -= cboSpace_SelectionChanged; // prevent recursion
                    if (ServerLinkManager.GetSelectedServerLink() != null &&
                        !CollectionUtil.IsListNullOrEmpty(ServerLinkManager.GetSelectedServerLink().Spaces))
                    {
                        cboSpace.ItemsSource = ServerLinkManager.GetSelectedServerLink().Spaces.Names;
                        // When no space name is stored, ItemsSource is replaced but SelectedIndex
                        // is not set here.
                        if (!string.IsNullOrEmpty(ServerLinkManager.GetSelectedServerLink().SelectedSpaceName))
                        {
                            if (ServerLinkManager.GetSelectedServerLink().Spaces.ContainsName(ServerLinkManager
                                .GetSelectedServerLink().SelectedSpaceName))
                            {
                                // When the stored name is in the list, it is selected by position;
                                // for example, a stored name "A" in the list [Root, A] gives index
                                // 1.
                                cboSpace.SelectedIndex = ServerLinkManager.GetSelectedServerLink()
                                    .Spaces
                                    .IndexOfName(ServerLinkManager.GetSelectedServerLink().SelectedSpaceName);
                            }
                            else
                            {
                                // When the stored name is missing from the list, selection falls
                                // back to the Root space if it is present, and to the first entry
                                // if not.
                                if (ServerLinkManager.GetSelectedServerLink().Spaces.ContainsName(Morph.CSContracts.ServerLink.ServerSpace.Root))
                                {
                                    cboSpace.SelectedIndex = ServerLinkManager.GetSelectedServerLink()
                                        .Spaces
                                        .IndexOfName(Morph.CSContracts.ServerLink.ServerSpace.Root);
                                }
                                else
                                {
                                    cboSpace.SelectedIndex = 0;
                                }

                                // The fallback choice is written back to the manager, so its
                                // stored name matches what the combo box shows.
                                ServerLinkManager.SetSelectedSpaceName(cboSpace.SelectedValue as string);
                            }
                        }
                    }
                    else
                    {
                        // With no link or no spaces, the combo box is emptied so that it does not
                        // show spaces from an earlier link.
                        cboSpace.ItemsSource = null;
                    }
                    cboSpace.SelectionChanged -= cboSpace_SelectionChanged;
                    // Removing the handler before adding it leaves exactly one subscription,
                    // whatever the earlier state was.
                    cboSpace.SelectionChanged += cboSpace_SelectionChanged;

                    break;

                case ConnectionState.Failed:
                    WpfUtil.SetVisibility(false, new UIElement[] { lnkConfigure, grdConnected, tbLinking });
                    WpfUtil.SetVisibility(true, new UIElement[] { pnlFailed, btnRefresh });
                    btnRefresh.DeactivateIcon();
                    break;
            }
        }

        /// <summary>
        /// Shows the server link dialog. When the dialog is confirmed, it reconnects
        /// to the server and reloads the server links.
        /// </summary>

        public static async Task<bool> ConfigureServerLink(bool allowChangeLicense, Window owner)
        {
            if (ServerLinkDialog.ShowServerLinkDialog(allowChangeLicense, owner))
            {
                // The reconnect is awaited before the link list is reloaded, so the reload runs
                // after the connection attempt has finished.
                await ServerLinkManager.ReconnectAsync(CancellationToken.None);
                LauncherClient.ReloadServerLinks();
                return true;
            }
            return false;
        }
        #endregion
    }
}
