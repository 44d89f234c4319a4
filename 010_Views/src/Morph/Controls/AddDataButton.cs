/*
 * Toolbar split button whose drop-down lists the ways to bring a table into the work area. The
 * constructor creates eight menu items, fills the import, bulk-import, cloud and generate
 * sub-menus once, and wires three items to static handlers on the start-screen add-data control.
 * The query sub-menu, the visibility of the server items and the enabled state of paste are
 * refreshed each time the drop-down opens, because they depend on the host window, the connection
 * status and whether the work area can paste at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
  internal class AddDataButton : AttachmentCommandBar
  {
    private readonly AttachmentMenuItem _mnuQuery;
    private readonly AttachmentMenuItem _mnuImport;
    private readonly AttachmentMenuItem _mnuImportMultiple;
    private readonly AttachmentMenuItem _mnuRetrieveCatalogItem;
    private readonly AttachmentMenuItem _mnuReceiveFromServer;
    private readonly AttachmentMenuItem _mnuCloud;
    private readonly AttachmentMenuItem _mnuGenerate;
    private readonly AttachmentMenuItem _mnuPaste;

    public AddDataButton()
    {
      // In the designer the button stays bare: no image, text, menu or data-control calls run, and
      // the menu item fields stay null.
      if (WpfUtil.IsDesignMode())
      {
        return;
      }

      this.Image = Global.GetImageSource("22-download");
      this.Text = Localizer.Localize("Import a Table");
      this.Orientation = Orientation.Vertical;
      this.SubLabelIndexStart = 2;
      this.SubLabelCount = 3;
      // Opened fires on every showing of the drop-down, so the state-dependent parts of the menu
      // are set there rather than here.
      this.cmnuSplit.Opened += this.cmnuAddData_Opened;

      // Create items
      this._mnuQuery = ControlFactory.CreateMenuItem(Localizer.Localize("Query"), ImageResources.GetImageSource("add-query"), null, null, null);
      this._mnuImport = ControlFactory.CreateMenuItem(Localizer.Localize("Assistants"), ImageResources.GetImageSource("add-assistant"), null, null, null);
      this._mnuImportMultiple = ControlFactory.CreateMenuItem(Localizer.Localize("Import multiple records"), ImageResources.GetImageSource("add-bulk"), null, null, null);
      this._mnuRetrieveCatalogItem = ControlFactory.CreateMenuItem(Localizer.Localize("Retrieve catalog item"), ImageResources.GetImageSource("add-cloud"), null, null, mnuRetrieveCatalogItem_Click);
      this._mnuReceiveFromServer = ControlFactory.CreateMenuItem(Localizer.Localize("Receive data from server..."), ImageResources.GetImageSource("import-data-from-server"), null, null, this.mnuReceiveFromServer_Click);
      this._mnuCloud = ControlFactory.CreateMenuItem(Localizer.Localize("Cloud services"), ImageResources.GetImageSource("add-cloud-service"), null, null, null);
      this._mnuGenerate = ControlFactory.CreateMenuItem(Localizer.Localize("Generate"), ImageResources.GetImageSource("add-generate"), null, null, null);
      this._mnuPaste = ControlFactory.CreateMenuItem(Localizer.Localize("Paste"), ImageResources.GetImageSource("Paste_22x22"), null, null, this.mnuPaste_Click);

      // Build the menu
      this.cmnuSplit.Items.Add(this._mnuQuery);
      this.cmnuSplit.Items.Add(this._mnuImport);
      this.cmnuSplit.Items.Add(this._mnuImportMultiple);
      this.cmnuSplit.Items.Add(this._mnuRetrieveCatalogItem);
      this.cmnuSplit.Items.Add(this._mnuReceiveFromServer);
      this.cmnuSplit.Items.Add(this._mnuCloud);
      this.cmnuSplit.Items.Add(this._mnuGenerate);
      this.cmnuSplit.Items.Add(this._mnuPaste);

      // Load the sub-menus
      Morph.StartScreen.AddDataControl.InitializeActionsMenu(this._mnuImport.Items, ActionIcons.FileFormatItemTag(), false);
      // Same initializer and tag as the single import menu; only the final flag differs.
      Morph.StartScreen.AddDataControl.InitializeActionsMenu(this._mnuImportMultiple.Items, ActionIcons.FileFormatItemTag(), true);
      Morph.StartScreen.AddDataControl.InitializeCloudMenu(this._mnuCloud.Items);
      Morph.StartScreen.AddDataControl.InitializeActionsMenu(this._mnuGenerate.Items, ActionIcons.GenerateTag(), false);
    }

    private void mnuRetrieveCatalogItem_Click(object sender, RoutedEventArgs e)
    {
      Morph.StartScreen.AddDataControl.RetrieveCatalogItem();
    }

    private void mnuReceiveFromServer_Click(object sender, RoutedEventArgs e)
    {
      Morph.StartScreen.AddDataControl.ReceiveFromServer();
    }

    private void mnuPaste_Click(object sender, RoutedEventArgs e)
    {
      Morph.StartScreen.AddDataControl.PasteData();
    }

    private void cmnuAddData_Opened(object sender, RoutedEventArgs e)
    {
      // The query sub-menu is rebuilt on each opening and is given the window that hosts this
      // button.
      Morph.StartScreen.AddDataControl.InitializeDataConnectorsMenu(this._mnuQuery.Items, Window.GetWindow(this));

      // The catalog and server items are shown only while the connection status is Connected.
      WpfUtil.SetVisibility(ConnectionManager.Status == ConnectionState.Connected, new UIElement[] { this._mnuRetrieveCatalogItem, this._mnuReceiveFromServer });

      // Paste is enabled only when the work area reports that it can paste data.
      WpfUtil.EnableControls(Global.WorkArea.CanPasteData, new UIElement[] { this._mnuPaste });
    }
  }
}
