namespace Views {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal sealed class CopyMoveCommandEditor : 
            CommandEditorBase, 
            System.Windows.Markup.IComponentConnector {
        
        internal OptionSelector ActionSelector;
        
        internal Morph.Controls.TypifiedFilePathControl SourcePathControl;
        
        internal Morph.Controls.TypifiedFolderPathControl DestinationPathControl;
        
        internal RadioGroup FileNotFoundSelector;
        
        internal RadioGroup FileExistsSelector;
        
        private bool _contentLoaded;
        
        public CopyMoveCommandEditor() {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Commands.FileCommandCopyMove GetCommand() {
            return ((Morph.CSContracts.Commands.FileCommandCopyMove)(this.GetBaseCommand()));
        }

        public override void LoadFromCommand() {
            this.SetAction(this.GetCommand().Action);
            this.SetSourcePath(this.GetCommand().FilePath.Clone());
            this.SetDestinationPath(this.GetCommand().DestinationPath.Clone());
            this.SetFileNotFoundAction(this.GetCommand().FileNotFoundAction);
            this.SetFileExistsAction(this.GetCommand().FileExistsAction);
        }

        public override void CollectChanges(ChangeList e) {
            if ((this.GetAction() != this.GetCommand().Action)) {
                e.RecordChange(this.GetCommand(), "Action", this.GetCommand().Action, this.GetAction());
            }
            if ((this.GetSourcePath().Equals(this.GetCommand().FilePath) != true)) {
                e.RecordChange(this.GetCommand(), "FilePath", this.GetCommand().FilePath, this.GetSourcePath());
            }
            if ((this.GetDestinationPath().Equals(this.GetCommand().DestinationPath) != true)) {
                e.RecordChange(this.GetCommand(), "DestinationPath", this.GetCommand().DestinationPath, this.GetDestinationPath());
            }
            if ((this.GetFileNotFoundAction() != this.GetCommand().FileNotFoundAction)) {
                e.RecordChange(this.GetCommand(), "FileNotFoundAction", this.GetCommand().FileNotFoundAction, this.GetFileNotFoundAction());
            }
            if ((this.GetFileExistsAction() != this.GetCommand().FileExistsAction)) {
                e.RecordChange(this.GetCommand(), "FileExistsAction", this.GetCommand().FileExistsAction, this.GetFileExistsAction());
            }
        }

        public override void ApplyToCommand() {
            this.GetCommand().Action = this.GetAction();
            this.GetCommand().FilePath = this.GetSourcePath();
            this.GetCommand().DestinationPath = this.GetDestinationPath();
            this.GetCommand().FileNotFoundAction = this.GetFileNotFoundAction();
            this.GetCommand().FileExistsAction = this.GetFileExistsAction();
        }

        public override bool ValidateInputs() {
            if ((this.SourcePathControl.Validate("FilePath") != true)) {
                return false;
            }
            if ((this.DestinationPathControl.Validate("DestinationPath") != true)) {
                return false;
            }
            return true;
        }

        public override bool IsRelativePathValid() {
            return this.SourcePathControl.ValidateRelativePath();
        }

        private Morph.CSContracts.FileCopyMoveAction GetAction() {
            return ((Morph.CSContracts.FileCopyMoveAction)(this.ActionSelector.GetSelectedIndex()));
        }

        private void SetAction(Morph.CSContracts.FileCopyMoveAction e) {
            this.ActionSelector.SetSelectedIndex(((int)(e)));
        }

        private Morph.CSContracts.TypifiedPath GetSourcePath() {
            return this.SourcePathControl.TypifiedPath;
        }

        private void SetSourcePath(Morph.CSContracts.TypifiedPath e) {
            this.SourcePathControl.TypifiedPath = e;
        }

        private Morph.CSContracts.TypifiedPath GetDestinationPath() {
            return this.DestinationPathControl.TypifiedPath;
        }

        private void SetDestinationPath(Morph.CSContracts.TypifiedPath e) {
            this.DestinationPathControl.TypifiedPath = e;
        }

        private Morph.CSContracts.FileNotFoundAction GetFileNotFoundAction() {
            return ((Morph.CSContracts.FileNotFoundAction)(this.FileNotFoundSelector.SelectedIndex));
        }

        private void SetFileNotFoundAction(Morph.CSContracts.FileNotFoundAction e) {
            this.FileNotFoundSelector.SelectedIndex = ((int)(e));
        }

        private Morph.CSContracts.FileExistsAction GetFileExistsAction() {
            return ((Morph.CSContracts.FileExistsAction)(this.FileExistsSelector.SelectedIndex));
        }

        private void SetFileExistsAction(Morph.CSContracts.FileExistsAction e) {
            this.FileExistsSelector.SelectedIndex = ((int)(e));
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/Morph;component/source/morph.configurations/metadata/components/primary/bq_mqsavn5as5d" +
                    "jn09ar3qwwyqq7my7s4frvmcrd3c02aqfzwns1ernd5eez6egb7kysgs3vmt7979wv4a7pbvvtkgjmpq" +
                    "29m0y1ck_ej6/dje_q8uq5zuhfb24tkuskpuz83r4qrzqwf2thzky2khrmty5vztdgr83sx3yvzuj7p" +
                    "8rkeskacf7uwpzmqde6bdkkehvjx2erln5v6ptebta_ejd.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type eventType, string v) {
            return System.Delegate.CreateDelegate(eventType, this, v);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ActionSelector = ((OptionSelector)(target));
            return;
            case 2:
            this.SourcePathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
            return;
            case 3:
            this.DestinationPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
            return;
            case 4:
            this.FileNotFoundSelector = ((RadioGroup)(target));
            return;
            case 5:
            this.FileExistsSelector = ((RadioGroup)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
