/*
 * Lets the user attach a new or an existing data connector to an action, then creates the action
 * and adds it to the work area. LoadActionContext must run first: it stores the supported
 * connector types, the action type and the optional command. The list's match callbacks, the
 * labels and Add all read these stored values. The source box's selected index is cast to
 * ConnectorSource (0 New, 1 Existing), and the connector list is shown only for Existing. Continue
 * calls Add and raises Continued only when Add returns true.
 */
using System;
using System.Linq;
using System.Windows;
using Morph;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Workflow.ActionCatalog;

namespace Views;

sealed partial class DataConnectorPicker {
    private Type[] _dcTypes;
    private Type _dcType;
    private Type _selectedCommand;

    public event EventHandler Continued;

    public DataConnectorPicker() {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        _typePane.AddItems(System.Enum.GetNames(typeof(ConnectorSource)));
        _dataConnectorList.HideCommands();
        // The list keeps only connectors whose runtime type is among the supported types, and it
        // matches nothing until LoadActionContext sets _dcTypes.
        _dataConnectorList.ExternalIsMatchCallback = (dc) => {
            return _dcTypes != null && _dcTypes.Contains(dc.GetType());
        };
        // The same predicate also filters the connector types offered by the new-connector dialog
        // in Add, so the two stay consistent.
        _dataConnectorList.ExternalMappingIsMatchCallback = IsMatchingMapping;
    }
    
    public void LoadActionContext(Type[] supportedDcTypes, Type dcType, Type selectedCommand) {
        _dcTypes = supportedDcTypes;
        _dcType = dcType;
        _selectedCommand = selectedCommand;

        // A null or empty array means no connector can be chosen, so the source box and list are
        // hidden and the list is cleared.
        bool hasSupportedDcTypes = !CollectionUtil.IsListNullOrEmpty(supportedDcTypes);
        if (hasSupportedDcTypes) {
            // Initialize runs after _dcTypes is assigned, so the match callback filters against
            // the types just loaded.
            _dataConnectorList.Initialize(string.Empty, Global.Project, null, false, false);
            bool thereIsAtLeastOneMatchingDataConnector = _dataConnectorList.GetItems().Count > 0;
            if (thereIsAtLeastOneMatchingDataConnector) {
                _dataConnectorList.SetSelectedIndex(0);
            }
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, _sourceLabel, _typePane);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(thereIsAtLeastOneMatchingDataConnector, _dataConnectorList);
            // With at least one match, Existing (index 1) is preselected and its button enabled.
            // With none, the box falls back to New (index 0) and Existing stays disabled.
            _typePane.SelectedIndex = thereIsAtLeastOneMatchingDataConnector ? 1 : 0;
            _typePane.SetButtonEnabled(1, thereIsAtLeastOneMatchingDataConnector);
        }
        else {
            _dataConnectorList.ClearItems();
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, _sourceLabel,
                _typePane, _dataConnectorList);
        }
        
        ActionNameDisplay.SetActionType(dcType);
        
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(selectedCommand != null, CommandLabel);
        if (selectedCommand != null) {
            string commandName = selectedCommand.Name;
            // A throwaway action is built from the type name only to ask for the command's display
            // name. The command type's Name is kept when the action is not an IActionWithCommands.
            if (ActionBase.Create(_dcType.Name) is IActionWithCommands withCommands) {
                commandName = withCommands.GetCommandDisplayName(selectedCommand);
            }
            CommandLabel.Text = "Select command for";
            CommandLabel.SetSecondaryText(commandName);
        }
        else {
            CommandLabel.Text = string.Empty;
        }
        
        ConnectorTitle.Title = hasSupportedDcTypes ? "Select data connector for" : "Create data connector for";
        CommandLabel.Title = hasSupportedDcTypes ? "no matching data connectors" : "Select data connector for";
    }

    private void TypePane_OnSelectionChanged(object sender, EventArgs e) {
        UpdateConnectorListVisibility();
    }

    private void UpdateConnectorListVisibility() {
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetConnectorSource() == ConnectorSource.Existing, _dataConnectorList);
    }

    private bool IsMatchingMapping(ConnectorDefinition dcm) {
        return !CollectionUtil.IsListNullOrEmpty(_dcTypes) && _dcTypes.Contains(dcm.DataConnectorType);
    }

    private ConnectorSource GetConnectorSource() {
        return (ConnectorSource) _typePane.SelectedIndex;
    }

    private void SetConnectorSource(ConnectorSource source) {
        _typePane.SelectedIndex = (int) source;
    }
    
    private void Continue_OnClick(object sender, RoutedEventArgs e) {
        Continue();
    }

    public void Continue() {
        if (Add()) {
            RaiseContinued(EventArgs.Empty);
        }
    }

    private bool Add() {
        // With no action type loaded there is nothing to build, so Continued is not raised.
        if (_dcType == null) {
            return false;
        }
        var dc = ActionBase.Create(_dcType.Name);
        // Actions without a data connector skip straight to the command step.
        if (dc is IActionWithDataConnector acDc) {
            if (GetConnectorSource() != ConnectorSource.Existing) {
                // New path: the dialog offers only editable connector definitions of a supported
                // type. A cancelled dialog returns null and aborts the add, and a created
                // connector is referenced with the shared flag set to true.
                DataConnectorBase created = AddDataConnectorDialog.ShowDialog(
                    DataConnectorRegistry.GetEditableConnectors()
                        .Where(IsMatchingMapping)
                        .ToList(), 
                    string.Empty, Window.GetWindow(this));
                if (created != null) { 
                    acDc.SetDataConnectorReference(created.Name, true);
                }
                else {
                    return false;
                }
            } 
            else {
                // Existing path: the connector keeps its own IsShared flag. If nothing is
                // selected, the list's empty menu and an error are shown and the add aborts.
                var existing = _dataConnectorList.GetSelected();
                if (existing != null) { 
                    acDc.SetDataConnectorReference(existing.Name, existing.IsShared);
                }
                else {
                    _dataConnectorList.ShowEmptyMenu();
                    MessageDialogs.ShowError("Please select a data connector.", this);
                    return false;
                }
            }
        }
        
        if (dc is IActionWithCommands acCmd) {
            // The command is set only when one was passed to LoadActionContext, so the action
            // otherwise keeps its default command.
            if (_selectedCommand != null) {
                acCmd.SetCommand(_selectedCommand);
            }
        }

        // AddAction's result decides whether Continue raises Continued.
        return AddActionButtonsControl.AddAction(dc, Global.WorkArea, Window.GetWindow(this));
    }

    protected void RaiseContinued(EventArgs e) {
        Continued?.Invoke(this, e);
    }

    internal enum ConnectorSource {
        New,
        Existing
    }
}
