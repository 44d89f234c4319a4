#pragma warning disable CS1591

namespace Morph.Actions {
    
    
    /// <summary>
    /// ExportServiceNowActionControl
    /// </summary>
    internal class ExportServiceNowActionControl : Views.ActionEditorBase, System.Windows.Markup.IComponentConnector {
        
        private Morph.DataDrivers.ServiceNow.ServiceNowDriver _driver;
        
        #pragma warning disable 1591
    
        
        #line 37 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Morph.DataConnectors.DataConnectorSelector ctlDataConnector;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.MessageLabel lblMessage;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.TableNameSelector ctlTableName;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.RadioButtonGroup rsResultHandlingOption;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.RadioButtonGroup rsExportMode;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.RadioButtonGroup rsFields;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
        internal Views.ServiceNowColumnMappingEditor ctlFieldMappings;
        
        #line default
        #line hidden
        #pragma warning restore 1591

        private bool _contentLoaded;
        public ExportServiceNowActionControl() {
            this.InitializeComponent();
            rsResultHandlingOption.SetEnumOptionsExcept<Morph.CSContracts.ServiceNowResultHandlingOption>((Morph.CSContracts.ServiceNowResultHandlingOption[])(null));
        }
        public Morph.CSContracts.Actions.ExportServiceNowAction CastedAction { get {
                return ((Morph.CSContracts.Actions.ExportServiceNowAction)(Action));
            } }
        public override void ShowPropertiesOverride() {
            ConnectorSelection.AutoSelectConnector<Morph.CSContracts.DataConnectors.ServiceNowDataConnector>(CastedAction.DataConnectorDefinition, false);
            ctlDataConnector.Initialize("DataConnector", this.GetProject(), CastedAction.DataConnectorDefinition.Clone());
            this.TableName = CastedAction.TableName.Clone();
            this.ExportMode = CastedAction.ExportMode;
            this.ColumnMappingMode = CastedAction.ColumnMappingMode;
            this.ResultHandlingOption = CastedAction.ResultHandlingOption;
            ctlFieldMappings.LoadMappings(CastedAction.FieldMappings, CastedAction.FirstInput);
            this.SetAvailabilityOfControls();
            this.Connect();
            ctlFieldMappings.SetTableNameSource(this.TableName);
        }
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges) {
            if ((this.DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition) == false)) {
                propertyChanges.AddItem("DataConnectorDefinitionProperty", CastedAction.DataConnectorDefinition, this.DataConnectorDefinition);
            }
            if ((this.TableName.Equals(CastedAction.TableName) == false)) {
                propertyChanges.AddItem("TableNameProperty", CastedAction.TableName, this.TableName);
            }
            if ((this.ResultHandlingOption != CastedAction.ResultHandlingOption)) {
                propertyChanges.AddItem("ResultHandlingOptionProperty", CastedAction.ResultHandlingOption, this.ResultHandlingOption);
            }
            if ((this.ExportMode != CastedAction.ExportMode)) {
                propertyChanges.AddItem("ExportModeProperty", CastedAction.ExportMode, this.ExportMode);
            }
            if ((this.ColumnMappingMode != CastedAction.ColumnMappingMode)) {
                propertyChanges.AddItem("ColumnMappingModeProperty", CastedAction.ColumnMappingMode, this.ColumnMappingMode);
            }
            if (((this.ColumnMappingMode == Morph.CSContracts.ExportDbColumnMappingMode.UseTheFollowingMappings) 
                        && (System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.Actions.NamePair>(ctlFieldMappings.BuildColumnMappings(), CastedAction.FieldMappings, new Morph.CSContracts.Actions.NamePairComparer()) == false))) {
                propertyChanges.AddItem("FieldMappingsProperty", CastedAction.FieldMappings, ctlFieldMappings.BuildColumnMappings());
            }
        }
        public override void Apply() {
            CastedAction.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            CastedAction.TableName = this.TableName;
            CastedAction.ExportMode = this.ExportMode;
            CastedAction.ResultHandlingOption = this.ResultHandlingOption;
            CastedAction.ColumnMappingMode = this.ColumnMappingMode;
            if ((this.ColumnMappingMode == Morph.CSContracts.ExportDbColumnMappingMode.UseTheFollowingMappings)) {
                CastedAction.FieldMappings = ctlFieldMappings.BuildColumnMappings();
            }
        }
        public override void Dispose() {
            this.CancelAsyncOperations();
            _driver?.Dispose();
            _driver = null;
            base.Dispose();
        }
        private void SetAvailabilityOfControls() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility((this.ColumnMappingMode == Morph.CSContracts.ExportDbColumnMappingMode.UseTheFollowingMappings), new System.Windows.UIElement[] {
                        ctlFieldMappings});
            this.Container.Resize();
        }
        private void SetVisibilityOfMessages() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), new System.Windows.UIElement[] {
                        lblMessage});
            this.Container.Resize();
        }
        public void CancelAsyncOperations() {
            ctlTableName.CancelLoad();
            ctlFieldMappings.CancelPendingLoad();
        }
        private bool Connect() {
            try {
                this.lblMessage.Text = string.Empty;
                _driver?.Dispose();
                _driver = null;
                Morph.CSContracts.DataConnectors.ServiceNowDataConnector def = (ctlDataConnector.GetDataConnector() as Morph.CSContracts.DataConnectors.ServiceNowDataConnector);
                if ((def == null)) {
                    ctlTableName.SetServiceNowDriver(null);
                    ctlFieldMappings.SetDriver(null);
                    return false;
                }
                _driver = new Morph.DataDrivers.ServiceNow.ServiceNowDriver(def);
                ctlTableName.SetServiceNowDriver(_driver);
                ctlFieldMappings.SetDriver(_driver);
                return true;
            }
            catch (System.Exception ex) {
                this.lblMessage.ShowExceptionText(ex, null, string.Empty);
                _driver?.Dispose();
                _driver = null;
                ctlTableName.SetServiceNowDriver(null);
                ctlFieldMappings.SetDriver(null);
                return false;
            }
            finally {
                this.SetVisibilityOfMessages();
            }
        }
        private void ctlDataConnector_SelectionChanged(object sender, System.EventArgs e) {
            if (!(_initializing)) {
                Connect();
            }
        }
        private void ctlDataConnector_LayoutChanged(object sender, System.EventArgs e) {
            this.Container.Resize();
        }
        private void rsFields_SelectionChanged(object sender, Morph.CSContracts.StringEventArgs e) {
            if (!(_initializing)) {
                this.SetAvailabilityOfControls();
            }
        }
        private void ctlTableName_ValueOrTypeChanged(object sender, System.EventArgs e) {
            if (!(_initializing)) {
                ctlFieldMappings.SetTableNameSource(this.TableName);
            }
        }
        public Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition { get {
                return ctlDataConnector.DataConnectorDefinition;
            } }
        private Morph.CSContracts.TypifiedText TableName {
            get {
                return ctlTableName.TypifiedText;
            }
            set {
                ctlTableName.SetValueWithColumns(value, this.GetFirstInput());
            }
        }
        private Morph.CSContracts.ServiceNowExportMode ExportMode {
            get {
                return ((Morph.CSContracts.ServiceNowExportMode)(rsExportMode.SelectedIndex));
            }
            set {
                rsExportMode.SelectedIndex = ((int)(value));
            }
        }
        private Morph.CSContracts.ExportDbColumnMappingMode ColumnMappingMode {
            get {
                return ((Morph.CSContracts.ExportDbColumnMappingMode)(rsFields.SelectedIndex));
            }
            set {
                rsFields.SelectedIndex = ((int)(value));
            }
        }
        private Morph.CSContracts.ServiceNowResultHandlingOption ResultHandlingOption {
            get {
                return ((Morph.CSContracts.ServiceNowResultHandlingOption)(rsResultHandlingOption.SelectedIndex));
            }
            set {
                rsResultHandlingOption.SelectedIndex = ((int)(value));
            }
        }
        
        #pragma warning disable 1591
    
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/Actions/ExportServiceNowActionControl.xaml", System.UriKind.Relative);
            
        #line 1 "..\..\..\..\..\Morph\Actions\ExportServiceNowActionControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
        #line default
        #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ctlDataConnector = ((Morph.DataConnectors.DataConnectorSelector)(target));
            return;
            case 2:
            this.lblMessage = ((Views.MessageLabel)(target));
            return;
            case 3:
            this.ctlTableName = ((Views.TableNameSelector)(target));
            return;
            case 4:
            this.rsResultHandlingOption = ((Views.RadioButtonGroup)(target));
            return;
            case 5:
            this.rsExportMode = ((Views.RadioButtonGroup)(target));
            return;
            case 6:
            this.rsFields = ((Views.RadioButtonGroup)(target));
            return;
            case 7:
            this.ctlFieldMappings = ((Views.ServiceNowColumnMappingEditor)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
