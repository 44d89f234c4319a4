namespace Views
{
    #pragma warning disable 1591

    internal sealed class DropboxUploadFilePage : 
            DropboxCommandControlBase, 
            System.Windows.Markup.IComponentConnector
    {
        
        
        internal Morph.Controls.TypifiedFilePathControl localFilePathControl;
        
        internal ParameterEditor2 remoteFolderEditor;
        
        internal RadioButtonGroup fileExistsOptionGroup;
        
        private bool _contentLoaded;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public DropboxUploadFilePage(Morph.CSContracts.Commands.DropboxCommandUploadFile command) : 
                base(command)
        {
            this.InitializeComponent();
            this.remoteFolderEditor.HideListOption();
            this.remoteFolderEditor.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), new System.Func<string, string>(
                (string path) =>
                {
                    return this.ShowFileDialog(path, false, false);
                }));
            this.fileExistsOptionGroup.SetEnumOptionsExcept<Morph.CSContracts.FileExistsOption>(null);
        }

        public Morph.CSContracts.Commands.DropboxCommandUploadFile GetCommand()
        {
            return ((Morph.CSContracts.Commands.DropboxCommandUploadFile)(base.GetCommand()));
        }

        public override void ShowProperties()
        {
            this.SetLocalFilePath(this.GetCommand().LocalFilePath.Clone());
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);
            this.OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if ((!(this.GetLocalFilePath().Equals(this.GetCommand().LocalFilePath))))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548544178), this.GetCommand().LocalFilePath, this.GetLocalFilePath());
            }
            if ((!(this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542528), this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
            if ((this.GetFileExistsOption() != this.GetCommand().FileExistsOption))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548602873), this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            this.GetCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }

        public override void OnFileBrowserSet()
        {
            this.remoteFolderEditor.SetInputDateMode(this.HasFileBrowser());
        }

        private Morph.CSContracts.TypifiedPath GetLocalFilePath()
        {
            return this.localFilePathControl.TypifiedPath;
        }

        private void SetLocalFilePath(Morph.CSContracts.TypifiedPath value)
        {
            this.localFilePathControl.SetTypifiedPathWithColumnNames(value, this.GetFirstInput());
        }

        private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return this.remoteFolderEditor.TypifiedText;
        }

        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText value)
        {
            this.remoteFolderEditor.SetValueWithColumns(value, this.GetFirstInput());
        }

        private Morph.CSContracts.FileExistsOption GetFileExistsOption()
        {
            return ((Morph.CSContracts.FileExistsOption)(this.fileExistsOptionGroup.SelectedIndex));
        }

        private void SetFileExistsOption(Morph.CSContracts.FileExistsOption value)
        {
            this.fileExistsOptionGroup.SelectedIndex = ((int)(value));
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548564232), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.localFilePathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
                return;
            case 2:
                this.remoteFolderEditor = ((ParameterEditor2)(target));
                return;
            case 3:
                this.fileExistsOptionGroup = ((RadioButtonGroup)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }

    #pragma warning restore 1591
}
