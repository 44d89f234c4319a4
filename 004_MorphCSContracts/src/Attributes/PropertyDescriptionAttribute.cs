using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// A short description of a property. Property-only usage, at most one description per property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class PropertyDescriptionAttribute : Attribute
{
    private string description = string.Empty;

    public PropertyDescriptionAttribute(string description)
    {
        Description = description;
    }

    /// <summary>
    /// A shared description followed by the words this property adds to it.
    /// </summary>
    public PropertyDescriptionAttribute(string description, string addition)
    {
        Description = description + addition;
    }

    public string Description
    {
        get => description;
        set => description = value;
    }
}
