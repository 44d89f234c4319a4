/*
 * Shows the details of one selected thing: a catalog item, a project, a file path or a folder
 * path. Callers store the selection through the setters and then call RefreshDetails.
 * RefreshDetails checks those four values in that priority order and fills the icon, texts, tabs,
 * parameter editor and related items for the first one set. It then refreshes the usage and notes
 * panels, which work against the workspace given to SetSelection. Clicks in the related items list
 * are passed on through RelatedItemClick.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

sealed partial class ItemDetailsView : UserControl
{
    /// <summary>
    /// These four selection values are independent of each other; a catalog item left set takes
    /// priority over a newer project, file or folder, so callers must clear the ones they no longer
    /// want shown.
    /// </summary>
    private Project project;
    private CatalogItem catalogItem;
    /// <summary>
    /// Current parameter values handed to the parameter editor for a catalog item or a project; the
    /// view only passes this array along.
    /// </summary>
    private KeyValuePair<string, string>[] parameterValues;
    private AnalysisWorkspace selection;
    /// <summary>
    /// The path fields start empty and are tested with IsNullOrEmpty, so both empty and null mean
    /// "not set".
    /// </summary>
    private string filePath = string.Empty;
    private string folderPath = string.Empty;

    public ItemDetailsView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Raised when one of the related items the details show is clicked; the catalog browser
    /// opens that item.
    /// </summary>
    public event ObjectEventHandler<CatalogRelatedItemInfo> RelatedItemClick;

    private void RelatedItemsList_ItemClicked(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
    {
        // Re-raises the list's event with this view as sender and the same event args.
        RelatedItemClick?.Invoke(this, e);
    }

    public string GetFilePath() => filePath;

    /// <summary>
    /// The setters only store the value; nothing on screen changes until RefreshDetails runs.
    /// </summary>
    public void SetFilePath(string path) => filePath = path;

    public string GetFolderPath() => folderPath;

    public void SetFolderPath(string path) => folderPath = path;

    public Project GetProject() => project;

    public void SetProject(Project value) => project = value;

    public CatalogItem GetCatalogItem() => catalogItem;

    public void SetCatalogItem(CatalogItem value) => catalogItem = value;

    public KeyValuePair<string, string>[] GetParameterValues() => parameterValues;

    public void SetParameterValues(KeyValuePair<string, string>[] values) => parameterValues = values;

    /// <summary>
    /// Rebuilds the whole panel from the stored state. Each branch sets visibility explicitly,
    /// because controls keep whatever state the previous call left.
    /// </summary>
    public void RefreshDetails()
    {
        if (GetCatalogItem() is not null)
        {
            // Catalog item is being shown
            WpfUtil.SetVisibility(true, iconImage, nameText, descriptionText, detailsTabs);
            parametersHint.Text = ResourceStrings.ResolveString(548495759);
            // The editor is loaded before the visibility checks below, because HasEntries reflects
            // what this load put into it.
            parameterEditor.Load(GetParameterValues(), new ParameterCollection(GetCatalogItem()?.Parameters), false);
            nameText.Text = GetCatalogItem().Name;
            nameText.Margin = new Thickness(0);

            descriptionText.Text = GetCatalogItem().Description;

            iconImage.Source = IconLibrary.FindImage(GetCatalogItem().IconName);

            // Falls back to a resource text when the item has no long description (null or empty).
            detailsText.Text = string.IsNullOrEmpty(GetCatalogItem().LongDescription) ? ResourceStrings.ResolveString(548652826) : GetCatalogItem().LongDescription;

            // Update related items
            relatedItemsList.SetItems(GetCatalogItem().RelatedItems);

            // Example: a computed item whose parameters load entries shows the computed tab and
            // the editor and hides the hint; a computed item with no entries shows the hint
            // instead; a non-computed item hides all three.
            WpfUtil.SetVisibility(GetCatalogItem().IsComputed, computedTab);
            WpfUtil.SetVisibility(GetCatalogItem().IsComputed && parameterEditor.HasEntries(), parameterEditor);
            WpfUtil.SetVisibility(GetCatalogItem().IsComputed && !parameterEditor.HasEntries(), parametersHint);
            WpfUtil.SetVisibility(true, relatedItemsLabel, relatedItemsList);

            // Only switch the tab programmatically if the catalog item is not a computed item
            // This allows the computed item's parameter values to be configured in the UI
            if (!GetCatalogItem().IsComputed)
            {
                detailsTabs.SelectedItem = detailsTab; // Switch to item details
            }
        }
        else if (GetProject() is not null)
        {
            // Project file is being shown
            WpfUtil.SetVisibility(true, iconImage, nameText, descriptionText, detailsTabs);
            parametersHint.Text = ResourceStrings.ResolveString(548495779);
            nameText.Text = GetProject().FileNameWithExtension;
            nameText.Margin = new Thickness(0);
            descriptionText.Text = ResourceStrings.ResolveString(548495741);
            detailsText.Text = ResourceStrings.ResolveString(548495717) + GetProject().FolderPath;
            iconImage.Source = ResourceLoader.GetImage(ResourceStrings.ResolveString(548581740));

            // hasParameters is false when the start module's parameter list is null or empty, as
            // judged by IsListNullOrEmpty.
            bool hasParameters = !GetProject().StartModule.Parameters.IsListNullOrEmpty();

            // For a project the computed tab is always shown; without parameters it holds only the
            // hint text.
            WpfUtil.SetVisibility(true, computedTab);
            WpfUtil.SetVisibility(hasParameters, parameterEditor);
            WpfUtil.SetVisibility(!hasParameters, parametersHint);
            WpfUtil.SetVisibility(false, relatedItemsLabel, relatedItemsList);

            // Without parameters the editor is not reloaded and keeps its previous content, but it
            // is hidden by the line above.
            if (hasParameters)
            {
                parameterEditor.Load(GetParameterValues(), GetProject().StartModule.Parameters, false);
            }
        }
        else if (!string.IsNullOrEmpty(GetFilePath()))
        {
            WpfUtil.SetVisibility(true, iconImage, nameText, descriptionText, detailsTabs);
            // A file shows no related items and no computed tab; the parameter editor is left as
            // it was.
            WpfUtil.SetVisibility(false, relatedItemsLabel, relatedItemsList, computedTab);

            iconImage.Source = ResourceLoader.GetImageVariant(ResourceStrings.ResolveString(548581659));
            nameText.Text = GetFilePath().SafeGetFileName();
            descriptionText.Text = ResourceStrings.ResolveString(548495636);
            // The details line joins a resource prefix with the file's directory path.
            detailsText.Text = ResourceStrings.ResolveString(548495717) + GetFilePath().SafeGetDirectoryPath();
            detailsTabs.SelectedItem = detailsTab; // Switch to file details
        }
        else if (!string.IsNullOrEmpty(GetFolderPath()))
        {
            WpfUtil.SetVisibility(true, iconImage, nameText, descriptionText, detailsTabs);
            WpfUtil.SetVisibility(false, relatedItemsLabel, relatedItemsList, computedTab);

            iconImage.Source = ResourceLoader.GetImageVariant(ResourceStrings.ResolveString(548581659));
            nameText.Text = GetFolderPath().SafeGetFileName();
            descriptionText.Text = ResourceStrings.ResolveString(548495617);
            string fileParentPath = GetFolderPath().SafeGetDirectoryPath();
            // When SafeGetDirectoryPath returns null or empty for the folder, a resource text
            // replaces the missing parent path.
            fileParentPath = string.IsNullOrEmpty(fileParentPath) ? ResourceStrings.ResolveString(548495653) : fileParentPath;
            detailsText.Text = ResourceStrings.ResolveString(548495717) + fileParentPath;
            detailsTabs.SelectedItem = detailsTab; // Switch to file details
        }
        else
        {
            // Nothing is being shown
            nameText.Text = string.Empty;
            // The name text stays visible here but is emptied, and the other fields are cleared
            // below.
            WpfUtil.SetVisibility(false, iconImage, descriptionText, detailsTabs);
            descriptionText.Text = string.Empty;
            detailsText.Text = string.Empty;
            iconImage.Source = IconLibrary.GetDefaultIcon().Image;
            // Passes nulls and true to reset the editor to no content.
            parameterEditor.Load(null, null, true);
            relatedItemsList.SetItems(null);
        }

        // Runs after every branch, including the empty one.
        RefreshUsage();
        RefreshNotes();
    }

    public void RefreshUsage()
    {
        usagePanel.BuildFilterRows();
    }

    public void RefreshNotes()
    {
        notesPanel.RefreshRows();
    }

    public AnalysisWorkspace GetSelection() => selection;

    /// <summary>
    /// Hands the same workspace to the notes and usage panels; their rows are only rebuilt on the
    /// next RefreshNotes or RefreshUsage call.
    /// </summary>
    public void SetSelection(AnalysisWorkspace workspace)
    {
        selection = workspace;
        notesPanel.SetAnalysisHost(selection);
        usagePanel.SetFiltersHost(selection);
    }
}
