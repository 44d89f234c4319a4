using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Helpers the actions with a data connector call from their IDataConnectorReferencing members.
    /// </summary>
    public static class DataConnectorReferenceResolver
    {
        /// <summary>
        /// Points the action's connector definition at the connector of that name (shared or not), as the
        /// other actions do by calling SetReference on their definition.
        /// </summary>
        public static void SetDataConnectorReference(DataConnectorDefinition dataConnectorDefinition, string name, bool isShared)
        {
            dataConnectorDefinition.SetReference(name, isShared);
        }
    }
}
