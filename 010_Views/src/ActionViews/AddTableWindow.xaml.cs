namespace ActionViews
{
    internal sealed class AddTableWindow : ActionViewBase, System.Windows.Markup.IComponentConnector
    {
        internal ActionSelector actionSelector;
        private bool _contentLoaded;

        public AddTableWindow()
        {
            InitializeComponent();
        }

        public override void PopulateActions()
        {
            actionSelector.SetActions(ActionUtilities.GetTableActions());
        }

        public override string GetDisplayName()
        {
            return "FF833FEBB66226C0A28B35877270BA9F";
        }

        private void OnActionConfirmed(object sender, System.EventArgs e)
        {
            if (TryAddSelectedAction())
            {
                OnClick(System.EventArgs.Empty);
            }
        }

        private void OnActionSelectionChanged(object sender, System.EventArgs e)
        {
        }

        public bool TryAddSelectedAction()
        {
            if (actionSelector.GetSelectedAction() != null)
                return AddActionToWorkspace(actionSelector.GetSelectedAction());
            DialogService.ShowWarning("Please select or add a table or list.", this);
            return false;
        }

        private static bool AddActionToWorkspace(ActionDefinition definition)
        {
            Morph.CSContracts.Actions.ActionBase action = (Morph.CSContracts.Actions.ActionBase)System.Activator.CreateInstance(definition.GetActionType());

            action.AutoStatus = ActionUtilities.GetDefaultAutoStatus(definition);

            string tableName = null;

            if (action is Morph.CSContracts.Actions.FileListAction)
            {
                string folderPath = FileDialogs.SelectFolder("Please select your folder", string.Empty, Morph.Global.MainWindow);
                if (string.IsNullOrEmpty(folderPath)) return false;

                (action as Morph.CSContracts.Actions.FileListAction).FolderPath.Value = folderPath;
                tableName = System.IO.Path.GetFileName(folderPath);
            }
            else if (action is Morph.CSContracts.Actions.FolderListAction)
            {
                string folderPath = FileDialogs.SelectFolder("Please select your folder", string.Empty, Morph.Global.MainWindow);
                if (string.IsNullOrEmpty(folderPath)) return false;
                (action as Morph.CSContracts.Actions.FolderListAction).FolderPath.Value = folderPath;
                tableName = System.IO.Path.GetFileName(folderPath);
            }

            bool useDefaultName = string.IsNullOrEmpty(tableName);
            action.IsEdited = !(action is Morph.CSContracts.Actions.CalendarAction);

            Morph.Workflow.WorkArea.WorkAreaControl wac = Morph.Global.WorkArea;
            wac.AddTableToSelectedWorkspace(new System.Collections.Generic.List<Morph.CSContracts.Actions.ActionBase> { action }, null, tableName, useDefaultName, action.IsEdited, null);

            return true;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Workflow;component/workflowwpf/windowbuttons/controls/tiles/tiles/actionstype/c" +
                    "ommonactions/shortcuts/dje_zk0gApCWhaIriaaD3DbEfK6vR8mQ_ejd.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "8.0.30.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    actionSelector = (ActionSelector)(target);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
