/*
 * Edits a dataflow-listing command through its embedded dataflowsView, where the only editable
 * property is WorkspaceName. ShowProperties copies the command's workspace name into the view.
 * GetPropertyChanges compares the view's value with the command's and records any difference.
 * Apply writes the view's value back to the command. The data connector, metadata and cancellation
 * calls are passed straight to the view.
 */
namespace Views
{
    internal sealed partial class PowerBiDataflowsEditor : global::ActionEditorBase
    {
        public PowerBiDataflowsEditor(global::Morph.CSContracts.Commands.PowerBiCommandListDataflows b) : 
                base(b)
        {
            this.InitializeComponent();
        }
        
        public global::Morph.CSContracts.Commands.PowerBiCommandListDataflows GetCommand()
        {
            // The command is held by the base class and cast back to its concrete type on each
            // access, so every method sees the same command instance passed to the constructor.
            return ((global::Morph.CSContracts.Commands.PowerBiCommandListDataflows)(this.GetCommandObject()));
        }
        
        public override void ShowProperties()
        {
            // Passes the result of Clone() rather than the command's own value, so editing in the
            // view does not alter the command before Apply.
            this.SetWorkspaceName(GetCommand().WorkspaceName.Clone());
        }
        
        public override void GetPropertyChanges(global::Views.ChangeCollector changes)
        {
            // Equals decides whether a change is recorded; if the values are equal, nothing is
            // added to the collector.
            if ((this.GetWorkspaceName().Equals(GetCommand().WorkspaceName) == false))
            {
                // Records the command, the property name, the old value and then the new value.
                changes.AddChange(((object)(GetCommand())), "WorkspaceName", ((object)(GetCommand().WorkspaceName)), ((object)(this.GetWorkspaceName())));
            }
        }
        
        public override void Apply()
        {
            // Overwrites the value even when nothing changed, with no comparison.
            GetCommand().WorkspaceName = this.GetWorkspaceName();
        }
        
        public override void SetDataConnector(global::Morph.CSContracts.DataConnectors.PowerBiDataConnector value)
        {
            dataflowsView.DataConnector = value;
        }
        
        public override void SetMetaDataset(global::Morph.CSContracts.MetaDataset value)
        {
            dataflowsView.SetMetaDataset(value);
        }
        
        public override void CancelAsync()
        {
            dataflowsView.CancelLoading();
        }
        
        private global::Morph.CSContracts.TypifiedText GetWorkspaceName()
        {
            return this.dataflowsView.GetWorkspaceName();
        }
        
        private void SetWorkspaceName(global::Morph.CSContracts.TypifiedText value)
        {
            this.dataflowsView.SetWorkspaceName(value);
        }
    }
}
