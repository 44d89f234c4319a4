namespace Views{
    
    
    /// <summary>
    /// ListS3FilesControl
    /// </summary>
    internal sealed partial class ListS3FilesControl : AmazonCommandControlBase, System.Windows.Markup.IComponentConnector {
        
        internal Morph.Commands.AmazonS3CommandControl S3Control;
        
        internal ParameterEditor2 ConnectionBox;
        
        internal EnumSelectorEditor OptionsPanel;
        
        internal SwitchButton SubfolderToggle;
        
        private bool contentLoaded;
        
        public ListS3FilesControl() {
            this.InitializeComponent();
            this.ConnectionBox.HideListOption();
            this.ConnectionBox.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), new System.Func<string, string>((string path) => {
                        return this.S3Control.ShowFileBrowserDialog(path, false);
                    }));
            this.ConnectionBox.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));
        }
        
        public Morph.CSContracts.Commands.AmazonCommandListFiles CurrentCommand() {
            return ((Morph.CSContracts.Commands.AmazonCommandListFiles)(this.GetCommand()));
        }
        
        public override void Initialize(Morph.CSContracts.Commands.AmazonCommandBase command, Morph.CSContracts.Project project, Morph.Actions.ActionContainer actions) {
            base.Initialize(command, project, actions);
            this.S3Control.Initialize(((Morph.CSContracts.Commands.AmazonS3CommandBase)(command)), project, actions);
        }
        
        public override void GetPropertyChanges(NamedItemCollection changes) {
            this.S3Control.GetPropertyChanges(changes);
            if ((this.GetRemoteFolderPath().Equals(this.CurrentCommand().RemoteFolderPath) != true)) {
                changes.AddItem(this.CurrentCommand(), ResourceStrings.ResolveString(548542528), this.CurrentCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
            if ((System.Linq.Enumerable.SequenceEqual(this.CurrentCommand().Columns, this.GetColumns()) != true)) {
                changes.AddItem(this.CurrentCommand(), ResourceStrings.ResolveString(548613955), this.CurrentCommand().Columns, this.GetColumns());
            }
            if ((this.GetIncludeSubfolders() != this.CurrentCommand().IncludeSubfolders)) {
                changes.AddItem(ResourceStrings.ResolveString(548544274), this.CurrentCommand().IncludeSubfolders, this.GetIncludeSubfolders());
            }
        }
        
        public override void Apply() {
            this.S3Control.Apply();
            this.CurrentCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.CurrentCommand().Columns = this.GetColumns();
            this.CurrentCommand().IncludeSubfolders = this.GetIncludeSubfolders();
        }
        
        public override void Dispose() {
            this.S3Control.Dispose();
        }
        
        private void dje_zWNKKSWG53CEYJL2_ejd(object sender, System.EventArgs e) {
            this.UpdateInputMode();
        }
        
        private void UpdateInputMode() {
            this.ConnectionBox.SetInputDateMode(this.S3Control.CanConnect);
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFolderPath() {
            return this.ConnectionBox.TypifiedText;
        }
        
        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText value) {
            this.ConnectionBox.SetValueWithColumns(value, this.GetInputDataset());
        }
        
        private bool GetIncludeSubfolders() {
            return ((bool)(((System.Windows.Controls.Primitives.ToggleButton)(this.SubfolderToggle)).IsChecked));
        }
        
        private void SetIncludeSubfolders(bool value) {
            ((System.Windows.Controls.Primitives.ToggleButton)(this.SubfolderToggle)).IsChecked = value;
        }
        
        private void dje_z7LJ75K47F7P4ZQFPJQU59N6NLCNFG5VBY3_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateInputMode();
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
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548544314), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                this.S3Control = ((Morph.Commands.AmazonS3CommandControl)(target));
                return;
                case 2:
                this.ConnectionBox = ((ParameterEditor2)(target));
                return;
                case 3:
                this.OptionsPanel = ((EnumSelectorEditor)(target));
                return;
                case 4:
                this.SubfolderToggle = ((SwitchButton)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
