namespace Views
{
    internal sealed class DropTruncateEditor : CommandEditorBase4, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.Grid LayoutGrid;

        internal ParameterHeader TruncateWarningLabel;

        internal ErrorPanel TableNameInput;

        internal TypifiedTextEditor TableNameEditor;

        internal RadioButtonListControl NoTableActionSelector;

        internal ParameterHeader HintLabel;

        private bool contentLoaded;

        public DropTruncateEditor()
            : base()
        {
            InitializeComponent();
        }
        public Morph.CSContracts.Commands.SqlCommandDropTruncateBase GetCommand()
        {
            return (Morph.CSContracts.Commands.SqlCommandDropTruncateBase)this.fnq();
        }
        public override void LoadFromCommand()
        {
            SetTableName(GetCommand().TableName.Clone());
            SetNoTableAction(GetCommand().NoTableAction);
            UpdateErrorVisibility();
        }
        public override void ReportChanges(PropertyChangeList e)
        {
            if (!(this.GetTableName().Equals(this.GetCommand().TableName)))
            {
                e.agk(
                    this.GetCommand(),
                    ResourceStrings.Lookup(1419650679),
                    this.GetCommand().TableName,
                    this.GetTableName());
            }

            if (this.GetNoTableAction() != this.GetCommand().NoTableAction)
            {
                e.agk(
                    this.GetCommand(),
                    ResourceStrings.Lookup(1419647554),
                    ((object)this.GetCommand().NoTableAction),
                    ((object)this.GetNoTableAction()));
            }

        }
        public override void ApplyToCommand()
        {
            GetCommand().TableName = GetTableName();
            GetCommand().NoTableAction = GetNoTableAction();
        }
        public override bool IsValid()
        {
            if (!(this.TableNameEditor.TryInsertParameter(ResourceStrings.Lookup(1419660359), null)))
            {
                return false;
            }
            return true;
        }
        public override void __n6b5efad0ca57db7940a45ddf(Morph.CSContracts.DataConnectors.DbDataConnectorBase e)
        {
            if (!((object)e == null))
            {
                UpdateTruncateWarning();
                UpdateHint();
                this.TableNameEditor.SetDataConnector(e, null);
            }

        }
        private void dje_q2M38NEMZEBZ4HQJZTN9Y5T975WSYUTSVF5MJBNAYECUCYKGF5W9BZ2TRKAKP5ZESGRX4VD9MFXWF4_ejd(object e, ConnectorErrorEventArgs v)
        {
            UpdateHint();
        }
        private void dje_q86WNFB7456ALCKG3X7A7FK97RTGRLKWXWQ745BEWFMCGGAQ6HBRQ_ejd(object e, System.EventArgs v)
        {
            TableNameInput.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = string.Empty;
            UpdateErrorVisibility();
        }
        private void dje_qUP3YUBR5AFF3EMWBD8L8HHWW5GNQLMH6UBRWPUZL7YQCH8WTHD7NZGU6FQASNF7N8DVJMH9EZJ3WS_ejd(object e, ExceptionEventArgs v)
        {

            TableNameInput.ShowError(
                v.byu(),
                null);

            UpdateErrorVisibility();
        }
        private void UpdateErrorVisibility()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(TableNameInput.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd), TableNameInput);

            this.fns().lbx();
        }
        private string GetHintText()
        {
            Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase e = this.fnz();
            if (e == null)
            {
                return string.Empty;
            }

            if (this.fnq() is Morph.CSContracts.Commands.SqlCommandDrop)
            {
                if (this.GetNoTableAction() == Morph.CSContracts.SqlDropTruncateNoTableAction.DoNothing && !(e.IsDropTableIfExistsSupported))
                {
                    return ResourceStrings.Lookup(1419647574);
                }
            }
            else if (this.fnq() is Morph.CSContracts.Commands.SqlCommandTruncate)
            {
                if (this.GetNoTableAction() == Morph.CSContracts.SqlDropTruncateNoTableAction.DoNothing)
                {
                    if (e.IsTruncateSupported)
                    {
                        return ResourceStrings.Lookup(1419647718);
                    }

                    return ResourceStrings.Lookup(1419647844);
                }
            }

            return string.Empty;
        }
        private void UpdateTruncateWarning()
        {
            Morph.CSContracts.DataConnectors.SqlDialects.SqlDialectBase e = this.fnz();
            if (e == null)
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.TruncateWarningLabel);
            }
            else
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(((this.fnq() is Morph.CSContracts.Commands.SqlCommandTruncate) && !(e.IsTruncateSupported)), this.TruncateWarningLabel);
            }

            this.fns().lbx();
        }
        private void UpdateHint()
        {
            string s = this.GetHintText();
            this.HintLabel.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd = s;
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.HintLabel.dje_qRWG7NC6RCRY38RCKAP5FCGZGH3_ejd), this.HintLabel);

            this.fns().lbx();
        }
        private Morph.CSContracts.TypifiedText GetTableName()
        {
            return this.TableNameEditor.GetTypifiedText();
        }
        private void SetTableName(Morph.CSContracts.TypifiedText e)
        {
            this.TableNameEditor.SetTypifiedText(e);
        }
        private Morph.CSContracts.SqlDropTruncateNoTableAction GetNoTableAction()
        {
            return ((Morph.CSContracts.SqlDropTruncateNoTableAction)(this.NoTableActionSelector.SelectedIndex));
        }
        private void SetNoTableAction(Morph.CSContracts.SqlDropTruncateNoTableAction e)
        {
            this.NoTableActionSelector.SelectedIndex = ((int)(e));
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Lookup(1419647972), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.LayoutGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.TruncateWarningLabel = ((Views.ParameterHeader)(target));
                    return;

                case 3:
                    this.TableNameInput = ((Views.ErrorPanel)(target));
                    return;

                case 4:
                    this.TableNameEditor = ((Views.TypifiedTextEditor)(target));
                    return;

                case 5:
                    this.NoTableActionSelector = ((Views.RadioButtonListControl)(target));
                    return;

                case 6:
                    this.HintLabel = ((Views.ParameterHeader)(target));
                    return;

                default:
                    this.contentLoaded = true;
                    return;

            }

        }
    }
}
