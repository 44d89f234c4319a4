/*
 * Edits a Zendesk command action by showing its data connector definition and command type, then
 * hosting a command-specific sub-control in the grid. ShowPropertiesOverride fills the connector
 * editor and command combo, builds or refreshes the sub-control, and then calls Connect. Changing
 * the connector selection reconnects and raises a property change, while changing the command type
 * rebuilds the sub-control. GetPropertyChangesOverride compares the control values with the
 * action's stored values, and Apply copies the edited values back into the action.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;
using Serilog;

namespace Morph.Actions
{
    internal partial class ZendeskCommandActionControl : ActionEditorBase
    {
        private ZendeskDataConnector _dataConnector;
        private ZendeskCommandControl _commandControl;
        public ZendeskCommandActionControl()
        {
            InitializeComponent();
        }

        public ZendeskCommandAction CastedAction => (ZendeskCommandAction)Action;

        public override void ShowPropertiesOverride()
        {
            ConnectorSelection.AutoSelectConnector<ZendeskDataConnector>(CastedAction.DataConnectorDefinition, false);
            // The editor gets a clone of the definition, so edits made in the control leave the
            // action untouched until Apply copies them back.
            ctlDataConnector.Initialize(
                ResourceStrings.ResolveString(548619146),
                GetProject(),
                CastedAction.DataConnectorDefinition.Clone());

            // The sub-control is rebuilt only when none exists yet or when the combo's type
            // differs from the stored type; otherwise the existing control is reused and
            // refreshed.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                cboCommandType.Initialize<ZendeskCommandType>(CastedAction.CommandType, null);
                LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }
            Connect();
        }

        public override void SetInitialFocus()
        {
            cboCommandType.Focus();
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // Each comparison is against the current UI selection, and any differing value is
            // recorded with its old and new value; the sub-control then adds its own changes.
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(nameof(ZendeskCommandAction.DataConnectorDefinition), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (CommandType != CastedAction.CommandType)
            {
                propertyChanges.AddItem(nameof(ZendeskCommandAction.CommandType), CastedAction.CommandType, CommandType);
            }
            _commandControl?.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            // The definition is cloned again here, so the action and the connector editor never
            // hold the same instance.
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.CommandType = CommandType;
            if (_commandControl != null)
            {
                // Apply runs before GetCommand, so the returned command already reflects the
                // applied edits.
                _commandControl.Apply();
                CastedAction.Command = _commandControl.GetCommand();
            }
        }

        private void SetAvailabilityOfControls()
        {
            _commandControl?.OnLoaded();
            // The message label is visible only when it has text, for example after Connect's
            // catch block has shown an error.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            Container.Resize();
        }

        private bool Connect()
        {
            try
            {
                // The previous error text is cleared, so a successful reconnect hides it.
                lblMessage.Text = string.Empty;
                _dataConnector = ctlDataConnector.GetDataConnector<ZendeskDataConnector>();
                if (_dataConnector != null)
                {
                    // An existing sub-control is refreshed only when a connector was obtained.
                    _commandControl?.Refresh();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                // On failure the error is shown, the connector is dropped and false is returned;
                // the finally block updates control visibility on every path.
                lblMessage.ShowError(exc, null, string.Empty);
                _dataConnector = null;
                return false;
            }
            finally
            {
                SetAvailabilityOfControls();
            }
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // Ignored while isRefreshing is set; otherwise it reconnects and notifies listeners.
            if (!isRefreshing)
            {
                Connect();
                RaisePropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container.Resize();
        }

        private void LoadCommandControl()
        {
            if (_commandControl != null)
            {
                // The old control stops watching before it is removed from the grid, so it no
                // longer raises property changes.
                _commandControl.StopWatching();
                grid.Children.Remove(_commandControl);
            }
            if (CommandType == ZendeskCommandType.CreateTicket)
            {
                _commandControl = new ZendeskCreateTicketView(CastedAction.CommandCreateTicket);
            }
            else if (CommandType == ZendeskCommandType.UpdateTicket)
            {
                _commandControl = new ZendeskUpdateTicketControl(CastedAction.CommandUpdateTicket);
            }
            else if (CommandType == ZendeskCommandType.DeleteTicket)
            {
                _commandControl = new ZendeskEditIssueDialog(CastedAction.CommandDeleteTicket);
            }


            if (_commandControl == null)
            {
                return;
            }

            WpfUtil.AddToGrid(_commandControl, grid, 0, 3, 2, 1);

            // The factory resolves the connector on every call instead of capturing the current
            // one, so later connector selections are picked up.
            _commandControl.SetConnectorFactory(() => ctlDataConnector.GetDataConnector<ZendeskDataConnector>());
            _commandControl.ShowProperties();
            // From here on, every edit inside the sub-control raises this editor's property
            // change.
            _commandControl.Watch(RaisePropertyChanged);
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isRefreshing)
            {
                LoadCommandControl();
                Container.Resize();
            }
        }

        private DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;
        private ZendeskCommandType CommandType
        {
            // Reads the combo's selected value, so all comparisons use the UI selection rather
            // than the stored action.
            get => cboCommandType.SelectedEnumValue<ZendeskCommandType>();
            set => cboCommandType.SelectedValue = value;
        }
    }

}
