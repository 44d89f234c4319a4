namespace App.Views
{
    internal sealed class
        SharedMemoryCommandEditor
        : CommandEditorBase2, System.Windows.Markup.IComponentConnector
    {
        #region Constructors

        public
            SharedMemoryCommandEditor(
                Morph.CSContracts.Commands.SharedMemoryCommandBase command)
            : base(command)
        {
            InitializeComponent();

            RegisterInputControl(keyPrefixEditor);
        }

        #endregion

        #region Properties

        public Morph.CSContracts.Commands.SharedMemoryCommandList GetCommand()
        {
            return (Morph.CSContracts.Commands.SharedMemoryCommandList)GetCommandBase();
        }

        #endregion

        public override void ReadFromCommand()
        {
            SetKeyPrefix(GetCommand().KeyPrefix.Clone());
            SetShowLastChangedTime(GetCommand().ShowLastChangedTime);
        }
        public override void RecordChanges(ChangeRecorder recorder)
        {
            if (!GetKeyPrefix().Equals(GetCommand().KeyPrefix))
            {
                recorder.RecordChange(GetCommand(),
                    StringResources.GetString(1620339966),
                    GetCommand().KeyPrefix,
                    GetKeyPrefix());
            }
            if (GetShowLastChangedTime() != GetCommand().ShowLastChangedTime)
            {
                recorder.RecordChange(GetCommand(),
                    StringResources.GetString(1620339950),
                    GetCommand().ShowLastChangedTime,
                    GetShowLastChangedTime());
            }
        }

        public override void ApplyChanges()
        {
            GetCommand().KeyPrefix = GetKeyPrefix();
            GetCommand().ShowLastChangedTime = GetShowLastChangedTime();
        }

        public override bool ValidateInput()
        {
            if (!keyPrefixEditor.ValidateInput(StringResources.GetString(1620339966), null))
            {
                return false;
            }

            return true;
        }

        #region Properties

        private Morph.CSContracts.TypifiedText GetKeyPrefix()
        {
            return keyPrefixEditor.TypifiedText;
        }

        private void SetKeyPrefix(Morph.CSContracts.TypifiedText value)
        {
            keyPrefixEditor.BindWithMetaData(value, GetMetaDataset());
        }

        private bool GetShowLastChangedTime()
        {
            // ReSharper disable once PossibleInvalidOperationException
            return showTimeCheckBox.IsChecked.Value;
        }

        private void SetShowLastChangedTime(bool value)
        {
            showTimeCheckBox.IsChecked = value;
        }

        #endregion

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }

            contentLoaded = true;
            System.Uri
                resourceLocater =
                    new System.Uri(
                        StringResources.GetString(1620339860),
                        System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")
        ]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")
        , System.ComponentModel.EditorBrowsable(
            System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId,
            object target)
        {
            switch (connectionId)
            {
                case 1:
                    keyPrefixEditor = (TypifiedTextEditor)target;
                    break;
                case 2:
                    showTimeCheckBox = (DragCheckBox)target;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }

        #region Fields

        internal TypifiedTextEditor keyPrefixEditor;

        internal DragCheckBox showTimeCheckBox;

        private bool contentLoaded;

        #endregion
    }
}
