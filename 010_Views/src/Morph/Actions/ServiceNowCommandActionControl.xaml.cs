/*
 * Edits a ServiceNow command action: its data connector, table name, command type, and a
 * sub-editor for the chosen command. ShowPropertiesOverride loads the action's values into the
 * controls, connects a driver, and then either creates the sub-editor or reloads the existing one.
 * GetPropertyChangesOverride compares the control values with the action to report changes, and
 * Apply writes those values back. The ServiceNowDriver built in Connect is shared by the table
 * control and the sub-editor, and it is rebuilt whenever the connector selection changes. Child
 * control events are ignored while isLoading is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using ServiceNowCommandType = Morph.CSContracts.Actions.ServiceNowCommandType;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.ServiceNow;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class ServiceNowCommandActionControl : ActionEditorBase
{
    /// <summary>
    /// The sub-editor currently placed in the grid. It receives driver and table-name updates and
    /// is replaced when the command type changes.
    /// </summary>
    private ServiceNowPageControlBase _commandControl;

    /// <summary>
    /// Created and disposed here: on every reconnect and in Dispose.
    /// </summary>
    private ServiceNowDriver _driver;

    public ServiceNowCommandActionControl()
    {
        InitializeComponent();
    }

    #region Public Properties

    public ServiceNowCommandAction CastedAction => (ServiceNowCommandAction) Action;

    #endregion

    #region Public Methods

    public override void ShowPropertiesOverride()
    {
        WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);
        ConnectorSelection.AutoSelectConnector<ServiceNowDataConnector>(CastedAction.DataConnectorDefinition, false);
        ctlDataConnector.Initialize(ResourceStrings.ResolveString(548609059), GetProject(), CastedAction.DataConnectorDefinition.Clone());
        TableName = CastedAction.TableName.Clone();
        // Runs before the sub-editor is created or reloaded, so a new sub-editor gets the current
        // driver through OnDriverChanged.
        Connect();

        // Create control?
        if (_commandControl == null || CommandType != CastedAction.CommandType)
        {
            // The combo is set first because LoadCommandControl reads CommandType from it. A new
            // editor is built when none exists or the combo's selection differs from the action's
            // type.
            cboCommandType.Initialize(CastedAction.CommandType);
            LoadCommandControl();
        }
        else
        {
            _commandControl.LoadProperties();
        }

        Container.Resize();
    }

    public override void SetInitialFocus()
    {
        cboCommandType.Focus();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // Each change is recorded with the action's value as old and the control's value as new.
        // The sub-editor then adds its own changes.
        if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
        {
            propertyChanges.AddItem("DataConnectorDefinition", CastedAction.DataConnectorDefinition, DataConnectorDefinition);
        }

        if (!TableName.Equals(CastedAction.TableName))
        {
            propertyChanges.AddItem("TableName", CastedAction.TableName, TableName);
        }

        if (CommandType != CastedAction.CommandType)
        {
            propertyChanges.AddItem("CommandType", CastedAction.CommandType, CommandType);
        }

        _commandControl?.LoadParameters(propertyChanges);
    }

    public override void Apply()
    {
        CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
        CastedAction.TableName = TableName;
        CastedAction.CommandType = CommandType;

        if (_commandControl != null)
        {
            // ApplyChanges runs first so that GetCommand returns the edited command.
            _commandControl.ApplyChanges();
            CastedAction.Command = _commandControl.GetCommand();
        }
    }

    public override void Dispose()
    {
        ctlTable.CancelLoad();
        _commandControl?.OnInitialized();
        _commandControl?.UnbindEvents();

        _driver?.Dispose();
        base.Dispose();
    }

    #endregion

    #region Private Methods

    private void Connect()
    {
        try
        {
            // Consumers are detached before the old driver is disposed. The finally block
            // reattaches whatever _driver ends up as, which is null when there is no ServiceNow
            // connector or construction threw.
            ctlTable.SetServiceNowDriver(null);
            _commandControl?.OnDriverChanged(null);
            _driver?.Dispose();
            _driver = null;
            // The `as` cast gives null for a connector of another type, so no driver is created.
            var cfg = ctlDataConnector.GetDataConnector() as ServiceNowDataConnector;
            if (cfg != null)
            {
                _driver = new ServiceNowDriver(cfg);
            }
        }
        catch (Exception ex)
        {
            _driver = null;
            lblMessage.PresentError(ex);
        }
        finally
        {
            ctlTable.SetServiceNowDriver(_driver);
            _commandControl?.OnDriverChanged(_driver);
            SetVisibilityOfMessages();
        }
    }

    private void SetVisibilityOfMessages()
    {
        // The message label shows only when it has text, for example after an error was presented
        // in Connect.
        WpfUtil.SetVisibility(!String.IsNullOrEmpty(lblMessage.Text), lblMessage);

        Container.Resize();
    }

    /// <summary>
    /// Load the control affiliated with the current `CommandType`.
    /// </summary>
    private void LoadCommandControl()
    {
        // If a control is already loaded, ensure it is unsubscribed from events and removed from the grid.
        if (_commandControl != null)
        {
            _commandControl.UnbindEvents();
            grid.Children.Remove(_commandControl);
        }

        // Load a command control, depending on the command type.
        if (CommandType == ServiceNowCommandType.UpdateTableRecords)
        {
            _commandControl = new ServiceNowCommandEditor(CastedAction.CommandUpdate);
        }
        else if (CommandType == ServiceNowCommandType.DeleteTableRecords)
        {
            _commandControl = new ServiceNowDeleteEditor(CastedAction.CommandDelete);
        }

        // Add this control, initialize and populate it.
        WpfUtil.AddToGrid(_commandControl, grid, 0, 5, 2, 1);
        // The new editor gets the container, table name and driver before LoadProperties. Its
        // events are bound last, so change notifications start only after it is populated.
        _commandControl.SetActionContainer(Container);
        _commandControl.OnTextChanged(TableName);
        _commandControl.OnDriverChanged(_driver);
        _commandControl.LoadProperties();
        _commandControl.BindEvents(RaisePropertyChanged);
    }

    #region Events

    private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
    {
        if (!isLoading)
        {
            Connect();
        }
    }

    private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
    {
        Container.Resize();
    }

    private void ctlTable_ValueOrTypeChanged(object sender, EventArgs e)
    {
        if (!isLoading)
        {
            _commandControl?.OnTextChanged(TableName);
        }
    }

    private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!isLoading)
        {
            LoadCommandControl();
            Container.Resize();
        }
    }

    #endregion

    #endregion

    #region Private Properties

    /// <summary>
    /// The selected data source.
    /// </summary>
    private DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

    /// <summary>
    /// The selected table.
    /// </summary>
    private TypifiedText TableName
    {
        get => ctlTable.TypifiedText;
        // The table name is loaded along with the first input, which supplies column names to the
        // table control.
        set => ctlTable.SetValueWithColumns(value, GetFirstInput());
    }

    /// <summary>
    /// The selected command.
    /// </summary>
    private ServiceNowCommandType CommandType
    {
        get => cboCommandType.SelectedEnumValue<ServiceNowCommandType>();
        set => cboCommandType.SelectedValue = value;
    }

    #endregion
}
