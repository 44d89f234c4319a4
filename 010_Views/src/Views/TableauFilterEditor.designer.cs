namespace Views {
    using Morph.Wpf.Common.Utils;
    
    
    /// <summary>
    /// TableauFilterEditor
    /// </summary>
    internal sealed class TableauFilterEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Image typeIcon;
        
        internal ChannelNameBox nameBox;
        
        internal ChannelNameBox valueBox;
        
        internal ExtensionSelector valueSelector;
        
        internal System.Windows.Controls.Grid multipleValuesGrid;
        
        internal SubfolderToggle multipleValuesToggle;
        
        internal System.Windows.Controls.TextBlock separatorLabel;
        
        internal Morph.Controls.EnumComboBox separatorCombo;
        
        private bool _contentLoaded;
        
        private Morph.CSContracts.Catalog.Results.TableauAssetFilter _tableauAssetFilter;
        
        /// <summary>
        /// TableauFilterEditor Constructor
        /// </summary>
        public TableauFilterEditor() {
            this.InitializeComponent();
        }
        
        public static readonly System.Windows.DependencyProperty TableauAssetFilterProperty = System.Windows.DependencyProperty.Register("TableauAssetFilter", typeof(Morph.CSContracts.Catalog.Results.TableauAssetFilter), typeof(TableauFilterEditor), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(TableauAssetFilterPropertyChanged)));
        
        private void Initialize() {
            if ((_tableauAssetFilter != null)) {
                this.SetName(_tableauAssetFilter.Name);
                if ((_tableauAssetFilter.TypeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation)) {
                    this.SetCalculation(_tableauAssetFilter.Value);
                }
                else {
                    this.SetFilterValue(_tableauAssetFilter.Value);
                    this.SetIsMultiValue(_tableauAssetFilter.MultipleValues);
                    this.SetSeparatorType(Morph.CSContracts.Actions.TextSeparator.TextSeparatorTypeFromString(_tableauAssetFilter.Separator));
                }
                if ((_tableauAssetFilter.TypeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Relative)) {
                    this.valueBox.SetTextWatermark("Click to set filter value");
                }
                else {
                    this.valueBox.SetTextWatermark(string.Empty);
                }
                this.typeIcon.Source = TableauFilterEditor.GetTypeIcon(_tableauAssetFilter.TypeHint);
                this.typeIcon.ToolTip = Morph.CSContracts.Util.EnumUtil.GetEnumDescription(_tableauAssetFilter.TypeHint);
                this.UpdateUI();
            }
        }
        
        /// <summary>
        /// Validates the filter.
        /// </summary>
        public bool Validate(System.Action gotoView) {
            if (!this.nameBox.ValidateTextEditor(LocalizedText.Get(-1438933769), false, gotoView, false)) {
                return false;
            }
            if ((_tableauAssetFilter.TypeHint != Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation)) {
                if (!this.valueBox.ValidateTextEditor(LocalizedText.Get(-1439002758), false, gotoView, false)) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Writes the edited values back to the filter.
        /// </summary>
        public void ApplyToFilter() {
            _tableauAssetFilter.Name = this.GetName();
            if ((_tableauAssetFilter.TypeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation)) {
                _tableauAssetFilter.Value = this.GetSelectedComputation();
            }
            else {
                _tableauAssetFilter.Value = this.GetFilterValue();
                _tableauAssetFilter.MultipleValues = this.GetIsMultiValue();
                _tableauAssetFilter.Separator = (_tableauAssetFilter.MultipleValues ? Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(this.GetSeparatorType()) : Morph.CSContracts.Actions.TextSeparator.TextSeparatorToString(Morph.CSContracts.TextSeparatorType.Tab));
            }
        }
        
        /// <summary>
        /// Focus is to be set on the name editor.
        /// </summary>
        public void FocusName() {
            this.nameBox.Focus();
        }
        
        private void UpdateUI() {
            WpfUtil.SetVisibility(this.GetIsMultiValue(), this.separatorLabel, this.separatorCombo);
            WpfUtil.SetVisibility((_tableauAssetFilter.TypeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation), this.valueSelector);
            WpfUtil.SetVisibility((_tableauAssetFilter.TypeHint != Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation), this.multipleValuesGrid, this.valueBox);
        }
        
        private void IsMultiValueFilterToggleCheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
        }
        
        /// <summary>
        /// The current filter name.
        /// </summary>
        public string GetName() {
            return this.nameBox.Text;
        }
        
        /// <summary>
        /// Set the current filter name.
        /// </summary>
        public void SetName(string filterName) {
            this.nameBox.Text = filterName;
        }
        
        private string GetFilterValue() {
            return this.valueBox.Text;
        }
        
        private void SetFilterValue(string filterValue) {
            this.valueBox.Text = filterValue;
        }
        
        private string GetSelectedComputation() {
            if ((this.valueSelector.SelectedIndex != 0)) {
                return LocalizedText.Get(-1439005688);
            }
            return LocalizedText.Get(-1439005668);
        }
        
        private void SetCalculation(string calculation) {
            this.valueSelector.SelectedIndex = (Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(_tableauAssetFilter.Value, LocalizedText.Get(-1439005599)) ? 0 : 1);
        }
        
        private bool GetIsMultiValue() {
            return this.multipleValuesToggle.IsChecked.Value;
        }
        
        private void SetIsMultiValue(bool value) {
            this.multipleValuesToggle.IsChecked = value;
        }
        
        private Morph.CSContracts.TextSeparatorType GetSeparatorType() {
            return this.separatorCombo.SelectedEnumValue<Morph.CSContracts.TextSeparatorType>();
        }
        
        private void SetSeparatorType(Morph.CSContracts.TextSeparatorType separatorType) {
            this.separatorCombo.Initialize<Morph.CSContracts.TextSeparatorType>(separatorType, Morph.CSContracts.TextSeparatorType.Pipe, Morph.CSContracts.TextSeparatorType.Comma, Morph.CSContracts.TextSeparatorType.Caret);
        }
        
        private static void TableauAssetFilterPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            ((TableauFilterEditor)(d)).SetTableauAssetFilter(((Morph.CSContracts.Catalog.Results.TableauAssetFilter)(e.NewValue)));
        }
        
        /// <summary>
        /// The value of the filter.
        /// </summary>
        public Morph.CSContracts.Catalog.Results.TableauAssetFilter TableauAssetFilter {
            get {
                return ((Morph.CSContracts.Catalog.Results.TableauAssetFilter)(this.GetValue(TableauFilterEditor.TableauAssetFilterProperty)));
            }
            set {
                this.SetValue(TableauFilterEditor.TableauAssetFilterProperty, value);
            }
        }
        
        private void SetTableauAssetFilter(Morph.CSContracts.Catalog.Results.TableauAssetFilter value) {
            _tableauAssetFilter = value;
            this.Initialize();
        }
        
        /// <summary>
        /// The image that applies to the provided type hint.
        /// </summary>
        public static System.Windows.Media.ImageSource GetTypeIcon(Morph.CSContracts.Catalog.TableauFilterTypeHint typeHint) {
            if ((typeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Relative)) {
                return ResourceImages.GetWpfPngImage(LocalizedText.Get(-1439005578));
            }
            if ((typeHint == Morph.CSContracts.Catalog.TableauFilterTypeHint.Computation)) {
                return ResourceImages.GetWpfPngImage(LocalizedText.Get(-1439005632));
            }
            return ResourceImages.GetWpfPngImage(LocalizedText.Get(-1438957793));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/UI/TableauAssetFilterEditor.xaml", System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.typeIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 2:
            this.nameBox = ((ChannelNameBox)(target));
            return;
            case 3:
            this.valueBox = ((ChannelNameBox)(target));
            return;
            case 4:
            this.valueSelector = ((ExtensionSelector)(target));
            return;
            case 5:
            this.multipleValuesGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.multipleValuesToggle = ((SubfolderToggle)(target));
            return;
            case 7:
            this.separatorLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.separatorCombo = ((Morph.Controls.EnumComboBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
