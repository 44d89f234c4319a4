namespace Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    
    
    #line hidden
    
    internal sealed class PowerBiListDatasetsEditor : CommandEditorBase, System.Windows.Markup.IComponentConnector {
        
        internal PowerBiWorkspaceEditor WorkspaceSelector;
        
        private bool contentLoaded;
        
        public PowerBiListDatasetsEditor(PowerBiCommandListDatasets command) : 
                base(((Morph.CSContracts.Commands.PowerBiCommandBase)(command))) {
            this.InitializeComponent();
        }
        
        public new PowerBiCommandListDatasets GetCommand() {
            return ((PowerBiCommandListDatasets)(base.GetCommand()));
        }
        
        /// <summary>
        /// Show all control properties.
        /// </summary>
        public override void ShowProperties() {
            this.SetWorkspaceDefinition(this.GetCommand().WorkspaceDefinition);
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes) {
            this.WorkspaceSelector.CollectChanges(changes);
        }
        
        /// <summary>
        /// Apply all changes.
        /// </summary>
        public override void Apply() {
            this.WorkspaceSelector.ApplyToDefinition();
        }
        
        public override void SetDataConnector(PowerBiDataConnector connector) {
            this.WorkspaceSelector.DataConnector = connector;
        }
        
        public override void SetMetaDataset(Morph.CSContracts.MetaDataset metaDataset) {
            this.WorkspaceSelector.SetMetaDataset(metaDataset);
        }
        
        public override void CancelAsync() {
            this.WorkspaceSelector.ReloadWorkspaces();
        }
        
        private Morph.CSContracts.Actions.PowerBiWorkspaceDefinition GetWorkspaceDefinition() {
            return this.WorkspaceSelector.GetWorkspaceDefinition();
        }
        
        private void SetWorkspaceDefinition(Morph.CSContracts.Actions.PowerBiWorkspaceDefinition definition) {
            this.WorkspaceSelector.SetWorkspaceDefinition(definition);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548554423), System.UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if ((connectionId == 1)) {
                this.WorkspaceSelector = ((PowerBiWorkspaceEditor)(target));
            }
            else {
                this.contentLoaded = true;
            }
        }
    }
}
