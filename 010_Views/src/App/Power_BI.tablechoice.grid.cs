/*
 * Edits a Power BI dataflow refresh command through a workspace picker, a dataflow picker and a
 * notify-option box. LoadFromCommand copies the command's values into the controls.
 * CollectDataflowChanges records each value that differs from the command into a ChangeSet, and
 * ApplyChanges writes the control values back to the command. Both pickers draw cancellation
 * sources from one factory, so a new load request from either picker cancels whichever request is
 * still pending. The dataflow picker asks the workspace picker whether it can refresh and which
 * proxy tooltip to show.
 */
namespace App
{
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.DataConnectors;
    using System;
    using System.Threading;
    
    /// <summary>Interaction logic for Power BI.tablechoice.grid.xaml</summary>
    internal sealed partial class PowerBiDataflowRefreshEditor : CommandEditorBase
    {
        /// <summary>
        /// The source most recently handed to a picker; it stays null until the first request.
        /// </summary>
        private CancellationTokenSource cts;

        public PowerBiDataflowRefreshEditor(PowerBiCommandRefreshDataflow e) : base(e)
        {
            InitializeComponent();
            // Both pickers share this factory, so the editor keeps a single live token source at
            // any time.
            WorkspacePicker.SetCancellationSourceFactory(NewCancellationTokenSource);
            DataflowPicker.SetCancellationSourceFactory(NewCancellationTokenSource);
            // These callbacks let the dataflow picker depend on the workspace picker's state
            // without a direct reference to it.
            DataflowPicker.SetCanRefreshCheck(CanRefreshWorkspaces);
            DataflowPicker.SetProxyTooltipProvider(GetProxyTooltip);
        }

        public PowerBiCommandRefreshDataflow GetCommand()
        {
            return (PowerBiCommandRefreshDataflow)GetModelObject();
        }

        public override void LoadFromCommand()
        {
            SetWorkspaceName(GetCommand().WorkspaceName.Clone());
            SetDatasetName(GetCommand().DataflowName.Clone());
            SetRefreshNotifyOption(GetCommand().RefreshNotifyOption);
        }

        public override void CollectDataflowChanges(ChangeSet updator)
        {
            // Each field is compared with the command and recorded with its old and new value only
            // when it differs. Run this before ApplyChanges, because afterwards every value
            // matches and nothing is recorded.
            if (!GetWorkspaceName().Equals(GetCommand().WorkspaceName)) { updator.SetValue(GetCommand(), "Workspace Name", GetCommand().WorkspaceName, GetWorkspaceName()); }
            if (!GetDatasetName().Equals(GetCommand().DataflowName)) { updator.SetValue(GetCommand(), "Dataset Name", GetCommand().DataflowName, GetDatasetName()); }
            if (GetRefreshNotifyOption() != GetCommand().RefreshNotifyOption) { updator.SetValue(GetCommand(), "Refresh Notify Option", GetCommand().RefreshNotifyOption, GetRefreshNotifyOption()); }
        }

        public override void ApplyChanges()
        {
            GetCommand().WorkspaceName = GetWorkspaceName();
            GetCommand().DataflowName = GetDatasetName();
            GetCommand().RefreshNotifyOption = GetRefreshNotifyOption();
        }

        public override bool Validate()
        {
            // The workspace is checked first, and the method stops at the first invalid picker.
            if (!WorkspacePicker.IsValid()) { return false; }
            if (!DataflowPicker.IsValid()) { return false; }
            return true;
        }
        
        public override void BindConnector(PowerBiDataConnector connector)
        {
            WorkspacePicker.SetConnector(connector);
            DataflowPicker.SetConnector(connector);
        }

        public override void CancelPending()
        {
            // Only the latest source is cancelled; earlier ones were already cancelled when they
            // were replaced.
            cts?.Cancel();
        }

        private CancellationTokenSource NewCancellationTokenSource()
        {
            // Cancelling before replacing makes sure the previous request sees cancellation
            // instead of being orphaned with a live token.
            CancelPending();
            cts = new CancellationTokenSource();
            return cts;
        }

        /// <summary>
        /// The refresh button reloads only the dataflow list; the workspace list is left unchanged.
        /// </summary>
        private void datasetRefreshBtn_Click(object sender, EventArgs e)
        {
            DataflowPicker.RefreshItems();
        }

        private TypifiedText GetWorkspaceName()
        {
            return WorkspacePicker.GetName();
        }

        private void SetWorkspaceName(TypifiedText e)
        {
            WorkspacePicker.SetName(e);
        }

        private TypifiedText GetDatasetName()
        {
            return DataflowPicker.GetDataflowName();
        }

        private void SetDatasetName(TypifiedText e)
        {
            DataflowPicker.SetDataflowName(e);
        }

        private PowerBiDataflowRefreshNotifyOption GetRefreshNotifyOption()
        {
            return RefreshNotifyBox.SelectedEnumValue<PowerBiDataflowRefreshNotifyOption>();
        }

        private void SetRefreshNotifyOption(PowerBiDataflowRefreshNotifyOption e)
        {
            RefreshNotifyBox.Initialize(e);
        }

        private bool CanRefreshWorkspaces()
        {
            return WorkspacePicker.CanBeRefreshed();
        }

        private string GetProxyTooltip()
        {
            return WorkspacePicker.ProxyCandidateTooltip();
        }
    }
}
