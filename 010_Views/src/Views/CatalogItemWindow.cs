/*
 * A modal WPF dialog that shows one catalog item's icon, name, description and details grid, and
 * offers actions that depend on the item's result type. The constructor stores the item before the
 * window loads. On load the details are shown, and if actions were requested the actions panel
 * replaces them. Window placement and details layout are read from the catalog view settings
 * during initialization and written back when the window closes. Most actions close the dialog and
 * hand the item to the explorer, the catalog service or the main tab host.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.Wpf.Common.Utils;
using Configuration = Morph.Global.Configuration;
using ExplorerAppControl = Morph.Global.ExplorerAppControl;

namespace Views
{
    /// <summary>
    /// Catalog dialog
    /// </summary>
    internal sealed partial class CatalogItemWindow : DialogWindowBase
    {
        private CatalogItem item;
        private readonly bool showActions;
        /// <summary>
        /// Selects the visible panel: Details shows the grid and notice text, and Actions hides
        /// them and, for Variable items only, shows the actions panel.
        /// </summary>
        private enum PanelState
        {
            Details,
            Actions
        }

        /// <summary>
        /// Starts as Details because it is the enum's first member.
        /// </summary>
        private PanelState panelState;

        public CatalogItemWindow() => InitializeComponent();

        /// <summary>
        /// Initializes a new instance of the CatalogItemWindow class.
        /// </summary>
        public CatalogItemWindow(CatalogItem item, bool showActions) : this()
        {
            SetItem(item);
            ActionsPanel.SetItem(item);
            this.showActions = showActions;
            // Only folders get this notice, which is visible only while the Details panel is
            // shown.
            if (GetItem().ResultType == CatalogResultType.Folder)
            {
                NoticeText.Text = "(Use the Declare and Store services to add an object to the Catalog)";
            }
        }

        public CatalogItem GetItem() => item;

        public void SetItem(CatalogItem value) => item = value;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing is set before RestoreLayout so the restored width and height are not
            // replaced by content sizing.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            RestoreLayout();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key is marked handled, but the base handler still runs afterwards.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The layout is saved on every closing attempt, before the base handlers run.
            SaveLayout();
            base.OnClosing(e);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            ShowItem();
            // ShowItem has already called UpdatePanels for Details, so this second pass switches
            // to Actions.
            if (showActions)
            {
                SetPanelState(PanelState.Actions);
            }
        }

        private void ShowItem()
        {
            IconImage.Source = IconCatalog.GetIcon(GetItem().IconName);
            NameText.Text = GetItem().Name;
            DescriptionText.Text = GetItem().Description;

            DetailsGrid.SetItem(GetItem());
            DetailsGrid.Refresh();
            UpdatePanels();
        }

        private void UpdatePanels()
        {
            WpfUtil.SetVisibility(panelState == PanelState.Details, DetailsGrid, NoticeText);
            CancelButton.Content = panelState == PanelState.Actions ? "Back to Catalog" : "Cancel";
            // Other result types never have the actions panel's visibility changed here. For
            // example, a Dataset item with showActions true hides the grid and shows "Back to
            // Catalog", but leaves the actions panel as it is.
            if (GetItem().ResultType == CatalogResultType.Variable)
            {
                WpfUtil.SetVisibility(panelState == PanelState.Actions, ActionsPanel);
            }
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            // Result types not matched below do nothing on click.
            if (GetItem().ResultType == CatalogResultType.Dataset)
            {
                SetPanelState(PanelState.Actions);
                // The Actions panel is briefly shown, then OpenDataset opens the item with null
                // extra arguments and closes the dialog.
                OpenDataset();
            }
            else if (GetItem().ResultType == CatalogResultType.Variable)
            {
                SetPanelState(PanelState.Actions);
            }
            else if (GetItem().ResultType == CatalogResultType.Diagram)
            {
                EditDiagram();
            }
            else if (GetItem().ResultType == CatalogResultType.Folder)
            {
                OpenFolder();
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) => Close();

        private void OnCloseRequested(object sender, EventArgs e) => Close();

        private void OnRelatedItemSelected(object sender,
            ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            Close();
            // The dialog closes first, and the returned task from opening the related item by id
            // is not awaited.
            MainTabHost.OpenCatalogItemByIdAsync(e.Object.Id);
        }

        private void OpenDataset()
        {
            ExplorerAppControl.OpenCatalogItem(GetItem(), null, null);
            Close();
        }

        private async void EditDiagram()
        {
            // The dialog stays open when the confirmation returns false.
            if (await CatalogService.ConfirmDiagramEditAsync(GetItem(), this))
            {
                Close();
            }
        }

        private void OpenFolder()
        {
            Close();
            MainTabHost.OpenCatalogItemWithFiltersAsync(GetItem().Id, null);
        }

        private void SetPanelState(PanelState state)
        {
            panelState = state;
            UpdatePanels();
        }

        private void RestoreLayout()
        {
            // SaveLayout writes to the same settings source that this method reads from.
            CatalogViewSettings settings = Configuration.CatalogConfiguration.GetViewSettings();
            ConfigurationUtil.ReadWindowLocationAndSize(this, settings.GetWindowPlacement());
            DetailsGrid.ApplyLayout(settings.GetDetailsLayout());
        }

        private void SaveLayout()
        {
            CatalogViewSettings settings = Configuration.CatalogConfiguration.GetViewSettings();
            ConfigurationUtil.SaveWindowLocationAndSize(this, settings.GetWindowPlacement());
            settings.SetDetailsLayout(DetailsGrid.GetLayout());
        }

        /// <summary>
        /// Blocks until the dialog closes, with the owner set so the dialog stays tied to that
        /// window.
        /// </summary>
        public static void ShowItemWindow(CatalogItem item, bool showActions, Window owner) =>
            new CatalogItemWindow(item, showActions) { Owner = owner }.ShowDialog();
    }
}
