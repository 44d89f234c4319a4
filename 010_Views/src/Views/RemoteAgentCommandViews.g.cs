namespace Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Automation;
    
    
    /// <summary>
    /// AzureBlobListFoldersEditor
    /// </summary>
    internal sealed partial class AzureBlobListFoldersEditor : BlobCommandEditorBase, System.Windows.Markup.IComponentConnector {
        
        
        #line hidden
        
        internal ParameterEditor2 FolderPathPicker;
        
        
        #line default
        #line hidden
        
        internal EnumSelectorEditor ColumnsEditor;
        
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// AzureBlobListFoldersEditor Constructor
        /// </summary>
        public AzureBlobListFoldersEditor(Morph.CSContracts.Commands.AzureBlobStorageCommandListFolders command) : 
                base(command) {
            this.InitializeComponent();
            this.FolderPathPicker.HideListOption();
            this.FolderPathPicker.ShowAsyncInputPicker(Morph.Global.GetImageSource("Azure"), "Azure Blob Storage Account URL", new System.Func<string, System.Threading.Tasks.Task<string>>(this.PickFolderAsync));
        }
        
        /// <summary>
        /// GetCommand
        /// </summary>
        public new Morph.CSContracts.Commands.AzureBlobStorageCommandListFolders GetCommand() {
            return ((Morph.CSContracts.Commands.AzureBlobStorageCommandListFolders)(base.GetCommand()));
        }
        
        /// <summary>
        /// GetPropertyChanges
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changeTracker) {
            if ((this.GetFolderPath().Equals(this.GetCommand().RemoteFolderPath) == false)) {
                changeTracker.AddItem(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetFolderPath());
            }
            if ((System.Linq.Enumerable.SequenceEqual<Morph.CSContracts.FolderColumn>(this.GetCommand().Columns, this.GetColumns()) == false)) {
                changeTracker.AddItem(this.GetCommand(), "Columns", this.GetCommand().Columns, this.GetColumns());
            }
        }
        
        /// <summary>
        /// Apply
        /// </summary>
        public override void Apply() {
            this.GetCommand().RemoteFolderPath = this.GetFolderPath();
            this.GetCommand().Columns = this.GetColumns();
        }
        
        /// <summary>
        /// OnFileBrowserChanged
        /// </summary>
        public override void OnFileBrowserChanged() {
            this.FolderPathPicker.SetInputDateMode(this.HasFileBrowser());
        }
        
        /// <summary>
        /// RemoteFolderPath accessor
        /// </summary>
        private Morph.CSContracts.TypifiedText GetFolderPath() {
            return this.FolderPathPicker.TypifiedText;
        }
        
        /// <summary>
        /// RemoteFolderPath setter
        /// </summary>
        private void SetFolderPath(Morph.CSContracts.TypifiedText value) {
            this.FolderPathPicker.SetValueWithColumns(value, this.GetFirstInput());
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
            System.Uri resourceLocater = new System.Uri("/Commands/RemoteAgentCommandViews.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Morph.WpfControls\Commands\RemoteAgentCommandViews.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateComponentDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.FolderPathPicker = ((ParameterEditor2)(target));
            return;
            case 2:
            this.ColumnsEditor = ((EnumSelectorEditor)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
