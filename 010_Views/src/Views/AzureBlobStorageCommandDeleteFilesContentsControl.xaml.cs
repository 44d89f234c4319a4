/*
 * Lets the user pick a cloud import action type, attach a data connector to it and add the
 * resulting action to the selected workspace. The constructor loads the action types into the
 * editor and then sets the initial visibility and mode. Each change of the selected action
 * rebuilds the connector list from the repository, keeping only connectors whose types support
 * that action, and stores those types in a field. ApplyConnector reads that field later when the
 * user creates a new connector instead of choosing an existing one. When an action is added in the
 * editor, ApplyConnector runs, and content-changed is raised only if it succeeds.
 */
using System;
using System.Linq;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for AzureBlobStorageCommandDeleteFilesContentsControl.xaml
/// </summary>
internal sealed partial class CloudImportActionPage : NotifyingUserControl
{
    #region Fields

    /// <summary>
    /// Connector types that support the currently selected action. It is set only while an action
    /// is selected and is read by ApplyConnector to filter the new-connector dialog.
    /// </summary>
    private Type[] _supportedDataConnectorTypes;

    #endregion

    #region Constructors

    public CloudImportActionPage()
    {
        InitializeComponent();
        
        ActionEditor.SetListStyle((Style)FindResource(ResourceStrings.ResolveString(548665851)));
        
        ActionEditor.SetActionTypes(ActionRegistry.GetCloudImportActions());
        
        SetUiState();
        SetDataConnectorProperties();
    }

    #endregion

    #region Event Handling Methods

    private void ActionEditor_SelectedActionChanged(object sender, EventArgs e)
    {
        // The list is cleared first so that, with no action selected, it stays empty and
        // SetDataConnectorProperties counts zero items.
        ConnectorList.ItemsSource = null;
        
        if (ActionEditor.GetSelectedType() != null)
        {
            _supportedDataConnectorTypes = CapabilityQueryHolder.GetService().GetConnectorsByAction(ActionEditor.GetSelectedType()).ToArray();

            // Repository connectors are kept only if their runtime type is exactly one of the
            // supported types. Each becomes a combo item built from its name and true, and the
            // items are sorted by Location and then by Name.
            var dataConnectors = DataConnectorRepositoryManager.SafeGetDataConnectorCollection().Where(
                        c => _supportedDataConnectorTypes.Contains(c.GetType()))
                   .Select(dc => new DataConnectorComboBoxItem(dc.Name, true))
                   .OrderBy(dc => dc.Location).ThenBy(dc => dc.Name).ToList();

            ConnectorList.ItemsSource = dataConnectors;
        }

        SetUiState();
        SetDataConnectorProperties();
    }

    private void ActionEditor_ActionAdded(object sender, EventArgs e)
    {
        // Listeners hear about the change only when an action was actually built and added; a
        // cancelled or failed apply leaves the content unchanged.
        if (ApplyConnector())
        {
            OnContentChanged(EventArgs.Empty);
        }
    }
    
    private void ModeState_SelectionChanged(object sender, EventArgs e)
    {
        SetUiState();
    }

    #endregion

    #region Private Methods

    private void SetDataConnectorProperties()
    {
        // With existing connectors, the first one is preselected, mode index 1 is chosen, and
        // button 1 is enabled. With none, mode falls back to index 0 and button 1 is disabled.
        // GetConnectorSource casts this index to the enum, so the button order must match the
        // enum.
        var hasItems = ConnectorList.Items.Count > 0;
        if (hasItems)
        {
            ConnectorList.SelectedIndex = 0;
        }
        WpfUtil.SetVisibility(hasItems, ConnectorList);
        ModeState.SelectedIndex = hasItems ? 1 : 0;
        ModeState.SetButtonEnabled(1, hasItems);
    }

    private void SetUiState()
    {
        WpfUtil.SetVisibility(GetActionType() != null, ConnectorPanel);
        WpfUtil.SetVisibility(GetConnectorSource() == DataConnectorPicker.ConnectorSource.Existing, ConnectorList);
    }

    private DataConnectorPicker.ConnectorSource GetConnectorSource()
    {
        return (DataConnectorPicker.ConnectorSource)ModeState.SelectedIndex;
    }

    #endregion

    #region Public Methods

    public Type GetActionType() => ActionEditor.GetSelectedType();

    public bool ApplyConnector()
    {
        // Without a selected action type the user sees an error and nothing is added.
        if (GetActionType() is null)
        {
            MessageDialogs.ShowError("DXN Action not set.", this);
            return false;
        }

        // The action instance is created from the simple name of the selected type.
        var action = ActionBase.Create(GetActionType().Name);

        // Actions that take no data connector skip this block and are added to the workspace
        // directly.
        if (action is IActionWithDataConnector actionWithDataConnector)
        {
            if (GetConnectorSource() == DataConnectorPicker.ConnectorSource.Existing)
            {
                if (ConnectorList.SelectedItem is DataConnectorComboBoxItem item)
                {
                    actionWithDataConnector.SetDataConnectorReference(item.Name, item.IsShared);
                }
                else
                {
                    ConnectorList.Focus();
                    MessageDialogs.ShowError("DXN not set.", this);
                    return false;
                }
            }
            else
            {
                // The dialog offers only editable connectors whose type is in the supported list;
                // if that list is null or empty, it offers none.
                var newDataConnector = AddDataConnectorDialog.ShowDialog(DataConnectorRegistry.GetEditableConnectors().Where(b => !CollectionUtil.IsListNullOrEmpty(_supportedDataConnectorTypes) && _supportedDataConnectorTypes.Contains(b.DataConnectorType)).ToList(), string.Empty, Window.GetWindow(this)!);

                if (newDataConnector != null)
                {
                    actionWithDataConnector.SetDataConnectorReference(newDataConnector.Name, true);
                }
                else
                {
                    // Cancelling the dialog adds nothing, and the caller gets false.
                    return false;
                }
            }
        }

        Global.WorkArea!.AddTableToSelectedWorkspace([action]);

        return true;
    }

    public override string GetDescription()
    {
        return ResourceStrings.ResolveString(548612981);
    }

    #endregion
}
