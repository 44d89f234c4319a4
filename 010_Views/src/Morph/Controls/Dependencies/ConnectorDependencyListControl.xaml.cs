/*
 * Lists a module's data connector dependencies and opens the chosen connector for configuration.
 * The connector definition is resolved against the repository collection, the project's connectors
 * and the module's parameters. Shared connectors then go to the edit dialog, and connectors are
 * reloaded when it returns one; embedded connectors go to DataConnectorLogger. Every failure is
 * reported in a message box owned by the given window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.DataConnectors;

namespace Morph.Controls.Dependencies
{
    internal class ConnectorDependencyListControl : DependencyListControlBase
    {
        public ConnectorDependencyListControl()
        {
        }

        /// <summary>
        /// Replaces the base open-button image with the connection image.
        /// </summary>
        protected override ImageSource OpenImageSource
        {
            get { return ImageResources.FromResource("Connection.layeredimage"); }
        }

        /// <summary>
        /// Connectors defined by a parameter are named through ContractsUtil.ParameterName; others
        /// use their quoted definition name.
        /// </summary>
        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            var ddConnDependency = dependency as ConnectorDependency;
            if (ddConnDependency != null)
                return ddConnDependency.DefinedByParameter
                    ? string.Format("Configures parameter {0}",
                        ContractsUtil.ParameterName(ddConnDependency.DataConnectorDefinition.Name))
                    : string.Format("Configures {0}",
                        ddConnDependency.DataConnectorDefinition.Name.InDoubleQuotes());
            return string.Empty;
        }

        protected override void Open(DependencyBase dependency)
        {
            var ddConnDependency = dependency as ConnectorDependency;
            // Window.GetWindow finds this control's hosting window, which then owns the dialogs
            // and message boxes.
            if (ddConnDependency != null)
                OpenConnector(ddConnDependency, Model.Project, Model.Module, Window.GetWindow(this));
        }

        protected override string NoItemsMessage
        {
            get { return $"{Model.Module.FullName}" + StringUtil.NewLine + "has no connector dependencies"; }
        }

        /// <summary>
        /// IsShared decides the path: shared connectors open in the edit dialog behind the password
        /// check and reload, embedded ones are opened directly.
        /// </summary>
        public static void OpenConnector(ConnectorDependency connectorDependency, Project proj, Module module,
            Window owner)
        {
            if (connectorDependency.DataConnectorDefinition.IsShared)
                ConfigureSharedDataConnector(connectorDependency.DataConnectorDefinition, proj, module, owner);
            else
                ConfigureEmbeddedDataConnector(connectorDependency.DataConnectorDefinition, proj, module, owner);
        }

        #region Private methods

        /// <summary>
        /// The definition is resolved into a concrete connector before the dialog sees it. The
        /// dialog gets a callback, so the repository password is checked against the same owner
        /// window.
        /// </summary>
        private static void ConfigureSharedDataConnector(DataConnectorDefinition dataConnectorDefinition,
            Project proj, Module module, Window owner)
        {
            var ownerVar = owner;
            try
            {
                // The repository collection, the project's connectors and the module's parameters
                // are all handed to GetDataConnector for resolving the definition.
                var dataConnectorCollection = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
                var sharedDataConnector = dataConnectorDefinition.GetDataConnector(dataConnectorCollection,
                    proj.DataConnectors, module.Parameters);
                // A null result from the edit dialog (cancelled) means no reload is triggered.
                sharedDataConnector = DataConnectorEditDialog.ShowEditDialog(sharedDataConnector,
                    () => DataConnectorRepositoryManager.CheckPassword(ownerVar), ownerVar);
                // Connectors are reloaded only after the edit dialog accepted a connector.
                if (sharedDataConnector != null)
                    LauncherClient.ReloadDataConnectors();
            }
            catch (Exception exc)
            {
                MessageDisplay.ShowExceptionMessageBox(exc.Message, ownerVar);
            }
        }

        /// <summary>
        /// Embedded connectors skip the edit dialog, the password check and the reload. The
        /// resolved connector goes straight to DataConnectorLogger.OpenEmbeddedDataConnector.
        /// </summary>
        private static void ConfigureEmbeddedDataConnector(DataConnectorDefinition dataConnectorDefinition,
            Project proj, Module module, Window owner)
        {
            try
            {
                var dataConnectorCollection = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
                var embeddedDataConnector = dataConnectorDefinition.GetDataConnector(dataConnectorCollection,
                    proj.DataConnectors, module.Parameters);
                DataConnectorLogger.OpenEmbeddedDataConnector(embeddedDataConnector, owner);
            }
            catch (Exception exc)
            {
                // The message carries no prefix here, only the exception text.
                MessageDisplay.ShowExceptionMessageBox(exc.Message, owner);
            }
        }

        #endregion
    }
}
