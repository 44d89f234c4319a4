/*
 * A modal dialog that edits a table section's display name and its source, which is either a
 * catalog item or a dataset file path chosen through a combo box. ShowEditor wraps a given or new
 * section in the window. LoadFromCommand copies the section into the controls and loads the
 * catalog item by id when there is one. The chosen catalog item and the typed dataset path are
 * kept in separate fields, so switching the source back and forth keeps both values. OK validates
 * the name, writes the values for the selected source back into the section and closes with a true
 * result.
 */
#pragma warning disable 1591

namespace Editors {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Morph.CSContracts.Boards.Table;
    using Morph.CSContracts.Boards;
    using Morph.CSContracts;
    using Morph.CSContracts.Catalog;

    /// <summary>
    /// BoardsSectionTableSection.xaml の相互作用ロジック
    /// </summary>
    internal sealed class TableSectionEditorWindow : CommandDialogBase, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// The section being edited; OK writes into this same object, which ShowEditor then
        /// returns.
        /// </summary>
        private Morph.CSContracts.Boards.Table.TableSection section;
        internal NameTextBox nameBox;
        internal ChartsFooter headerControl;
        internal EnumComboBox2 sourceCombo;
        internal TextBlock sourceHintText;
        internal NameTextBox pathBox;
        private bool contentLoaded;
        /// <summary>
        /// Holds the dataset path apart from the path box, because the box shows the catalog path
        /// while the catalog source is selected.
        /// </summary>
        private string dsetFilePath = string.Empty;
        public TableSectionEditorWindow() {
            this.InitializeComponent();
        }
        public Morph.CSContracts.Boards.Table.TableSection GetSection() {
            return this.section;
        }
        public void SetSection(Morph.CSContracts.Boards.Table.TableSection d) {
            this.section = d;
        }
        protected override ChartsFooter GetErrorLabel() {
            return this.headerControl;
        }
        /// <summary>
        /// SetSource must run before the GetSource check, because GetSource reads the combo and not
        /// the section. A catalog source without an id clears catalogItem and any shown error. As
        /// an async void method, its awaited load finishes later and only then sets catalogItem and
        /// the error display.
        /// </summary>
        protected override async void LoadFromCommand() {
            this.SetSectionName(this.GetSection().DisplayName);
            this.SetSource(this.GetSection().Source);
            if (TableSectionSource.CatalogItem == this.GetSource()) {
                if (this.GetSection().CatalogItemId.HasValue) {
                    Tuple<CatalogItem, Exception> result = await this.LoadCatalogItemAsync(this.GetSection().CatalogItemId.Value);
                    this.catalogItem = result.Item1;
                    this.ShowError(result.Item2);
                } else {
                    this.catalogItem = null;
                    this.ShowError(null);
                }
                // The null-conditional leaves the path null when catalogItem is null.
                this.SetPath(this.catalogItem?.FullPath);
            } else {
                this.dsetFilePath = this.GetSection().DsetFilePath;
                this.SetPath(this.dsetFilePath);
            }
            this.UpdateSourceHint();
        }
        /// <summary>
        /// Only the name is checked; the path may be left empty.
        /// </summary>
        private bool ValidateInput() {
            if (!this.nameBox.acir(LocalizedStrings.mal(977393874), false, null)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only the field for the selected source is written: the catalog id (null if no item was
        /// chosen) or DsetFilePath. The other field keeps its old value on the section.
        /// </summary>
        private void ApplyChanges() {
            this.GetSection().DisplayName = this.GetSectionName();
            this.GetSection().Source = this.GetSource();
            if (TableSectionSource.CatalogItem == this.GetSource()) {
                this.GetSection().CatalogItemId = this.catalogItem?.Id;
                return;
            }
            this.GetSection().DsetFilePath = this.dsetFilePath;
        }
        /// <summary>
        /// For the catalog source the path changes only by loading or browsing, so the box is
        /// read-only then and editable for the dataset source.
        /// </summary>
        private void UpdateSourceHint() {
            this.sourceHintText.Text = (TableSectionSource.CatalogItem == this.GetSource() ? LocalizedStrings.mal(977528375) : LocalizedStrings.mal(977393862));
            this.pathBox.IsReadOnly = (TableSectionSource.CatalogItem == this.GetSource());
        }
        /// <summary>
        /// Shows the remembered value for the newly selected source. The only error shown here
        /// comes from catalog loading, so leaving the catalog source clears it.
        /// </summary>
        private void OnSourceChanged(object d, StringEventArgs e) {
            this.SetPath((TableSectionSource.CatalogItem == this.GetSource() ? this.catalogItem?.FullPath : this.dsetFilePath));
            if (TableSectionSource.CatalogItem != this.GetSource()) {
                this.ShowError(null);
            }
            this.UpdateSourceHint();
        }
        
        /// <summary>
        /// SetPath also raises TextChanged, so while the catalog source is selected the catalog
        /// path must not overwrite the stored dataset path. The stored value is trimmed.
        /// </summary>
        private void OnPathTextChanged(object d, System.Windows.Controls.TextChangedEventArgs e) {
            if (TableSectionSource.Dset == this.GetSource()) {
                this.dsetFilePath = this.GetPath();
            }
        }
        /// <summary>
        /// For the catalog source, opens a picker that starts from the current item's path and
        /// keeps the result only if it is a CatalogItem; otherwise the item stays unchanged. For
        /// the dataset source, the resolver's result replaces the stored path.
        /// </summary>
        private async void OnBrowseClick(object d, System.Windows.RoutedEventArgs e) {
            if (TableSectionSource.CatalogItem == this.GetSource()) {
                CatalogItem item = CatalogLoader.myi(this.catalogItem?.FullPath, this).Item2 as CatalogItem;
                if (null != item) {
                    this.catalogItem = item;
                    this.SetPath(this.catalogItem.FullPath);
                    this.ShowError(null);
                }
                return;
            }
            this.dsetFilePath = await PathResolver2.byy(this.dsetFilePath, this.pathBox);
            this.SetPath(this.dsetFilePath);
        }
        
        /// <summary>
        /// Setting DialogResult to true closes the modal window and makes ShowDialog return true.
        /// </summary>
        private void OnOkClick(object d, System.Windows.RoutedEventArgs e) {
            if (!this.ValidateInput()) {
                return;
            }
            this.ApplyChanges();
            this.DialogResult = true;
        }

        #region Properties
        private string GetSectionName() {
            return this.nameBox.Text.Trim();
        }
        private void SetSectionName(string d) {
            this.nameBox.Text = d;
        }
        /// <summary>
        /// Index 0 means catalog item; any other index, including -1 when nothing is selected,
        /// means dataset. SetSource uses the same mapping.
        /// </summary>
        private Morph.CSContracts.Boards.TableSectionSource GetSource() {
            if (0 != this.sourceCombo.SelectedIndex) {
                return Morph.CSContracts.Boards.TableSectionSource.Dset;
            }
            return Morph.CSContracts.Boards.TableSectionSource.CatalogItem;
        }
        private void SetSource(Morph.CSContracts.Boards.TableSectionSource d) {
            this.sourceCombo.SelectedIndex = (Morph.CSContracts.Boards.TableSectionSource.CatalogItem == d ? 0 : 1);
        }
        private string GetPath() {
            return this.pathBox.Text.Trim();
        }
        private void SetPath(string d) {
            this.pathBox.Text = d;
        }

        #endregion

        /// <summary>
        /// A null section is replaced by a new one, which is how the one-argument overload creates
        /// a section. The section is returned only when ShowDialog returns true; on cancel or close
        /// the result is null, and the passed-in section is changed only by OK.
        /// </summary>
        public static Morph.CSContracts.Boards.Table.TableSection ShowEditor(Morph.CSContracts.Boards.Table.TableSection d, Window e) {
            bool x = true;
            TableSectionEditorWindow v;
            if (null == d) {
                d = new Morph.CSContracts.Boards.Table.TableSection();
            }
            v = new TableSectionEditorWindow();
            v.SetSection(d);
            v.Owner = e;
            TableSectionEditorWindow s;
            s = v;
            System.Nullable<bool> t = s.ShowDialog();
            // Same as testing t == true; a null result counts as not confirmed.
            if ((t.GetValueOrDefault() == x) && t.HasValue) {
                return s.GetSection();
            }
            return null;
        }
        public static Morph.CSContracts.Boards.Table.TableSection ShowEditor(Window d) {
            return TableSectionEditorWindow.ShowEditor(null, d);
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            #pragma warning disable 436
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LocalizedStrings.mal(977392040), System.UriKind.Relative);

            #line 1 "..\..\..\Morph.CS\Controls\Boards\BoardsSectionTableSection.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

            #line default
            #line hidden
            #pragma warning restore 436
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type d, string e) {
            return System.Delegate.CreateDelegate(d, this, e);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object e) {
            #pragma warning disable 436
            // Stores each named control. Id 5 also tracks typing in the path box, and ids 6 and 7
            // are buttons that only get click handlers.
            switch (d) {
            case 1:
            this.nameBox = ((NameTextBox)(e));
            return;
            case 2:
            this.headerControl = ((ChartsFooter)(e));
            return;
            case 3:
            this.sourceCombo = ((EnumComboBox2)(e));
            return;
            case 4:
            this.sourceHintText = ((System.Windows.Controls.TextBlock)(e));
            return;
            case 5:
            this.pathBox = ((NameTextBox)(e));
            this.pathBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnPathTextChanged);
            return;
            case 6:
            
            #line 37 "..\..\..\Morph.CS\Controls\Boards\BoardsSectionTableSection.xaml"
            ((System.Windows.Controls.Button)(e)).Click += new System.Windows.RoutedEventHandler(this.OnBrowseClick);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 38 "..\..\..\Morph.CS\Controls\Boards\BoardsSectionTableSection.xaml"
            ((System.Windows.Controls.Button)(e)).Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
            
            #line default
            #line hidden
            return;
            }
            this.contentLoaded = true;
            #pragma warning restore 436
        }
    }
}
