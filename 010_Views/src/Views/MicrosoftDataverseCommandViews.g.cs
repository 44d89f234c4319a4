namespace Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Automation;
    
    
    /// <summary>
    /// DataverseImportEditor
    /// </summary>
    internal sealed class DataverseImportEditor : ImportDataverseControlBase, System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;
        
        /// <summary>
        /// DataverseImportEditor Constructor
        /// </summary>
        public DataverseImportEditor(Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntities command) : 
                base(command) {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// GetCommand5
        /// </summary>
        public Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntities GetCommand5() {
            return ((Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandEntities)(this.GetCommand()));
        }
        
        /// <summary>
        /// LoadContent
        /// </summary>
        public override void LoadContent() {
            this.RefreshView();
        }
        
        /// <summary>
        /// GetPropertyChanges
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changeTracker) {
        }
        
        /// <summary>
        /// ShowProperties
        /// </summary>
        public override void ShowProperties() {
        }
        
        /// <summary>
        /// Apply
        /// </summary>
        public override void Apply() {
        }
        
        /// <summary>
        /// RefreshView
        /// </summary>
        public override void RefreshView() {
        }
        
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
            System.Uri resourceLocater = new System.Uri("/Commands/MicrosoftDataverseCommandViews.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Morph.WpfControls\Commands\MicrosoftDataverseCommandViews.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
