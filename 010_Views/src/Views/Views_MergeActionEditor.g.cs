namespace Views {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    internal sealed class DropboxDownloadFolderEditor : DropboxCommandControlBase, System.Windows.Markup.IComponentConnector {
        internal ParameterEditor2 remotePathEditor;
        internal Morph.Controls.TypifiedFolderPathControl localPathBox;
        internal RadioButtonGroup existsOptionGroup;
        private bool contentLoaded;
        
        public DropboxDownloadFolderEditor(Morph.CSContracts.Commands.DropboxCommandDownloadFolder command) : base(command) {
            InitializeComponent();
            this.remotePathEditor.HideListOption();
            this.remotePathEditor.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), new Func<string, string>(BrowseRemoteFolder));
            this.remotePathEditor.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));
            this.existsOptionGroup.SetEnumOptionsExcept<Morph.CSContracts.DownloadFolderExistsOption>(null);
        }
        
        public new Morph.CSContracts.Commands.DropboxCommandDownloadFolder GetCommand() {
            return (Morph.CSContracts.Commands.DropboxCommandDownloadFolder)base.GetCommand();
        }
        
        public override void ShowProperties() {
            SetRemotePath(GetCommand().RemoteFolderPath.Clone());
            SetLocalPath(GetCommand().LocalFolderPath.Clone());
            SetExistsOption(GetCommand().DownloadFolderExistsOption);
            OnFileBrowserSet();
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes) {
            if (!GetRemotePath().Equals(GetCommand().RemoteFolderPath)) {
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath, GetRemotePath());
            }
            if (!GetLocalPath().Equals(GetCommand().LocalFolderPath)) {
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548544456), GetCommand().LocalFolderPath, GetLocalPath());
            }
            if (GetExistsOption() != GetCommand().DownloadFolderExistsOption) {
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548540930), GetCommand().DownloadFolderExistsOption, GetExistsOption());
            }
        }
        
        public override void Apply() {
            GetCommand().RemoteFolderPath = GetRemotePath();
            GetCommand().LocalFolderPath = GetLocalPath();
            GetCommand().DownloadFolderExistsOption = GetExistsOption();
        }
        
        private string BrowseRemoteFolder(string path) {
            return ShowFileDialog(path, false, false);
        }
        
        private Morph.CSContracts.TypifiedText GetRemotePath() {
            return this.remotePathEditor.TypifiedText;
        }
        
        private void SetRemotePath(Morph.CSContracts.TypifiedText path) {
            this.remotePathEditor.SetValueWithColumns(path, GetFirstInput());
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalPath() {
            return this.localPathBox.TypifiedPath;
        }
        
        private void SetLocalPath(Morph.CSContracts.TypifiedPath path) {
            this.localPathBox.SetTypifiedPathWithColumnNames(path, GetFirstInput());
        }
        
        private Morph.CSContracts.DownloadFolderExistsOption GetExistsOption() {
            return (Morph.CSContracts.DownloadFolderExistsOption)this.existsOptionGroup.SelectedIndex;
        }
        
        private void SetExistsOption(Morph.CSContracts.DownloadFolderExistsOption option) {
            this.existsOptionGroup.SelectedIndex = (int)option;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548564578), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.remotePathEditor = ((ParameterEditor2)(target));
            return;
            case 2:
            this.localPathBox = ((Morph.Controls.TypifiedFolderPathControl)(target));
            return;
            case 3:
            this.existsOptionGroup = ((RadioButtonGroup)(target));
            return;
            }
            this.contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
