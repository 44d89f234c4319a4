using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// Class-only usage. AllowMultiple defaults to false, so each class carries at most one name.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DisplayNameAttribute : Attribute
{
    private string displayName = string.Empty;

    public DisplayNameAttribute(string displayName)
    {
        // Assigns through the setter, so a null argument replaces the empty default.
        DisplayName = displayName;
    }

    public string DisplayName
    {
        get => displayName;
        set => displayName = value;
    }
}
