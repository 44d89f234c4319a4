#pragma warning disable 1591

namespace Morph.Controls.Transformations {
    
    
    /// <summary>
    /// ExcelMetadataActionControl
    /// </summary>
    internal partial class ExcelMetadataActionControl : global::Views.ActionEditorBase, global::System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 649
        internal TypifiedFilePathControl ctlFileName;
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal EnumComboBox cboMode;
        #pragma warning restore 649
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Designer.ND;component/Controls/Transformations/ExcelMetadataTransformationC" +
                    "ontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Controls\Transformations\ExcelMetadataTransformationControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ctlFileName = ((TypifiedFilePathControl)(target));
            return;
            case 2:
            this.cboMode = ((EnumComboBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
