using System;
using System.Collections.Concurrent;
using System.Reflection;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors.Capsules;

/// <summary>
/// Caches the capsule router of each data connector type.
/// </summary>
internal static class CapsuleRouterCache
{
    private static readonly ConcurrentDictionary<Type, IDataConnectorCapsuleRouter> routers = new ConcurrentDictionary<Type, IDataConnectorCapsuleRouter>();

    /// <summary>
    /// Returns the router named by the connector type's capsule attribute, or null when there is none.
    /// </summary>
    public static IDataConnectorCapsuleRouter GetRouter(Type connectorType)
    {
        if (connectorType == null) { return null; }
        // A null result is cached too, so a type without the attribute is looked up by reflection
        // only once.
        return routers.GetOrAdd(connectorType, type =>
        {
            // Only an attribute declared on the type itself counts; one on a base class is
            // ignored.
            CapsuleCapableConnectorAttribute attribute = type.GetCustomAttribute<CapsuleCapableConnectorAttribute>(false);
            if (attribute?.RouterType == null) { return null; }
            // The router type needs a public parameterless constructor; a type that does not
            // implement the interface is cached as null.
            return Activator.CreateInstance(attribute.RouterType) as IDataConnectorCapsuleRouter;
        });
    }
}
