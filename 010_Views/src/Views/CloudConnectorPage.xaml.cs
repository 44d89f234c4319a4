using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;

namespace Views
{
    /// <summary>
    /// The add-data dialog's cloud page (Views.EditDataCommandControl, "Import from cloud"): a list of the cloud
    /// import actions (ActionRegistry.GetCloudImportActions); ApplyConnector adds the one chosen to the selected
    /// workspace as a new table, whose action editor then opens for its data connector and settings.
    /// </summary>
    internal sealed partial class CloudConnectorPage : NotifyingUserControl
    {
        public CloudConnectorPage() => InitializeComponent();

        public override void OnLoaded()
        {
            ActionTypePage.PopulateActionTypes(this.ActionSelector, ActionRegistry.GetCloudImportActions());
        }

        /// <summary>
        /// A double click adds the action as the Run button does, and the dialog closes once it is added.
        /// </summary>
        private void ActionSelector_ActionActivated(object sender, EventArgs e)
        {
            if (ApplyConnector())
            {
                OnContentChanged(EventArgs.Empty);
            }
        }

        public override string GetDescription() => ResourceStrings.ResolveString(548612981);

        /// <summary>
        /// Returns false, with the same message as the file page, when no action is chosen; otherwise adds a new
        /// action of the chosen type (edited, so that its editor opens) and returns true.
        /// </summary>
        public bool ApplyConnector()
        {
            ActionInfo selected = this.ActionSelector.GetSelectedActionType();
            if (selected == null)
            {
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548665622), this);
                return false;
            }

            var action = (ActionBase)Activator.CreateInstance(selected.GetItemType())!;
            action.AutoStatus = ActionRegistry.IsInSpecialGroup(selected);
            action.IsEdited = true;
            Morph.Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase> { action }, null, null, true, true, null);
            return true;
        }
    }
}
