namespace Editors
{
    internal sealed class SharePointDeleteRowsEditor : SharePointListCommandEditorBase, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.RadioButton ByRowIdsRadio;

        internal ColumnComboBox RowIdsSelector;

        internal System.Windows.Controls.RadioButton ByQueryRadio;

        private bool contentLoaded;

        public SharePointDeleteRowsEditor(Morph.CSContracts.Commands.SharePointListCommandBase d)
            : base(d) {
            this.InitializeComponent();
        }

        public Morph.CSContracts.Commands.SharePointListCommandDeleteRows GetCommand() {
            return (Morph.CSContracts.Commands.SharePointListCommandDeleteRows)this.fat();
        }

        public override void LoadFromAction() {
            this.SetDeleteMode(this.GetCommand().DeleteMode);
            this.RowIdsSelector.aeyd(Morph.CSContracts.MetaDataset.GetKnownColumnNames((Morph.CSContracts.MetaDataset)((Morph.CSContracts.Actions.ActionBase)this.Action).FirstInput, this.GetCommand().RowIdsColumnName), this.GetCommand().RowIdsColumnName, false);
            this.UpdateRowIdsVisibility();
        }

        public override void RecordChanges(ChangeTracker d) {
            if (this.GetDeleteMode() != this.GetCommand().DeleteMode) {
                d.jxg((object)this.GetCommand(), LocalizedStrings.mal(977450266), (object)this.GetCommand().DeleteMode, (object)this.GetDeleteMode());
            }
            if (this.GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.ByRowIds && this.GetRowIdsColumn() != this.GetCommand().RowIdsColumnName) {
                d.jxg((object)this.GetCommand(), LocalizedStrings.mal(977531089), (object)this.GetCommand().RowIdsColumnName, (object)this.GetRowIdsColumn());
            }
        }

        public override void ApplyToCommand() {
            this.GetCommand().DeleteMode = this.GetDeleteMode();
            if (this.GetCommand().DeleteMode == Morph.CSContracts.SharePointListDeleteMode.ByRowIds) {
                this.GetCommand().RowIdsColumnName = this.GetRowIdsColumn();
            }
        }

        public override bool ValidateInput() {
            if (this.GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.ByRowIds && !this.RowIdsSelector.ValidateRequired(LocalizedStrings.mal(977450249), null)) {
                return false;
            }
            return true;
        }

        private void UpdateRowIdsVisibility() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.GetDeleteMode() == Morph.CSContracts.SharePointListDeleteMode.ByRowIds, new System.Windows.UIElement[] {
                this.RowIdsSelector
            });
        }

        private void RowIdsSelector_Changed(object d, Morph.CSContracts.StringEventArgs e) {
            this.UpdateRowIdsVisibility();
        }

        private Morph.CSContracts.SharePointListDeleteMode GetDeleteMode() {
            if (!this.ByRowIdsRadio.IsChecked.Value) {
                return Morph.CSContracts.SharePointListDeleteMode.ByQuery;
            }
            return Morph.CSContracts.SharePointListDeleteMode.ByRowIds;
        }

        private void SetDeleteMode(Morph.CSContracts.SharePointListDeleteMode d) {
            if (d == Morph.CSContracts.SharePointListDeleteMode.ByRowIds) {
                this.ByRowIdsRadio.IsChecked = new System.Nullable<bool>(true);
            } else {
                this.ByQueryRadio.IsChecked = new System.Nullable<bool>(true);
            }
        }

        private string GetRowIdsColumn() {
            return this.RowIdsSelector.SelectedValue;
        }

        private void ByRowIdsRadio_Checked(object d, System.Windows.RoutedEventArgs e) {
            this.UpdateRowIdsVisibility();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri au = new System.Uri(LocalizedStrings.mal(977450237), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, au);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateRowDelegate(System.Type d, string e) {
            return System.Delegate.CreateDelegate(d, (object)this, e);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object e) {
            switch (d) {
                case 1:
                    this.ByRowIdsRadio = (System.Windows.Controls.RadioButton)e;
                    this.ByRowIdsRadio.Checked += new System.Windows.RoutedEventHandler(this.ByRowIdsRadio_Checked);
                    break;
                case 2:
                    this.RowIdsSelector = (ColumnComboBox)e;
                    break;
                case 3:
                    this.ByQueryRadio = (System.Windows.Controls.RadioButton)e;
                    this.ByQueryRadio.Checked += delegate (object s, System.Windows.RoutedEventArgs t)
                        {
                            this.UpdateRowIdsVisibility();
                        };
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
