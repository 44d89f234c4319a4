using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Helpers the actions share.
    /// </summary>
    public static class ActionUtil
    {
        /// <summary>
        /// Points the action's data connector definition at a connector by name, shared or of the project.
        /// </summary>
        public static void SetDataConnectorReference(DataConnectorDefinition dataConnectorDefinition, string name, bool isShared)
        {
            dataConnectorDefinition.SetReference(name, isShared);
        }
    }
}
