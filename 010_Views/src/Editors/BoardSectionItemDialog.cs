namespace Editors {    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.CSContracts.Boards;
    using Morph.CSContracts.Catalog;
    using Morph.CSContracts.Boards.SpeedDial;
    
    
    internal sealed class BoardSectionItemDialog : CommandDialogBase, System.Windows.Markup.IComponentConnector {
        
        private BoardSectionItem boardItem;
        
        internal ChartsFooter HeaderBar;
        
        internal EnumComboBox2 SourceTypeSelector;
        
        internal System.Windows.Controls.Grid CatalogPanel;
        
        internal NameTextBox CatalogPathTextBox;
        
        internal System.Windows.Controls.Grid UrlPanel;
        
        internal NameTextBox LabelTextBox;
        
        internal NameTextBox UrlTextBox;
        
        private bool contentLoaded;
        
        public BoardSectionItemDialog()
        {
            this.InitializeComponent();
        }
        
        public BoardSectionItem GetItem()
        {
            return this.boardItem;
        }
        
        public void SetItem(BoardSectionItem d)
        {
            this.boardItem = d;
        }
        
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected override ChartsFooter GetErrorLabel()
        {
            return this.HeaderBar;
        }
        
        protected override async void LoadFromCommand()
        {
            if ((this.boardItem as SpeedDialCatalogItem) != null) {
                this.SetCatalogSelected(true);
                SpeedDialCatalogItem item = this.boardItem as SpeedDialCatalogItem;
                if (item.CatalogItemId.HasValue) {
                    Tuple<CatalogItem, Exception> tuple = await this.LoadCatalogItemAsync(item.CatalogItemId.Value);
                    this.catalogItem = tuple.Item1;
                    this.ShowError(tuple.Item2);
                }
                else {
                    this.catalogItem = null;
                    this.ShowError(null);
                }
                this.SetCatalogPath(this.catalogItem?.FullPath);
            }
            else {
                SpeedDialUrlItem item = this.boardItem as SpeedDialUrlItem;
                if (item != null) {
                    this.SetCatalogSelected(false);
                    this.SetLabel(item.Label);
                    this.SetUrl(item.Url);
                }
            }
            this.UpdatePanels();
        }
        
        private bool IsInputValid()
        {
            if (!this.IsCatalogSelected()) {
                if (!this.LabelTextBox.acir(LocalizedStrings.mal(977498446), false, null)) {
                    return false;
                }
            }
            return true;
        }
        
        private bool TryBuildItem()
        {
            if (!this.IsInputValid()) {
                return false;
            }
            if (this.IsCatalogSelected()) {
                SpeedDialCatalogItem item = new SpeedDialCatalogItem();
                item.DisplayName = this.catalogItem?.Name;
                item.CatalogItemId = this.catalogItem?.Id;
                this.SetItem(item);
            }
            else {
                SpeedDialUrlItem item = new SpeedDialUrlItem();
                item.Label = this.GetLabel();
                item.Url = this.GetUrl();
                this.SetItem(item);
            }
            return true;
        }
        
        private void UpdatePanels()
        {
            WpfUtil.SetVisibility(this.IsCatalogSelected(), this.CatalogPanel);
            WpfUtil.SetVisibility(!this.IsCatalogSelected(), this.UrlPanel);
        }
        
        private void OnSourceTypeChanged(object d, StringEventArgs e)
        {
            if (!this.IsCatalogSelected()) {
                this.ShowError(null);
            }
            this.UpdatePanels();
        }
        
        private void OnBrowseCatalogClick(object d, RoutedEventArgs e)
        {
            CatalogItem path = CatalogLoader.myj(this.GetCatalogPath(), this).Item2 as CatalogItem;
            if (path != null) {
                this.catalogItem = path;
                this.SetCatalogPath(this.catalogItem?.FullPath);
                this.ShowError(null);
            }
        }
        
        private void OnOkClick(object d, RoutedEventArgs e)
        {
            if (this.TryBuildItem()) {
                this.DialogResult = new Nullable<bool>(true);
            }
        }
        
        private bool IsCatalogSelected()
        {
            return (this.SourceTypeSelector.SelectedIndex == 0);
        }
        
        private void SetCatalogSelected(bool d)
        {
            this.SourceTypeSelector.SelectedIndex = (d ? 0 : 1);
        }
        
        private string GetCatalogPath()
        {
            return this.CatalogPathTextBox.Text.Trim();
        }
        
        private void SetCatalogPath(string d)
        {
            this.CatalogPathTextBox.Text = d;
        }
        
        private string GetLabel()
        {
            return this.LabelTextBox.Text.Trim();
        }
        
        private void SetLabel(string d)
        {
            this.LabelTextBox.Text = d;
        }
        
        private string GetUrl()
        {
            return this.UrlTextBox.Text.Trim();
        }
        
        private void SetUrl(string d)
        {
            this.UrlTextBox.Text = d;
        }

        public static BoardSectionItem ShowEditDialog(BoardSectionItem d, Window e) {
            BoardSectionItemDialog dialog = new BoardSectionItemDialog();
            dialog.SetItem(d);
            dialog.Owner = e;
            if (dialog.ShowDialog() == true) {
                return dialog.GetItem();
            }
            return null;
        }
        
        public static BoardSectionItem ShowEditDialog(Window e)
        {
            return BoardSectionItemDialog.ShowEditDialog(null, e);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(LocalizedStrings.mal(977392286), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.HeaderBar = ((ChartsFooter)(target));
                return;
            case 2:
                this.SourceTypeSelector = ((EnumComboBox2)(target));
                return;
            case 3:
                this.CatalogPanel = ((System.Windows.Controls.Grid)(target));
                return;
            case 4:
                this.CatalogPathTextBox = ((NameTextBox)(target));
                return;
            case 5:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnBrowseCatalogClick);
                return;
            case 6:
                this.UrlPanel = ((System.Windows.Controls.Grid)(target));
                return;
            case 7:
                this.LabelTextBox = ((NameTextBox)(target));
                return;
            case 8:
                this.UrlTextBox = ((NameTextBox)(target));
                return;
            case 9:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
                return;
            }
            this.contentLoaded = true;
        }
    }
}
