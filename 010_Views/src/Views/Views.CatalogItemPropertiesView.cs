/*
 * Lets the user edit a catalog item's properties in a tabbed form. The caller sets the project,
 * table, result type, item and analysis flag, then calls LoadItemDetailsAsync to copy the item
 * into the controls. ValidateInput checks the entries and switches to the tab that holds the first
 * bad one. ApplyEdits then writes the trimmed control values back onto the same item. The path is
 * typed by hand or chosen through BrowseProjectFileAsync, and every path change reruns
 * UpdateControls.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using xy = Morph.FileBrowser.FileBrowserDialog;
using jo = Morph.CSContracts;
using gc = Morph.CSContracts.Catalog;
using static Morph.CSContracts.Util.StringUtil;
using static Morph.CSContracts.Util.EnumUtil;
using static Morph.CSContracts.Util.HelperUtil;
using Morph.CSContracts.Catalog.Results;
using static Morph.Wpf.Common.Utils.WpfUtil;
// EnableControls and SetVisibility are declared on its base, which a static using does not reach
using static Morph.CSContracts.Util.WpfUtil;
using Morph.DataDrivers.MorphServer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CatalogItem = Morph.CSContracts.Catalog.CatalogItem;
using Morph.CSContracts;

namespace Views {
    internal sealed partial class CatalogItemPropertiesView : System.Windows.Controls.UserControl {
        /// <summary>
        /// The caller sets these fields before LoadItemDetailsAsync, and the other methods read
        /// them through the getters. The table may stay null, and then no fields are loaded into
        /// the fields editor.
        /// </summary>
        private Project project;
        private Table table;
        private gc.CatalogResultType resultType;
        private gc.CatalogItem catalogItem;
        private bool analysisEnabled;

        public CatalogItemPropertiesView() {
            this.InitializeComponent();
            categoryPicker.ItemsSource = IconLibrary.GetIcons();
            // Attaches BrowseProjectFileAsync as the path box's async action, with an image and a
            // caption taken from resources.
            pathBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548545086), BrowseProjectFileAsync);
        }

        public Project GetProject() {
            return project;
        }
        public void SetProject(Project b) {
            project = b;
        }
        public Table GetTable() {
            return table;
        }
        public void SetTable(Table b) {
            table = b;
        }
        public gc.CatalogResultType GetResultType() {
            return resultType;
        }
        public void SetResultType(gc.CatalogResultType b) {
            resultType = b;
        }
        public gc.CatalogItem GetCatalogItem() {
            return catalogItem;
        }
        public void SetCatalogItem(gc.CatalogItem b) {
            catalogItem = b;
        }
        public bool IsAnalysisEnabled() {
            return analysisEnabled;
        }
        public void SetAnalysisEnabled(bool b) {
            analysisEnabled = b;
        }
        /// <summary>
        /// The parameters button depends on the path being non-empty, so any edit to the path
        /// re-evaluates it.
        /// </summary>
        private void PathBox_TextChanged(object b, TextChangedEventArgs d) {
            UpdateControls();
        }
        private void EditParametersButton_Click(object b, RoutedEventArgs d) {
            // Only parameters of the project's start module that are not calculated are offered,
            // so a project must be set before this button is used.
            ParameterNamesDialog.Show(GetCatalogItem(), GetProject().StartModule.Parameters.ExceptCalculated(), Window.GetWindow(this));
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it, and the controls are filled
        /// only after the directory lookup returns. The directory is fetched only when the item has
        /// a parent id; otherwise the picker is set to null.
        /// </summary>
        public async void LoadItemDetailsAsync() {
            gc.CatalogDirectory d = null;
            if (GetCatalogItem().ParentId.HasValue) {
                d = await CatalogOperations.GetDirectoryAsync(GetCatalogItem().ParentId.Value, Window.GetWindow(this), null, null, null, null);
            }
            SetDirectory(d);
            SetItemName(GetCatalogItem().Name);
            SetIconName(GetCatalogItem().IconName);
            typeBox.Text = GetEnumDescription(GetResultType());
            SetItemDescription(GetCatalogItem().Description);
            SetLongDescription(GetCatalogItem().LongDescription);
            resultLabel.Text = GetDescription(GetCatalogItem().Result);
            // Only computed results carry a project path. For other results the path box keeps
            // whatever text it already had.
            ComputedResultBase e = GetCatalogItem().Result as ComputedResultBase;
            if (e != null) {
                SetPath(e.ProjectPath);
            }
            resultPanel.SetItem(GetCatalogItem());
            // Fields are loaded only when the table's output is calculated, and they are loaded
            // against that output's dataset.
            if (GetTable() != null && MetaDataset.IsCalculated(GetTable().Output)) {
                fieldsEditor.LoadFields(GetCatalogItem().Fields, GetTable().Output.Dataset);
            }
            // Runs last so the button and tab states match the path and result type that were just
            // loaded.
            UpdateControls();
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: name, icon, non-empty path, valid
        /// path characters, required extension, then the fields editor. Each failure reports an
        /// error or leaves it to the control's own validation, and returns false.
        /// </summary>
        public bool ValidateInput() {
            if (!nameBox.ValidateInput(ResourceStrings.ResolveString(548613903), false, SelectGeneralTab, false)) {
                return false;
            }
            if (string.IsNullOrEmpty(GetIconName())) {
                SelectGeneralTab();
                categoryPicker.Focus();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548657542), categoryPicker);
                return false;
            }
            if (!pathBox.ValidateInput(ResourceStrings.ResolveString(548545015), false, SelectGeneralTab, false)) {
                return false;
            }
            // The check runs on the trimmed path, so leading or trailing spaces are not treated as
            // invalid characters.
            if (GetPath().IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548544996), (DependencyObject)this);
                return false;
            }
            // The suffix comparison ignores case, and it uses the same resource extension that the
            // file browser filters on.
            if (!StringEndsWithCaseInsensitive(GetPath(), ResourceStrings.ResolveString(548664351))) {
                pathBox.Focus();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548544948) + InDoubleQuotes(ResourceStrings.ResolveString(548664351)) + ResourceStrings.ResolveString(548544786), categoryPicker);
                return false;
            }
            // The lambda switches to the fields tab, and a false result from the editor fails the
            // whole validation.
            if (!fieldsEditor.TryRunAction(() => {
                tabControl.SelectedItem = fieldsTab;
            })) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Workflow result types hide both the fields tab and the analysis toggle. The toggle is
        /// also hidden whenever analysis is disabled.
        /// </summary>
        private void UpdateControls() {
            EnableControls(!string.IsNullOrEmpty(GetPath()), editParametersButton);
            SetVisibility(!gc.Results.CatalogResultBase.IsWorkflow(GetResultType()), fieldsTab);
            SetVisibility(IsAnalysisEnabled() && !gc.Results.CatalogResultBase.IsWorkflow(GetResultType()), analysisToggle);
        }
        /// <summary>
        /// The browse action stays disabled while the server connection opens, and it is re-enabled
        /// before the dialog is shown. An empty selection falls back to the project's file name F,
        /// and a chosen folder "reports" becomes "reports" combined with F. Cancellation and other
        /// errors both return an empty string, but only other errors show a message.
        /// </summary>
        private async Task<string> BrowseProjectFileAsync(string b) {
            try {
                pathBox.SetActionEnabled(false);
                IServerConnection d = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                ServerFileBrowser e = new (d, true, null);
                pathBox.SetActionEnabled(true);
                e.AllowedExtensions = [ResourceStrings.ResolveString(548664351)];
                string s = xy.ShowDialog(e, out object _, out bool isFolder, b, ResourceStrings.ResolveString(548545086), ResourceStrings.ResolveString(548544987));
                if (s == string.Empty) {
                    s = GetProject().FileNameWithExtension;
                } else if (isFolder) {
                    s = Path.Combine(s, GetProject().FileNameWithExtension);
                }
                return s;
            } catch (OperationCanceledException) {
                pathBox.SetActionEnabled(true);
                return string.Empty;
            } catch (Exception e) {
                pathBox.SetActionEnabled(true);
                MessageDialogs.ShowError(e.Message, this);
                return string.Empty;
            }
        }
        /// <summary>
        /// Meant to be called after ValidateInput succeeds. The analysis view is copied from the
        /// table only when analysis is enabled and the toggle is checked; otherwise the item keeps
        /// its existing view.
        /// </summary>
        public void ApplyEdits() {
            GetCatalogItem().Name = GetItemName();
            GetCatalogItem().IconName = GetIconName();
            ComputedResultBase b = GetCatalogItem().Result as ComputedResultBase;
            if (b != null) {
                b.ProjectPath = GetPath();
            }
            GetCatalogItem().Description = GetItemDescription();
            GetCatalogItem().LongDescription = GetLongDescription();
            fieldsEditor.PrepareEdit();
            GetCatalogItem().Fields = fieldsEditor.GetIncludedFields();
            if (IsAnalysisEnabled() && IsAnalysisChecked()) {
                GetCatalogItem().AnalysisView = GetTable().AnalysisView;
            }
        }
        private void SelectGeneralTab() {
            tabControl.SelectedItem = generalTab;
        }
        public gc.CatalogDirectory GetDirectory() {
            return directoryPicker.GetDirectory();
        }
        public void SetDirectory(gc.CatalogDirectory b) {
            directoryPicker.SetDirectory(b);
        }
        private string GetItemName() {
            return nameBox.Text.Trim();
        }
        private void SetItemName(string b) {
            nameBox.Text = b;
        }
        private string GetIconName() {
            // Returns null when nothing is selected or the selection is not an ImageListItem, and
            // ValidateInput treats that as a missing icon.
            return categoryPicker.SelectedItem is ImageListItem x ? x.Name : null;
        }
        private void SetIconName(string b) {
            // A null or empty name clears the selection instead of looking up an icon.
            categoryPicker.SelectedItem = string.IsNullOrEmpty(b) ? null : IconLibrary.FindIcon(b);
        }
        public string GetPath() {
            return pathBox.Text.Trim();
        }
        public void SetPath(string b) {
            pathBox.Text = b;
        }
        private string GetItemDescription() {
            return descriptionBox.Text.Trim();
        }
        private void SetItemDescription(string b) {
            descriptionBox.Text = b;
        }
        private string GetLongDescription() {
            return longDescriptionBox.Text.Trim();
        }
        private void SetLongDescription(string b) {
            longDescriptionBox.Text = b;
        }
        private bool IsAnalysisChecked() {
            bool? d = analysisToggle.IsChecked;
            return d.Value;
        }
        /// <summary>
        /// Splits the path around the last occurrence of the resource separator. Text before the
        /// separator goes to b, and text after it goes to d. When there is no separator, b is empty
        /// and d holds the whole path.
        /// </summary>
        public void SplitPath(out string b, out string d) {
            int e = GetPath().LastIndexOf(ResourceStrings.ResolveString(548617599));
            b = string.Empty;
            if (e > -1) {
                d = RightFrom(GetPath(), e + 1);
                b = Left(GetPath(), e);
            } else {
                d = GetPath();
            }
        }
    }
}
