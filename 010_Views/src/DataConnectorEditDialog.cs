/*
 * Creates or edits a data connector in a dialog and writes the result to the connector repository.
 * The static entry points build the dialog with an owner window. They return the dialog's
 * connector when the dialog returns true, and null otherwise. CreateOverride adds a connector to
 * the repository and UpdateOverride updates one under the editor policy; each logs a debug line
 * with the connector name.
 */
using System;
using System.Windows;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.DataConnectors;
using Morph.DataConnectors.Capsules;

internal sealed class DataConnectorEditDialog : DataConnectorDialogBase
{
    public DataConnectorEditDialog(ConnectorDefinition? definition, DataConnectorBase? dataConnector,
        CredentialSettings? editorPolicy = null, ConnectorCredentialScope scope = default)
        : base(definition, dataConnector, null, editorPolicy, scope)
    {
    }

    protected override void CreateOverride(DataConnectorBase dataConnector)
    {
        DataConnectorRepositoryManager.Add(dataConnector);
        Loggers.Ui.Debug(ResourceStrings.ResolveString(548599881), ResourceStrings.ResolveString(548599918),
            dataConnector.Name);
    }

    protected override void UpdateOverride(DataConnectorBase dataConnector)
    {
        DataConnectorRepositoryManager.Update(dataConnector, EditorPolicy);
        Loggers.Ui.Debug(ResourceStrings.ResolveString(548585633), ResourceStrings.ResolveString(548599918),
            DataConnector.Name);
    }

    public static DataConnectorBase? ShowCreateDialog(ConnectorDefinition? definition, Window owner)
    {
        // A scope is asked for only when the repository is a server repository and the definition
        // reports read-only. Cancelling that prompt returns null before any connector dialog
        // opens; otherwise the default scope is used.
        var isServerConnector = DataConnectorRepositoryManager.IsServerRepository &&
                                (definition?.GetIsReadOnly() ?? false);
        var scope = default(ConnectorCredentialScope);
        if (isServerConnector)
        {
            var selectedScope = CreateConnectorScopeDialog.ShowDialog(owner);
            if (!selectedScope.HasValue)
                return null;

            scope = selectedScope.Value;
        }

        var dialog = new DataConnectorEditDialog(definition, null, null, scope)
        {
            Owner = owner
        };

        return dialog.ShowDialog() == true ? dialog.DataConnector : null;
    }

    public static DataConnectorBase? ShowEditDialog(DataConnectorBase dataConnector,
        Func<bool> beforeChangeCallback, Window owner)
    {
        // The definition is looked up from the connector's runtime type and the editor policy
        // comes from the repository, so editing uses the same policy that UpdateOverride passes
        // back.
        var definition = DataConnectorRegistry.GetConnector(dataConnector.GetType());
        var editorPolicy = DataConnectorRepositoryManager.GetEditorPolicy(dataConnector);
        var dialog = new DataConnectorEditDialog(definition, dataConnector, editorPolicy)
        {
            BeforeChangeCallback = beforeChangeCallback,
            Owner = owner
        };

        return dialog.ShowDialog() == true ? dialog.DataConnector : null;
    }
}
