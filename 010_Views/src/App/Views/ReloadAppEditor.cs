#pragma warning disable 1591
namespace App.Views
{
    internal sealed class ReloadAppEditor : CommandEditorBase4, System.Windows.Markup.IComponentConnector
    {
        internal DatasetTitleLabel FilterBox;
        internal DatasetCheckBox PartialReloadBox;
        private bool contentLoaded = false;
        public ReloadAppEditor()
        {
            InitializeComponent();
        }
        public Morph.CSContracts.Commands.QlikSenseCommandReloadApp GetReloadCommand()
        {
            return (Morph.CSContracts.Commands.QlikSenseCommandReloadApp)GetCommand();
        }
        public override void LoadValues()
        {
            SetPartialReload(GetReloadCommand().PartialReload);
        }
        public override void RecordChanges(ChangeRecorder recorder)
        {
            if (GetReloadCommand().PartialReload != GetPartialReload())
            {
                recorder.RecordChange((object)GetReloadCommand(), StringLookup.Get(- 1811174355), (object)GetReloadCommand().PartialReload, (object)GetPartialReload());
            }
        }
        public override void SaveValues()
        {
            GetReloadCommand().PartialReload = GetPartialReload();
        }
        public override bool ValidateValues()
        {
            return true;
        }
        public override void Dispose()
        {
        }
        public override Morph.CSContracts.DataConnectors.QlikServerDataConnector DataConnector
        {
            get
            {
                return base.DataConnector;
            }
            set
            {
                base.DataConnector = value;
            }
        }
        private void UpdateMessageVisibility()
        {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(FilterBox.Text), new System.Windows.UIElement[] {FilterBox});
            GetEditor().UpdateSize();
        }
        private void OnMessageCleared(object sender, System.EventArgs args)
        {
            FilterBox.Text = string.Empty;
            UpdateMessageVisibility();
        }
        private void OnMessageChanged(object sender, Morph.CSContracts.StringEventArgs args)
        {
            FilterBox.Text = args.Value;
            UpdateMessageVisibility();
        }
        public bool GetPartialReload()
        {
            return PartialReloadBox.IsChecked.Value;
        }
        public void SetPartialReload(bool value)
        {
            PartialReloadBox.IsChecked = value;
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringLookup.Get(- 1811174135), System.UriKind.Relative);
            System.Windows.Application.LoadComponent((object)this, resourceLocator);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, (object)this, handler);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                FilterBox = (DatasetTitleLabel)target;
                break;
            case 2:
                PartialReloadBox = (DatasetCheckBox)target;
                break;
            default:
                contentLoaded = true;
                break;
            }
        }
    }
}
#pragma warning restore 1591
