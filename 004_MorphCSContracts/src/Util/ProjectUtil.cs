using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Util;

/// <summary>
/// Helpers the actions share for the project items they refer to.
/// </summary>
public static class ProjectUtil
{
    /// <summary>
    /// Makes the given data connector definition refer to the named (shared or project) connector.
    /// </summary>
    public static void CreateReference(DataConnectorDefinition definition, string name, bool isShared)
    {
        definition.SetReference(name, isShared);
    }
}
