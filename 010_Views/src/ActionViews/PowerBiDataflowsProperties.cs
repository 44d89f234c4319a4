/*
 * Property editor for a command that lists Power BI dataflows, where the only edited value is the
 * workspace name held in the editor control. ShowProperties loads the command's value into the
 * editor, GetPropertyChanges records an update when the edited value differs, and Apply writes it
 * back. Data connector, meta-dataset and cancel calls are passed straight to the editor.
 */
namespace ActionViews
{
    using System;
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using Morph.Wpf.Common.Controls;

    internal sealed partial class PowerBiDataflowsProperties : PropertyEditorBase
    {
        public PowerBiDataflowsProperties(PowerBiCommandListDataflows command) : base(command)
        {
            this.InitializeComponent();
        }

        public PowerBiCommandListDataflows GetCommand()
        {
            return (PowerBiCommandListDataflows)Command;
        }


        public override void ShowProperties()
        {
            SetWorkspaceName(GetCommand().WorkspaceName.Clone());
        }

        public override void GetPropertyChanges(ChangeRecorder e)
        {
            // Recording must come before Apply, because Apply overwrites the old value logged
            // here; nothing is recorded when the values are equal.
            if (!GetWorkspaceName().Equals(GetCommand().WorkspaceName)) e.AddParameterUpdated(GetCommand(), CommandParameters.ListOfDataflowsWorkspaceName, GetCommand().WorkspaceName, GetWorkspaceName());
        }

        public override void Apply()
        {
            GetCommand().WorkspaceName = GetWorkspaceName();
        }

        public override void SetDataConnector(PowerBiDataConnector powerBiDataConnection)
        {
            editor.DataConnector = powerBiDataConnection;
        }

        public override void SetMetaDataset(MetaDataset metaDataset)
        {
            editor.SetMetaDataset(metaDataset);
        }

        public override void CancelAsync()
        {
            editor.CancelAsyncMetaDatasets();
        }

        private TypifiedText GetWorkspaceName()
        {
            return editor.GetOptionValue();
        }
        private void SetWorkspaceName(TypifiedText data)
        {
            editor.PresentOptionValue(data);
        }
    }
}
