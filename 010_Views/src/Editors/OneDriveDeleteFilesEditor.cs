namespace Editors
{
    internal sealed class OneDriveDeleteFilesEditor : OneDriveCommandEditorBase, System.Windows.Markup.IComponentConnector
    {
        internal ItemDialogStyle WarningPanel;

        internal ColumnComboBox ColumnSelector;

        internal EnumComboBox2 NotFoundOptionSelector;

        private bool contentLoaded;

        public OneDriveDeleteFilesEditor(Morph.CSContracts.Commands.OneDriveCommandDeleteFiles d)
            : base(d) {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Commands.OneDriveCommandDeleteFiles GetCommand() {
            return (Morph.CSContracts.Commands.OneDriveCommandDeleteFiles)this.fag();
        }

        public override void LoadFromAction() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!((Morph.CSContracts.Actions.ActionBase)this.Action).IsFirstInputCalculated, new System.Windows.UIElement[] {
                this.WarningPanel
            });
            this.ColumnSelector.aeyd(Morph.CSContracts.MetaDataset.GetKnownColumnNames((Morph.CSContracts.MetaDataset)((Morph.CSContracts.Actions.ActionBase)this.Action).FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetNotFoundOption(this.GetCommand().FileNotFoundOption);
            this.__nfe10b0f3a0caeb61cec6c33b();
        }

        public override void RecordChanges(ChangeTracker d) {
            if (this.GetSelectedColumn() != this.GetCommand().FileListColumnName) {
                d.jxg((object)this.GetCommand(), LocalizedStrings.mal(977463846), (object)this.GetCommand().FileListColumnName, (object)this.GetSelectedColumn());
            }
            if (this.GetNotFoundOption() != this.GetCommand().FileNotFoundOption) {
                d.jxg((object)this.GetCommand(), LocalizedStrings.mal(977465311), (object)this.GetCommand().FileNotFoundOption, (object)this.GetNotFoundOption());
            }
        }

        public override void ApplyToCommand() {
            this.GetCommand().FileListColumnName = this.GetSelectedColumn();
            this.GetCommand().FileNotFoundOption = this.GetNotFoundOption();
        }

        public override bool ValidateInput() {
            if (!this.ColumnSelector.ValidateRequired(LocalizedStrings.mal(977463837), null)) {
                return false;
            }
            return true;
        }

        private string GetSelectedColumn() {
            return this.ColumnSelector.SelectedValue;
        }

        private Morph.CSContracts.FileNotFoundOption GetNotFoundOption() {
            return (Morph.CSContracts.FileNotFoundOption)this.NotFoundOptionSelector.SelectedIndex;
        }

        private void SetNotFoundOption(Morph.CSContracts.FileNotFoundOption d) {
            this.NotFoundOptionSelector.SelectedIndex = (int)d;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri au = new System.Uri(LocalizedStrings.mal(977453450), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, au);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateCommandDelegate(System.Type d, string e) {
            return System.Delegate.CreateDelegate(d, (object)this, e);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object e) {
            switch (d) {
                case 1:
                    this.WarningPanel = (ItemDialogStyle)e;
                    break;
                case 2:
                    this.ColumnSelector = (ColumnComboBox)e;
                    break;
                case 3:
                    this.NotFoundOptionSelector = (EnumComboBox2)e;
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
