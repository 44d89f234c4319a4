/*
 * Provides the dependency list for data connectors: it supplies the tooltip, the open action and
 * the empty-list text, and opens the chosen connector in an edit dialog. The instance override of
 * Open takes the project, module and owner window from the work area and hands them to the static
 * OpenConnector, which other callers can also use directly. OpenConnector picks the shared or the
 * embedded edit dialog by the definition's IsShared flag. Both paths rebuild the connector from
 * the repository collection, the project's connectors and the module's parameters, and show any
 * exception as an error message over the owner window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.DataConnectors;

namespace Morph.Workflow.Dependencies
{
    internal class ConnectorDependencyListControl : ContentHostControl
    {
        public ConnectorDependencyListControl()
        {
        }

        protected override ImageSource OpenImageSource => ResourceLoader.GetImage("Dependency(addConnectorSetting);component/Resources/open.png");

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            if (dependency is ConnectorDependency connectorDependency)
            {
                // A connector defined by a parameter is named through ParameterName() instead of
                // being put in double quotes, so the tooltip shows which parameter supplies it.
                if (!connectorDependency.DefinedByParameter) return GetLocalizedFormat("Open connector '{0}'...", connectorDependency.DataConnectorDefinition.Name.InDoubleQuotes());
                return GetLocalizedFormat("Open connector '{0}'...", connectorDependency.DataConnectorDefinition.Name.ParameterName());
            }

            return string.Empty;
        }

        protected override void Open(ModelDependency dependency)
        {
            if (dependency is ConnectorDependency connectorDependency)
            {
                // The dialog owner is the window that contains this control, so the edit dialog
                // and any error message open over it.
                OpenConnector(connectorDependency, GetWorkArea().Project, GetWorkArea().Module, Window.GetWindow(this));
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("The ActionGroup has no '{0}'.", GetStatusText());

        /// <summary>
        /// Public and static so a connector can be opened without an instance of this list control.
        /// </summary>
        public static void OpenConnector(ConnectorDependency connectorDependency, Project proj, Module module, Window owner)
        {
            if (connectorDependency.DataConnectorDefinition.IsShared)
            {
                ConfigureSharedDataConnector(connectorDependency.DataConnectorDefinition, proj, module, owner);
            }
            else
            {
                ConfigureEmbeddedDataConnector(connectorDependency.DataConnectorDefinition, proj, module, owner);
            }
        }

        private static void ConfigureSharedDataConnector(DataConnectorDefinition dataConnectorDefinition, Project proj, Module module, Window owner)
        {
            // The copy is the window used both by the password-check callback and by the dialog
            // and error calls below.
            var owner2 = owner;
            try
            {
                // The callback runs DataConnectorRepositoryManager.CheckPassword against the owner
                // window, and the edit dialog receives it together with the connector it edits.
                var existingObjectsToReloadInDesigner = DataConnectorEditDialog.ShowEditDialog(dataConnectorDefinition.GetDataConnector(
                    DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),
                    proj.DataConnectors,
                    module.Parameters), () => DataConnectorRepositoryManager.CheckPassword(owner2), owner2);
                // Connectors are reloaded only when the dialog returns a non-null result; a null
                // result leaves them as they are.
                if (existingObjectsToReloadInDesigner != null)
                {
                    LauncherClient.ReloadDataConnectors();
                }
            }
            catch (Exception error)
            {
                MessageDialogs.ShowError(error.Message, owner2);
            }
        }

        private static void ConfigureEmbeddedDataConnector(DataConnectorDefinition dataConnectorDefinition, Project proj, Module module, Window owner)
        {
            try
            {
                // Embedded connectors use the project-level dialog, which gets no password
                // callback and whose result is not used.
                ProjectDataConnectorEditDialog.ShowEditDialog(dataConnectorDefinition.GetDataConnector(
                    DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),
                    proj.DataConnectors,
                    module.Parameters), owner);
            }
            catch (Exception error)
            {
                // Errors from building the connector or from the dialog are shown as a message
                // instead of being passed to the caller.
                MessageDialogs.ShowError(error.Message, owner);
            }
        }
    }
}
