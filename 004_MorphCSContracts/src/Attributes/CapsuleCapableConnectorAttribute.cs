/*
 * Class attribute linking a connector class to a router type; subclasses do not inherit it.
 */
namespace Morph.CSContracts.Attributes;

using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class CapsuleCapableConnectorAttribute : Attribute {
    readonly Type routerType;

    public CapsuleCapableConnectorAttribute(Type routerType) {
        // A null router type throws at construction, so RouterType is never null.
        this.routerType = routerType
            ?? throw new ArgumentNullException(nameof(routerType));
    }

    public Type RouterType => routerType;
}
