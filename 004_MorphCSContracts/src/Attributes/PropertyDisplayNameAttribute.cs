using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// The name a property is shown under. Property-only usage, at most one name per property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PropertyDisplayNameAttribute : Attribute
{
    private string displayName = string.Empty;

    public PropertyDisplayNameAttribute(string displayName)
    {
        DisplayName = displayName;
    }

    public string DisplayName
    {
        get => displayName;
        set => displayName = value;
    }
}
