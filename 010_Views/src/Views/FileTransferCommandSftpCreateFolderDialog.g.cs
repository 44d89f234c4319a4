namespace Views
{
    #pragma warning disable 1591

    internal sealed class SftpCreateFolderPage :
         FileTransferPanelBase, 
            System.Windows.Markup.IComponentConnector
    {
        
        
        internal ParameterEditor2 parentFolderEditor;
        
        internal ParameterEditor2 folderNameEditor;
        
        internal RadioButtonGroup folderExistsOptionGroup;
        
        private bool _contentLoaded;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public SftpCreateFolderPage()
        {
            this.InitializeComponent();
            this.parentFolderEditor.HideListOption();
            this.parentFolderEditor.ShowAsyncInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), new System.Func<string, System.Threading.Tasks.Task<string>>(this.BrowseTargetAsync));
            this.folderNameEditor.HideListOption();
            this.folderExistsOptionGroup.SetEnumOptionsExcept<Morph.CSContracts.FailDoNothingOption>(null);
        }

        public Morph.CSContracts.Commands.FileTransferCommandSftpCreateFolder GetCommand()
        {
            return (Morph.CSContracts.Commands.FileTransferCommandSftpCreateFolder)(base.GetTransferCommand());
        }

        public override void ShowProperties()
        {
            this.SetParentFolderPath(this.GetCommand().ParentFolderPath.Clone());
            this.SetFolderName(this.GetCommand().FolderName.Clone());
            this.SetFolderExistsOption(this.GetCommand().FolderExistsOption);
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if ((!(this.GetParentFolderPath().Equals(this.GetCommand().ParentFolderPath))))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542788), this.GetCommand().ParentFolderPath, this.GetParentFolderPath());
            }
            if ((!(this.GetFolderName().Equals(this.GetCommand().FolderName))))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548607851), this.GetCommand().FolderName, this.GetFolderName());
            }
            if ((this.GetFolderExistsOption() != this.GetCommand().FolderExistsOption))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542829), this.GetCommand().FolderExistsOption, this.GetFolderExistsOption());
            }
        }

        public override void Apply()
        {
            this.GetCommand().ParentFolderPath = this.GetParentFolderPath();
            this.GetCommand().FolderName = this.GetFolderName();
            this.GetCommand().FolderExistsOption = this.GetFolderExistsOption();
        }

        public override void SetDataConnector(Morph.CSContracts.DataConnectors.SshDataConnector connector)
        {
            base.SetDataConnector(connector);
            this.parentFolderEditor.SetInputDateMode((connector != null));
        }

        private Morph.CSContracts.TypifiedText GetParentFolderPath()
        {
            return this.parentFolderEditor.TypifiedText;
        }

        private void SetParentFolderPath(Morph.CSContracts.TypifiedText value)
        {
            this.parentFolderEditor.SetValueWithColumns(value, this.GetSourceDataset());
        }

        private Morph.CSContracts.TypifiedText GetFolderName()
        {
            return this.folderNameEditor.TypifiedText;
        }

        private void SetFolderName(Morph.CSContracts.TypifiedText value)
        {
            this.folderNameEditor.SetValueWithColumns(value, this.GetSourceDataset());
        }

        private Morph.CSContracts.FailDoNothingOption GetFolderExistsOption()
        {
            return ((Morph.CSContracts.FailDoNothingOption)(this.folderExistsOptionGroup.SelectedIndex));
        }

        private void SetFolderExistsOption(Morph.CSContracts.FailDoNothingOption value)
        {
            this.folderExistsOptionGroup.SelectedIndex = ((int)(value));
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
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548567984), System.UriKind.Relative);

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
                this.parentFolderEditor = ((ParameterEditor2)(target));
                return;
            case 2:
                this.folderNameEditor = ((ParameterEditor2)(target));
                return;
            case 3:
                this.folderExistsOptionGroup = ((RadioButtonGroup)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }

    #pragma warning restore 1591
}
