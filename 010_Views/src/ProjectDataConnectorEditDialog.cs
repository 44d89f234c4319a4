/*
 * Create-or-edit dialog for a data connector stored in the current project. The static Show
 * methods open it modally and return the dialog's connector on confirmation, or null otherwise.
 * The overrides add or update the connector in Global.Project, mark the project changed and log
 * the action.
 */
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;

internal sealed class ProjectDataConnectorEditDialog : Morph.DataConnectors.DataConnectorDialogBase
{
    /// <summary>
    /// Name captured before editing, so UpdateOverride can locate the stored entry even if the user
    /// renames it; it stays empty for new connectors.
    /// </summary>
    private readonly string? _originalName = string.Empty;
    
    public ProjectDataConnectorEditDialog(ConnectorDefinition definition, DataConnectorBase? connector) : base(definition, connector, Global.Project, null, default)
    {
        if (connector is not null)
        {
            _originalName = connector.Name;
        }
    }
    
    protected override void CreateOverride(DataConnectorBase dataConnector)
    {
        Global.Project.DataConnectors.Add(dataConnector);

        Global.Project.IsChanged = true;

        Loggers.Ui.Debug(Const.AddedObject, string.Empty, dataConnector.Name);
    }

    protected override void UpdateOverride(DataConnectorBase dataConnector)
    {
        Global.Project.DataConnectors.Update(_originalName, this.DataConnector);
    
        Global.Project.IsChanged = true;
    
        Loggers.Ui.Debug(Const.UpdatedObject, string.Empty, this.DataConnector.Name);
    }
    
    public static DataConnectorBase? ShowNewDialog(ConnectorDefinition definition, Window owner)
    {
        var dialog = new ProjectDataConnectorEditDialog(definition, null) { Owner = owner };
        
        return dialog.ShowDialog() == true ? dialog.DataConnector : null;
    }

    public static DataConnectorBase? ShowEditDialog(DataConnectorBase dataConnector, Window owner)
    {
        // The definition is looked up from the connector's runtime type, so each connector opens
        // with its own definition.
        var dialog = new ProjectDataConnectorEditDialog(DataConnectorRegistry.GetConnector(dataConnector.GetType()), dataConnector) { Owner = owner };
        
        return dialog.ShowDialog() == true ? dialog.DataConnector : null;
    }
}
