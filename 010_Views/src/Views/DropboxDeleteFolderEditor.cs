namespace Views
{
    using Morph.CSContracts;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// The command dialog for the "delete folder" operation.
    /// </summary>
    internal sealed class DropboxDeleteFolderEditor : DropboxCommandControlBase, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="command"></param>
        public DropboxDeleteFolderEditor(Morph.CSContracts.Commands.DropboxCommandDeleteFolder command)
            : base(command)
        {
            InitializeComponent();
            this.folderPathEditor.HideListOption();
            this.folderPathEditor.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), new Func<global::System.String, string>(BrowseForFolder));
            this.notFoundOptionGroup.SetEnumOptionsExcept<Morph.CSContracts.FolderNotFoundOption>(null);
        }
        
        public new Morph.CSContracts.Commands.DropboxCommandDeleteFolder GetCommand()
        {
            return ((Morph.CSContracts.Commands.DropboxCommandDeleteFolder)(base.GetCommand()));
        }
        
        public override void ShowProperties()
        {
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetFolderNotFoundOption(this.GetCommand().FolderNotFoundOption);
        
            this.OnFileBrowserSet();
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if ((this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath) == false))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542528), this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
            if ((this.GetFolderNotFoundOption() != this.GetCommand().FolderNotFoundOption))
            {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542569), this.GetCommand().FolderNotFoundOption, this.GetFolderNotFoundOption());
            }
        }
        
        public override void Apply()
        {
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetCommand().FolderNotFoundOption = this.GetFolderNotFoundOption();
        }
        
        public override void OnFileBrowserSet()
        {
            this.folderPathEditor.SetInputDateMode(this.HasFileBrowser());
        }
        
        private string BrowseForFolder(string initialPath)
        {
            return this.ShowFileDialog(initialPath, false, false);
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return this.folderPathEditor.TypifiedText;
        }
        
        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText path)
        {
            this.folderPathEditor.SetValueWithColumns(path, this.GetFirstInput());
        }
        
        private FolderNotFoundOption GetFolderNotFoundOption()
        {
            return ((FolderNotFoundOption)(this.notFoundOptionGroup.SelectedIndex));
        }
        
        private void SetFolderNotFoundOption(Morph.CSContracts.FolderNotFoundOption option)
        {
            this.notFoundOptionGroup.SelectedIndex = ((int)(option));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548564792), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateComponentDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        internal ParameterEditor2 folderPathEditor;
        
        internal RadioButtonGroup notFoundOptionGroup;
        
        private bool contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.folderPathEditor = ((ParameterEditor2)(target));
                    return;
                case 2:
                    this.notFoundOptionGroup = ((RadioButtonGroup)(target));
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
