namespace Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Commands;
    using Morph.Controls;
    using Morph.Wpf.Common.Utils;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    
    
    #line hidden
    
    internal sealed class GoogleDriveDownloadFilesEditor : GoogleDriveCommandEditor, System.Windows.Markup.IComponentConnector {
        
        internal PrevalidationLabel FirstInputWarning;
        
        internal FilterSortHost FileListSelector;
        
        internal TypifiedFolderPathControl LocalFolderPicker;
        
        private bool contentLoaded;
        
        public GoogleDriveDownloadFilesEditor(GoogleDriveCommandDownloadFiles command) : 
                base(((Morph.CSContracts.Commands.GoogleDriveCommandBase)(command))) {
            this.InitializeComponent();
        }
        
        public new GoogleDriveCommandDownloadFiles GetCommand() {
            return ((GoogleDriveCommandDownloadFiles)(base.GetCommand()));
        }
        
        /// <summary>
        /// Show all control properties.
        /// </summary>
        public override void ShowProperties() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(((bool)(!((Morph.CSContracts.Actions.ActionBase)(this.Action)).IsFirstInputCalculated)), new System.Windows.UIElement[] {
                        this.FirstInputWarning});
            this.FileListSelector.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(((Morph.CSContracts.MetaDataset)(((Morph.CSContracts.Actions.ActionBase)(this.Action)).FirstInput)), this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.OnFileBrowserSet();
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes) {
            if ((this.GetFileListColumnName() != this.GetCommand().FileListColumnName)) {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548541275), this.GetCommand().FileListColumnName, this.GetFileListColumnName());
            }
            if ((this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath) == false)) {
                changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548544456), this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
        }
        
        /// <summary>
        /// Apply all changes.
        /// </summary>
        public override void Apply() {
            this.GetCommand().FileListColumnName = this.GetFileListColumnName();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
        }
        
        private string GetFileListColumnName() {
            return this.FileListSelector.SelectedValue;
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalFolderPath() {
            return this.LocalFolderPicker.TypifiedPath;
        }
        
        private void SetLocalFolderPath(Morph.CSContracts.TypifiedPath path) {
            this.LocalFolderPicker.SetTypifiedPathWithColumnNames(path, this.GetFirstInput());
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548568780), System.UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.FirstInputWarning = ((PrevalidationLabel)(target));
                break;
            case 2:
                this.FileListSelector = ((FilterSortHost)(target));
                break;
            case 3:
                this.LocalFolderPicker = ((TypifiedFolderPathControl)(target));
                break;
            default:
                this.contentLoaded = true;
                break;
            }
        }
    }
}
