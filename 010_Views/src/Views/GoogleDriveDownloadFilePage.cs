#pragma warning disable CS1591

#pragma warning disable 1591

namespace Views {
    
    
    /// <summary>
    /// GoogleDriveDownloadFilePage
    /// </summary>
    internal sealed class GoogleDriveDownloadFilePage : GoogleDriveCommandEditor, System.Windows.Markup.IComponentConnector {
        
        
        #line 28 "..\..\..\GoogleDriveDownloadFilePropertyEditorControl.xaml"
        internal ParameterEditor2 RemotePathInput;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\GoogleDriveDownloadFilePropertyEditorControl.xaml"
        internal Morph.Controls.TypifiedFolderPathControl LocalFolderInput;
        
        #line default
        #line hidden
        
        
        #line 39 "..\..\..\GoogleDriveDownloadFilePropertyEditorControl.xaml"
        internal RadioButtonGroup FileExistsOptionInput;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public GoogleDriveDownloadFilePage(Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile command) : base(command) {
            this.InitializeComponent();
            this.RemotePathInput.HideListOption();
            this.RemotePathInput.ShowInputPicker(
                Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
                ResourceStrings.ResolveString(548615025),
                new System.Func<string, string>(path => this.ShowFileDialog(path, true, true)));
            this.FileExistsOptionInput.SetEnumOptionsExcept<Morph.CSContracts.FileExistsOption>(null);
        }
        
        public new Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile GetCommand() {
            return (Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile)base.GetCommand();
        }
        
        public override void ShowProperties() {
            this.SetRemotePath(this.GetCommand().RemoteFilePath.Clone());
            this.SetLocalFolder(this.GetCommand().LocalFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);
            this.OnFileBrowserSet();
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes) {
            if (!this.GetRemotePath().Equals(this.GetCommand().RemoteFilePath)) {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542706), this.GetCommand().RemoteFilePath, this.GetRemotePath());
            }
            if (!this.GetLocalFolder().Equals(this.GetCommand().LocalFolderPath)) {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548544456), this.GetCommand().LocalFolderPath, this.GetLocalFolder());
            }
            if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption) {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548602873), this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }
        
        public override void Apply() {
            this.GetCommand().RemoteFilePath = this.GetRemotePath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolder();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }
        
        public override void OnFileBrowserSet() {
            this.RemotePathInput.SetInputDateMode(this.HasFileBrowser());
        }
        
        private Morph.CSContracts.TypifiedText GetRemotePath() {
            return this.RemotePathInput.TypifiedText;
        }
        
        private void SetRemotePath(Morph.CSContracts.TypifiedText remotePath) {
            this.RemotePathInput.SetValueWithColumns(remotePath, this.GetFirstInput());
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalFolder() {
            return this.LocalFolderInput.TypifiedPath;
        }
        
        private void SetLocalFolder(Morph.CSContracts.TypifiedPath localFolder) {
            this.LocalFolderInput.SetTypifiedPathWithColumnNames(localFolder, this.GetFirstInput());
        }
        
        private Morph.CSContracts.FileExistsOption GetFileExistsOption() {
            return (Morph.CSContracts.FileExistsOption)this.FileExistsOptionInput.SelectedIndex;
        }
        
        private void SetFileExistsOption(Morph.CSContracts.FileExistsOption option) {
            this.FileExistsOptionInput.SelectedIndex = (int)option;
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
            System.Uri resourceLocater = new System.Uri("/Morph;component/googledrivedownloadfilepropertyeditorcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\GoogleDriveDownloadFilePropertyEditorControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.RemotePathInput = ((ParameterEditor2)(target));
            break;
            case 2:
            this.LocalFolderInput = ((Morph.Controls.TypifiedFolderPathControl)(target));
            break;
            case 3:
            this.FileExistsOptionInput = ((RadioButtonGroup)(target));
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}

#pragma warning restore CS1591
