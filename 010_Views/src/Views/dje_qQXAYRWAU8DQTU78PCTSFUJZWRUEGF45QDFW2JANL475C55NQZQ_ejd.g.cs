#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// CopyMoveFilesEditor
    /// </summary>
    internal sealed partial class CopyMoveFilesEditor : CommandDialogBase, System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 649
        internal ChoiceSelector actionSelector;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal ParameterHeader notCalculatedNotice;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal Morph.Controls.MissableComboBox fileListComboBox;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal Morph.Controls.TypifiedFolderPathControl destinationPathControl;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        
        #pragma warning disable 649
        internal RadioButtonListControl existsActionComboBox;
        
        #line default
        #line hidden
        
        #pragma warning restore 649
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;V3.9.5.3;component/UI/dje_qQXAYRWAU8DQTU78PCTSFUJZWRUEGF45QDFW2JANL475C55NQZQ_ejd.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.actionSelector = ((ChoiceSelector)(target));
            return;
            case 2:
            this.notCalculatedNotice = ((ParameterHeader)(target));
            return;
            case 3:
            this.fileListComboBox = ((Morph.Controls.MissableComboBox)(target));
            return;
            case 4:
            this.destinationPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
            return;
            case 5:
            this.existsActionComboBox = ((RadioButtonListControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
