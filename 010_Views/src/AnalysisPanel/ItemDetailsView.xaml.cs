/*
 * Shows details for whichever selection the caller has stored: a catalog item, a project, a file
 * path or an alternate file path. The setters only store values and do not redraw, so callers set
 * the state and then call UpdateDetails. UpdateDetails checks the sources in a fixed priority
 * order and renders the first one present, or clears the panel if none is set. For catalog items
 * and projects, the stored parameter values are passed to the parameter editor as its current
 * values. Clicking a related item opens it by its Id.
 */
using System.Collections.Generic;
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
    /// <summary>
    /// Interaction logic for ItemDetailsView.xaml
    /// </summary>
    internal sealed partial class ItemDetailsView : System.Windows.Controls.UserControl
    {
        private Project project;

        private CatalogItem catalogItem;

        /// <summary>
        /// Current parameter values given to ParameterEditor in the catalog item and project cases;
        /// UpdateDetails does not read them in the file path cases.
        /// </summary>
        private KeyValuePair<string, string>[] parameterValues;

        /// <summary>
        /// Starts empty rather than null, so the string.IsNullOrEmpty checks in UpdateDetails treat
        /// an unset path as absent.
        /// </summary>
        private string filePath = string.Empty;

        private string alternateFilePath = string.Empty;

        public ItemDetailsView()
        {
            this.InitializeComponent();
        }

        public string GetFilePath()
        {
            return this.filePath;
        }

        /// <summary>
        /// Only stores the path; the display changes only after UpdateDetails runs.
        /// </summary>
        public void SetFilePath(string value)
        {
            this.filePath = value;
        }

        public string GetAlternateFilePath()
        {
            return this.alternateFilePath;
        }

        public void SetAlternateFilePath(string value)
        {
            this.alternateFilePath = value;
        }

        public Project GetProject()
        {
            return this.project;
        }

        public void SetProject(Project value)
        {
            this.project = value;
        }

        public CatalogItem GetCatalogItem()
        {
            return this.catalogItem;
        }

        public void SetCatalogItem(CatalogItem value)
        {
            this.catalogItem = value;
        }

        public KeyValuePair<string, string>[] GetParameterValues()
        {
            return this.parameterValues;
        }

        public void SetParameterValues(KeyValuePair<string, string>[] value)
        {
            this.parameterValues = value;
        }

        /// <summary>
        /// Priority is catalog item, then project, then file path, then alternate file path. For
        /// example, if both a catalog item and a file path are set, only the item is shown. Each
        /// branch sets visibility explicitly, because an earlier call may have hidden these
        /// elements.
        /// </summary>
        public void UpdateDetails()
        {
            var item = this.GetCatalogItem();
            var currentProject = this.GetProject();

            if (item != null)
            {
                // These elements must be made visible again here, because the final branch hides
                // them when nothing is selected.
                WpfUtil.SetVisibility(true, new UIElement[] { this.IconImage, this.NameText, this.DescriptionText, this.DetailTabs });
                this.HintText.Text = ResourceStrings.GetString(-472345925);
                // The parameters must be loaded first, because the visibility checks below call
                // ParameterEditor.HasParameters.
                this.ParameterEditor.SetParameters(this.GetParameterValues(), new ParameterCollection(item.Parameters));
                this.NameText.Text = item.Name;
                this.NameText.Margin = new Thickness(0);
                this.DescriptionText.Text = item.Description;
                this.IconImage.Source = IconResolver.GetIcon(item.IconName);
                // If LongDescription is null or empty, a resource string is shown instead, so the
                // text is never blank for an item.
                this.LongDescriptionText.Text = string.IsNullOrEmpty(item.LongDescription)
                    ? ResourceStrings.GetString(-472221760)
                    : item.LongDescription;
                this.RelatedItemsList.SetItems(item.RelatedItems);
                // A computed item shows the computed tab, plus either the parameter editor (when
                // it has parameters) or the hint text (when it has none). A non-computed item
                // hides all three.
                WpfUtil.SetVisibility(item.IsComputed, new UIElement[] { this.ComputedTab });
                WpfUtil.SetVisibility(item.IsComputed && this.ParameterEditor.HasParameters(), new UIElement[] { this.ParameterEditor });
                WpfUtil.SetVisibility(item.IsComputed && !this.ParameterEditor.HasParameters(), new UIElement[] { this.HintText });
                WpfUtil.SetVisibility(true, new UIElement[] { this.RelatedItemsHeader, this.RelatedItemsList });
                // The computed tab is hidden for this item, so the info tab is selected so that
                // the hidden tab does not stay selected.
                if (!item.IsComputed)
                {
                    this.DetailTabs.SelectedItem = this.InfoTab;
                }
            }
            else if (currentProject != null)
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.IconImage, this.NameText, this.DescriptionText, this.DetailTabs });
                this.HintText.Text = ResourceStrings.GetString(-472345905);
                this.NameText.Text = currentProject.FileNameWithExtension;
                this.NameText.Margin = new Thickness(0);
                this.DescriptionText.Text = ResourceStrings.GetString(-472345883);
                this.LongDescriptionText.Text = ResourceStrings.GetString(-472345843) + currentProject.FolderPath;
                this.IconImage.Source = IconLibrary.GetImageSource(ResourceStrings.GetString(-472185310));
                // A start module whose parameter list is null or empty counts as having no
                // parameters.
                bool hasParameters = !CollectionUtil.IsListNullOrEmpty(currentProject.StartModule.Parameters);
                WpfUtil.SetVisibility(true, new UIElement[] { this.ComputedTab });
                WpfUtil.SetVisibility(hasParameters, new UIElement[] { this.ParameterEditor });
                WpfUtil.SetVisibility(!hasParameters, new UIElement[] { this.HintText });
                WpfUtil.SetVisibility(false, new UIElement[] { this.RelatedItemsHeader, this.RelatedItemsList });
                // When there are no parameters, SetParameters is not called; the editor is hidden
                // and keeps whatever it held before.
                if (hasParameters)
                {
                    this.ParameterEditor.SetParameters(this.GetParameterValues(), currentProject.StartModule.Parameters);
                }
            }
            else if (!string.IsNullOrEmpty(this.GetFilePath()))
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.IconImage, this.NameText, this.DescriptionText, this.DetailTabs });
                // Related items and the computed tab do not apply to a plain file, so they are
                // hidden. The info tab is then selected explicitly.
                WpfUtil.SetVisibility(false, new UIElement[] { this.RelatedItemsHeader, this.RelatedItemsList, this.ComputedTab });
                this.IconImage.Source = IconLibrary.GetImage(ResourceStrings.GetString(-472185267));
                this.NameText.Text = FileSystemUtil.SafeGetFileName(this.GetFilePath());
                this.DescriptionText.Text = ResourceStrings.GetString(-472345796);
                this.LongDescriptionText.Text = ResourceStrings.GetString(-472345843) + FileSystemUtil.SafeGetDirectoryPath(this.GetFilePath());
                this.DetailTabs.SelectedItem = this.InfoTab;
            }
            else if (!string.IsNullOrEmpty(this.GetAlternateFilePath()))
            {
                WpfUtil.SetVisibility(true, new UIElement[] { this.IconImage, this.NameText, this.DescriptionText, this.DetailTabs });
                WpfUtil.SetVisibility(false, new UIElement[] { this.RelatedItemsHeader, this.RelatedItemsList, this.ComputedTab });
                this.IconImage.Source = IconLibrary.GetImage(ResourceStrings.GetString(-472185267));
                this.NameText.Text = FileSystemUtil.SafeGetFileName(this.GetAlternateFilePath());
                this.DescriptionText.Text = ResourceStrings.GetString(-472345815);
                string directory = FileSystemUtil.SafeGetDirectoryPath(this.GetAlternateFilePath());
                // When no directory can be taken from the alternate path, a resource string is
                // shown in its place.
                directory = string.IsNullOrEmpty(directory) ? ResourceStrings.GetString(-472345778) : directory;
                this.LongDescriptionText.Text = ResourceStrings.GetString(-472345843) + directory;
                this.DetailTabs.SelectedItem = this.InfoTab;
            }
            else
            {
                // Nothing is selected. The name text is emptied rather than hidden, and passing
                // null to SetParameters and SetItems empties the editor and the related list.
                this.NameText.Text = string.Empty;
                WpfUtil.SetVisibility(false, new UIElement[] { this.IconImage, this.DescriptionText, this.DetailTabs });
                this.DescriptionText.Text = string.Empty;
                this.LongDescriptionText.Text = string.Empty;
                this.IconImage.Source = IconResolver.GetDefaultIcon().Image;
                this.ParameterEditor.SetParameters(null, null);
                this.RelatedItemsList.SetItems(null);
            }
        }

        /// <summary>
        /// Opens the related entry that was clicked, using the Id carried in the event's Object.
        /// </summary>
        private void RelatedItemsList_ItemClick(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            RelatedItemOpener.Open(e.Object.Id);
        }
    }
}
