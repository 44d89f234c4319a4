/*
 * Holds three view types: an editor bound to VerificationContains, a filterable single-column
 * country combo box, and a modal dialog for one catalog item. The dialog stores the item in its
 * constructor and restores its window size, location and details text from settings in
 * OnInitialized. When the dialog is loaded it displays the item and, if requested, enters Action
 * mode. The action button then dispatches on the item's result type, and closing saves the
 * settings again. The mode field decides which panels show and what the button reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Binds the generic condition editor to VerificationContains and adds no members.
    /// </summary>
    internal sealed class VerificationContainsCollection : VerificationConditionEditor4<VerificationContains>
    {
    }

    internal sealed class CountryComboBox : Morph.Controls.MultiColumnComboBox<Country>
    {
        public CountryComboBox()
        {
            AllowFilter = true;
            ShowColumnHeaders = false;
            // The display value and the only column use the same resolved resource string, so the
            // closed box shows the same property as the list.
            DisplayValuePropertyName = ResourceStrings.ResolveString(548613903);
            SetColumns(new List<ColumnSpec> { new ColumnSpec(string.Empty, ResourceStrings.ResolveString(548613903)) });
        }
        /// <summary>
        /// Copies the array into a list for Initialize; a null array makes ToList throw.
        /// </summary>
        public void SetItems(Country[] countries)
            => Initialize(countries.ToList());
    }

    internal sealed partial class CatalogItemDialog2 : DialogWindowBase
    {
        private Morph.CSContracts.Catalog.CatalogItem item;
        /// <summary>
        /// Read only when the dialog loads, so it sets the starting mode only.
        /// </summary>
        private readonly bool startInActionMode;
        /// <summary>
        /// Starts as Details, the first enum member, until SetMode changes it.
        /// </summary>
        private DialogMode mode;

        public CatalogItemDialog2()
            => InitializeComponent();
        public CatalogItemDialog2(Morph.CSContracts.Catalog.CatalogItem catalogItem, bool actionMode) : this()
        {
            SetItem(catalogItem);
            actionsPanel.LoadActions(catalogItem);
            startInActionMode = actionMode;
            // Set before load, and visible only in Details mode because UpdateModeView ties
            // statusText to that mode.
            if (GetItem().ResultType == Morph.CSContracts.Catalog.CatalogResultType.DownloadTemplate)
                statusText.Text = "Download Template";
        }
        public Morph.CSContracts.Catalog.CatalogItem GetItem()
            => item;
        public void SetItem(Morph.CSContracts.Catalog.CatalogItem value)
            => item = value;
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing with a grip lets the location and size read by LoadSettings stay in
            // effect.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            LoadSettings();
        }
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Only Escape is handled; it closes the dialog and marks the key handled, and the base
            // handler still runs.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
            base.OnKeyDown(e);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Settings are saved before base.OnClosing raises Closing, so they are written even if
            // a handler cancels the close.
            SaveSettings();
            base.OnClosing(e);
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DisplayItem();
            // SetMode calls UpdateModeView again, so the view built by DisplayItem is switched to
            // Action mode.
            if (startInActionMode)
                SetMode(DialogMode.Action);
        }
        private void DisplayItem()
        {
            iconImage.Source = IconLibrary.FindImage(GetItem().IconName);
            nameText.Text = GetItem().Name;
            descriptionText.Text = GetItem().Description;
            detailsPanel.SetCatalogItem(GetItem());
            detailsPanel.RefreshDisplay();
            UpdateModeView();
        }
        private void UpdateModeView()
        {
            // Details mode shows the details panel and status text, and Action mode hides both.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(mode == DialogMode.Details, detailsPanel, statusText);
            actionButton.Content = mode == DialogMode.Action ? "Exit" : "Apply";
            // Only for CommandsCategory items is the actions panel's visibility tied to the mode;
            // for other items it is left unchanged.
            if (GetItem().ResultType == Morph.CSContracts.Catalog.CatalogResultType.CommandsCategory)
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(mode == DialogMode.Action, actionsPanel);
        }
        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            // MorphCommand enters Action mode and then opens the command. CommandsCategory only
            // enters Action mode. Action opens a URL, DownloadTemplate opens the result, and any
            // other result type does nothing.
            switch (GetItem().ResultType)
            {
                case Morph.CSContracts.Catalog.CatalogResultType.MorphCommand:
                    SetMode(DialogMode.Action);
                    OpenCommand();
                    break;
                case Morph.CSContracts.Catalog.CatalogResultType.CommandsCategory:
                    SetMode(DialogMode.Action);
                    break;
                case Morph.CSContracts.Catalog.CatalogResultType.Action:
                    OpenUrl();
                    break;
                case Morph.CSContracts.Catalog.CatalogResultType.DownloadTemplate:
                    DownloadTemplate();
                    break;
            }
        }

        private void OnCloseRequested(object sender, EventArgs e)
            => Close();
       
        private void OnRelatedItemClick(object sender, ObjectEventArgs<Morph.CSContracts.Catalog.CatalogRelatedItemInfo> e)
        {
            Close();
            // The dialog closes first, and the returned task is not awaited.
            MainTabsControl.OpenItemByIdAsync(e.Object.Id);
        }

        private void OpenCommand()
        {
            Morph.Global.ExplorerAppControl.OpenCatalogItem(GetItem(), null, null);
            Close();
        }
        private async void OpenUrl()
        {
            // The dialog stays open when the call returns false.
            if (await CatalogOperations.OpenStaticUrlAsync(GetItem(), this))
                Close();
        }
        private void DownloadTemplate()
        {
            Close();
            MainTabsControl.OpenCatalogResultAsync(GetItem().Id, null);
        }
        private DialogMode GetMode()
            => mode;
        private void SetMode(DialogMode value)
        {
            mode = value;
            UpdateModeView();
        }
        private void LoadSettings()
        {
            // The same settings object is read here and written in SaveSettings; it holds the
            // window location and size and the details panel's fields text.
            var settings = Morph.Global.Configuration.CatalogConfiguration.GetItemDialogSettings();
            ConfigurationUtil.ReadWindowLocationAndSize(this, settings.GetLocationAndSize());
            detailsPanel.SetFieldsText(settings.GetAttributeValue());
        }
        private void SaveSettings()
        {
            var settings = Morph.Global.Configuration.CatalogConfiguration.GetItemDialogSettings();
            ConfigurationUtil.SaveWindowLocationAndSize(this, settings.GetLocationAndSize());
            settings.SetAttributeValue(detailsPanel.GetFieldsText());
        }
        /// <summary>
        /// ShowDialog blocks until the dialog closes, and the owner is set before showing it.
        /// </summary>
        public static void ShowItemDialog(Morph.CSContracts.Catalog.CatalogItem catalogItem, bool actionMode, Window owner)
        {
            var f = new CatalogItemDialog2(catalogItem, actionMode);
            f.Owner = owner;
            f.ShowDialog();
        }

        private enum DialogMode
        {
            Details,
            Action
        }
    }
}
