/*
 * Hosts the editor for an import action that reads from ServiceNow: a data connector picker, a
 * command-type combo box, and a sub-editor that is swapped in according to the chosen command
 * type. ShowPropertiesOverride loads the action's values into these controls,
 * GetPropertyChangesOverride reports the differences, and Apply writes them back. The sub-editor
 * shares this control's grid, container and connector. Changing the connector reconnects, while
 * changing the command type rebuilds the sub-editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Morph.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class ImportServiceNowActionControl : ActionEditorBase
    {
        ServiceNowDataConnector _dataConnector = null;
        ServiceNowImportControlBase _commandControl = null;

        public ImportServiceNowActionControl()
        {
            InitializeComponent();
        }

        public CSContracts.Actions.ImportServiceNowAction CastedAction => (CSContracts.Actions.ImportServiceNowAction)Action;

        public override void ShowPropertiesOverride()
        {
            ConnectorSelection.AutoSelectConnector<ServiceNowDataConnector>(CastedAction.DataConnectorDefinition, false);
            ctlDataConnector.Initialize("ServiceNow Data Sources", GetProject(), CastedAction.DataConnectorDefinition.Clone());
            // The sub-editor is rebuilt only on the first show or when the combo's type differs
            // from the action's. Otherwise the existing sub-editor just reloads its own
            // properties.
            if (_commandControl == null || CommandType != CastedAction.CommandType)
            {
                cboCommandType.Initialize<CSContracts.ImportServiceNowCommandType>(CastedAction.CommandType, null);
                LoadCommandControl();
            }
            else
            {
                _commandControl.ShowProperties();
            }
            // Connect runs last so it uses the connector just loaded and reaches whichever
            // sub-editor is now in place.
            Connect();
            return;
        }

        public override void SetInitialFocus() => cboCommandType.Focus();

        /// <summary>
        /// Each changed value is recorded with its old value from the action and its new value from
        /// the editor. The sub-editor then appends its own changes.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
                propertyChanges.AddItem("DataConnectorDefinition", CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            if (CommandType != CastedAction.CommandType)
                propertyChanges.AddItem("CommandType", CastedAction.CommandType, CommandType);
            _commandControl?.GetPropertyChanges(propertyChanges);
        }

        public override void Apply()
        {
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.CommandType = CommandType;
            // The sub-editor applies its own edits first, and its import command is then read and
            // stored on the action.
            _commandControl.Apply();
            CastedAction.Command = _commandControl.GetImportCommand();
        }

        void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            _commandControl?.SetAvailabilityOfControls();
            Container.Resize();
        }

        private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
        {
            // While isRefreshing is set, selection changes neither reconnect nor raise property
            // changes.
            if (!isRefreshing)
            {
                Connect();
                RaisePropertyChanged(EventArgs.Empty);
            }
        }

        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e) => Container.Resize();

        private void LoadCommandControl()
        {
            // The outgoing sub-editor is unbound, removed from the grid and disposed before a new
            // one is created.
            if (_commandControl != null)
            {
                _commandControl.UnbindContentEvents();
                grid.Children.Remove(_commandControl);
                _commandControl.Dispose();
            }
            if (CommandType == CSContracts.ImportServiceNowCommandType.Table)
                _commandControl = new ServiceNowTablesEditor(CastedAction.ImportTables);
            else if (CommandType == CSContracts.ImportServiceNowCommandType.Discovery)
                _commandControl = new ImportServiceNowCommandTableControl(CastedAction.ImportTable);
            else if (CommandType == CSContracts.ImportServiceNowCommandType.Transform)
                _commandControl = new ServiceNowTableFieldsEditor(CastedAction.ImportTableFields);
            if (_commandControl == null)
                return;
            WpfUtil.AddToGrid(_commandControl, grid, 0, 4, 2, 1);
            // A factory is passed instead of a connector, so each call returns whatever connector
            // is selected at that moment.
            _commandControl.SetConnectorFactory(()=> ctlDataConnector.GetDataConnector<ServiceNowDataConnector>());
            _commandControl.SetActionContainer(Container);
            _commandControl.ShowProperties();
            // Content events are bound last, after ShowProperties has loaded the values.
            _commandControl.BindContentEvents(RaisePropertyChanged);
            return;
        }

        private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isRefreshing)
            {
                LoadCommandControl();
                Container.Resize();
            }
        }

        Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

        /// <summary>
        /// Returns true only when a connector was obtained without an exception. Any exception is
        /// shown in lblMessage and clears the cached connector. The finally block always reruns
        /// SetAvailabilityOfControls, so the message label shows or hides to match.
        /// </summary>
        bool Connect()
        {
            try
            {
                lblMessage.Text = string.Empty;
                _dataConnector = ctlDataConnector.GetDataConnector<ServiceNowDataConnector>();
                _commandControl?.Connect();
                return _dataConnector != null;
            }
            catch (Exception exception)
            {
                lblMessage.SetValue(exception, null, string.Empty);
                _dataConnector = null;
                return false;
            }
            finally
            {
                SetAvailabilityOfControls();
            }
        }

        CSContracts.ImportServiceNowCommandType CommandType
        {
            // Reads the combo's current selection, not the action's stored type.
            get => cboCommandType.SelectedEnumValue<CSContracts.ImportServiceNowCommandType>();
            set => cboCommandType.SelectedValue = value;
        }

        public override void Dispose()
        {
            _commandControl.Dispose();
        }
    }
}
