using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// The kind of value a property holds where its .NET type does not tell it (a table chosen by name).
/// </summary>
public enum CsPropertyType
{
    Table
}

/// <summary>
/// Property-only usage, at most one kind per property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PropertyTypeAttribute : Attribute
{
    public PropertyTypeAttribute(CsPropertyType type)
    {
        Type = type;
    }

    public CsPropertyType Type { get; }
}
