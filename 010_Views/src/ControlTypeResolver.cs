/*
 * Maps a connector name to an editor control type. An empty name yields the unsupported editor.
 * Otherwise the first value item whose label matches case-insensitively supplies the type.
 */
using System;
using System.Linq;

internal static class ControlTypeResolver
{
    public static Type ResolveEditorType(ConnectorDefinition definition, string connectorName)
    {
        if (string.IsNullOrEmpty(connectorName))
        {
            return typeof(Morph.DataConnectors.UnsupportedCapsuleEditorControl);
        }

        ColumnTypeInfo info = definition != null
            ? definition.GetValueItems().FirstOrDefault(item => string.Equals(item.GetLabel(), connectorName, StringComparison.OrdinalIgnoreCase))
            : null;
        if (info != null)
        {
            return info.GetValueType();
        }

        // Without a router for the definition's connector type (a null definition passes null),
        // the registry is never consulted.
        if (CapsuleRouterCache.GetRouter(definition?.DataConnectorType) == null)
        {
            return typeof(Morph.DataConnectors.UnsupportedCapsuleEditorControl);
        }

        return DataConnectorRegistry.FindTypeByName(connectorName) ?? typeof(Morph.DataConnectors.UnsupportedCapsuleEditorControl);
    }
}
