namespace Views {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    sealed internal class AzureBlobFolderCommandEditor : ea, System.Windows.Markup.IComponentConnector {

        internal ParameterEditor2 ParentFolderPathTextBox;

        internal ParameterEditor2 FolderNameTextBox;

        internal ExistsOptionComboBox FolderExistsOptionComboBox;

        private bool contentLoaded;

        public AzureBlobFolderCommandEditor(
                    Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder
                    command) : 
                base(command) {
            this.InitializeComponent();
            this.ParentFolderPathTextBox.agty();
            this.ParentFolderPathTextBox.agti(Morph.Global.GetImageSource(global::ResourceStrings.hzz(-1197610849)), 
                        global::ResourceStrings.hzz(-1197680203), new System.Func<string, System.Threading.Tasks.Task<string>>(this.dyg));
            this.FolderNameTextBox.agty();
            this.FolderExistsOptionComboBox.amak<Morph.CSContracts.FailDoNothingOption>(null);
        }
        
        public Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder GetCommand() {
            return ((Morph.CSContracts.Commands.AzureBlobStorageCommandCreateFolder)(this.dyd()));
        }
        
        public override void ShowProperties() {
            this.SetParentFolderPath(this.GetCommand().ParentFolderPath.Clone());
            this.SetFolderName(this.GetCommand().FolderName.Clone());
            this.SetFolderExistsOption(this.GetCommand().FolderExistsOption);
            this.RefreshControls();
        }
        
        public override void GetPropertyChanges(PropertyChangeCollector changes) {
            if ((this.GetParentFolderPath().Equals(this.GetCommand().ParentFolderPath) == false)) {
                changes.ltk(this.GetCommand(), global::ResourceStrings.hzz(-1197680606), this.GetCommand().ParentFolderPath, this.GetParentFolderPath());
            }
            if ((this.GetFolderName().Equals(this.GetCommand().FolderName) == false)) {
                changes.ltk(this.GetCommand(), global::ResourceStrings.hzz(-1197607084), this.GetCommand().FolderName, this.GetFolderName());
            }
            if ((this.GetFolderExistsOption() != this.GetCommand().FolderExistsOption)) {
                changes.ltk(this.GetCommand(), global::ResourceStrings.hzz(-1197680613), this.GetCommand().FolderExistsOption, this.GetFolderExistsOption());
            }
        }
        
        public override void Apply() {
            this.GetCommand().ParentFolderPath = this.GetParentFolderPath();
            this.GetCommand().FolderName = this.GetFolderName();
            this.GetCommand().FolderExistsOption = this.GetFolderExistsOption();
        }
        
        public override void RefreshControls() {
            this.ParentFolderPathTextBox.agtj(this.dyi());
        }
        
        private Morph.CSContracts.TypifiedText GetParentFolderPath() {
            return this.ParentFolderPathTextBox.TypifiedText;
        }
        
        private void SetParentFolderPath(Morph.CSContracts.TypifiedText value) {
            this.ParentFolderPathTextBox.agtt(value, this.dyf());
        }
        
        private Morph.CSContracts.TypifiedText GetFolderName() {
            return this.FolderNameTextBox.TypifiedText;
        }
        
        private void SetFolderName(Morph.CSContracts.TypifiedText value) {
            this.FolderNameTextBox.agtt(value, this.dyf());
        }
        
        private Morph.CSContracts.FailDoNothingOption GetFolderExistsOption() {
            return ((Morph.CSContracts.FailDoNothingOption)(this.FolderExistsOptionComboBox.SelectedIndex));
        }
        
        private void SetFolderExistsOption(Morph.CSContracts.FailDoNothingOption value) {
            this.FolderExistsOptionComboBox.SelectedIndex = ((int)(value));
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
            System.Uri resourceLocater = new System.Uri(global::ResourceStrings.hzz(-1197681673), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandlerDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.ParentFolderPathTextBox = ((ParameterEditor2)(target));
                return;
            case 2:
                this.FolderNameTextBox = ((ParameterEditor2)(target));
                return;
            case 3:
                this.FolderExistsOptionComboBox = ((ExistsOptionComboBox)(target));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
