namespace App.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Morph.CSContracts.Conditions;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.FSContracts;
    using Morph.Parameters;
    
    
    /// <summary>
    /// ConditionEditorWindow
    /// </summary>
    internal sealed class ConditionEditorWindow : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        private Morph.CSContracts.Conditions.ConditionToken conditionToken;
        
        private Morph.FSContracts.ColumnFormat columnFormat;
        
        private System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> datasetLoader;
        
        private System.Action refreshCallback;
        
        private bool valuesModified;
        
        private bool allValuesSelected;
        
        internal ReadOnlyTextBox columnNameBox;
        
        internal ActionGroupControl listTypeSelector;
        
        internal System.Windows.Controls.Grid valuesGrid;
        
        internal OptionComboBox listTypeCombo;
        
        internal InfoLabel errorText;
        
        internal CellSelectionControl datasetPanel;
        
        internal System.Windows.Controls.Grid cellSetPanel;
        
        internal LinkButton clearValuesButton;
        
        internal LinkButton addValueButton;
        
        internal LinkButton removeValueButton;
        
        internal Morph.Controls.ImageButton pickerButton;
        
        internal ValueListEditor valueListEditor;
        
        internal System.Windows.Controls.Grid parameterPanel;
        
        internal System.Windows.Controls.TextBlock parameterHint;
        
        internal LinkButton parameterInputButton;
        
        internal Morph.Parameters.ParameterComboBox parameterComboBox;
        
        internal System.Windows.Controls.TextBlock parameterLabel;
        
        internal OptionComboBox noValuesOptionCombo;
        
        internal System.Windows.Controls.Button cancelButton;
        
        internal System.Windows.Controls.Button okButton;
        
        private bool contentLoaded;
        
        private string errorPrefix = string.Empty;
        
        private Morph.CSContracts.CellSet selectedValues = new Morph.CSContracts.CellSet();
        
        private Morph.CSContracts.CellSet queryValues = new Morph.CSContracts.CellSet();
        
        public ConditionEditorWindow() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            this.valueListEditor.SetClipboardMonitor(AppContext2.GetClipboardMonitor());
            this.parameterComboBox.NewParameterType = typeof(MultipleChoiceParameter);
            this.noValuesOptionCombo.LoadEnumItems<ConditionInParameterWithNoValuesOption>();
        }
        
        public Morph.CSContracts.Conditions.ConditionToken GetConditionToken() {
            return this.conditionToken;
        }
        
        public void SetConditionToken(Morph.CSContracts.Conditions.ConditionToken value) {
            this.conditionToken = value;
        }
        
        public Morph.FSContracts.ColumnFormat GetColumnFormat() {
            return this.columnFormat;
        }
        
        public void SetColumnFormat(Morph.FSContracts.ColumnFormat value) {
            this.columnFormat = value;
        }
        
        public System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> GetDatasetLoader() {
            return this.datasetLoader;
        }
        
        public void SetDatasetLoader(System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> value) {
            this.datasetLoader = value;
        }
        
        public System.Action GetRefreshCallback() {
            return this.refreshCallback;
        }
        
        public void SetRefreshCallback(System.Action value) {
            this.refreshCallback = value;
        }
        
        public string GetErrorPrefix() {
            return this.errorPrefix;
        }
        
        public void SetErrorPrefix(string value) {
            this.errorPrefix = value;
        }
        
        public bool GetValuesModified() {
            return this.valuesModified;
        }
        
        private void SetValuesModified(bool value) {
            this.valuesModified = value;
        }
        
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
             this.SizeToContent = System.Windows.SizeToContent.Manual;
             this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            try {
                 this.RefreshIfNotLoaded();
                 this.datasetPanel.Dispose();
            }
            catch (Exception) {
            }
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            try {
                 //  Do not let the user maximize the window
                 WpfUtil.RemoveWindowMinimizeButton((System.Windows.Window)(this));
                 WpfUtil.RemoveWindowMaximizeButton((System.Windows.Window)(this));
                 this.datasetPanel.ResetHeight();
                 //  Populate controls with contents of condition
                 this.columnNameBox.Text = this.GetConditionToken().Column.Name;
                 this.SetListType(this.GetCondition().ListType);
                 if ((this.GetListType() == ConditionListType.Values)) {
                     this.selectedValues = this.GetCondition().Values;
                 }
                 else {
                     if ((this.GetListType() == ConditionListType.Query)) {
                         this.queryValues = this.GetCondition().Values;
                     }
                 }
                 if ((this.GetListType() == ConditionListType.Values)) {
                     this.LoadDataset();
                 }
                 else {
                     if ((this.GetListType() == ConditionListType.Query)) {
                         this.valueListEditor.SetEntries(Morph.CSContracts.StringCollection.FromCellSet(this.queryValues));
                     }
                 }
                 this.ParameterName = ((this.GetListType() != ConditionListType.Parameters) 
                             ? null 
                             : this.GetCondition().ParameterName);
                 this.SetNoValuesOption(this.GetCondition().ParameterWithNoValuesOption);
                 this.UpdateControls();
            }
            catch (Exception  ex) {
                this.OnError(ex, null);
            }
        }
        
        private void UpdateControls() {
            WpfUtil.SetVisibility((this.GetListType() == ConditionListType.Values), new System.Windows.UIElement[] {
                        this.valuesGrid});
            WpfUtil.SetVisibility((this.GetListType() == ConditionListType.Query), new System.Windows.UIElement[] {
                        this.cellSetPanel});
            WpfUtil.SetVisibility((this.GetListType() == ConditionListType.Parameters), new System.Windows.UIElement[] {
                        this.parameterPanel});
            WpfUtil.SetVisibility(((this.GetListType() == ConditionListType.Parameters) 
                            && this.parameterComboBox.HasParameters()), new System.Windows.UIElement[] {
                        this.parameterComboBox,
                        this.parameterLabel,
                        this.noValuesOptionCombo});
            WpfUtil.SetVisibility(((this.GetListType() == ConditionListType.Parameters) 
                            && (this.parameterComboBox.HasParameters() == false)), new System.Windows.UIElement[] {
                        this.parameterHint,
                        this.parameterInputButton});
            WpfUtil.EnableControls(this.valueListEditor.HasEntries(), new System.Windows.UIElement[] {
                        this.addValueButton,
                        this.removeValueButton,
                        this.pickerButton});
            WpfUtil.EnableControls(this.valueListEditor.ClipboardContainsText(), new System.Windows.UIElement[] {
                        this.clearValuesButton});
        }
        
        private void RefreshIfNotLoaded() {
            if ((this.datasetPanel.HasDataset() == false) 
                        && (this.datasetPanel.IsLoadCompleted() == false)) {
                this.GetRefreshCallback()?.Invoke();
            }
        }
        
        private void OnListTypeChanged(object sender, System.EventArgs args) {
            this.UpdateControls();
            if ((this.GetListType() == ConditionListType.Values)) {
                if (((this.datasetPanel.HasDataset() == false) 
                            && (this.datasetPanel.IsLoadCompleted() == false))) {
                    this.LoadDataset();
                }
            }
            else {
                if ((this.GetListType() == ConditionListType.Query)) {
                    this.RefreshIfNotLoaded();
                    this.okButton.IsEnabled = true;
                    return;
                }
                this.okButton.IsEnabled = true;
            }
        }
        
        private Morph.CSContracts.Conditions.ConditionListType GetListType() {
            return ((Morph.CSContracts.Conditions.ConditionListType)(this.listTypeSelector.GetSelectedIndex()));
        }
        
        private void SetListType(Morph.CSContracts.Conditions.ConditionListType value) {
            this.listTypeSelector.SetSelectedIndex(((int)(value)));
        }
        
        private void LoadDataset() {
            if ((this.GetDatasetLoader() == null)) {
                this.datasetPanel.SetDataset(this.selectedValues, (Morph.FSContracts.Dataset)null, this.GetConditionToken().Column.Name, this.GetColumnFormat());
            }
            else {
                try {
                    this.okButton.IsEnabled = false;
                    WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                                this.errorText});
                    WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                                this.datasetPanel});
                    this.datasetPanel.SetBusyMessage((this.IsAllValuesSelected() 
                                    ? StringResources.GetString(1620340863) 
                                    : StringResources.GetString(1620340822)));
                    this.datasetPanel.SetDataset(this.selectedValues, () => {
                        return this.GetDatasetLoader()?.Invoke(this.GetConditionToken(), this.allValuesSelected);
                    }, this.GetConditionToken().Column.Name, this.GetColumnFormat());
                }
                catch (Exception  exception) {
                    var error = exception;
                    this.ShowError(error.Message);
                }
            }
        }
        
        private void ShowError(string message) {
            if ((string.IsNullOrEmpty(this.GetErrorPrefix()) == false)) {
                message = (this.GetErrorPrefix() + (StringResources.GetString(1620360743) + message));
            }
	    this.errorText.Text = message;
            WpfUtil.SetVisibility(true, new System.Windows.UIElement[] {
                        this.errorText});
            WpfUtil.SetVisibility(false, new System.Windows.UIElement[] {
                        this.datasetPanel});
            this.okButton.IsEnabled = false;
        }
        
        private void OnValueModeChanged(object sender, Morph.CSContracts.StringEventArgs args) {
            this.allValuesSelected = this.IsAllValuesSelected();
            this.LoadDataset();
        }
        
        private void OnSelectionModified(object sender, System.EventArgs args) {
            this.SetValuesModified(true);
        }
        
        private void OnLoadCompleted(object sender, System.EventArgs args) {
            this.okButton.IsEnabled = true;
        }
        
        private void OnLoadError(object sender, Morph.CSContracts.StringEventArgs args) {
            this.ShowError(args.Value);
        }
        
        public bool IsAllValuesSelected() {
            return (this.listTypeCombo.SelectedIndex == 0);
        }
        
        /// <summary>
        /// Populate the UI from the supplied mode.
        /// </summary>
        public void SetAllValuesSelected(bool value) {
            this.listTypeCombo.SelectedIndex = (value 
                        ? 0 
                        : 1);
            this.allValuesSelected = value;
        }
        
        private Morph.CSContracts.Conditions.ConditionIn GetCondition() {
            return (this.GetConditionToken().Condition as Morph.CSContracts.Conditions.ConditionIn);
        }
        
        private void OnEntriesChanged(object sender, System.EventArgs args) {
            this.UpdateControls();
        }
        
        private void OnClipboardChanged(object sender, System.EventArgs args) {
            this.UpdateControls();
        }
        
        private async void OnPasteClick(object sender, System.Windows.RoutedEventArgs args) {
            await this.valueListEditor.PasteFromClipboardAsync(AppContext2.GetCurrent().Preferences.GetDecimalSeparator());
        }
        
        private void OnExportClick(object sender, System.Windows.RoutedEventArgs args) {
            this.valueListEditor.ExportEntriesAsText();
        }
        
        private void OnClearClick(object sender, System.Windows.RoutedEventArgs args) {
            this.valueListEditor.ClearEntries();
        }
        
        private void OnEditClick(object sender, System.Windows.RoutedEventArgs args) {
            this.valueListEditor.ShowEntriesEditor();
        }
        
        private void OnParameterSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            this.okButton.IsEnabled = (string.IsNullOrEmpty(this.ParameterName) == false);
        }
        
        private void OnCreateParameterClick(object sender, System.Windows.RoutedEventArgs args) {
            Morph.CSContracts.Parameters.ParameterBase parameter = ParameterPicker.Pick(this.GetConditionToken().Column.Name, typeof(Morph.CSContracts.Parameters.MultipleChoiceParameter), string.Empty, this);
	    if ((parameter != null)) {
                this.ParameterName = parameter.Name;
                this.UpdateControls();
            }
        }
        
        public string ParameterName {
            get {
                return this.parameterComboBox.SelectedValue;
            }
            set {
                this.parameterComboBox.Initialize(typeof(Morph.CSContracts.Parameters.MultipleChoiceParameter), value);
            }
        }
        
        public ConditionInParameterWithNoValuesOption GetNoValuesOption() {
            return ((ConditionInParameterWithNoValuesOption)(this.noValuesOptionCombo.SelectedIndex));
        }
        
        public void SetNoValuesOption(ConditionInParameterWithNoValuesOption value) {
            this.noValuesOptionCombo.SelectedIndex = ((int)(value));
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args) {
            try {
                if (this.ValidateInput()) {
                    this.ApplyChanges();
                }
            }
            catch (Exception  ex) {
                this.OnError(ex, null);
            }
        }
        
        private bool ValidateInput() {
            return ((this.GetListType() != ConditionListType.Parameters) 
                        || this.parameterComboBox.ValidateSelection(StringResources.GetString(1620341237), null));
        }
        
        private void ApplyChanges() {
            if ((this.GetListType() == ConditionListType.Values)) {
                this.GetCondition().Values = this.datasetPanel.GetSelectedCells();
                this.GetCondition().ParameterName = string.Empty;
            }
            else {
                if ((this.GetListType() == ConditionListType.Query)) {
                    if ((this.valueListEditor.ValidateEntries(StringResources.GetString(1620341221), StringResources.GetString(1620351258), null) == false)) {
                        return;
                    }
                    this.GetCondition().Values = this.valueListEditor.GetEntries().ToCellSet((this.GetConditionToken().Column.Type == Morph.CSContracts.DbColumnType.Boolean));
                    this.GetCondition().ParameterName = string.Empty;
                }
                else {
                    this.GetCondition().Values = new Morph.CSContracts.CellSet();
                    this.GetCondition().ParameterName = this.ParameterName;
                    this.GetCondition().ParameterWithNoValuesOption = this.GetNoValuesOption();
                }
            }
            this.GetCondition().ListType = this.GetListType();
            this.DialogResult = true;
        }
        
        public static bool Edit(Morph.CSContracts.Conditions.ConditionToken conditionToken, Morph.FSContracts.ColumnFormat columnFormat, System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> datasetLoader, System.Action refreshCallback, string errorPrefix, System.Windows.Window owner, ref bool valuesModified, ref bool allValuesSelected) {
            ConditionEditorWindow window = new ConditionEditorWindow();
            window.SetConditionToken(conditionToken);
            window.SetColumnFormat(columnFormat);
            window.SetDatasetLoader(datasetLoader);
            window.SetRefreshCallback(refreshCallback);
            window.SetErrorPrefix(errorPrefix);
            window.Owner = owner;
            window.SetAllValuesSelected(allValuesSelected);
            ConditionEditorWindow dialog = window;
            bool result = dialog.ShowDialog().Value;
            if (result) {
                valuesModified = dialog.GetValuesModified();
                allValuesSelected = dialog.IsAllValuesSelected();
            }
            return result;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.GetString(1620341142), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.columnNameBox = ((ReadOnlyTextBox)(target));
            return;
            case 2:
            this.listTypeSelector = ((ActionGroupControl)(target));
            return;
            case 3:
            this.valuesGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.listTypeCombo = ((OptionComboBox)(target));
            return;
            case 5:
            this.errorText = ((InfoLabel)(target));
            return;
            case 6:
            this.datasetPanel = ((CellSelectionControl)(target));
            return;
            case 7:
            this.cellSetPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 8:
            this.clearValuesButton = ((LinkButton)(target));
            return;
            case 9:
            this.addValueButton = ((LinkButton)(target));
            return;
            case 10:
            this.removeValueButton = ((LinkButton)(target));
            return;
            case 11:
            this.pickerButton = ((Morph.Controls.ImageButton)(target));
            return;
            case 12:
            this.valueListEditor = ((ValueListEditor)(target));
            return;
            case 13:
            this.parameterPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 14:
            this.parameterHint = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.parameterInputButton = ((LinkButton)(target));
            return;
            case 16:
            this.parameterComboBox = ((Morph.Parameters.ParameterComboBox)(target));
            return;
            case 17:
            this.parameterLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.noValuesOptionCombo = ((OptionComboBox)(target));
            return;
            case 19:
            this.cancelButton = ((System.Windows.Controls.Button)(target));
            return;
            case 20:
            this.okButton = ((System.Windows.Controls.Button)(target));
            
            this.okButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
            
            return;
            }
            this.contentLoaded = true;
        }
    }
}
