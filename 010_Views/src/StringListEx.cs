using System.Collections.Generic;

/// <summary>
/// The list of messages a condition editor fills while it validates (ConditionEditorBase.CollectValidation): an
/// entry only for a message that is there.
/// </summary>
internal sealed class StringListEx : List<string>
{
    /// <summary>Adds the message unless it is null or empty.</summary>
    public void AddIfNotNullOrEmpty(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            Add(message);
        }
    }
}
