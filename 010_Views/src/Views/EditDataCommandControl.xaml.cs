/*
 * A modal dialog for adding data, where a toolbar selects one of eight source pages. The selected
 * toolbar index is read directly as a DataSourceKind. LoadCorresponding shows the matching page,
 * moves this dialog's event handlers from the previous page to the new one, and refreshes the run
 * button from that page's description. When the progress panel holds an error, only that panel is
 * shown. Closing saves the size, position and chosen method, and the next opening restores them.
 * The dialog ends with a true result when a page's run action succeeds or the page raises its
 * content-changed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed partial class EditDataCommandControl : DialogWindowBase
{
    /// <summary>
    /// The page currently wired to this dialog. It is null until LoadCorresponding first picks one.
    /// Its handlers are removed before it is replaced, so a page that is no longer current stops
    /// calling back into the dialog.
    /// </summary>
    private NotifyingUserControl editDataCommandControl;

    public EditDataCommandControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The toolbar buttons must exist before InitWindowLocationAndSize sets the selected index
    /// through SelectMethod, which already runs LoadCorresponding once. The second
    /// LoadCorresponding call removes the handlers it added before adding them again, so each page
    /// event keeps a single subscription.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        this.ResizeMode = ResizeMode.CanResizeWithGrip;
        // With manual sizing, the size restored from configuration stays in place instead of
        // following the content.
        this.SizeToContent = SizeToContent.Manual;
        this.InitMethodButtons();
        this.InitWindowLocationAndSize();
        this.UpdateRunButton();
        this.LoadCorresponding();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Settings are written on every closing attempt, including one that a Closing handler
        // later cancels.
        this.SaveSizeAndLocation();
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // The null-conditional call covers a dialog that closes before any page was made current.
        this.editDataCommandControl?.OnUnloaded();
        base.OnClosed(e);
    }

    private void OnClickReloadCatalog(object sender, RoutedEventArgs e)
    {
        // The returned task is not awaited, so the click handler returns at once while the catalog
        // reloads.
        this.editFromCatologData.ReloadCatalogAsync();
    }

    private void OnEditLayoutControlLoaded(object sender, EventArgs e)
    {
        this.LoadCorresponding();
    }

    /// <summary>
    /// The error is handed to the progress panel first. When that panel reports an error, the
    /// following LoadCorresponding hides every page and shows only the panel.
    /// </summary>
    private void OnErrorRaised(object sender, ExceptionEventArgs2 e)
    {
        this.ProgressPanelView.ShowError(e.GetException(), null, string.Empty);
        this.LoadCorresponding();
    }

    /// <summary>
    /// This handler is attached to the current page's content-changed event. Setting DialogResult
    /// on a window opened with ShowDialog closes it, so that event ends the dialog with a true
    /// result.
    /// </summary>
    private void ButtonStartClicked(object sender, EventArgs e)
    {
        this.DialogResult = true;
    }

    private void OnPageStateChanged(object sender, EventArgs e)
    {
        this.UpdateRunButton();
    }

    /// <summary>
    /// Captions and image names come from resource ids, and only the third argument differs in
    /// size. LoadCorresponding toggles the button at index 4, the fifth one added here.
    /// </summary>
    private void InitMethodButtons()
    {
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548660364),
            ResourceStrings.ResolveString(548660410),
            70.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548660385),
            ResourceStrings.ResolveString(548660297),
            70.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548660331),
            ResourceStrings.ResolveString(548660246),
            70.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548660224),
            ResourceStrings.ResolveString(548660259),
            100.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548666304),
            ResourceStrings.ResolveString(548666340),
            90.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548666244),
            ResourceStrings.ResolveString(548666272),
            110.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548666178),
            ResourceStrings.ResolveString(548666222),
            70.0
        );
        this.AddToolBarItem(
            ResourceStrings.ResolveString(548666135),
            ResourceStrings.ResolveString(548666172),
            70.0
        );
    }

    private void LoadCorresponding()
    {
        // The fifth button is shown only when a server link is selected and configured. A null
        // link falls through ?? to false.
        this.toolBar1.SetButtonVisible(
            4,
            ServerLinkManager.GetSelectedServerLink()?.IsConfigured ?? false
        );
        // In the error branch the current page stays wired and is only hidden.
        if (this.ProgressPanelView.HasError())
        {
            WpfUtil.SetVisibility(true, this.ProgressPanelView);
            WpfUtil.SetVisibility(
                false,
                this.editDatabaseData,
                this.editImportData,
                this.editImportFilesData,
                this.editFromHub,
                this.editFromCatologData,
                this.GenerateDataPanelView,
                this.editPasteData,
                this.editCloudData
            );
        }
        else
        {
            // The old page is detached and unloaded before the field changes, so its events no
            // longer reach this dialog.
            if (this.editDataCommandControl != null)
            {
                this.editDataCommandControl.RemoveContentChanged(
                    new EventHandler(this.ButtonStartClicked)
                );
                this.editDataCommandControl.RemoveStateChanged(
                    new EventHandler(this.OnPageStateChanged)
                );
                this.editDataCommandControl.RemoveErrorRaised(
                    new ErrorEventHandler(this.OnErrorRaised)
                );
                this.editDataCommandControl.OnUnloaded();
            }
            WpfUtil.SetVisibility(false, this.ProgressPanelView);
            // Each page is visible only when the selected method matches it, so at most one page
            // shows.
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.ImportFile,
                this.editImportData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.ImportFiles,
                this.editImportFilesData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.QueryDatabase,
                this.editDatabaseData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.RetrieveCatalogAsset,
                this.editFromCatologData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.GenerateData,
                this.GenerateDataPanelView
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.PasteData,
                this.editPasteData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.ImportCloud,
                this.editCloudData
            );
            WpfUtil.SetVisibility(
                this.CreationMethod == DataSourceKind.OpenDatasetFromHub,
                this.editFromHub
            );
            // The switch has no default, so an unmatched value leaves the field on the page it
            // held before.
            switch (this.CreationMethod)
            {
                case DataSourceKind.ImportFile:
                    this.editDataCommandControl = this.editImportData;
                    break;
                case DataSourceKind.ImportFiles:
                    this.editDataCommandControl = this.editImportFilesData;
                    break;
                case DataSourceKind.QueryDatabase:
                    this.editDataCommandControl = this.editDatabaseData;
                    break;
                case DataSourceKind.RetrieveCatalogAsset:
                    this.editDataCommandControl = this.editFromCatologData;
                    break;
                case DataSourceKind.GenerateData:
                    this.editDataCommandControl = this.GenerateDataPanelView;
                    break;
                case DataSourceKind.PasteData:
                    this.editDataCommandControl = this.editPasteData;
                    break;
                case DataSourceKind.ImportCloud:
                    this.editDataCommandControl = this.editCloudData;
                    break;
                case DataSourceKind.OpenDatasetFromHub:
                    this.editDataCommandControl = this.editFromHub;
                    break;
            }
            // Runs only when a page is made current, right after the old one was detached, so
            // each page is wired once. If no page was ever set, this throws.
            this.editDataCommandControl.OnLoaded();
            this.editDataCommandControl.AddContentChanged(new EventHandler(this.ButtonStartClicked));
            this.editDataCommandControl.AddStateChanged(new EventHandler(this.OnPageStateChanged));
            this.editDataCommandControl.AddErrorRaised(new ErrorEventHandler(this.OnErrorRaised));
        }
        // Runs in both branches, so the button always reflects the field after a reload.
        this.UpdateRunButton();
    }

    private void UpdateRunButton()
    {
        // With no page, both the content and the description check see null, so the button is
        // hidden. An empty description also hides it.
        this.RunButton.Content = this.editDataCommandControl?.GetDescription();
        WpfUtil.SetVisibility(
            !string.IsNullOrEmpty(this.editDataCommandControl?.GetDescription()),
            this.RunButton
        );
    }

    /// <summary>
    /// The toolbar index is cast straight to the enum, so index 2 is read as the DataSourceKind
    /// whose value is 2.
    /// </summary>
    private DataSourceKind CreationMethod
    {
        get
        {
            return (DataSourceKind)this.toolBar1.SelectedIndex;
        }
    }

    /// <summary>
    /// Setting the index alone does not swap pages; LoadCorresponding is what rewires and shows
    /// them.
    /// </summary>
    private void SelectMethod(
        DataSourceKind method
    )
    {
        this.toolBar1.SelectedIndex = (int)method;
        this.LoadCorresponding();
    }

    private void InitWindowLocationAndSize()
    {
        ConfigurationUtil.ReadWindowLocationAndSize(
            this,
            Morph.Global.Configuration.AddDataDialogConfiguration.GetSizeAndPosition()
        );
        // A saved OpenDatasetFromHub choice falls back to ImportFile unless a configured server
        // link is selected. The != true test covers both a null link and one that is not
        // configured.
        if (
            Morph.Global.Configuration.AddDataDialogConfiguration.GetCreationMethod()
                == DataSourceKind.OpenDatasetFromHub
            && ServerLinkManager.GetSelectedServerLink()?.IsConfigured != true
        )
            this.SelectMethod(DataSourceKind.ImportFile);
        else
            this.SelectMethod(
                Morph.Global.Configuration.AddDataDialogConfiguration.GetCreationMethod()
            );
    }

    private void SaveSizeAndLocation()
    {
        ConfigurationUtil.SaveWindowLocationAndSize(
            this,
            Morph.Global.Configuration.AddDataDialogConfiguration.GetSizeAndPosition()
        );
        // Saving the method lets InitWindowLocationAndSize select the same page at the next
        // opening.
        Morph.Global.Configuration.AddDataDialogConfiguration.SetCreationMethod(
            this.CreationMethod
        );
    }

    public static void ShowAddDataDialog(Window owner)
    {
        // ShowDialog blocks until the dialog closes, and its result is not used here.
        new EditDataCommandControl() { Owner = owner }.ShowDialog();
    }

    /// <summary>
    /// Each case runs the current page's own add or apply step, awaiting the asynchronous ones.
    /// Only a true result closes the dialog; false keeps it open so the user can correct the input.
    /// Any value not listed leads to false.
    /// </summary>
    private async void OnRunButtonClicked(object sender, RoutedEventArgs e)
    {
        bool flag;
        switch (this.CreationMethod)
        {
            case DataSourceKind.ImportFile:
                flag = this.editImportData.TryAddAction();
                break;
            case DataSourceKind.ImportFiles:
                flag = this.editImportFilesData.AddActionToWorkspace();
                break;
            case DataSourceKind.QueryDatabase:
                flag = this.editDatabaseData.Apply();
                break;
            case DataSourceKind.RetrieveCatalogAsset:
                flag = await this.editFromCatologData.AddSelectedItemAsync();
                break;
            case DataSourceKind.GenerateData:
                flag = this.GenerateDataPanelView.TryAddAction();
                break;
            case DataSourceKind.PasteData:
                flag = await this.editPasteData.TryLoadClipboardAsync();
                break;
            case DataSourceKind.ImportCloud:
                flag = this.editCloudData.ApplyConnector();
                break;
            case DataSourceKind.OpenDatasetFromHub:
                flag = await this.editFromHub.AddToWorkAreaAsync();
                break;
            default:
                flag = false;
                break;
        }
        if (flag)
            this.DialogResult = true;
    }

    /// <summary>
    /// Apart from caption, image and the third argument, every button gets the same sizes, flag and
    /// vertical orientation.
    /// </summary>
    private void AddToolBarItem(string caption, string imageName, double extraWidth)
    {
        this.toolBar1.AddImageButton(
            caption,
            ResourceLoader.GetImage(imageName),
            new double?(extraWidth),
            new double?(85),
            new double?(24),
            new double?(24),
            true,
            Orientation.Vertical,
            null
        );
    }
}
