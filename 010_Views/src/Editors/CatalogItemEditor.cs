/*
 * Edits one catalog item in a WPF control. The caller sets the project, table, result type, item
 * and analysis flag first. PopulateEditorAsync loads the parent directory, then copies the item's
 * values into the controls. ValidateInput checks those controls and stops at the first failure.
 * ApplyEditsToItem writes the control values back onto the same item. Browsing for the project
 * file opens a pooled server session and restricts the file browser to one required extension.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;

namespace Editors
{
    internal sealed partial class CatalogItemEditor : UserControl
    {
        /// <summary>
        /// These fields are supplied by the caller and read through the getters by
        /// PopulateEditorAsync, ValidateInput, ApplyEditsToItem and the browse handler. The table
        /// may be null, in which case the fields panel is not filled.
        /// </summary>
        private Project project;
        private Table table;
        private CatalogResultType resultType;
        private CatalogItem catalogItem;
        private bool analysisAvailable;

        public CatalogItemEditor()
        {
            this.InitializeComponent();
            // The icon list backs the selector, and GetIconName reads the selected NamedEntry from
            // it.
            this.ItemSelector.ItemsSource = (IEnumerable)IconResolver.GetIcons();
            // The project path box calls BrowseProjectFileAsync with a starting path and uses the
            // returned string as the chosen path.
            this.ProjectPathBox.SetBrowseHandler(ImageResources.GetImage(LocalizedStrings.Get(977522689)), LocalizedStrings.Get(977474379), new Func<string, Task<string>>(this.BrowseProjectFileAsync));
        }

        public Project GetProject() => this.project;

        public void SetProject(Project d) => this.project = d;

        public Table GetTable() => this.table;

        public void SetTable(Table d) => this.table = d;

        public CatalogResultType GetResultType() => this.resultType;

        public void SetResultType(CatalogResultType d) => this.resultType = d;

        public CatalogItem GetCatalogItem() => this.catalogItem;

        public void SetCatalogItem(CatalogItem d) => this.catalogItem = d;

        public bool IsAnalysisAvailable() => this.analysisAvailable;

        public void SetAnalysisAvailable(bool d) => this.analysisAvailable = d;

        /// <summary>
        /// Any edit to the path re-evaluates whether the browse button is enabled.
        /// </summary>
        private void
        OnProjectPathTextChanged(object d, TextChangedEventArgs e) =>
            this.UpdateControls();

        private void
        OnParametersClick(object d, RoutedEventArgs e)
        {
            // This needs the project to be set, because the parameters come from its StartModule.
            ParameterEditor.ShowParameters(this.GetCatalogItem(), this.GetProject().StartModule.Parameters,
                    Window.GetWindow((DependencyObject)this));
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Every control is filled only after the
        /// directory load completes, and an item with no ParentId gets a null directory.
        /// </summary>
        public async void PopulateEditorAsync()
        {
            CatalogDirectory directory;
            if (this.GetCatalogItem().ParentId.HasValue)
                directory = await CatalogItemLoader2.LoadDirectoryAsync(this.GetCatalogItem().ParentId.Value, Window.GetWindow((DependencyObject)this), null, null, null);
            else
                directory = null;
            this.SetDirectory(directory);
            this.SetItemName(this.GetCatalogItem().Name);
            this.SetIconName(this.GetCatalogItem().IconName);
            this.ResultTypeBox.Text = EnumUtil.GetEnumDescription(this.GetResultType());
            this.SetDescription(this.GetCatalogItem().Description);
            this.SetLongDescription(this.GetCatalogItem().LongDescription);
            this.ResultDescription.Text = HelperUtil.GetDescription(this.GetCatalogItem().Result);
            // Only ComputedResultBase results carry a project path, so the path box is left
            // unchanged for other result kinds.
            if (this.GetCatalogItem().Result is ComputedResultBase computedResult)
                this.SetProjectPath(computedResult.ProjectPath);
            this.PreviewPanel.ShowItem(this.GetCatalogItem());
            // The fields panel is filled only when a table is present and its output is
            // calculated.
            if (this.GetTable() != null && MetaDataset.IsCalculated(this.GetTable().Output))
                this.FieldsPanel.SetFields(this.GetCatalogItem().Fields, this.GetTable().Output.Dataset);
            // This runs last so that enabling and visibility reflect the values just loaded.
            this.UpdateControls();
        }

        /// <summary>
        /// Checks run in this order: name, icon, project path present, valid path characters,
        /// required ending, then fields. The first failure shows an error and returns false, and
        /// some checks first switch to the tab holding the bad control.
        /// </summary>
        public bool ValidateInput()
        {
            if (!this.NameBox.ValidateNotEmpty(LocalizedStrings.Get(977531930), false, new Action(this.ShowGeneralTab)))
                return false;
            if (string.IsNullOrEmpty(this.GetIconName()))
            {
                this.ShowGeneralTab();
                this.ItemSelector.Focus();
                DialogHelper.ShowError(LocalizedStrings.Get(977474316), (DependencyObject)this.ItemSelector);
                return false;
            }
            if (!this.ProjectPathBox.ValidateNotEmpty(LocalizedStrings.Get(977474287), false, new Action(this.ShowGeneralTab)))
                return false;
            // The path is trimmed before this check, so leading or trailing spaces do not count
            // against it.
            if (this.GetProjectPath().IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                DialogHelper.ShowError(LocalizedStrings.Get(977474268), (DependencyObject)this);
                return false;
            }
            // The suffix comparison ignores case, so a path whose ending differs only in letter
            // case still passes.
            if (!StringUtil.StringEndsWithCaseInsensitive(this.GetProjectPath(), LocalizedStrings.Get(977482684)))
            {
                this.ProjectPathBox.Focus();
                DialogHelper.ShowError(LocalizedStrings.Get(977474220) + StringUtil.InDoubleQuotes(LocalizedStrings.Get(977482684)) + LocalizedStrings.Get(977474098), (DependencyObject)this.ItemSelector);
                return false;
            }
            // Field validation is done last, and its callback brings the fields tab forward on
            // failure.
            return this.FieldsPanel.ValidateFields(new Action(this.ShowFieldsTab));
        }

        private void UpdateControls()
        {
            // The browse button is enabled only while the trimmed path is non-empty.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetProjectPath()), (UIElement)this.BrowseButton);
            // Document results have no fields, so the fields tab is hidden for them.
            WpfUtil.SetVisibility(this.GetResultType() != CatalogResultType.Document, (UIElement)this.FieldsTab);
            WpfUtil.SetVisibility(this.IsAnalysisAvailable() && this.GetResultType() != CatalogResultType.Document, (UIElement)this.AnalysisViewCheckBox);
        }

        private async Task<string> BrowseProjectFileAsync(string initialPath)
        {
            try
            {
                // Browsing stays disabled while the server session is opened so a second click
                // cannot start another open. On a failure before it is re-enabled, the catch
                // blocks re-enable it.
                this.ProjectPathBox.SetBrowseEnabled(false);
                IPooledSession session = await ServerSessionHub.GetSessionPool().GetOrOpenSessionAsync(ServerLinkManager.GetCurrentServer(), CancellationToken.None);
                BrowseContext context = new BrowseContext(session.Connector, session.ApiClient, session.Session, true, null);
                this.ProjectPathBox.SetBrowseEnabled(true);
                // Only files with this single extension are offered for selection.
                context.AllowedExtensions = new string[] { LocalizedStrings.Get(977482684) };
                object selection;
                bool isDirectory;
                string path = FileBrowserDialog.ShowDialog(context, out selection, out isDirectory, initialPath, LocalizedStrings.Get(977474379), LocalizedStrings.Get(977474344), null, false, false, true, string.Empty, string.Empty, string.Empty, null);
                // An empty result falls back to the project's file name with extension. A selected
                // directory gets that file name appended, so choosing directory D yields
                // Path.Combine(D, name).
                if (path == string.Empty)
                    path = this.GetProject().FileNameWithExtension;
                else if (isDirectory)
                    path = Path.Combine(path, this.GetProject().FileNameWithExtension);
                return path;
            }
            catch (OperationCanceledException)
            {
                // A cancelled session open returns an empty string without showing an error
                // dialog.
                this.ProjectPathBox.SetBrowseEnabled(true);
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any other failure shows its message and also returns an empty string.
                this.ProjectPathBox.SetBrowseEnabled(true);
                DialogHelper.ShowError(ex.Message, (DependencyObject)this);
                return string.Empty;
            }
        }

        /// <summary>
        /// This mirrors PopulateEditorAsync in reverse, writing back name, icon, path (for computed
        /// results only), descriptions and fields. AnalysisView is copied from the table only when
        /// analysis is available and the box is checked; otherwise the item's existing value is
        /// kept.
        /// </summary>
        public void ApplyEditsToItem()
        {
            this.GetCatalogItem().Name = this.GetItemName();
            this.GetCatalogItem().IconName = this.GetIconName();
            switch (this.GetCatalogItem().Result)
            {
                case ComputedResultBase computedResult:
                    computedResult.ProjectPath = this.GetProjectPath();
                    break;
            }
            this.GetCatalogItem().Description = this.GetDescription();
            this.GetCatalogItem().LongDescription = this.GetLongDescription();
            // Pending edits are committed first so that GetFields returns them.
            this.FieldsPanel.CommitEdits();
            this.GetCatalogItem().Fields = this.FieldsPanel.GetFields();
            if (!this.IsAnalysisAvailable() || !this.IsAnalysisViewChecked())
                return;
            this.GetCatalogItem().AnalysisView = this.GetTable().AnalysisView;
        }

        private void ShowGeneralTab() => this.TabHost.SelectedItem = (object)this.GeneralTab;

        private void ShowFieldsTab() => this.TabHost.SelectedItem = (object)this.FieldsTab;

        public CatalogDirectory GetDirectory() => this.DirectoryPicker.GetSelectedDirectory();

        public void SetDirectory(CatalogDirectory d) => this.DirectoryPicker.SetSelectedDirectory(d);

        /// <summary>
        /// The getters trim text but the setters do not, so a value round-trips without its outer
        /// whitespace.
        /// </summary>
        private string GetItemName() => this.NameBox.Text.Trim();

        private void SetItemName(string d) => this.NameBox.Text = d;

        /// <summary>
        /// This is null when nothing is selected or the selection is not a NamedEntry, and
        /// ValidateInput treats that as a missing icon.
        /// </summary>
        private string GetIconName() => (this.ItemSelector.SelectedItem as NamedEntry)?.Name;

        /// <summary>
        /// A null or empty name clears the selection; any other name is looked up through FindIcon.
        /// </summary>
        private void SetIconName(string d) =>
            this.ItemSelector.SelectedItem =
              (object)(string.IsNullOrEmpty(d) ? (NamedEntry)null : IconResolver.FindIcon(d));

        public string GetProjectPath() => this.ProjectPathBox.Text.Trim();

        public void SetProjectPath(string d) => this.ProjectPathBox.Text = d;

        private string GetDescription() => this.DescriptionBox.Text.Trim();

        private void SetDescription(string d) => this.DescriptionBox.Text = d;

        private string GetLongDescription() => this.LongDescriptionBox.Text.Trim();

        private void SetLongDescription(string d) => this.LongDescriptionBox.Text = d;

        private bool IsAnalysisViewChecked() => this.AnalysisViewCheckBox.IsChecked.Value;

        /// <summary>
        /// The path is split at the last occurrence of the separator: directory gets the text
        /// before it and fileName the text after. For a separator at index 3, Left takes 3
        /// characters and RightFrom starts at index 4. With no separator, directory is empty and
        /// fileName is the whole path.
        /// </summary>
        public void SplitProjectPath(out string directory, out string fileName)
        {
            int num = this.GetProjectPath().LastIndexOf(LocalizedStrings.Get(977528307));
            directory = string.Empty;
            if (num > -1)
            {
                fileName = StringUtil.RightFrom(this.GetProjectPath(), num + 1);
                directory = StringUtil.Left(this.GetProjectPath(), num);
            }
            else
                fileName = this.GetProjectPath();
        }
    }
}
