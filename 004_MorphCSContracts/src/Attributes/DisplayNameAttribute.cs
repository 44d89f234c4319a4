using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// On a class, and on the properties of a connector (see DisplayNameAttribute.Properties.cs). AllowMultiple
/// defaults to false, so each class or property carries at most one name.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public partial class DisplayNameAttribute : Attribute
{
    private string displayName = string.Empty;

    public DisplayNameAttribute(string displayName)
    {
        // Assigns through the setter, so a null argument replaces the empty default.
        DisplayName = displayName;
    }

    /// <summary>
    /// A name kept in the hidden string table under an id: the id's marker ("_" + id), as every hidden string reads.
    /// </summary>
    public DisplayNameAttribute(int id)
    {
        DisplayName = "_" + id;
    }

    public string DisplayName
    {
        get => displayName;
        set => displayName = value;
    }
}
