/*
 * Shows a modal editor for one catalog item and saves the edited item back to the server.
 * ShowEditor stores the item, sets the owner and opens the dialog. A handler then fills the icon,
 * the name and three panels from the item and builds the tab headers, which three other handlers
 * rebuild later. The save handler awaits SaveItemAsync, which updates the item on the server for
 * the selected space and returns true unless saving throws; only then is DialogResult set, so the
 * dialog closes and ShowEditor returns true. Window size and position are read from the catalog
 * configuration on initialization and written back on closing.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Global;
using Morph.Global.Configuration;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for CatalogItemPropertiesWindow.xaml
    /// </summary>
    internal sealed partial class CatalogItemPropertiesWindow : DialogWindowBase
    {
        /// <summary>
        /// The item being edited; ShowEditor sets it before the dialog opens, and the display and
        /// save steps read it.
        /// </summary>
        private CatalogItem catalogItem_;

        public CatalogItemPropertiesWindow()
        {
            InitializeComponent();
        }

        public CatalogItem GetCatalogItem()
        {
            return catalogItem_;
        }

        private void SetCatalogItem(CatalogItem value)
        {
            catalogItem_ = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing keeps the size restored by LoadWindowPlacement from being replaced by
            // content-based sizing.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            LoadWindowPlacement();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Placement is saved before base handling, so it is written even if a Closing handler
            // then cancels the close.
            SaveWindowPlacement();
            base.OnClosing(e);
        }

        private void dje_z6PHPTE8FC3ETRDA_ejd(object sender, RoutedEventArgs e)
        {
            // Fills the controls from the stored item first, then builds the headers from each
            // panel's command count.
            ShowCatalogItem(GetCatalogItem());
            UpdateTabHeaders();
        }

        /// <summary>
        /// This handler and the next two only rebuild all three tab headers, so the counts stay
        /// current.
        /// </summary>
        private void dje_zF7B2BM8GQSXRPUCKLFKJA_ejd(object sender, EventArgs e)
        {
            UpdateTabHeaders();
        }

        private void dje_z4VZT5KMKZB8BHZ8CT5WFZ_ejd(object sender, EventArgs e)
        {
            UpdateTabHeaders();
        }

        private void dje_zJSSA8QD692LXH8SVTVF3F_ejd(object sender, EventArgs e)
        {
            UpdateTabHeaders();
        }

        private async void dje_zC29PMZ2HJ54LPU2_ejd(object sender, RoutedEventArgs e)
        {
            if (await SaveItemAsync())
            {
                // Setting DialogResult closes the modal window; when saving fails the window stays
                // open so the user can try again.
                DialogResult = true;
            }
        }

        /// <summary>
        /// The item must not be null, since its icon name and name are read directly.
        /// </summary>
        public void ShowCatalogItem(CatalogItem item)
        {
            itemIcon.Source = IconLibrary.FindImage(item.IconName);
            nameTextBox.Text = item.Name;

            generalPanel.SetCatalogItem(item);
            relationsPanel.SetCatalogItem(item);
            historyPanel.SetCatalogItem(item);
        }

        private void UpdateTabHeaders()
        {
            generalTab.Header = BuildTabHeader(Strings.GeneralTabTitle, generalPanel);
            relationsTab.Header = BuildTabHeader(Strings.RelationsTabTitle, relationsPanel);
            historyTab.Header = BuildTabHeader(Strings.HistoryTabTitle, historyPanel);
        }

        private async Task<bool> SaveItemAsync()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The save button stays disabled while the request runs, so it cannot be clicked
                // twice; the finally block enables it again.
                WpfUtil.EnableControls(false, saveButton);

                var serverConnection = await ServerConnections.GetConnectionProvider()
                    .GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                var result = await serverConnection.ApiClient.CatalogUpdateItem(
                    serverConnection.ApiSession,
                    ServerLinkManager.GetSelectedServerLink().SelectedSpaceName,
                    GetCatalogItem());

                if (result.IsOk)
                {
                    Mouse.OverrideCursor = null;
                }
                else if (result.IsError)
                {
                    // Rethrowing the server's error sends it down the same catch path as a
                    // connection failure, so it is logged and shown, and false is returned.
                    throw result.ErrorValue;
                }
                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Loggers.App.Error(ex, "Saving properties of catalog item " + GetCatalogItem().Name);
                ExceptionDialog.ShowException(ex, Strings.SaveItemFailedPrefix + GetCatalogItem().Name + Strings.SaveItemFailedSuffix, this);
            }
            finally
            {
                // Runs on every path, so the cursor and the button are restored whether the save
                // succeeded or failed.
                Mouse.OverrideCursor = null;
                WpfUtil.EnableControls(true, saveButton);
            }
            return false;
        }

        private void LoadWindowPlacement()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, CatalogConfiguration.GetInstance());
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, CatalogConfiguration.GetInstance());
        }

        public static bool ShowEditor(CatalogItem item, Window owner)
        {
            var CatalogItemPropertiesWindow = new CatalogItemPropertiesWindow();
            CatalogItemPropertiesWindow.SetCatalogItem(item);
            CatalogItemPropertiesWindow.Owner = owner;
            // GetValueOrDefault maps a missing dialog result to false, so true means the item was
            // saved.
            return CatalogItemPropertiesWindow.ShowDialog().GetValueOrDefault();
        }

        internal static string BuildTabHeader(string title, CatalogCommandsControlBase control)
        {
            // Example: title General with 3 command items gives General, two spaces, then 3 as
            // wrapped by StringUtil.InParentheses; with 0 items it gives General followed by one
            // space.
            return title + " " + (control.GetCommandItems().Count > 0 ? " " 
                + StringUtil.InParentheses(control.GetCommandItems().Count.ToString()) : string.Empty);
        }
    }
}
