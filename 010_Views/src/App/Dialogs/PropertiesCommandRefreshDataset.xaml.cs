/*
 * Edits the workspace, dataflow and notification option of a dataflow-refresh command.
 * ShowProperties loads the command's values into the selectors. GetPropertyChanges reports each
 * field that differs, and Apply writes all three fields back. The dataflow selector depends on the
 * workspace selector: it asks whether a workspace is selected, gets the workspace id from it, and
 * reloads its dataflows whenever the workspace selection changes.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace App.Dialogs
{
    /// <summary>
    /// Editor for the command that refreshes a dataflow.
    /// </summary>
    internal sealed partial class RefreshDataflowCommandEditor : CommandEditorBase2
    {
        public RefreshDataflowCommandEditor(PowerBiCommandRefreshDataflow command) : base(command)
        {
            InitializeComponent();
            // Both are callbacks, so the dataflow selector reads the workspace state each time it
            // needs it, not once at construction.
            this.DataflowSelector.SetWorkspaceCheck(() => this.WorkspaceSelector.IsWorkspaceSelected());
            this.DataflowSelector.SetWorkspaceIdProvider(this.GetWorkspaceId);
        }

        public PowerBiCommandRefreshDataflow GetCommand()
        {
            return (PowerBiCommandRefreshDataflow)this.GetBaseCommand();
        }

        public override void ShowProperties()
        {
            // Clones are shown, so edits in the selectors do not touch the command's own name
            // objects before Apply.
            SetWorkspaceName(this.GetCommand().WorkspaceName.Clone());
            SetDataflowName(this.GetCommand().DataflowName.Clone());
            SetNotifyOption(this.GetCommand().RefreshNotifyOption);
        }

        public override void GetPropertyChanges(PropertyChangeList changeList)
        {
            // Each field is compared separately, so the change list has one entry per changed
            // field, with the old value first and the new value second.
            if (!GetWorkspaceName().Equals(GetCommand().WorkspaceName))
            {
                changeList.AddChange(GetCommand(), "workspace", GetCommand().WorkspaceName, GetWorkspaceName());
            }
            if (!GetDataflowName().Equals(GetCommand().DataflowName))
            {
                changeList.AddChange(GetCommand(), "dataflow", GetCommand().DataflowName, GetDataflowName());
            }
            if (GetNotifyOption() != GetCommand().RefreshNotifyOption)
            {
                changeList.AddChange(GetCommand(), "notification option", GetCommand().RefreshNotifyOption, GetNotifyOption());
            }
        }

        public override void Apply()
        {
            // All three fields are assigned even if unchanged.
            GetCommand().WorkspaceName = GetWorkspaceName();
            GetCommand().DataflowName = GetDataflowName();
            GetCommand().RefreshNotifyOption = GetNotifyOption();
        }

        public override bool Validate()
        {
            // The workspace is checked first; if it fails, the dataflow selector is not validated.
            if (!this.WorkspaceSelector.Validate())
            {
                return false;
            }
            if (!this.DataflowSelector.Validate())
            {
                return false;
            }
            return true;
        }

        public override void SetDataConnector(PowerBiDataConnector dataConnector)
        {
            this.WorkspaceSelector.DataConnector = dataConnector;
            this.DataflowSelector.DataConnector = dataConnector;
        }

        public override void SetMetaDataset(MetaDataset metaDataset)
        {
            this.WorkspaceSelector.SetMetaDataset(metaDataset);
            this.DataflowSelector.SetMetaDataset(metaDataset);
        }

        public override void CancelAsync()
        {
            this.WorkspaceSelector.CancelAsync();
            this.DataflowSelector.CancelAsync();
        }

        private void WorkspaceSelector_SelectionChanged(object sender, EventArgs e)
        {
            // The dataflow list depends on the chosen workspace, so it is reloaded on every
            // workspace change.
            this.DataflowSelector.ReloadDataflows();
        }

        private TypifiedText GetWorkspaceName()
        {
            return this.WorkspaceSelector.GetWorkspaceName();
        }

        private void SetWorkspaceName(TypifiedText text)
        {
            this.WorkspaceSelector.SetWorkspaceName(text);
        }

        private TypifiedText GetDataflowName()
        {
            return this.DataflowSelector.GetDataflowName();
        }

        private void SetDataflowName(TypifiedText text)
        {
            this.DataflowSelector.SetDataflowName(text);
        }

        private PowerBiDataflowRefreshNotifyOption GetNotifyOption()
        {
            return this.NotifyOptionComboBox.SelectedEnumValue<PowerBiDataflowRefreshNotifyOption>();
        }

        private void SetNotifyOption(PowerBiDataflowRefreshNotifyOption option)
        {
            // Fills the combo box with the enum's values and selects the given option.
            this.NotifyOptionComboBox.Initialize<PowerBiDataflowRefreshNotifyOption>(option, null);
        }

        private string GetWorkspaceId()
        {
            return this.WorkspaceSelector.GetWorkspaceId();
        }
    }
}
