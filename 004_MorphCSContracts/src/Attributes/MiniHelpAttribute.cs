using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// Class-only usage, at most one short help text per class.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MiniHelpAttribute : Attribute
{
    private string miniHelp = string.Empty;

    public MiniHelpAttribute(string miniHelp)
    {
        // A null argument replaces the empty-string default.
        MiniHelp = miniHelp;
    }

    /// <summary>
    /// A name kept in the hidden string table under an id: the id's marker ("_" + id), as every hidden string reads.
    /// </summary>
    public MiniHelpAttribute(int id)
    {
        MiniHelp = "_" + id;
    }

    public string MiniHelp
    {
        get => miniHelp;
        set => miniHelp = value;
    }
}
