/*
 * Edits the workspace name of a command that lists Power BI dataflows, through a child
 * DataflowsEditor control that holds the value being edited. ShowProperties loads the command's
 * WorkspaceName (through Clone) into that control. GetPropertyChanges reports any difference
 * between the control and the command, and Apply writes the control's value back to the command.
 * The data connector, meta dataset and load cancellation are all passed straight to the child
 * control.
 */
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for PowerBiCommandControl.xaml
    /// </summary>
    internal sealed partial class DataflowsCommandEditor : CommandEditorBase
    {
        public DataflowsCommandEditor(Morph.CSContracts.Commands.PowerBiCommandListDataflows command) 
            : base(command)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base GetCommand and casts its result to the dataflows command type. The cast
        /// throws if the base holds any other command type.
        /// </summary>
        public new Morph.CSContracts.Commands.PowerBiCommandListDataflows GetCommand()
        {
            return (Morph.CSContracts.Commands.PowerBiCommandListDataflows)base.GetCommand();
        }

        public override void ShowProperties()
        {
            this.SetWorkspaceNameSetup(this.GetCommand().WorkspaceName.Clone());
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // A change is recorded only when Equals says the edited value differs. The entry
            // carries the command, the property name, the command's current value and then the
            // edited value.
            if (!this.GetWorkspaceNameSetup().Equals(this.GetCommand().WorkspaceName))
            {
                changes.AddItem(this.GetCommand(), "WorkspaceName",
                    this.GetCommand().WorkspaceName,
                    this.GetWorkspaceNameSetup());
            }
        }

        public override void Apply()
        {
            // Assigns the edited value directly and does not consult the change list.
            this.GetCommand().WorkspaceName = this.GetWorkspaceNameSetup();
        }

        public override void SetDataConnector(Morph.CSContracts.DataConnectors.PowerBiDataConnector serviceDataset)
        {
            this.DataflowsEditor.DataConnector = serviceDataset;
        }

        public override void SetMetaDataset(Morph.CSContracts.MetaDataset navigation)
        {
            this.DataflowsEditor.SetMetaDataset(navigation);
        }

        public override void CancelAsync()
        {
            this.DataflowsEditor.CancelLoad();
        }

        private Morph.CSContracts.TypifiedText GetWorkspaceNameSetup()
        {
            return this.DataflowsEditor.GetTypifiedText();
        }

        private void SetWorkspaceNameSetup(Morph.CSContracts.TypifiedText workspaceName)
        {
            this.DataflowsEditor.SetTypifiedText(workspaceName);
        }
    }
}
