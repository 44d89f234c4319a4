namespace Views {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.FSContracts.Commands;
    
    
    internal sealed class ScpUploadPropertiesPanel : CommandPropertiesControlBase, System.Windows.Markup.IComponentConnector {
        
        internal Morph.Controls.TypifiedFilePathControl localPathControl;
        
        internal TypifiedTextEditor remoteFolderControl;
        
        private bool contentLoaded;
        
        public ScpUploadPropertiesPanel() {
            this.InitializeComponent();
            this.remoteFolderControl.Initialize();
        }
        
        public Morph.CSContracts.Commands.FileTransferCommandScpUpload GetUploadCommand() {
            return ((Morph.CSContracts.Commands.FileTransferCommandScpUpload)(this.GetCommand()));
        }
        
        public override void ShowProperties() {
            this.SetLocalFilePath(this.GetUploadCommand().LocalFilePath.Clone());
            this.SetRemoteFolderPath(this.GetUploadCommand().RemoteFolderPath.Clone());
        }
        
        public override void GetPropertyChanges(ActivityLogEntry changes) {
            if ((this.GetLocalFilePath().Equals(this.GetUploadCommand().LocalFilePath) != true)) {
                changes.AddChange(this.GetUploadCommand(), "LocalFilePath", this.GetUploadCommand().LocalFilePath, this.GetLocalFilePath());
            }
            if ((this.GetRemoteFolderPath().Equals(this.GetUploadCommand().RemoteFolderPath) != true)) {
                changes.AddChange(this.GetUploadCommand(), "RemoteFolderPath", this.GetUploadCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
        }
        
        public override void Apply() {
            this.GetUploadCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetUploadCommand().RemoteFolderPath = this.GetRemoteFolderPath();
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalFilePath() {
            return this.localPathControl.TypifiedPath;
        }
        
        private void SetLocalFilePath(Morph.CSContracts.TypifiedPath path) {
            this.localPathControl.SetTypfiedPathWithColumnNames(path, this.GetColumnNames());
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFolderPath() {
            return this.remoteFolderControl.TypifiedText;
        }
        
        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText text) {
            this.remoteFolderControl.SetTypifiedText(text, this.GetColumnNames());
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
            System.Uri resourceLocator = new System.Uri("/Morph;component/Views/ScpUploadPropertiesPanel.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate LoadDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.localPathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
                return;
            case 2:
                this.remoteFolderControl = ((TypifiedTextEditor)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
